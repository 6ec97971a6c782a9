using UnityEngine;

/// <summary>
/// The pick attached to an entity: its icon and whether its background shows the action as
/// possible.
/// </summary>
public class GuitarPickController : MonoBehaviour
{
	public GuitarPick.Icon icon;
	public bool backgroundEnabled = true;

	public void ShowEnabledBackground()
	{
		backgroundEnabled = true;
	}

	public void ShowDisabledBackground()
	{
		backgroundEnabled = false;
	}
}
