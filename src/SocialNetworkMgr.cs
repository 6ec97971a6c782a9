using System;
using System.Collections.Generic;

/// <summary>
/// Sign-in to the platform's game service and its achievements. No game service is reachable
/// here, so every connection attempt fails and the player is never signed in; achievements
/// unlocked meanwhile are kept to be reported once a connection exists.
/// </summary>
public class SocialNetworkMgr
{
	public static SocialNetworkMgr instance = new SocialNetworkMgr();

	private bool m_connected = false;

	private List<string> m_pendingAchievements = new List<string>();

	/// <summary>
	/// Silent sign-in with the account already on the device.
	/// </summary>
	public void SoftConnect()
	{
		Connect(SocialNetwork.GOOGLEPLAY, null);
	}

	/// <summary>
	/// Signs in with the chosen network and binds it to this game account, replacing the old link.
	/// </summary>
	public void OverwriteConnection(SocialNetwork network, Action<bool> onComplete)
	{
		Connect(network, onComplete);
	}

	public void UnlockAchievement(string achievementId)
	{
		if (string.IsNullOrEmpty(achievementId) || m_pendingAchievements.Contains(achievementId))
		{
			return;
		}
		m_pendingAchievements.Add(achievementId);
		DBG.Log("[SocialNetworkMgr] achievement " + achievementId + " kept until signed in");
	}

	public void ShowAchievements()
	{
		if (!m_connected)
		{
			DBG.Log("[SocialNetworkMgr] achievements not shown: not signed in");
		}
	}

	private void Connect(SocialNetwork network, Action<bool> onComplete)
	{
		DBG.Log("[SocialNetworkMgr] " + network + " sign-in: no game service available");
		m_connected = false;
		if (onComplete != null)
		{
			onComplete(m_connected);
		}
	}
}
