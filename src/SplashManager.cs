using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the promo/event splash images of one folder under persistentDataPath. Download names the
/// wanted splashes with their sizes; those not yet on disk are pending, and they may be fetched only
/// while the player's permission is given. No download source is reachable here, so pending
/// splashes stay pending.
/// </summary>
public class SplashManager
{
	private string m_folder;

	private bool m_initialized = false;

	private bool m_permission = false;

	private Dictionary<string, long> m_pending = new Dictionary<string, long>();

	public SplashManager(string folder)
	{
		m_folder = folder;
	}

	public void Download(string[] urls, long[] sizes)
	{
		m_initialized = true;
		m_pending.Clear();
		for (int i = 0; i < urls.Length; i++)
		{
			if (!File.Exists(GetLocalPath(urls[i])))
			{
				m_pending[urls[i]] = sizes[i];
			}
		}
		TryDownload();
	}

	public void ChangePermission(bool permission)
	{
		m_permission = permission;
		TryDownload();
	}

	public bool IsInitialized()
	{
		return m_initialized;
	}

	/// <summary>
	/// True once every wanted splash is on disk.
	/// </summary>
	public bool IsReady()
	{
		foreach (string url in new List<string>(m_pending.Keys))
		{
			if (File.Exists(GetLocalPath(url)))
			{
				m_pending.Remove(url);
			}
		}
		return m_pending.Count == 0;
	}

	/// <summary>
	/// Bytes still to download.
	/// </summary>
	public long GetDownloadSize()
	{
		long total = 0;
		foreach (long size in m_pending.Values)
		{
			total += size;
		}
		return total;
	}

	public void Terminate()
	{
		m_pending.Clear();
		m_initialized = false;
	}

	private void TryDownload()
	{
		if (m_permission && m_pending.Count > 0)
		{
			DBG.Log("[SplashManager] " + m_folder + ": " + m_pending.Count + " splashes pending, no download source available");
		}
	}

	private string GetLocalPath(string url)
	{
		return Path.Combine(Application.persistentDataPath, m_folder, Path.GetFileName(url));
	}
}
