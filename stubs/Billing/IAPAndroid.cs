// Part of the stand-in of the game's billing layer (IAPManager.cs): the Google Play store. It takes no payment, so
// a purchase fails on a later frame with the store's "payment declined" error and nothing is owned; only while
// IAPManager.paidInTests is set (by tests) does a purchase go through, with a receipt, and a bought non-consumable
// stays owned for as long as this store runs.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class IAPAndroid : ManagedItem
{
	readonly HashSet<string> owned = new HashSet<string>();
	readonly NextFrameCallbacks pending = new NextFrameCallbacks();
	int orders;

	public IEnumerable<string> OwnedProducts()
	{
		return new List<string>(owned);
	}

	// Answers on a later frame: paid(receipt, unix time) or declined(error).
	public void Purchase(IAPProduct product, Action<byte[], int> paid, Action<string> declined)
	{
		pending.Add(() =>
		{
			if (!IAPManager.paidInTests)
			{
				Debug.Log("Google Play: payment declined for " + product.productId);
				declined("Payment declined");
				return;
			}
			int time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			string order = "GPA.0000-0000-0000-" + (++orders).ToString("00000");
			if (!product.consumable)
				owned.Add(product.productId);
			string receipt = "{\"orderId\":\"" + order + "\",\"productId\":\"" + product.productId + "\",\"purchaseTime\":" + time + "000,\"purchaseState\":0}";
			Debug.Log("Google Play: paid " + product.productId + ", order " + order);
			paid(Encoding.UTF8.GetBytes(receipt), time);
		});
	}

	void Update()
	{
		pending.RunDue();
	}
}
