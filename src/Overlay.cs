using UnityEngine;

/// <summary>
/// The progress bar drawn over an entity: which bar shows, its icon, its fill and its text.
/// </summary>
public class Overlay : MonoBehaviour
{
	public bool progressBarActive;
	public TagEnum progressBarType;
	public string progressBarIcon;
	public string progressBarIconAtlas;
	public float progressBarValue;
	public string progressBarText;

	public void SetProgressBarActive(bool active, TagEnum barType)
	{
		progressBarActive = active;
		progressBarType = barType;
	}

	public void SetProgressBarIcon(string spriteName, string atlasName)
	{
		progressBarIcon = spriteName;
		progressBarIconAtlas = atlasName;
	}

	public void UpdateProgressBarSlider(float value)
	{
		progressBarValue = Mathf.Clamp01(value);
	}

	public void UpdateProgressBarText(string text)
	{
		progressBarText = text;
	}
}
