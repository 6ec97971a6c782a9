using System.IO;
using UnityEngine;

/// <summary>
/// Moves bundles cached by older versions (in "AssetBundles") into the current bundle cache.
/// </summary>
public static class BundleMigrator
{
	public static void Migrate()
	{
		string oldDirectory = Path.Combine(Application.persistentDataPath, "AssetBundles");
		if (!Directory.Exists(oldDirectory))
		{
			return;
		}
		Directory.CreateDirectory(BundleMgr.CacheDirectory);
		foreach (string file in Directory.GetFiles(oldDirectory))
		{
			string target = Path.Combine(BundleMgr.CacheDirectory, Path.GetFileName(file));
			if (!File.Exists(target))
			{
				File.Move(file, target);
			}
		}
		Directory.Delete(oldDirectory, true);
	}
}
