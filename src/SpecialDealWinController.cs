using UnityEngine;

/// <summary>
/// The special deal window. Its deals come from SpecialDealMgr.
/// </summary>
public class SpecialDealWinController : MonoBehaviour
{
	/// <summary>
	/// Once the late assets (the deals' art) are in, the deals are refreshed for the window; each
	/// call (again after soft resets) refreshes them.
	/// </summary>
	public static void RegisterSpecialDealCallbacks()
	{
		SpecialDealMgr.instance.refreshSpecialDealsFlag = true;
	}
}
