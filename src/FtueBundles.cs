using System.IO;

/// <summary>
/// Makes sure the bundle cache the first-play (install gate) bundles are read from exists.
/// </summary>
public static class FtueBundles
{
	public static void Sync()
	{
		Directory.CreateDirectory(BundleMgr.CacheDirectory);
	}
}
