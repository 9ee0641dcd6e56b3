// Stand-in for the Tapjoy plug-in: events and purchases are logged, the currency balance is kept here.
using System;
using UnityEngine;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		// Stand-in only: the virtual currency balance that the Tapjoy server would hold.
		public static int Balance;
		public static event Action<string, int> OnEarnedCurrency;

		public static void TrackEvent(string name, long value) { Debug.Log("[Tapjoy] event " + name + " = " + value); }
		public static void TrackEvent(string category, string name, long value) { Debug.Log("[Tapjoy] event " + category + "/" + name + " = " + value); }

		public static void TrackPurchaseInGooglePlayStore(string sku, string purchaseData, string signature, string campaignId)
		{
			Debug.Log("[Tapjoy] purchase tracked: " + sku + " " + purchaseData + " signed " + signature + (campaignId == null ? "" : " campaign " + campaignId));
		}

		public static void SetUserLevel(int level) { Debug.Log("[Tapjoy] user level " + level); }

		public static void AwardCurrency(int amount)
		{
			Balance += amount;
			Debug.Log("[Tapjoy] award " + amount + ", balance " + Balance);
		}

		public static void SpendCurrency(int amount)
		{
			Balance = Math.Max(0, Balance - amount);
			Debug.Log("[Tapjoy] spend " + amount + ", balance " + Balance);
		}

		// Stand-in only: the server reports earned currency; the balance is read when the event goes out.
		public static void EarnCurrency()
		{
			Debug.Log("[Tapjoy] earned currency asked");
			Host.Later(() =>
			{
				Debug.Log("[Tapjoy] earned currency: Coins " + Balance);
				if (OnEarnedCurrency != null) OnEarnedCurrency("Coins", Balance);
			});
		}
	}

	public class TJActionRequest
	{
		public void Completed() { Debug.Log("[Tapjoy] action request completed"); }
	}

	public class TJPlacement
	{
		public static event Action<TJPlacement> OnRequestSuccess, OnContentReady, OnContentShow, OnContentDismiss;
		public static event Action<TJPlacement, string> OnRequestFailure;
		public static event Action<TJPlacement, TJActionRequest, string> OnPurchaseRequest;
		public static event Action<TJPlacement, TJActionRequest, string, int> OnRewardRequest;

		private readonly string mName;
		private TJPlacement(string name) { mName = name; }

		public string GetName() { return mName; }
		// No ad server here, so no placement ever has content.
		public bool IsContentAvailable() { return false; }

		// Answers with the request outcome on a later frame: a named placement succeeds (without content), an unnamed one fails.
		public static TJPlacement CreatePlacement(string name)
		{
			TJPlacement placement = new TJPlacement(name);
			Debug.Log("[Tapjoy] placement \"" + name + "\" created");
			Host.Later(() =>
			{
				if (string.IsNullOrEmpty(name))
				{
					Debug.Log("[Tapjoy] placement request failed: no name");
					if (OnRequestFailure != null) OnRequestFailure(placement, "no placement name");
					return;
				}
				Debug.Log("[Tapjoy] placement \"" + name + "\" request succeeded, content available: " + placement.IsContentAvailable());
				if (OnRequestSuccess != null) OnRequestSuccess(placement);
			});
			return placement;
		}

		// Stand-in only: the Tapjoy server asks the app, on a later frame, to complete a purchase (quantity 0) or a reward.
		public static void ServerRequest(string name, string itemId, int quantity)
		{
			TJPlacement placement = new TJPlacement(name);
			Host.Later(() =>
			{
				Debug.Log("[Tapjoy] placement \"" + name + "\" requests " + (quantity == 0 ? "purchase of " + itemId : "reward " + itemId + " x" + quantity));
				if (quantity == 0 && OnPurchaseRequest != null) OnPurchaseRequest(placement, new TJActionRequest(), itemId);
				if (quantity != 0 && OnRewardRequest != null) OnRewardRequest(placement, new TJActionRequest(), itemId, quantity);
			});
		}
	}
}
