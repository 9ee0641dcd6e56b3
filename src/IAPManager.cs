/*
 * Registers two Android billing products, subscribes static handlers to the purchase, consume and
 * setup events, and opens the store once per process. Store setup runs as a chain: loadStore leads
 * to OnBillingConnected, which requests product details, and that leads to
 * OnRetriveProductsFinised and then UpdateStoreData, which turns ads off again if the no-ad
 * product is already owned. A coin bundle purchase is consumed right away, and coins are granted
 * only in the consume callback. The no-ad product is applied as soon as it is purchased. The
 * public buy and restore methods are the entry points for UI.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class IAPManager : MonoBehaviour
{
	public static IAPManager instance = null;

	void Awake()
	{
		instance = this;
	}

	// Use this for initialization
	void Start () 
	{
		if (!IsInitialized)
		{
			SA_Singleton<AndroidInAppPurchaseManager>.Instance.addProduct ("com.cyrorix.coinbundle");
			SA_Singleton<AndroidInAppPurchaseManager>.Instance.addProduct ("com.cyrorix.noad");
			
			AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
			AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
			
			AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
			SA_Singleton<AndroidInAppPurchaseManager>.Instance.loadStore();
			
			// The flag is static, so a later instance of this component does not add the products
			// again or attach the static event handlers a second time, which would run each
			// callback twice.
			IsInitialized = true;
		}
	}


	
	private static string currentPurchaseTransationIdentifier = string.Empty;
	private static string currentPurchaseReceipt = string.Empty;

	
	private static bool IsInitialized = false;
	
	private static void OnProductPurchased (BillingResult result) 
	{
		if (result.isSuccess) 
		{
			string productIdentifier = result.purchase.SKU;
			switch (productIdentifier)
			{
			case "com.cyrorix.coinbundle":
				// The bundle is consumed here rather than granted, so the coins are awarded in
				// OnProductConsumed only after consumption succeeds.
				SA_Singleton<AndroidInAppPurchaseManager>.Instance.consume ("com.cyrorix.coinbundle");
				break;
			case "com.cyrorix.noad":
				SetNoADS ();
                GoogleAnalyticsManager.instance.IAPSuccess(result.purchase.orderId, "com.cyrorix.noad");
                break;
			default:
				// A successful purchase of an SKU not listed above is reported to the user with
				// the same message as a failure.
				AndroidMessage.Create ("Product Purchase Failed", result.response.ToString () + " " + result.message);
				break;
			}

			SA_Singleton<AndroidInAppPurchaseManager>.Instance.inventory.GetPurchaseDetails(result.purchase.SKU);

			// This runs after every successful purchase, including one with an unlisted SKU.
			TapjoyUnity.Tapjoy.TrackPurchaseInGooglePlayStore(result.purchase.SKU, result.purchase.originalJson, result.purchase.signature, null);
		} 
		else 
		{
			AndroidMessage.Create ("Product Purchase Failed", result.response.ToString () + " " + result.message);
		}
		Debug.Log("Purchased Responce: " + result.response.ToString () + " " + result.message);
	}

	private static void OnProductConsumed (BillingResult result) 
	{
		string productIdentifier;
		
		if (result.isSuccess) 
		{
			productIdentifier = result.purchase.SKU;
			if (productIdentifier == "com.cyrorix.coinbundle")
			{
				// Each consumed coin bundle adds 30000 to the player's money.
				StagePlayManager.Instance.SetAddMoney(30000);

                GoogleAnalyticsManager.instance.IAPSuccess(result.purchase.orderId, "com.cyrorix.coinbundle");
            }
			else 
			{
				AndroidMessage.Create ("Product Cousume Failed : no SKU ", result.purchase.SKU);
			}
		} 
		else 
		{
			AndroidMessage.Create ("Product Cousume Failed", result.response.ToString () + " " + result.message);
		}
		
		Debug.Log("Cousume Responce: " + result.response.ToString () + " " + result.message);
	}

	private static void OnBillingConnected(BillingResult result) 
	{
		// The handler detaches itself, so it runs only for the first setup result.
		AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
		if(result.isSuccess) 
		{
			//Store connection is Successful. Next we loading product and customer purchasing details
			SA_Singleton<AndroidInAppPurchaseManager>.Instance.retrieveProducDetails();
			// The handler removes itself when it runs, so each request gets one callback.
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;
		}
		
		Debug.Log("Connection Responce: " + result.response.ToString () + " " + result.message);
	}

	private static void OnRetriveProductsFinised(BillingResult result)
	{
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;

		if (result.isSuccess)
		{
			UpdateStoreData();
		}
	}

	private static void UpdateStoreData()
	{
		foreach (GoogleProductTemplate p in SA_Singleton<AndroidInAppPurchaseManager>.Instance.inventory.products)
		{
			Debug.Log("Loaded product: " + p.title);
			
		}

		// On startup and on restore, ownership in the loaded inventory brings back the no-ad state
		// without a new purchase.
		if (SA_Singleton<AndroidInAppPurchaseManager>.Instance.inventory.IsProductPurchased("com.cyrorix.noad"))
		{
			SetNoADS();
		}
	}

	private static void SetNoADS()
	{
		// The stored flag is set to 1, which persists the ad removal across sessions.
		ObscuredPrefs.SetInt("NoAd", 1);
		Debug.Log("set no ad" + currentPurchaseReceipt);

		AdsManager.instance.mIsRemoveAD = true;
		UI2DManager.Instance.NoAdUpdate();
	}

	public void buyCoinBundle()
	{
		SA_Singleton<AndroidInAppPurchaseManager>.instance.purchase("com.cyrorix.coinbundle");
	}

	public void buyNoAD()
	{
		SA_Singleton<AndroidInAppPurchaseManager>.instance.purchase("com.cyrorix.noad");
	}

	public void restorePurchase()
	{
		// A restore takes the same product-details path as startup.
		SA_Singleton<AndroidInAppPurchaseManager>.Instance.retrieveProducDetails();
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;
	}
}
