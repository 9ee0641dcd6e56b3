/*
 * Exercises coins, in-app purchases, leaderboards, sound, screenshot sharing, the ad timer,
 * analytics and placement callbacks, and the effect pool through the launched game. Results are
 * read from PlayerPrefs, widget labels and the captured log. Relaunch imitates quitting and
 * starting again: the host is reset, the car and track tables are emptied so they are read again,
 * and optionally every pref is deleted.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DocsPin;
using TapjoyUnity;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs J9–J16 of GAPS.md (coins, purchases, leaderboards, sound, share, ad timer, analytics and ad
/// callbacks, effect pool) through the scene as the example builds it, then the rules around them.
/// </summary>
public class ServiceTests : GameTest
{
	/// <summary>
	/// Reads the saved total directly, which can differ from the label while the label is still
	/// counting.
	/// </summary>
	private static int Coins { get { return PlayerPrefs.GetInt(StrDef.MY_COIN); } }
	private string CoinLabel { get { return Widget("Coin").GetComponent<UILabel>().text; } }
	private static AudioSource Source(string name) { return SoundManager.instance.transform.Find(name).GetComponent<AudioSource>(); }
	/// <summary>
	/// Counts literal occurrences; escaping keeps brackets in log prefixes from being read as regex
	/// syntax.
	/// </summary>
	private int Count(string part) { return Regex.Matches(Log, Regex.Escape(part)).Count; }

	// Quits (OnDestroy saves) and starts again on the saved data, or on none as on a new device.
	private void Relaunch(bool newDevice = false)
	{
		// Host.Reset runs before DeleteAll, so on a new device anything saved while quitting is
		// wiped as well.
		Host.Reset();
		if (newDevice) PlayerPrefs.DeleteAll();
		DB.kCarInfoList.Clear();
		DB.kTrackInfoList.Clear();
		Launch();
	}

	[Fact]
	public void J9_CoinsMoveLabelBadgeAndTapjoy()
	{
		Launch();
		Tapjoy.Balance = 0;
		Assert.False(Widget("NewCar").activeSelf);
		// 5000 coins reach prefs and the Tapjoy balance at once, while the label counts up: after
		// one frame it is between 1 and 4999, and after 0.5 s it shows 5000.
		Stage.SetAddMoney(5000);
		Assert.Equal(5000, Coins);
		Assert.Equal(5000, Tapjoy.Balance);
		Assert.True(Widget("NewCar").activeSelf); // the second car costs 5000
		Host.Frame();
		Assert.InRange(int.Parse(CoinLabel), 1, 4999); // still counting up
		Host.Run(0.5f);
		Assert.Equal("5000", CoinLabel);
		// Spending 2000 leaves 3000, below the 5000 price, so the new-car badge hides.
		Stage.SetAddMoney(-2000);
		Host.Run(0.6f);
		Assert.Equal(3000, Coins);
		Assert.Equal("3000", CoinLabel);
		Assert.Equal(3000, Tapjoy.Balance);
		Assert.False(Widget("NewCar").activeSelf);
		// Tapjoy's server holds more than the local coins: it is brought down to them.
		Tapjoy.Balance = 8000;
		// EarnCurrency brings the Tapjoy balance to the local coins here from 8000 down to 3000,
		// and in the next test from 200 up to 700; the local coins stay as they were.
		Tapjoy.EarnCurrency();
		Host.Frame();
		Assert.Equal(3000, Tapjoy.Balance);
		Assert.Equal(3000, Coins);
	}

	[Fact]
	public void CoinsStopAtZeroAndTapjoyIsRaisedToLocalCoins()
	{
		Launch();
		// 1000 minus 5000 stops at 0 rather than going negative.
		Stage.SetAddMoney(1000);
		Stage.SetAddMoney(-5000);
		Host.Run(0.6f);
		Assert.Equal(0, Coins);
		Assert.Equal("0", CoinLabel);
		Stage.SetAddMoney(700);
		Tapjoy.Balance = 200;
		Tapjoy.EarnCurrency();
		Host.Frame();
		Assert.Equal(700, Tapjoy.Balance);
		Assert.Equal(700, Coins);
	}

	// The billing stand-in and IAPManager keep their state across tests, so every purchase is here.
	[Fact]
	public void J10_PurchasesRefusedUnpaidThenCoinsAndNoAdsThenRestored()
	{
		Launch();
		AndroidInAppPurchaseManager store = SA_Singleton<AndroidInAppPurchaseManager>.Instance;
		Assert.Equal(new[] { StrDef.IAP_COIN, StrDef.IAP_NOAD }, store.inventory.products.Select(p => p.SKU));

		// An unpaid purchase fails and grants nothing; MarkPaid lets the next attempt succeed.
		IAPManager.instance.buyCoinBundle();
		Host.Run(0.1f);
		Assert.Contains("[AndroidMessage] Product Purchase Failed", Log);
		Assert.Equal(0, Coins);

		AndroidInAppPurchaseManager.MarkPaid(StrDef.IAP_COIN);
		IAPManager.instance.buyCoinBundle();
		Host.Run(0.1f);
		// The bundle grants 30000 coins and is consumed afterwards, while no-ads stays owned so
		// that a restore can find it.
		Assert.Equal(30000, Coins);
		Assert.False(store.inventory.IsProductPurchased(StrDef.IAP_COIN)); // consumed

		Assert.True(Widget("NoAdButton").activeSelf);
		AndroidInAppPurchaseManager.MarkPaid(StrDef.IAP_NOAD);
		IAPManager.instance.buyNoAD();
		Host.Run(0.1f);
		Assert.Equal(1, PlayerPrefs.GetInt(StrDef.SETTING_NO_AD));
		Assert.True(AdsManager.instance.mIsRemoveAD);
		Assert.False(Widget("NoAdButton").activeSelf);

		// A new device: nothing saved, but the store account owns no-ads.
		Relaunch(true);
		Assert.False(AdsManager.instance.mIsRemoveAD);
		// Restoring lists both products again, which raises the loaded-product count by 2, and
		// re-applies no-ads from the account.
		int listed = Count("Loaded product: ");
		IAPManager.instance.restorePurchase();
		Host.Run(0.1f);
		Assert.Equal(listed + 2, Count("Loaded product: "));
		Assert.True(AdsManager.instance.mIsRemoveAD);
		Assert.False(Widget("NoAdButton").activeSelf);
	}

	[Fact]
	public void J11_FinishUploadsLapTimeInMsAndStoresTheRank()
	{
		Launch();
		Assert.Equal(GPConnectionState.STATE_CONNECTED, GooglePlayConnection.state);
		DriveToFinish();
		// Rank keys are the rank prefix plus the track index, and best-time keys are the track's
		// prefab name plus the suffix.
		RunUntil(() => PlayerPrefs.HasKey(StrDef.TRACK_BEST_TIME_WORLD_RANK + 0), 5.0f);
		Assert.Equal(1, PlayerPrefs.GetInt(StrDef.TRACK_BEST_TIME_WORLD_RANK + 0));
		float best = PlayerPrefs.GetFloat(DB.kTrackInfoList[0].prefab + StrDef.TRACK_BEST_TIME);
		Assert.Contains("[GooglePlay] submit " + (long)(best * 1000) + " to board board_track_1", Log);
	}

	[Fact]
	public void RankMissingIsAskedAgainOnceAndFriendsRankRead()
	{
		Launch();
		DriveToFinish();
		GooglePlayManager games = SA_Singleton<GooglePlayManager>.Instance;
		RunUntil(() => games.GetLeaderBoard("board_track_1") != null, 5.0f);
		// With no player score on the board, the rank is asked again exactly once, the friend rank
		// logs -1 and no world rank is saved.
		games.GetLeaderBoard("board_track_1").kHasPlayerScore = false; // no rank for the player yet
		Host.Run(0.2f);
		Assert.Equal(1, Count("0 REGET RANK :board_track_1"));
		Assert.Contains("0 FRIEND RANK :-1", Log);
		Assert.False(PlayerPrefs.HasKey(StrDef.TRACK_BEST_TIME_WORLD_RANK + 0));

		// Two raced tracks without a rank: each reply reads back its own track.
		StoreGameAssistManager.instance.uploadLapTime(1, 9.0f);
		// The second track's rank is reset to 0 and both boards lose their scores before
		// loadLeaderBoards runs by reflection; once the scores return, each track must end with
		// rank 1 under its own key.
		RunUntil(() => PlayerPrefs.HasKey(StrDef.TRACK_BEST_TIME_WORLD_RANK + 1), 5.0f);
		PlayerPrefs.SetInt(StrDef.TRACK_BEST_TIME_WORLD_RANK + 1, 0);
		PlayerPrefs.SetFloat(DB.kTrackInfoList[1].prefab + StrDef.TRACK_BEST_TIME, 9.0f);
		games.GetLeaderBoard("board_track_2").kHasPlayerScore = false;
		typeof(StoreGameAssistManager).GetMethod("loadLeaderBoards", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(StoreGameAssistManager.instance, null);
		Host.Frame();
		games.GetLeaderBoard("board_track_1").kHasPlayerScore = games.GetLeaderBoard("board_track_2").kHasPlayerScore = true;
		Host.Run(0.2f);
		Assert.Equal(1, PlayerPrefs.GetInt(StrDef.TRACK_BEST_TIME_WORLD_RANK + 0));
		Assert.Equal(1, PlayerPrefs.GetInt(StrDef.TRACK_BEST_TIME_WORLD_RANK + 1));
	}

	// Without the GameData sheet the lap time goes to the board named after the track.
	[Fact]
	public void LapTimeGoesInWholeMsToTheTracksBoardOrItsName()
	{
		Launch();
		// 83.4567 × 1000 is 83456.7, which is truncated to 83456.
		StoreGameAssistManager.instance.uploadLapTime(1, 83.4567f);
		Assert.Contains("[GooglePlay] submit 83456 to board board_track_2", Log);
		string sheet = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "DocsPin", "GameData");
		// The sheet is moved away for one call and put back in finally so that later tests still
		// find it.
		System.IO.File.Move(sheet + ".txt", sheet + "_away");
		try { StoreGameAssistManager.instance.uploadLapTime(1, 12.0f); }
		finally { System.IO.File.Move(sheet + "_away", sheet + ".txt"); }
		Assert.Contains("[GooglePlay] submit 12000 to board named Canyon Pass", Log);
	}

	[Fact]
	public void LeaderboardConnectsAndShowsOnlyOnline()
	{
		// Offline at launch, no connection is asked and the board command only shows a network
		// notice; after the online command the same command opens the boards.
		Application.internetReachability = NetworkReachability.NotReachable;
		Launch();
		Assert.DoesNotContain("[GooglePlay] connect asked", Log);
		Program.Command("board");
		Assert.Contains("[AndroidMessage] NOTICE: Network not avaliable", Log);
		Assert.DoesNotContain("[GooglePlay] leaderboards (", Log);
		Program.Command("online");
		Program.Command("board");
		Assert.Contains("[GooglePlay] leaderboards (", Log);
	}

	[Fact]
	public void J12_SoundSettingsBgmPitchSkidAndPause()
	{
		Launch();
		AudioSource bgm = Source("BGM"), engine = Source("CarEngine"), skid = Source("SkidEffect");
		Assert.True(bgm.isPlaying && engine.isPlaying);
		Assert.Contains(bgm.clip, SoundManager.instance.kBGMSuffleList);

		Play();
		Host.Run(0.2f);
		// Engine pitch follows speed: it is below 1 just after starting and 2.3 once at top speed.
		Assert.True(SoundManager.instance.CarEnginePitch() < 1.0f);
		Host.Run(2.3f);
		Assert.Equal(2.3f, SoundManager.instance.CarEnginePitch(), 3); // at top speed
		Program.Command("left");
		Host.Run(0.5f);
		Assert.True(skid.isPlaying);
		Program.Command("release");
		Host.Run(0.5f);
		Assert.False(skid.isPlaying);

		// Pause stops engine and music by the next frame, and continue starts both again.
		Program.Command("pause");
		Host.Frame();
		Assert.False(engine.isPlaying || bgm.isPlaying);
		Program.Command("continue");
		Host.Frame();
		Assert.True(engine.isPlaying && bgm.isPlaying);

		// Music off is saved and survives a relaunch, while sound effects stay on.
		Program.Command("music off");
		Relaunch();
		Assert.Equal(0, PlayerPrefs.GetInt(StrDef.SETTING_MUSIC));
		Assert.False(SoundManager.instance.kIsMusic || Source("BGM").isPlaying);
		Assert.True(SoundManager.instance.kIsSound && Source("CarEngine").isPlaying);
	}

	[Fact]
	public void J13_ScreenshotSharedAtFrameEndWithTheSheetText()
	{
		Launch();
		// Sharing waits for the end of the frame, so nothing is logged until Host.Frame runs; the
		// shared text is the sheet's title and share contents joined by a colon.
		Stage.TakeScreenshot();
		Assert.DoesNotContain("[Share]", Log);
		Host.Frame();
		DocsData sheet = DocsRoot.findData("GameData");
		Assert.Contains("[Share] " + sheet.get<string>("SNS.TITLE", "content") + ": " + sheet.get<string>("SNS.SHARE", "content"), Log);
		Assert.Contains(" with a " + Screen.width + "x" + Screen.height + " image", Log);
	}

	[Fact]
	public void J14_AdTimerUnscaledSavedOnQuitResumedAndReset()
	{
		Launch();
		float start = Stage.kAdChargeTime;
		// A time scale of 0 does not stop the ad timer, so it counts unscaled time.
		Time.timeScale = 0.0f;
		Host.Run(1.0f);
		Assert.Equal(start + 1.0f, Stage.kAdChargeTime, 3);
		float quit = Stage.kAdChargeTime;
		Host.Reset();
		Assert.Equal(quit, PlayerPrefs.GetFloat(StrDef.MY_AD_TIME));

		// A saved time one second short of the charge time reaches the full charge once the
		// relaunch is done, which shows the ad button; ResetAdChargeTime zeroes the timer and
		// hides the button.
		PlayerPrefs.SetFloat(StrDef.MY_AD_TIME, UI2DManager.AD_CHARGE_TIME - 1.0f); // a longer session before
		Relaunch();
		Assert.True(Stage.kAdChargeTime >= UI2DManager.AD_CHARGE_TIME);
		Assert.True(Widget("AdButton").activeSelf);
		Stage.ResetAdChargeTime();
		Assert.Equal(0.0f, Stage.kAdChargeTime);
		Assert.False(Widget("AdButton").activeSelf);
	}

	[Fact]
	public void J15_EventsReachTapjoyAndPlacementRequestsComplete()
	{
		Launch();
		// Launch requests the App Launch placement, which reports that it has no content.
		Assert.Contains("C#: No content available for App Launch", Log);
		Program.Command("car 0");
		Assert.Contains("[Tapjoy] event SELECT/CAR = 0", Log);
		DriveOffRoad();
		RunUntil(() => !Stage.kIsPlay, 3.0f);
		Assert.Contains("[Tapjoy] event RACE/DROP = 0", Log);
		Program.Command("replay");
		Host.Run(1.1f);
		Assert.Contains("[Tapjoy] event REPLAY = 0", Log);
		Program.Command("stop");

		// A placement with an empty name fails for lack of a name. The two server requests reach
		// the purchase and reward handlers, and each completes its action request, for a count of
		// 2.
		TJPlacement.CreatePlacement("");
		TJPlacement.ServerRequest("Offer", "Coins", 0);
		TJPlacement.ServerRequest("Offer", "Coins", 100);
		Host.Frame();
		Assert.Contains("C#: Request for  has failed because: no placement name", Log);
		Assert.Contains("C#: HandleOnPurchaseRequest", Log);
		Assert.Contains("C#: HandleOnRewardRequest", Log);
		Assert.Equal(2, Count("[Tapjoy] action request completed"));
	}

	[Fact]
	public void J16_EffectPlaysThenIsPooledAfterItsDuration()
	{
		Launch();
		GameObject spark = new GameObject("Spark");
		ParticleSystem particles = spark.AddComponent<ParticleSystem>();
		// With a duration of 0.5 s, the effect is still active at 0.4 s and by 0.6 s is
		// deactivated and is the only object pooled under its name.
		particles.duration = 0.5f;
		ParticlePoolObject effect = spark.AddComponent<ParticlePoolObject>();
		Host.Frame();
		Assert.False(particles.playOnAwake || particles.isPlaying);
		effect.Play();
		Assert.True(particles.isPlaying);
		Host.Run(0.4f);
		Assert.True(spark.activeSelf);
		Host.Run(0.2f);
		Assert.False(spark.activeSelf);
		Assert.Same(spark, Assert.Single(ObjectPoolManager.instance.kPool["Spark"]));
	}
}
