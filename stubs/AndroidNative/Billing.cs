// Stand-in for the Android native plug-in's Google Play billing: an in-memory store where nothing is paid unless MarkPaid says so.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class GoogleProductTemplate
{
	public string SKU, title;
}

public class GooglePurchaseTemplate
{
	public string SKU, orderId, originalJson, signature;
}

public class BillingResult
{
	public int response;
	public string message;
	public GooglePurchaseTemplate purchase;
	public bool isSuccess { get { return response == AndroidInAppPurchaseManager.OK; } }
	public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null) { this.response = response; this.message = message; this.purchase = purchase; }
}

public class AndroidInventory
{
	public List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
	public List<GooglePurchaseTemplate> purchases = new List<GooglePurchaseTemplate>();
	public bool IsProductPurchased(string sku) { return GetPurchaseDetails(sku) != null; }
	public GooglePurchaseTemplate GetPurchaseDetails(string sku) { return purchases.Find(p => p.SKU == sku); }
}

// The store's data is static, like the account it stands for: it outlives the component (the caller registers products once per process).
public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	// Google Play billing response codes.
	public const int OK = 0, USER_CANCELED = 1, BILLING_UNAVAILABLE = 3, ITEM_UNAVAILABLE = 4, ITEM_ALREADY_OWNED = 7, ITEM_NOT_OWNED = 8;

	public static event Action<BillingResult> ActionBillingSetupFinished, ActionRetrieveProducsFinished, ActionProductPurchased, ActionProductConsumed;

	private static readonly List<string> sSkus = new List<string>();
	private static readonly HashSet<string> sPaid = new HashSet<string>();
	private static readonly AndroidInventory sInventory = new AndroidInventory();
	private static bool sSetUp;
	private static int sOrders;

	public AndroidInventory inventory { get { return sInventory; } }

	// Stand-in only: the player pays for the product, so the next purchase of it goes through.
	public static void MarkPaid(string sku)
	{
		sPaid.Add(sku);
		Debug.Log("[Billing] " + sku + " marked paid");
	}

	public void addProduct(string sku)
	{
		if (!sSkus.Contains(sku)) sSkus.Add(sku);
		Debug.Log("[Billing] product added: " + sku);
	}

	public void loadStore()
	{
		Debug.Log("[Billing] load store asked");
		// Setup always succeeds here, unlike Google Play billing, whose setup can fail, for
		// example when billing is unavailable on the device.
		Answer("setup", () => { sSetUp = true; return new BillingResult(OK, "Setup successful, " + sSkus.Count + " products"); }, () => ActionBillingSetupFinished);
	}

	public void retrieveProducDetails()
	{
		Debug.Log("[Billing] product details asked for " + sSkus.Count + " products");
		Answer("product details", () =>
		{
			if (!sSetUp) return new BillingResult(BILLING_UNAVAILABLE, "store not loaded");
			sInventory.products.Clear();
			foreach (string sku in sSkus)
				sInventory.products.Add(new GoogleProductTemplate { SKU = sku, title = sku.Substring(sku.LastIndexOf('.') + 1) });
			return new BillingResult(OK, sInventory.products.Count + " products, " + sInventory.purchases.Count + " owned");
		}, () => ActionRetrieveProducsFinished);
	}

	public void purchase(string sku)
	{
		Debug.Log("[Billing] purchase asked: " + sku);
		Answer("purchase " + sku, () =>
		{
			if (!sSetUp) return new BillingResult(BILLING_UNAVAILABLE, "store not loaded");
			if (!sSkus.Contains(sku)) return new BillingResult(ITEM_UNAVAILABLE, sku + " is not a product of this store");
			if (sInventory.IsProductPurchased(sku)) return new BillingResult(ITEM_ALREADY_OWNED, sku + " is already owned");
			if (!sPaid.Contains(sku)) return new BillingResult(USER_CANCELED, sku + " was not paid");
			string order = "GPA.0000-" + (++sOrders).ToString("0000");
			string json = "{\"orderId\":\"" + order + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0}";
			// The signature here is only a SHA-256 digest of the JSON. Google Play signs purchase
			// data with an RSA private key, and the app verifies it with the matching public key.
			string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
			GooglePurchaseTemplate bought = new GooglePurchaseTemplate { SKU = sku, orderId = order, originalJson = json, signature = signature };
			sInventory.purchases.Add(bought);
			return new BillingResult(OK, sku + " purchased, order " + order, bought);
		}, () => ActionProductPurchased);
	}

	public void consume(string sku)
	{
		Debug.Log("[Billing] consume asked: " + sku);
		Answer("consume " + sku, () =>
		{
			GooglePurchaseTemplate owned = sInventory.GetPurchaseDetails(sku);
			if (owned == null) return new BillingResult(ITEM_NOT_OWNED, sku + " is not owned");
			sInventory.purchases.Remove(owned);
			sPaid.Remove(sku);
			return new BillingResult(OK, sku + " consumed", owned);
		}, () => ActionProductConsumed);
	}

	// Works the result out on a later frame, logs it, and raises the event as it stands then.
	private static void Answer(string what, Func<BillingResult> work, Func<Action<BillingResult>> handlers)
	{
		Host.Later(() =>
		{
			BillingResult result = work();
			Debug.Log("[Billing] " + what + ": " + (result.isSuccess ? "success" : "failed") + " (" + result.response + ") " + result.message);
			Action<BillingResult> listeners = handlers();
			if (listeners != null) listeners(result);
		});
	}
}
