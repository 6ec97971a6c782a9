using System;
using UnityEngine;

/// <summary>
/// Checks whether this device is on the allowed list for a non-ship build: the device asks the
/// server for its key and waits for the answer.
/// </summary>
public class AndroidWhitelist
{
	public static AndroidWhitelist checker;

	private bool m_waitingForServer = false;

	private bool m_whitelisted = false;

	private string m_key;

	public static void InitWhitelistCheck()
	{
		checker = new AndroidWhitelist();
	}

	/// <summary>
	/// Asks for this device's key. The key is the device id; with force the answer is asked for
	/// again. No allow-list service is reachable here, so the answer is "not listed".
	/// </summary>
	public void GetKey(bool force = false)
	{
		if (m_key != null && !force)
		{
			return;
		}
		m_key = SystemInfo.deviceUniqueIdentifier;
		m_waitingForServer = true;
		DBG.Log("[AndroidWhitelist] asking for key " + m_key + ": no allow-list service, not listed", DBG.LogSeverity.WARN);
		m_whitelisted = false;
		m_waitingForServer = false;
	}

	public bool IsWaitingForServer()
	{
		return m_waitingForServer;
	}

	public bool IsWhiteListCheckWaitingOnInput()
	{
		return false;
	}

	public bool CheckIfWhitelisted()
	{
		return m_whitelisted;
	}
}
