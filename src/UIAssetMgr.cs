/*
 * Caches UI prefabs loaded from Resources by name and records which GameObjects own each entry.
 * Every LoadPrefab call first drops entries whose owners are all destroyed, so a caller must
 * AddRef right after loading or the entry goes at the next load. AddRef accepts only an entry
 * already loaded and of the same AssetType.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI assets loaded from Resources "Prefabs/UI/&lt;name&gt;", kept while an owner object that
/// took a reference (AddRef) is alive; an asset with no live owner is dropped at the next load.
/// </summary>
public static class UIAssetMgr
{
	public const string PREFAB_PATH = "Prefabs/UI/";

	private class Entry
	{
		public Object asset;
		public UIAssetConfig.AssetType type;
		public readonly List<GameObject> owners = new List<GameObject>();
	}

	private static readonly Dictionary<string, Entry> s_entries = new Dictionary<string, Entry>();

	public static GameObject LoadPrefab(string name)
	{
		ReleaseUnowned();
		Entry entry;
		if (s_entries.TryGetValue(name, out entry) && entry.asset != null)
		{
			return entry.asset as GameObject;
		}
		GameObject prefab = Resources.Load(PREFAB_PATH + name) as GameObject;
		if (prefab == null)
		{
			DBG.Log("[UIAssetMgr] prefab missing: " + PREFAB_PATH + name, DBG.LogSeverity.WARN);
			return null;
		}
		s_entries[name] = new Entry { asset = prefab, type = UIAssetConfig.AssetType.prefab };
		return prefab;
	}

	public static void AddRef(string name, UIAssetConfig.AssetType type, GameObject owner)
	{
		Entry entry;
		if (!s_entries.TryGetValue(name, out entry))
		{
			DBG.Log("[UIAssetMgr] reference to an asset not loaded: " + name, DBG.LogSeverity.WARN);
			return;
		}
		if (entry.type != type)
		{
			DBG.Log("[UIAssetMgr] " + name + " is a " + entry.type + ", not a " + type, DBG.LogSeverity.WARN);
			return;
		}
		if (!entry.owners.Contains(owner))
		{
			entry.owners.Add(owner);
		}
	}

	private static void ReleaseUnowned()
	{
		// Keys are gathered first because removing from a dictionary while enumerating it throws.
		List<string> unowned = new List<string>();
		foreach (KeyValuePair<string, Entry> pair in s_entries)
		{
			// Unity's == null is also true for destroyed objects, so owners destroyed since the
			// last load are pruned here.
			pair.Value.owners.RemoveAll(o => o == null);
			if (pair.Value.owners.Count == 0)
			{
				unowned.Add(pair.Key);
			}
		}
		foreach (string name in unowned)
		{
			s_entries.Remove(name);
		}
	}
}
