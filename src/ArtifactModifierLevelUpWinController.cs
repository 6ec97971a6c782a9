using UnityEngine;

/// <summary>
/// The window celebrating an artifact modifier's level-up. A soft reset closes the one open.
/// </summary>
public class ArtifactModifierLevelUpWinController : MonoBehaviour
{
	private static ArtifactModifierLevelUpWinController s_instance;

	private void Awake()
	{
		s_instance = this;
	}

	public static void OnSoftReset()
	{
		if (s_instance != null)
		{
			s_instance.gameObject.SetActive(false);
		}
	}
}
