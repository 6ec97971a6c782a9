// Stand-in for the platform billing store (Google Play / App Store billing) behind the game's
// PurchaseMgr. It answers as an available store where nothing has been paid: products are only
// registered, and a purchase is completed only by a direct CompletePurchase call (a test's).
using System;
using System.Collections.Generic;

public static class BillingStore
{
	private static HashSet<string> m_products = new HashSet<string>();
	private static List<string> m_completed = new List<string>();

	public static void Connect(Action<bool> answer)
	{
		answer(true);
	}

	public static void RegisterProducts(IEnumerable<string> productIds)
	{
		m_products.UnionWith(productIds);
	}

	public static bool IsRegistered(string productId)
	{
		return m_products.Contains(productId);
	}

	/// <summary>
	/// Marks a registered product as paid; false for an unknown product.
	/// </summary>
	public static bool CompletePurchase(string productId)
	{
		if (!m_products.Contains(productId))
		{
			return false;
		}
		m_completed.Add(productId);
		return true;
	}

	public static List<string> TakeCompletedTransactions()
	{
		List<string> completed = new List<string>(m_completed);
		m_completed.Clear();
		return completed;
	}
}
