// Stands in for the game's billing layer, which is missing from the first commit: the in-app purchase manager over
// the store (IAPAndroid.cs, Google Play). It keeps the catalogue of bundles, shows their prices, and hands
// purchases to the store. The store stand-in takes no payment: every purchase fails (not "Cancelled"), nothing is
// owned and a restore finds nothing. Only tests may set paidInTests to have purchases go through.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[Serializable]
public class IAPProduct
{
	public string name = string.Empty;
	public string productId = string.Empty;
	public bool consumable = true;
	public double price;
	public string currency = "USD";
}

public class IAPManager : Manager<IAPAndroid>
{
	// Set only by tests: the store then takes the payment.
	public static bool paidInTests;

	// The registered items; the start may set them, otherwise the game's bundles.
	public List<IAPProduct> m_products;

	bool m_checked;
	readonly HashSet<string> m_owned = new HashSet<string>();

	public static new IAPManager Instance
	{
		get { return instance as IAPManager; }
	}

	public override void Init()
	{
		if (m_isInit)
			return;
		if (m_products == null || m_products.Count == 0)
			m_products = DefaultProducts();
		if (Store() == null)
		{
			IAPAndroid store = gameObject.AddComponent<IAPAndroid>();
			m_items.Add(store);
			store.Init();
		}
		base.Init();
		Log("IAPManager ready, " + m_products.Count + " items on the store");
	}

	static List<IAPProduct> DefaultProducts()
	{
		var list = new List<IAPProduct>();
		string[] names = { "Bite", "Bunch", "Bundle", "Bowl", "Bag", "Basket", "Box", "Barrel", "Sidekick Spike", "Dr. Woodstock" };
		double[] prices = { 0.99, 1.99, 3.99, 8.99, 12.99, 19.99, 39.99, 89.99, 2.99, 1.99 };
		for (int i = 0; i < names.Length; i++)
		{
			var p = new IAPProduct();
			p.name = names[i];
			p.productId = "com.example.game." + names[i].ToLowerInvariant().Replace(".", "").Replace(' ', '_');
			p.consumable = i < 8;
			p.price = prices[i];
			list.Add(p);
		}
		return list;
	}

	IAPAndroid Store()
	{
		foreach (IAPAndroid store in m_items)
			if (store != null)
				return store;
		return GetComponentInChildren<IAPAndroid>();
	}

	IAPProduct Find(string bundleName)
	{
		if (m_products != null)
			foreach (IAPProduct p in m_products)
				if (p.name == bundleName)
					return p;
		return null;
	}

	// Asks the store again (or the first time) which registered items the player owns.
	public void CheckRegisteredItems(bool force)
	{
		if (m_checked && !force)
			return;
		IAPAndroid store = Store();
		if (store == null)
			return;
		m_checked = true;
		m_owned.Clear();
		foreach (string productId in store.OwnedProducts())
			m_owned.Add(productId);
		Log("CheckRegisteredItems: " + m_owned.Count + " owned");
	}

	public string GetBundlePrice(string bundleName)
	{
		IAPProduct p = Find(bundleName);
		if (p == null)
			return string.Empty;
		return (p.currency == "USD" ? "$" : p.currency + " ") + p.price.ToString("0.00", CultureInfo.InvariantCulture);
	}

	public void PurchaseItem(string bundleName, Action<string, PurchaseEvent> success, Action<string> failure)
	{
		IAPProduct p = Find(bundleName);
		IAPAndroid store = Store();
		if (p == null || store == null)
		{
			string error = p == null ? "Unknown item " + bundleName : "No store";
			Log("PurchaseItem " + bundleName + " failed: " + error);
			if (failure != null)
				failure(error);
			return;
		}
		Log("PurchaseItem " + bundleName + " (" + p.productId + ")");
		store.Purchase(p, (receipt, time) =>
		{
			if (!p.consumable)
				m_owned.Add(p.productId);
			var pEvent = new PurchaseEvent();
			pEvent.bundleId = p.name;
			pEvent.productId = m_products.IndexOf(p);
			pEvent.iapPrice = p.price;
			pEvent.iapCurrency = p.currency;
			pEvent.transactionReceiptBytes = receipt;
			pEvent.receiptBytesLength = receipt.Length;
			pEvent.transactionTime = time;
			Log("Purchased " + bundleName);
			if (success != null)
				success(bundleName, pEvent);
		}, error =>
		{
			Log("PurchaseItem " + bundleName + " failed: " + error);
			if (failure != null)
				failure(error);
		});
	}

	public bool HasPurchasedItem(string bundleName)
	{
		CheckRegisteredItems(false);
		IAPProduct p = Find(bundleName);
		return p != null && !p.consumable && m_owned.Contains(p.productId);
	}
}
