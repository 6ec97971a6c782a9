using UnityEngine;

/// <summary>
/// The loading screen's tips: the texts loading_tip_1, loading_tip_2, … of the localisation
/// table, up to the first missing number.
/// </summary>
public class FlavorTextMgr
{
	public const string TIP_PREFIX = "loading_tip_";

	public string GetRandomTip()
	{
		int count = 0;
		while (LocMgr.instance.Has(TIP_PREFIX + (count + 1)))
		{
			count++;
		}
		if (count == 0)
		{
			return string.Empty;
		}
		return LocMgr.instance.Get(TIP_PREFIX + Random.Range(1, count + 1));
	}
}
