using UnityEngine;

public static class CrownDockHelper
{
	/// <summary>
	/// The dock's art follows its owner's age, capped at the highest level the dock has.
	/// </summary>
	public static int GetLevelForArt(EntityController crownDock)
	{
		return Mathf.Clamp(crownDock.pm.GetAge(), 1, Mathf.Max(1, crownDock.c.GetMaxLevel()));
	}
}
