/*
 * Reports game events to Tapjoy and starts Unity Analytics, and other code reaches it through a
 * static instance set when the component wakes. While enabled, it subscribes its placement and
 * action handlers to Tapjoy's static events, and it removes them when disabled. Race stores the
 * current track label and car, and Replay stores only the track. RaceEnd sends a RACE event only
 * when both values are non-empty and then clears them, so a race start must be recorded before its
 * end. Placement handlers only log, and purchase and reward requests are completed at once.
 */
using UnityEngine;

public class GoogleAnalyticsManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the most recently woken component is the one other code reaches.
	/// </summary>
	public static GoogleAnalyticsManager instance = null;

    /// <summary>
    /// Both values start null and become empty after RaceEnd, and RaceEnd treats either state as no
    /// race in progress.
    /// </summary>
    string mCurrentRacingTrack = null;
    string mCurrentRacingCar = null;

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        UnityEngine.Cloud.Analytics.UnityAnalytics.StartSDK("YOUR_UNITY_ANALYTICS_PROJECT_ID");
    }

	/// <summary>
	/// OnDisable removes exactly this set of handlers, so a disabled component gets no Tapjoy
	/// callbacks and enabling it again subscribes each handler only once.
	/// </summary>
	void OnEnable() 
	{
        // Add Tapjoy Placement delegates
        TapjoyUnity.TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
        TapjoyUnity.TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
        TapjoyUnity.TJPlacement.OnContentReady += HandlePlacementContentReady;
        TapjoyUnity.TJPlacement.OnContentShow += HandlePlacementContentShow;
        TapjoyUnity.TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;

        // Add Tapjoy Event delegates
        TapjoyUnity.TJPlacement.OnPurchaseRequest += HandleOnPurchaseRequest;
        TapjoyUnity.TJPlacement.OnRewardRequest += HandleOnRewardRequest;
    }
    
    void OnDisable() 
	{
        // Remove Tapjoy Placement delegates
        TapjoyUnity.TJPlacement.OnRequestSuccess -= HandlePlacementRequestSuccess;
        TapjoyUnity.TJPlacement.OnRequestFailure -= HandlePlacementRequestFailure;
        TapjoyUnity.TJPlacement.OnContentReady -= HandlePlacementContentReady;
        TapjoyUnity.TJPlacement.OnContentShow -= HandlePlacementContentShow;
        TapjoyUnity.TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;

        // Remove Tapjoy Event delegates
        TapjoyUnity.TJPlacement.OnPurchaseRequest -= HandleOnPurchaseRequest;
        TapjoyUnity.TJPlacement.OnRewardRequest -= HandleOnRewardRequest;
	}

	void OnDestroy () {
    }

    public void Select(string type, int index)
    {
        TapjoyUnity.Tapjoy.TrackEvent("SELECT", type, index);
    }

    public void Buying(string type)
    {
    }

    public void BuyFailed(string type)
    {
    }

    public void IAPSuccess(string transationIdentifier, string productIdentifier)
    {
    }

	public void BuyCar(int carIndex)
	{
    }

	public void GetCoinAD(int value)
	{
	}

    public void GetCoinPlay(int value)
    {
    }

	public void Race(int track, string status, int selectedcar)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		// The track is zero-padded to two digits: track 3 gives "TRACK_03" and track 12 gives
		// "TRACK_12".
		sb.AppendFormat("TRACK_{0:00}", track);
		mCurrentRacingTrack = sb.ToString();

		// The car index is stored as text, and RaceEnd only checks that it is non-empty.
		mCurrentRacingCar =  selectedcar.ToString();
    }

	public void Replay(int track)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.AppendFormat("TRACK_{0:00}", track);
        mCurrentRacingTrack = sb.ToString();

        // Replay sets only the track, and RaceEnd clears the car, so a RaceEnd after Replay with
        // no new Race call sends no RACE event.
        TapjoyUnity.Tapjoy.TrackEvent("REPLAY", track);
    }

    public void RaceEnd(string status, int track)
    {
        // The event uses the status and track passed in, not the stored label; the stored values
        // only decide whether it is sent.
        if (!string.IsNullOrEmpty(mCurrentRacingTrack) && !string.IsNullOrEmpty(mCurrentRacingCar))
        {
            TapjoyUnity.Tapjoy.TrackEvent("RACE", status, track);
         }

        // Cleared even when nothing was sent, so each Race call yields at most one RACE event.
        mCurrentRacingCar = string.Empty;
        mCurrentRacingTrack = string.Empty;
    }

    public void Screen(string position)
    {
    }

    public void SetUserID(string id)
    {
    }

	#region AdDelegates
	public void HandlePlacementRequestSuccess (TapjoyUnity.TJPlacement placement)
	{
		// Logs whether the requested placement has content to show.
		if (placement.IsContentAvailable ()) 
		{
			Debug.Log ("C#: Content available for " + placement.GetName ());
		} 
		else 
		{
			Debug.Log ("C#: No content available for " + placement.GetName ());
		}
	}
	
	public void HandlePlacementRequestFailure (TapjoyUnity.TJPlacement placement, string error)
	{
		Debug.Log ("C#: HandlePlacementRequestFailure");

		Debug.Log ("C#: Request for " + placement.GetName () + " has failed because: " + error);
	}
	
	public void HandlePlacementContentReady (TapjoyUnity.TJPlacement placement)
	{
		Debug.Log ("C#: HandlePlacementContentReady");

		if (!placement.IsContentAvailable ()) 
		{
			Debug.Log ("C#: no content");
		}
	}
	
	public void HandlePlacementContentShow (TapjoyUnity.TJPlacement placement)
	{
		// The placement is about to be presented
		Debug.Log ("C#: HandlePlacementContentShow");
	}
	
	public void HandlePlacementContentDismiss (TapjoyUnity.TJPlacement placement)
	{
		// Content is being dismissed
		Debug.Log ("C#: HandlePlacementContentDismiss");
	}

	#endregion

	#region EventListeners

	private void HandleOnPurchaseRequest (TapjoyUnity.TJPlacement placement, TapjoyUnity.TJActionRequest request, string productId)
	{
		// Call completed to allow the purchase to continue
		Debug.Log ("C#: HandleOnPurchaseRequest");
		// Completing the request lets the purchase go on; the product id is only received here.
		request.Completed ();
	}
	
	private void HandleOnRewardRequest (TapjoyUnity.TJPlacement placement, TapjoyUnity.TJActionRequest request, string itemId, int quantity)
	{
		// Call completed to allow the reward to be given
		Debug.Log ("C#: HandleOnRewardRequest");
		// The reward is acknowledged; itemId and quantity are not applied to game state in this
		// handler.
		request.Completed ();
	}

	#endregion
}
