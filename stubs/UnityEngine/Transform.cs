// Stand-in for UnityEngine.Transform (Unity engine): parent/children hierarchy, Find by path, local and world position and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		Transform m_parent;

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == m_parent)
			{
				return;
			}
			Vector3 worldPosition = position;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_gameObject.activeInHierarchy;
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = newParent;
			if (newParent != null)
			{
				newParent.m_children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			if (wasActive != m_gameObject.activeInHierarchy)
			{
				Engine.OnHierarchyActiveChanged(m_gameObject, !wasActive);
			}
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		/// <summary>
		/// This is private here, while Unity's lossyScale is public; here it is the plain product
		/// of the local scales up the parent chain.
		/// </summary>
		Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_parent == null ? Vector3.one : m_parent.lossyScale;
				return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
			}
		}

		/// <summary>World position: the local position scaled by the parents' scales and added to the parent's position (rotation is not modelled).</summary>
		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		/// <summary>
		/// This is private and ignores rotation, while Unity's TransformPoint is public and applies
		/// rotation.
		/// </summary>
		Vector3 TransformPoint(Vector3 local)
		{
			Vector3 s = lossyScale;
			return position + new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
		}

		Vector3 InverseTransformPoint(Vector3 world)
		{
			Vector3 s = lossyScale;
			Vector3 d = world - position;
			return new Vector3(Divide(d.x, s.x), Divide(d.y, s.y), Divide(d.z, s.z));
		}

		/// <summary>Finds a descendant by a path of child names separated by '/'.</summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.m_children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		internal void DetachFromParent()
		{
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
				m_parent = null;
			}
		}
	}
}
