using System;
using UnityEngine;

/// <summary>
/// Wrapper over the video-ad network. There is no ad network here: nothing plays, so InVideoAd is
/// only what the game sets and no reward is ever granted on its own.
/// </summary>
public static class AdMgr
{
	public class AdReward
	{
		public string item;

		public bool offerWall;
	}

	public static bool InVideoAd = false;

	/// <summary>
	/// The reward of the last finished video; item stays null until an ad reports one.
	/// </summary>
	public static AdReward AdRewardData = new AdReward();

	private static int m_userId = -1;

	private static string m_currentPlacement = string.Empty;

	public static void InitPlayer(int userId)
	{
		m_userId = userId;
		DBG.Log("[AdMgr] player " + userId);
	}

	public static void InitIronSource(int userId)
	{
		m_userId = userId;
		DBG.Log("[AdMgr] ad network for player " + userId + ": none available");
	}

	public static string GetCurrentPlacement()
	{
		return m_currentPlacement;
	}

	/// <summary>
	/// Hands over the pending reward once and clears it.
	/// </summary>
	public static void DisplayReward()
	{
		DBG.Log("[AdMgr] reward " + AdRewardData.item + " at placement " + m_currentPlacement);
		AdRewardData = new AdReward();
		m_currentPlacement = string.Empty;
	}

	public static void Pause(bool isPause)
	{
	}

	public static void Close()
	{
		InVideoAd = false;
		AdRewardData = new AdReward();
		m_currentPlacement = string.Empty;
		DBG.Log("[AdMgr] closed for player " + m_userId);
	}
}
