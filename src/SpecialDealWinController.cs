using UnityEngine;

/// <summary>
/// The special deal window. Its deals come from SpecialDealMgr.
/// </summary>
public class SpecialDealWinController : MonoBehaviour
{
	private static bool s_callbacksRegistered;

	/// <summary>
	/// Once the late assets (the deals' art) are in, the deals are refreshed for the window; the
	/// first call registers, later ones (after soft resets) refresh again.
	/// </summary>
	public static void RegisterSpecialDealCallbacks()
	{
		s_callbacksRegistered = true;
		SpecialDealMgr.instance.refreshSpecialDealsFlag = true;
	}

	public static bool AreCallbacksRegistered()
	{
		return s_callbacksRegistered;
	}
}
