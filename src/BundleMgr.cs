using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The asset bundles the config lists, grouped by download gate. A bundle is ready when it is in
/// the local bundle cache; nothing is downloaded, so a bundle missing from the cache of a gate the
/// player allowed is reported through OnFailure. Gates build on each other: a gate is ready when
/// its bundles and those of every earlier gate are.
/// </summary>
public static class BundleMgr
{
	public static Action<Exception> OnFailure;

	private static List<BundleConfig> m_bundles = new List<BundleConfig>();
	private static HashSet<BundleConfig.LoadingGate> m_permissions = new HashSet<BundleConfig.LoadingGate>();
	private static Dictionary<string, List<GameObject>> m_refs = new Dictionary<string, List<GameObject>>();

	public static string CacheDirectory
	{
		get
		{
			return Path.Combine(Application.persistentDataPath, "bundles");
		}
	}

	public static void Initialize(List<BundleConfig> bundles)
	{
		m_bundles = new List<BundleConfig>(bundles);
		m_permissions.Clear();
	}

	private static bool IsBundleReady(BundleConfig bundle)
	{
		return File.Exists(Path.Combine(CacheDirectory, bundle.name));
	}

	public static bool IsReady(BundleConfig.LoadingGate gate)
	{
		foreach (BundleConfig bundle in m_bundles)
		{
			if (bundle.gate <= gate && !IsBundleReady(bundle))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Bytes of the gate's bundles still missing.
	/// </summary>
	public static long GetDownloadSize(BundleConfig.LoadingGate gate)
	{
		long size = 0;
		foreach (BundleConfig bundle in m_bundles)
		{
			if (bundle.gate == gate && !IsBundleReady(bundle))
			{
				size += bundle.size;
			}
		}
		return size;
	}

	public static void GetProgress(BundleConfig.LoadingGate gate, out int downloaded, out int total)
	{
		downloaded = 0;
		total = 0;
		foreach (BundleConfig bundle in m_bundles)
		{
			if (bundle.gate == gate)
			{
				total++;
				if (IsBundleReady(bundle))
				{
					downloaded++;
				}
			}
		}
	}

	public static void GetTotals(out int total, out int downloaded)
	{
		total = m_bundles.Count;
		downloaded = 0;
		foreach (BundleConfig bundle in m_bundles)
		{
			if (IsBundleReady(bundle))
			{
				downloaded++;
			}
		}
	}

	/// <summary>
	/// The player allows the gate's download. There is no download source, so each of its bundles
	/// missing from the cache fails.
	/// </summary>
	public static void GrantPermission(BundleConfig.LoadingGate gate)
	{
		if (!m_permissions.Add(gate))
		{
			return;
		}
		foreach (BundleConfig bundle in m_bundles)
		{
			if (bundle.gate == gate && !IsBundleReady(bundle) && OnFailure != null)
			{
				OnFailure(new FileNotFoundException("Asset bundle not in the local cache and no download source", bundle.name));
			}
		}
	}

	/// <summary>
	/// Records that owner uses the asset loaded from path.
	/// </summary>
	public static void AddRef(string path, GameObject owner)
	{
		List<GameObject> owners;
		if (!m_refs.TryGetValue(path, out owners))
		{
			owners = new List<GameObject>();
			m_refs[path] = owners;
		}
		owners.Add(owner);
	}

	public static BundleUtil.Variant GetDeviceVariant()
	{
		return BundleUtil.ForDevice();
	}

	public static void Terminate()
	{
		m_refs.Clear();
		m_permissions.Clear();
		m_bundles.Clear();
	}
}
