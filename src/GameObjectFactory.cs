using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates entities from their config and pools copies of prefabs.
/// </summary>
public static class GameObjectFactory
{
	private static Dictionary<GameObject, Stack<GameObject>> s_prefabPools = new Dictionary<GameObject, Stack<GameObject>>();

	/// <summary>
	/// A new, inactive entity GameObject with its Tag and EntityController, its group children
	/// placed at their offsets, and the saved data read back when given. A new entity (no saved
	/// data) takes a fresh unique id from its owner.
	/// </summary>
	public static EntityController CreateEntityByConfig(TagEnum entityId, PlayerModel pm, Dictionary<string, object> savedData = null)
	{
		EntityConfig config = EntityConfig.Get(entityId);
		if (config == null)
		{
			throw new ArgumentException("No entity config for " + Tag.GetStringFromTag(entityId));
		}
		GameObject go = new GameObject(Tag.GetStringFromTag(entityId));
		go.SetActive(false);
		Tag tag = go.AddComponent<Tag>();
		foreach (TagEnum configTag in config.tags)
		{
			tag.AddTag(configTag);
		}
		EntityController ec = go.AddComponent<EntityController>();
		ec.InitOnceOnCreateNew(config, pm, tag);
		foreach (KeyValuePair<TagEnum, Vector3> child in config.groupChildren)
		{
			EntityController childEntity = CreateEntityByConfig(child.Key, pm);
			childEntity.transform.parent = go.transform;
			ec.AddGroupChild(childEntity, child.Value);
		}
		if (savedData != null)
		{
			ec.LoadObject(savedData);
		}
		else if (pm != null)
		{
			ec.uniqueId = pm.GetNewUniqueId();
		}
		return ec;
	}

	/// <summary>
	/// Deactivates the entity and destroys it, at once when immediate, else at the end of the frame.
	/// </summary>
	public static void DismissObject(EntityController ec, bool immediate = false)
	{
		if (ec == null)
		{
			return;
		}
		GameObject go = ec.gameObject;
		go.SetActive(false);
		if (immediate)
		{
			UnityEngine.Object.DestroyImmediate(go);
		}
		else
		{
			UnityEngine.Object.Destroy(go);
		}
	}

	/// <summary>
	/// A pooled copy of the prefab when one was put back, else a new one; active either way.
	/// </summary>
	public static GameObject GetOneFromPrefab(GameObject prefab)
	{
		Stack<GameObject> pool;
		GameObject copy = null;
		if (s_prefabPools.TryGetValue(prefab, out pool))
		{
			while (pool.Count > 0 && copy == null)
			{
				copy = pool.Pop();
			}
		}
		if (copy == null)
		{
			copy = UnityEngine.Object.Instantiate(prefab);
		}
		copy.SetActive(true);
		return copy;
	}

	public static void PutOneBackFromPrefab(GameObject prefab, GameObject copy)
	{
		Stack<GameObject> pool;
		if (!s_prefabPools.TryGetValue(prefab, out pool))
		{
			pool = new Stack<GameObject>();
			s_prefabPools[prefab] = pool;
		}
		copy.SetActive(false);
		pool.Push(copy);
	}
}
