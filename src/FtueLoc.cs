using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app ships the localisation tables needed through the first-time user experience as the
/// resources Loc/&lt;language&gt;. Sync puts a shipped table into the local cache that LocMgr
/// reads when the cache has none or an older version (a later download replaces it again).
/// </summary>
public static class FtueLoc
{
	public const string RESOURCE_PATH = "Loc/";

	/// <summary>
	/// Syncs the device language and the default language, before the profile's language is known.
	/// </summary>
	public static void Sync()
	{
		Sync(LocMgr.instance.GetDeviceLanguage());
		Sync(LocMgr.DEFAULT_LANGUAGE);
	}

	public static void Sync(string language)
	{
		TextAsset shipped = Resources.Load(RESOURCE_PATH + language) as TextAsset;
		if (shipped == null)
		{
			return;
		}
		string path = IOUtil.GetLocalFilePath(language + ".csv", "Loc");
		string cached = IOUtil.ReadTextFile(path);
		if (cached != null && LocMgr.GetVersion(LocMgr.ParseTable(cached)) >= LocMgr.GetVersion(LocMgr.ParseTable(shipped.text)))
		{
			return;
		}
		IOUtil.WriteTextFile(path, shipped.text);
	}
}
