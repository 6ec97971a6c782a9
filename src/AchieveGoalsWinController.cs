using UnityEngine;

/// <summary>
/// The goals window; its quest page is the achievement list.
/// </summary>
public class AchieveGoalsWinController : MonoBehaviour
{
	public AchievementWinController questWin;
}
