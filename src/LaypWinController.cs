using UnityEngine;

/// <summary>
/// The progress panel beside the goals: how many achievements are completed of those available.
/// </summary>
public class LaypWinController : MonoBehaviour
{
	public UILabel progressLabel;

	public void UpdateUI()
	{
		if (AchievementMgr.instance == null)
		{
			return;
		}
		progressLabel.text = AchievementMgr.instance.GetNumCompleted() + "/" + AchievementMgr.instance.GetTotalAvailable();
	}
}
