using System.Collections.Generic;

/// <summary>
/// Which special deals the player can still buy (those whose kill stat is not set), refreshed on
/// the fixed update after refreshSpecialDealsFlag is raised, and the deal purchases waiting to be
/// granted.
/// </summary>
public class SpecialDealMgr
{
	private static SpecialDealMgr m_instance;

	public bool refreshSpecialDealsFlag;

	private List<SpecialDealConfig> m_availableDeals = new List<SpecialDealConfig>();
	private List<string> m_pendingPurchaseObjects = new List<string>();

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
		if (!refreshSpecialDealsFlag || Main.gameConfig == null || Main.GetInstance().pm == null)
		{
			return;
		}
		refreshSpecialDealsFlag = false;
		m_availableDeals.Clear();
		foreach (SpecialDealConfig deal in Main.gameConfig.specialDeals)
		{
			if (Main.GetInstance().pm.GetTotalStat(deal.killStat) < 1)
			{
				m_availableDeals.Add(deal);
			}
		}
	}

	/// <summary>
	/// A paid product waiting until EnsurePurchases has granted what the stats say was bought.
	/// </summary>
	public void AddPendingPurchaseObject(string productId)
	{
		m_pendingPurchaseObjects.Add(productId);
	}

	/// <summary>
	/// The paid purchases are done with once EnsurePurchases has run.
	/// </summary>
	public void ClearPendingPurchaseObjects()
	{
		m_pendingPurchaseObjects.Clear();
	}

	public void ResetDeal()
	{
		m_availableDeals.Clear();
		m_pendingPurchaseObjects.Clear();
		refreshSpecialDealsFlag = false;
	}
}
