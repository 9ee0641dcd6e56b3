using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The 2D interface. Its widgets are children found by name:
///   Loading (GameObject)         loading cover, shown until the car and track are built
///   Coin (UILabel)               coin balance, counted to a new balance
///   NewCar (GameObject)          badge: a locked car is affordable
///   NewTrack (GameObject)        badge: a track was just opened
///   AdButton (GameObject)        shown once the ad timer is charged, unless ads are removed
///   NoAdButton (GameObject)      no-ads purchase, hidden once bought
///   QuitPannel (GameObject)      quit panel, toggled by the back key
///   Notice (UILabel)             short message, hidden after NOTICE_TIME
///   Record (GameObject)          replay overlay
///   RecordButton (GameObject)    stop-replay button
///   Result (GameObject)          result panel, with
///     Result/Time (UILabel)      lap time, or FALL
///     Result/Best (UILabel)      the track's best time, or -
/// </summary>
public class UI2DManager : MonoBehaviour {

	public const float MONEY_TWEEN_TIME = 0.5f;
	public const float NOTICE_TIME = 2.0f;
	public const float AD_CHARGE_TIME = 300.0f;

	public static UI2DManager Instance;

	private GameObject mLoading, mNewCar, mNewTrack, mAdButton, mNoAdButton, mQuitPannel, mRecord, mRecordButton, mResult;
	private UILabel mCoin, mNotice, mResultTime, mResultBest;

	private float mCoinFrom, mCoinTo, mCoinShown;
	private float mCoinTweenTime = MONEY_TWEEN_TIME;
	private float mNoticeTime = 0.0f;
	private bool mIsNewCarChecked = false;

	void Awake () {
		Instance = this;

		mLoading = Widget("Loading");
		mNewCar = Widget("NewCar");
		mNewTrack = Widget("NewTrack");
		mAdButton = Widget("AdButton");
		mNoAdButton = Widget("NoAdButton");
		mQuitPannel = Widget("QuitPannel");
		mRecord = Widget("Record");
		mRecordButton = Widget("RecordButton");
		mResult = Widget("Result");
		mCoin = Widget("Coin").GetComponent<UILabel>();
		mNotice = Widget("Notice").GetComponent<UILabel>();
		mResultTime = Widget("Result/Time").GetComponent<UILabel>();
		mResultBest = Widget("Result/Best").GetComponent<UILabel>();

		GameObject[] hidden = { mNewCar, mNewTrack, mAdButton, mQuitPannel, mRecord, mRecordButton, mResult, mNotice.gameObject };
		foreach (GameObject widget in hidden) {
			widget.SetActive(false);
		}
		mLoading.SetActive(true);

		mCoinShown = mCoinTo = ObscuredPrefs.GetInt(StrDef.MY_COIN);
		mCoin.text = ((int)mCoinTo).ToString();
		NoAdUpdate();
	}

	private GameObject Widget (string _name) {
		return transform.Find(_name).gameObject;
	}

	void Update () {
		// The first Update comes after every Start, once the first car is unlocked.
		if (!mIsNewCarChecked) {
			mIsNewCarChecked = true;
			NewCarOpenCheck();
		}

		if (mCoinTweenTime < MONEY_TWEEN_TIME) {
			mCoinTweenTime += Time.unscaledDeltaTime;
			mCoinShown = Mathf.Lerp(mCoinFrom, mCoinTo, mCoinTweenTime / MONEY_TWEEN_TIME);
			mCoin.text = ((int)mCoinShown).ToString();
		}

		if (mNoticeTime > 0.0f) {
			mNoticeTime -= Time.unscaledDeltaTime;
			if (mNoticeTime <= 0.0f) {
				mNotice.gameObject.SetActive(false);
			}
		}

		StagePlayManager stage = StagePlayManager.Instance;
		if (stage == null) {
			return;
		}
		if (stage.kIsPlay) {
			mResult.SetActive(false);
		}
		if (!mAdButton.activeSelf && stage.kAdChargeTime >= AD_CHARGE_TIME && ObscuredPrefs.GetInt(StrDef.SETTING_NO_AD) != 1) {
			mAdButton.SetActive(true);
		}
	}

	public void Loading (bool _on) {
		mLoading.SetActive(_on);
	}

	/// <summary>
	/// Called before the change is saved: the label counts from what it shows to the saved
	/// balance plus _add, never below 0.
	/// </summary>
	public void AddMoneyTween (int _add) {
		mCoinFrom = mCoinShown;
		mCoinTo = Mathf.Max(0, ObscuredPrefs.GetInt(StrDef.MY_COIN) + _add);
		mCoinTweenTime = 0.0f;
	}

	public void NewCarOpenCheck () {
		int coin = ObscuredPrefs.GetInt(StrDef.MY_COIN);
		bool isNewCar = false;
		foreach (DB.CarInfo info in DB.kCarInfoList) {
			if (ObscuredPrefs.GetInt(info.prefab) == 0 && info.price <= coin) {
				isNewCar = true;
			}
		}
		mNewCar.SetActive(isNewCar);
	}

	public void HideAdButton () {
		mAdButton.SetActive(false);
	}

	public void NoAdUpdate () {
		if (ObscuredPrefs.GetInt(StrDef.SETTING_NO_AD) == 1) {
			mNoAdButton.SetActive(false);
			mAdButton.SetActive(false);
		}
	}

	public void QuitPannel () {
		mQuitPannel.SetActive(!mQuitPannel.activeSelf);
	}

	public void RecordStart () {
		mResult.SetActive(false);
		mRecord.SetActive(true);
	}

	public void RecordButtonOn (bool _on) {
		mRecordButton.SetActive(_on);
	}

	public void PlayEnd () {
		StagePlayManager stage = StagePlayManager.Instance;
		mRecord.SetActive(false);
		mRecordButton.SetActive(false);
		mResult.SetActive(true);

		bool isFinish = stage.kIsFinishResult && !float.IsInfinity(stage.kTimeLab);
		mResultTime.text = isFinish ? TimeText(stage.kTimeLab) : "FALL";

		// A best time of 0 means none is saved yet.
		string key = DB.kTrackInfoList[stage.kSelectTrack].prefab + StrDef.TRACK_BEST_TIME;
		float best = ObscuredPrefs.GetFloat(key);
		if (isFinish && (best == 0.0f || stage.kTimeLab < best)) {
			best = stage.kTimeLab;
			ObscuredPrefs.SetFloat(key, best);
			StoreGameAssistManager.instance.uploadLapTime(stage.kSelectTrack, best);
		}
		mResultBest.text = best == 0.0f ? "-" : TimeText(best);
	}

	public void NoticMesssage (string _message) {
		mNotice.text = _message;
		mNotice.gameObject.SetActive(true);
		mNoticeTime = NOTICE_TIME;
	}

	public void NewTrack (bool _on) {
		mNewTrack.SetActive(_on);
	}

	/// <summary>Seconds as m:ss:fff, e.g. 75.432 gives "1:15:432".</summary>
	public static string TimeText (float _time) {
		int m = (int)(_time / 60);
		int s = (int)(_time - m * 60);
		int f = (int)((_time - m * 60 - s) * 1000);
		return string.Format("{0}:{1:00}:{2:000}", m, s, f);
	}
}
