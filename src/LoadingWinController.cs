using UnityEngine;

/// <summary>
/// The loading screen: WinMgr's loading bar progress, the bundle download bar and a tip. Its
/// children HiddenPanel (the plain loading cover) and ProgPanel (the bars) are looked up by name.
/// </summary>
public class LoadingWinController : MonoBehaviour
{
	public UILabel tipLabel;
	public UISlider progressBar;
	public UISlider secondaryBar;

	public void SetTooltip(string tip)
	{
		if (tipLabel != null)
		{
			tipLabel.text = tip;
		}
	}

	public void SetProgress(float progress)
	{
		if (progressBar != null)
		{
			progressBar.value = progress;
		}
	}

	/// <summary>
	/// The download bar shows while a download runs and goes away when it is complete (1).
	/// </summary>
	public void SetSecondaryProgress(float progress)
	{
		if (secondaryBar != null)
		{
			secondaryBar.value = progress;
			secondaryBar.gameObject.SetActive(progress < 1f);
		}
	}
}
