using UnityEngine;

/// <summary>
/// The quest window's video offers.
/// </summary>
public class QuestWinController : MonoBehaviour
{
	/// <summary>
	/// Reward videos are offered when the config names a daily rewarded video placement.
	/// </summary>
	public static bool VideosEnabled()
	{
		return !string.IsNullOrEmpty(GlobalVars.DailyRewardedVideoPlacement);
	}
}
