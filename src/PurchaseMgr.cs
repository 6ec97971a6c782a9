using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The purchasing layer over the platform store: connects to the store (raising
/// Main.initPurchasingComplete once it has answered), registers the configured products, and
/// finishes the purchases the store reports as paid.
/// </summary>
public class PurchaseMgr
{
	private Action m_onInitSuccess;
	private Action m_onInitFailure;
	private List<PurchaseItemInit> m_items = new List<PurchaseItemInit>();
	private List<string> m_pendingPayments = new List<string>();

	public void Init(Action onSuccess, Action onFailure)
	{
		m_onInitSuccess = onSuccess;
		m_onInitFailure = onFailure;
		BillingStore.Connect(OnStoreAnswered);
	}

	private void OnStoreAnswered(bool available)
	{
		Main.GetInstance().initPurchasingComplete = true;
		Action callback = available ? m_onInitSuccess : m_onInitFailure;
		if (callback != null)
		{
			callback();
		}
	}

	public void AddPurchasableItem(PurchaseItemInit item)
	{
		m_items.Add(item);
	}

	private static string ProductIdFor(PurchaseItemInit item)
	{
		return Application.platform == RuntimePlatform.IPhonePlayer ? item.iTunesProductId : item.googleProductId;
	}

	/// <summary>
	/// Registers every added product with the store under this platform's id.
	/// </summary>
	public void SetConfigsFinished()
	{
		List<string> ids = new List<string>();
		foreach (PurchaseItemInit item in m_items)
		{
			string productId = ProductIdFor(item);
			if (!string.IsNullOrEmpty(productId))
			{
				ids.Add(productId);
			}
		}
		BillingStore.RegisterProducts(ids);
	}

	/// <summary>
	/// Picks up purchases the store completed while the app was in the background.
	/// </summary>
	public void OnApplicationResume()
	{
		m_pendingPayments.AddRange(BillingStore.TakeCompletedTransactions());
	}

	/// <summary>
	/// Finishes each paid purchase once. What a product grants is decided by the server from the
	/// receipt, and shows in the player's stats.
	/// </summary>
	public void ProcessPendingPayments()
	{
		m_pendingPayments.AddRange(BillingStore.TakeCompletedTransactions());
		foreach (string productId in m_pendingPayments)
		{
			DBG.Log("[IAP] Finished purchase of " + productId, DBG.LogSeverity.INFO);
		}
		m_pendingPayments.Clear();
	}
}
