using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Memory and disk figures of the machine the game runs on.
/// </summary>
public static class MemoryMgr
{
	private static long m_managedBytesAtStart;

	public static void StaticInit()
	{
		m_managedBytesAtStart = GC.GetTotalMemory(false);
		DBG.Log("[MemoryMgr] system memory " + SystemInfo.systemMemorySize + " MB, managed heap " + (m_managedBytesAtStart / (1024 * 1024)) + " MB, free disk " + GetFreeDiskMB() + " MB");
	}

	/// <summary>
	/// Free space, in MB, of the drive that holds the game's saved files.
	/// </summary>
	public static long GetFreeDiskMB()
	{
		DriveInfo drive = new DriveInfo(Path.GetFullPath(Application.persistentDataPath));
		return drive.AvailableFreeSpace / (1024 * 1024);
	}
}
