/// <summary>
/// The special deals' refresh flag, raised after battles and purchases. The deals themselves are
/// applied by Main.EnsurePurchases from the config and the player's stats.
/// </summary>
public class SpecialDealMgr
{
	private static SpecialDealMgr m_instance;

	public bool refreshSpecialDealsFlag;

	public static SpecialDealMgr instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new SpecialDealMgr();
			}
			return m_instance;
		}
	}

	public void FixedUpdate()
	{
	}

	public void ClearPendingPurchaseObjects()
	{
	}

	public void ResetDeal()
	{
		refreshSpecialDealsFlag = false;
	}
}
