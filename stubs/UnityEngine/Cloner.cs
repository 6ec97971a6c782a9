// Stand-in for Unity's object cloning (Unity engine): Object.Instantiate's deep copy of a hierarchy with references inside it remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Builds Instantiate's copy of a hierarchy: objects and components are created inactive and
	/// recorded in an original-to-copy map, fields are then copied with references redirected
	/// through that map, and the root's active flag is re-applied last through SetActive.
	/// </summary>
	static class Cloner
	{
		/// <summary>Copies a GameObject (or a component's GameObject) with all its children; fields of the copied components that point into the original hierarchy point to the copies.</summary>
		internal static Object Clone(Object original)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
			if (source == null)
			{
				return CloneAsset(original);
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyObjects(source, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					CopyFields(from, (Component)pair.Value, map);
				}
			}
			bool active = copy.m_activeSelf;
			copy.m_activeSelf = false;
			copy.name = source.name + "(Clone)";
			copy.SetActive(active);
			return map[original];
		}

		static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.m_activeSelf = false;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			copy.transform.localEulerAngles = source.transform.localEulerAngles;
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_destroyed)
				{
					continue;
				}
				Component added = (Component)Activator.CreateInstance(c.GetType(), true);
				added.m_gameObject = copy;
				copy.m_components.Add(added);
				map[c] = added;
			}
			foreach (Transform child in source.transform.m_children)
			{
				GameObject childCopy = CopyObjects(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
				childCopy.m_activeSelf = child.gameObject.m_activeSelf;
			}
			copy.m_activeSelf = source.m_activeSelf;
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour b)
			{
				((Behaviour)to).m_enabled = b.m_enabled;
			}
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				// Unlike Unity, which copies only public or SerializeField fields, private fields
				// are copied here too, and instances of non-generic classes end up shared by
				// reference rather than deep-copied.
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					object value = f.GetValue(from);
					if (IsCopied(f.FieldType))
					{
						f.SetValue(to, Remap(value, map));
					}
				}
			}
		}

		/// <summary>Unity copies plain values, engine objects, arrays and lists; other containers (dictionaries, sets...) keep the new component's own initial value.</summary>
		static bool IsCopied(Type type)
		{
			if (type.IsArray || !type.IsGenericType || type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return true;
			}
			return type.IsValueType;
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : value;
			}
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(Remap(item, map));
				}
				return copy;
			}
			return value;
		}

		/// <summary>Copies a non-scene object (a material, a clip...) field by field.</summary>
		static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			for (Type t = original.GetType(); t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsInitOnly)
					{
						f.SetValue(copy, f.GetValue(original));
					}
				}
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}
}
