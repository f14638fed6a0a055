// Stands in for the Prime31 Google In-App Billing plug-in: GoogleIAB. There is no store here, so billing
// answers unpaid: a product query comes back with the products asked for, and a purchase always fails
// (purchaseFailedEvent). Only a test may turn purchases on (PurchasesSucceedForTest, off by default);
// then a purchase succeeds and the product stays owned until it is consumed. The answers arrive as the
// GoogleIABManager events on the frame loop, one frame later, as the plug-in's did.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIAB
{
	/// <summary>Test hook: when true, purchaseProduct succeeds instead of failing. Off by default.</summary>
	public static bool PurchasesSucceedForTest;

	// Products bought (through the test hook) and not yet consumed.
	static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

	public static void init(string publicKey)
	{
		Console.WriteLine("[GoogleIAB] init");
		EngineLoop.Post(() => GoogleIABManager.RaiseBillingSupported());
	}

	public static void queryInventory(string[] skus)
	{
		Console.WriteLine("[GoogleIAB] queryInventory " + string.Join(", ", skus));
		var purchases = new List<GooglePurchase>(owned.Values);
		var skuInfos = new List<GoogleSkuInfo>();
		foreach (var sku in skus) {
			skuInfos.Add(new GoogleSkuInfo(sku));
		}
		EngineLoop.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, skuInfos));
	}

	public static void purchaseProduct(string sku)
	{
		if (!PurchasesSucceedForTest) {
			Console.WriteLine("[GoogleIAB] purchaseProduct " + sku + ": not paid, there is no store");
			EngineLoop.Post(() => GoogleIABManager.RaisePurchaseFailed("3:Billing Unavailable"));
			return;
		}
		Console.WriteLine("[GoogleIAB] purchaseProduct " + sku + ": bought through the test hook");
		var purchase = new GooglePurchase(sku, "test." + Guid.NewGuid().ToString("N"));
		owned[sku] = purchase;
		EngineLoop.Post(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase;
		if (!owned.TryGetValue(sku, out purchase)) {
			Console.WriteLine("[GoogleIAB] consumeProduct " + sku + ": not owned");
			EngineLoop.Post(() => GoogleIABManager.RaiseConsumePurchaseFailed("8:Item not owned"));
			return;
		}
		Console.WriteLine("[GoogleIAB] consumeProduct " + sku);
		owned.Remove(sku);
		EngineLoop.Post(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
	}
}
