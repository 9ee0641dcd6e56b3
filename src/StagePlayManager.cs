/*
 * Runs the race session loop: it restores the saved car and track choice, spawns their prefabs,
 * and times each run. During a live run it samples the player's and camera's transforms and
 * handling into parallel lists on each physics step. A replay reads those lists back, blending
 * between neighbouring samples by elapsed time, while an Everyplay capture records it. Update
 * drives the state changes (fall timeout, finish animation, stopping the replay), and PlayEnd
 * resets everything for the next run. Coins and an ad timer live in ObscuredPrefs, and coin
 * changes are mirrored to the Tapjoy balance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DocsPin;
using System.Text;
using TapjoyUnity;
using CodeStage.AntiCheat.ObscuredTypes;


public class StagePlayManager : MonoBehaviour
{
	/// <summary>
	/// Time between two recorded samples. RecordPlayUpdate divides elapsed replay time by it to get
	/// a list index and a blend fraction, so replay speed only matches the live run when
	/// FixedUpdate runs at this interval. For example, 0.237 s gives index 23 and fraction 0.7.
	/// </summary>
	private const float				FIXED_UPDATE_TIME			= 0.01f;
	/// <summary>
	/// Assigned in Awake; other scripts and Start reach the manager through it.
	/// </summary>
	public static StagePlayManager	Instance				;

	[HideInInspector]public bool							kIsInitialCar				= false;
	[HideInInspector]public bool							kIsInitialTrack				= false;
	[HideInInspector]public bool							kIsPause					= false;

	/// <summary>
	/// Car and track of the last run that reached PlayEnd. IsRecordEnble compares them with the
	/// current selection, so a replay is only offered for the combination the buffered samples came
	/// from.
	/// </summary>
	private int												mOldSelectTrack				= 0;
	private int												mOldSelectCar				= 0;
	private Player											mPlayer						= null;
	private PlayerCamera									mPlayerCamera				= null;

	/// <summary>
	/// These eight lists are parallel. FixedUpdate appends to all of them in one step and
	/// ReadyToStart clears them together, so index i in each list describes the same physics step.
	/// </summary>
	private List<Vector3>									mRecordPositionList			= new List<Vector3>();
	private List<Quaternion>								mRecordRotationList			= new List<Quaternion>();
	private List<Quaternion>								mRecordCarModelRotationList	= new List<Quaternion>();
	private List<Vector3>									mRecordCameraPositionList	= new List<Vector3>();
	private List<Quaternion>								mRecordCameraRotationList	= new List<Quaternion>();
	private List<float>										mRecordSkidList				= new List<float>();
	private List<float>										mRecordVelocityList			= new List<float>();
	private List<bool>										mHandleInputList			= new List<bool>();

	[HideInInspector]public  bool 							kIsPlay						= false;
	[HideInInspector]public bool 							kIsRecord					= false;	

	/// <summary>
	/// Running time of the current run. Update only advances it while the player is neither
	/// finished nor fallen.
	/// </summary>
	[HideInInspector]public float							kPlayTimeLab				= 0.0f;
	/// <summary>
	/// Positive infinity means no finish time. RecordEnd then uses the fall title and leaves the
	/// time text empty.
	/// </summary>
	[HideInInspector]public float							kTimeLab					= float.PositiveInfinity;
	/// <summary>
	/// Replay time at which the replay switches to the fallen state. ReadyToStart resets it to
	/// infinity, so a run without a fall never triggers the switch.
	/// </summary>
	[HideInInspector]public float 							mCurrentRecordFallenTime	= 0.0f;

	private float											mCurrentRecordTime			= 0.0f;
	private float 											mCurrentFallenTime			= 0.0f;
	private float 											mCurrentFinishTime			= 0.0f;
	/// <summary>
	/// Length in seconds of the finish animation. Update passes mCurrentFinishTime /
	/// mTotalFinishTime to FinishMove as progress, e.g. 1.5 s gives 0.5.
	/// </summary>
	private float 											mTotalFinishTime			= 3.0f;

	[HideInInspector]public float 							kTotalTrackSize				= 0.0f;
	[HideInInspector]public float 							kCurrentTrackSize			= 0.0f;
	[HideInInspector]public Track 							kStartTrack					= null;
	[HideInInspector]public Track 							kFinishTrack				= null;

	[HideInInspector]public int								kHaveDClassCount			= 0;
	[HideInInspector]public int								kHaveCClassCount			= 0;
	[HideInInspector]public int								kHaveBClassCount			= 0;
	[HideInInspector]public int								kHaveAClassCount			= 0;
	[HideInInspector]public int								kHaveSClassCount			= 0;

	[HideInInspector]public bool 							kIsOnceMorePlay				= true;
	[HideInInspector]public bool 							kIsEnableResult				= true;
	[HideInInspector]public bool 							kIsFinishResult				= false;
	[HideInInspector]public bool 							kIsRecordResult				= false;

	/// <summary>
	/// Seconds accumulated in unscaled time. It is saved under "ADTime" in OnDestroy, read back in
	/// Start, and zeroed by ResetAdChargeTime.
	/// </summary>
	[HideInInspector]public float 							kAdChargeTime				= 0.0f;

	[HideInInspector]public int 							kSelectCar					= 0;
	[HideInInspector]public int 							kSelectTrack				= 0;

	public Camera											kMainCamera;

	private bool IsCheater;

	void Awake()
	{
		// The DB tables must be loaded before Start, which indexes DB.kCarInfoList and
		// DB.kTrackInfoList.
		DB.Load();
		Instance											= this;
	}

	void Start () 
	{
		// The detection callback only sets IsCheater, which Update reads while a replay plays the
		// finish.
		CodeStage.AntiCheat.Detectors.SpeedHackDetector.StartDetection(OnSpeedHackDetected);																						

		mPlayerCamera										= HierarchyMember.instance._PlayerCamera;

		// Restores the ad timer saved by OnDestroy on the previous session.
		kAdChargeTime					= ObscuredPrefs.GetFloat	(	"ADTime"					);

		/* 초기 차량, 트랙 잠금해제 */
		ObscuredPrefs.SetInt	(	DB.kCarInfoList[0].prefab			,	1				);
		// Entry 0 of each table is written as unlocked on every launch, so both tables must hold
		// at least one entry.
		ObscuredPrefs.SetInt	(	DB.kTrackInfoList[0].prefab			,	1				);
		
		PatchUpdate.Apply();

		/* 저장된 정보 로드, 셋팅 */
		Instance.SetSelectCar		(	ObscuredPrefs.GetInt	(	"SelectCar"			)	);
		Instance.SetSelectTrack		(	ObscuredPrefs.GetInt	(	"SelectTrack"		)	);

		// register a callback for Everyplay readiness
		Everyplay.ReadyForRecording								+= OnReadyForRecording;

		// The main camera is switched on after one second. A CancelInvoke in ReadyToRecord within
		// that second would drop this call.
		Invoke ("CameraOn", 1.0f);

		TapjoyUnity.TJPlacement.CreatePlacement ("App Launch");
	}

	void OnSpeedHackDetected() 
	{
		IsCheater										= true;
	}

	void CameraOn()
	{
		kMainCamera.gameObject.SetActive				( true );
	}

	void OnDestroy()
	{
		ObscuredPrefs.SetFloat			(	"ADTime"					, kAdChargeTime				);
	}

	/*******************************
	 *  외부 이벤트 처리 함수들 
	 *******************************/
	public void SetSelectCar( int _index )
	{
		// The index is saved before spawning, so the choice is kept even if the coroutine fails.
		kSelectCar											= _index						;
		ObscuredPrefs.SetInt( "SelectCar"	, _index );

		StartCoroutine(SelectCarUpdatePrepare());


	}
	public void SetSelectTrack( int _index )
	{
		kSelectTrack										= _index;
		ObscuredPrefs.SetInt( "SelectTrack"	, _index );
		StartCoroutine(SelectTrackUpdatePrepare());

	}

	public void SetAddMoney( int _addMoney )
	{
		// The tween shows the requested amount, even when the stored balance is clamped below.
		UI2DManager.Instance.AddMoneyTween(_addMoney);	
		
		int mymoney = ObscuredPrefs.GetInt			(	"`MyCoin2015"			)		;

		// The balance never goes below zero. For example, 50 coins and -80 stores 0, not -30.
		// Tapjoy is still told the full requested amount.
		if(mymoney + _addMoney < 0)
		{
			ObscuredPrefs.SetInt		(	"`MyCoin2015"			,	0							);		
			
		}
		else
		{
			ObscuredPrefs.SetInt		(	"`MyCoin2015"			,	mymoney + _addMoney			);
		}
		UI2DManager.Instance.NewCarOpenCheck();

		// Zero falls into the else branch and calls SpendCurrency(0).
		if( _addMoney > 0 )
			Tapjoy.AwardCurrency(_addMoney);
		else
			Tapjoy.SpendCurrency(-_addMoney);
	}

	public void SetWorldRank( int _trackID, int _worldRank )
	{ 	 	
		// The rank is stored only if some track has this UID. The key uses the UID, not the list
		// index.
		for(int i = 0; i < DB.kTrackInfoList.Count; i++)
		{

			if (DB.kTrackInfoList[i].UID == _trackID)
				ObscuredPrefs.SetInt("WorldRank" + _trackID.ToString(), _worldRank);	

		}


	}

	/// <summary>
	/// Paired with the removal in OnDisable, so a disabled manager receives no currency events.
	/// </summary>
	void OnEnable() { 
		//Register for the event
		Tapjoy.OnEarnedCurrency += HandleEarnedCurrency; 
	}

	void OnDisable() { 
		//Unregister from the event
		Tapjoy.OnEarnedCurrency -= HandleEarnedCurrency; 
	}

	/* 재화 변경 */
	public void HandleEarnedCurrency(string currencyName, int amount) {
		Debug.Log ("C#: HandleEarnedCurrency: currencyName: " + currencyName + ", amount: " + amount);


		// The local coin count is authoritative. The Tapjoy balance is nudged to match it instead
		// of the reverse.
		int mymoney = ObscuredPrefs.GetInt			(	"`MyCoin2015"			);
		if (amount != mymoney) {
		
			// For example, Tapjoy reports 120 with 100 local: spend 20. Tapjoy reports 80: award
			// 20.
			if (amount > mymoney)
				Tapjoy.SpendCurrency (amount - mymoney);
			else if (amount < mymoney)
				Tapjoy.AwardCurrency (mymoney - amount);
		}
	}

				
	/// <summary>
	/// Restarts the ad timer and hides the button that depends on it.
	/// </summary>
	public void ResetAdChargeTime()
	{
		kAdChargeTime										= 0.0f;

		UI2DManager.Instance.HideAdButton				(							);
	}

	/// <summary>
	/// True only when the current car and track equal those of the last finished run, which are the
	/// ones the sample lists hold.
	/// </summary>
	public bool IsRecordEnble()
	{
		return (mOldSelectTrack == kSelectTrack && mOldSelectCar == kSelectCar) ;
	}

	/*******************************
	 *  루프 처리 함수들 
	 *******************************/
	void Update()
	{
		// Unscaled time keeps the ad timer running when Time.timeScale is changed during a replay.
		kAdChargeTime										+= Time.unscaledDeltaTime;

		// The player is spawned by a coroutine, so it is fetched lazily. Until it exists, nothing
		// else in Update runs.
		if(mPlayer == null)
		{
			mPlayer = HierarchyMember.instance._Player;
		}
		else
		{
			// Escape stops a running replay. Otherwise it opens the quit panel.
			if (Input.GetKeyUp (KeyCode.Escape))
			{
				if (kIsRecord) 
				{
					RecordStop ();
				} 
				else 
				{
					UI2DManager.Instance.QuitPannel ();
				}
			}

			if(mPlayer.kIsFallen)
			{
				mCurrentFallenTime							+= Time.deltaTime;
				// A live run ends 1.5 s after a fall. During a replay the fall is shown by
				// RecordCameraUpdate instead, and the replay keeps going.
				if( mCurrentFallenTime >= 1.5f && !kIsRecord)
				{					
					GoogleAnalyticsManager.instance.RaceEnd("DROP", kSelectTrack);
					TapjoyUnity.TJPlacement.CreatePlacement ("Track Failed");
					PlayEnd();
				}
			}
			else if(mPlayer.kIsFinish)
			{					
				// Plays the finish animation for mTotalFinishTime seconds, feeding FinishMove a
				// 0..1 progress value.
				if(mCurrentFinishTime < mTotalFinishTime)
				{
					mPlayer.FinishMove(mCurrentFinishTime / mTotalFinishTime);
					if( kIsRecord )
					{
						if(IsCheater)
						{
							kTimeLab = UnityEngine.Random.Range(600000, 100000);
						}
						// During a replay the displayed time is pinned to the recorded finish time
						// instead of counting.
						kPlayTimeLab = kTimeLab;
					}
					mCurrentFinishTime						+= Time.deltaTime;
				}
				else
				{
					// After the animation, a replay stops the capture while a live run resets.
					// RecordEnd is reached every frame from here, and its own guard keeps the stop
					// to one call.
					if( kIsRecord )
					{
						RecordEnd();
					}
					else
					{						
						PlayEnd();
						GoogleAnalyticsManager.instance.RaceEnd("FINISH", kSelectTrack);
						TapjoyUnity.TJPlacement.CreatePlacement ("Track Complete");
					}
				}
			}
			// The timer stops at a fall or finish, so the displayed time excludes the finish
			// animation.
			if( kIsPlay || kIsRecord )
			{
				if(!mPlayer.kIsFinish && !mPlayer.kIsFallen)
				{
					kPlayTimeLab							+= Time.deltaTime;
				}
			}
			// Playback runs before the fall check, so the check compares against this frame's
			// advanced replay time.
			if(kIsRecord)
			{
				RecordPlayUpdate();
				RecordCameraUpdate();
			}
		}	
	}

	void FixedUpdate()
	{
		// Nothing is sampled during a replay, which would otherwise append the playback to the
		// buffer it reads.
		if( kIsRecord ) return;

		if( kIsPlay )
		{
			// Sampling stops at the finish line, so the buffer holds only the driven part of the
			// run.
			if( mPlayer.kIsFinish ) return;

			mRecordPositionList.Add					( mPlayer.transform.position										);
			mRecordRotationList.Add					( mPlayer.transform.rotation										);		
			mRecordCarModelRotationList.Add			( mPlayer.kCarModelTrans.rotation									);

			mRecordCameraPositionList.Add			( mPlayerCamera.transform.position									);
			mRecordCameraRotationList.Add			( mPlayerCamera.transform.rotation									);

			mRecordSkidList.Add						( mPlayer.kBreakTime												);
			mRecordVelocityList.Add					( mPlayer.kCurrentVelocity											);

			// Only whether steering was non-zero is kept, because replay passes a bool to
			// SetTimeScale.
			mHandleInputList.Add					( !(mPlayer.kHandleValue == 0.0f)									);
		}
	}

	public void TakeScreenshot ()
	{
		StartCoroutine (OnScreenshotandShare());
		Debug.Log("TAKE SCREENSHOT");
	}

	public IEnumerator OnScreenshotandShare(){
		// ReadPixels must run after rendering finishes, or it would capture an incomplete frame.
		yield return new WaitForEndOfFrame();
		Texture2D screenshot = new Texture2D(Screen.width, Screen.height);
		screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenshot.Apply();
		Debug.Log(screenshot);

		// Share text comes from the "GameData" sheet when it is available; otherwise fixed text is
		// used.
		DocsData	docs				= DocsRoot.findData	("GameData"							);
		if(docs != null)
		{
			string title = docs.get<string>("SNS.TITLE", "content");
			string message = docs.get<string>("SNS.SHARE", "content");
			AndroidSocialGate.StartShareIntent(title, message+" https://share.example/drift", screenshot, string.Empty);
		}
		else 
		{
            AndroidSocialGate.StartShareIntent("HotBlood Drift", "WOW!! Awesome! Who can beat me in #hotblooddrift https://share.example/drift", screenshot, string.Empty);
		}
		// The texture is destroyed right after handing it to the share intent.
		Destroy(screenshot);
	}
	
	public void ReadyToRecord()
	{
		// Refuses a replay when the selection changed since the last run, since the buffer belongs
		// to another car or track.
		if(!IsRecordEnble()) return;
		
		UI2DManager.Instance.RecordStart();
		
		// Cancels every pending Invoke on this behaviour before scheduling the two below.
		CancelInvoke									(								);
		
		Invoke											(	"RecordStart"		, 1.0f	);
		// The button appears two seconds after playback starts. RecordButtonOn checks that the
		// replay is still running by then.
		Invoke											(	"RecordButtonOn"	, 3.0f	);
	}
	
	public void RecordStart()
	{
		kIsRecordResult									= true							;
		
		kIsRecord										= true							;
		kIsPlay											= false							;
		
		mPlayer.SetPhysic								(	false				, false		)	;

		// The camera gets Mode.None while RecordPlayUpdate writes its transform from the samples.
		mPlayerCamera.SetMode							(	PlayerCamera.Mode.None			)	;
		
		GoogleAnalyticsManager.instance.Replay(kSelectTrack);
		EveryplayManager.instance.Command				(	EVERYPLAYCMD.START		)		;
	}	
	
	public void RecordButtonOn()
	{
		if(kIsRecord)
			UI2DManager.Instance.RecordButtonOn			(	true						);
	}
	
	/// <summary>
	/// Set by RecordEnd and cleared only by PlayEnd, so the stop command and metadata go to
	/// Everyplay once per run.
	/// </summary>
	private bool mIsRequestEveryPlayCMD = false;
	private void RecordEnd()
	{
		if (mIsRequestEveryPlayCMD) {
			return;
		}

		kIsRecordResult = false;
		mIsRequestEveryPlayCMD = true;
	
		DocsData	docs				= DocsRoot.findData	("GameData"							);
		
		
		string		title;
		
		// An infinite kTimeLab means the run never finished, so the fall title is used.
		if(Instance.kTimeLab == float.PositiveInfinity)
		{
			if(docs != null) 
				title					= docs.get<string>	("REPLAYMETA.FALL", "content"		);
			else
				title					= "DROP"						;			
		}
		else
		{
			if(docs != null) 
				title					= docs.get<string>	("REPLAYMETA.FINISH", "content"		);
			else
				title					= "FINISHED"						;	
		}

		string trackName;

		// Sheet keys are 1-based: track index 0 reads "TRACK.1".
		if(docs != null) 
			trackName		= docs.get<string>	("TRACK."+(kSelectTrack+1).ToString(), "content"		);
		else
			trackName		= DB.kTrackInfoList[kSelectTrack].name;
		
		StringBuilder										value							= new StringBuilder					(								);

		if(Instance.kTimeLab != float.PositiveInfinity)
		{
            // Formats minutes, seconds and milliseconds. For example, 75.4321 gives m=1, s=15,
            // f=432, which is "1:15:432".
            int m = (int)(kTimeLab / 60);
            int s = (int)(kTimeLab - m * 60);
            int f = (int)((kTimeLab - m * 60 - s) * 1000);
			
            value.Append(m + ":");
			value.AppendFormat("{0:00}:", s);
			value.AppendFormat("{0:000}", f);
		}
		
		EveryplayManager.instance.SetMetaData(trackName, title, value.ToString());
		EveryplayManager.instance.Command(EVERYPLAYCMD.STOP);
	}

	public void RecordStop()
	{		
		// Stops the capture and hides the record button. The manager state is reset later by
		// PlayEnd.
		RecordEnd();
		UI2DManager.Instance.RecordButtonOn				(	false						);		
	}
	
	private void RecordPlayUpdate( )
	{
		// Playback freezes once the finish flag is set, and Update's finish branch takes over.
		if(mPlayer.kIsFinish ) return;
		
		mCurrentRecordTime									+= Time.deltaTime;
		
		// Converts replay time into the index of the sample just before it.
		int												indexNumber							=	(int)(mCurrentRecordTime/ FIXED_UPDATE_TIME);
		
		// Index + 1 must exist for the blend. With 300 samples the replay ends when the index
		// reaches 299, at about 2.99 s.
		if((indexNumber + 1)	>=	mRecordPositionList.Count)
		{
			RecordEnd();
			return;
		}
		
		// Fraction of the way from sample index to index + 1, in the range 0..1.
		float	indexPerCent = (mCurrentRecordTime - indexNumber * FIXED_UPDATE_TIME)/FIXED_UPDATE_TIME;
		
		mPlayer.transform.position						= Vector3.Lerp		(mRecordPositionList			[indexNumber]			,	mRecordPositionList				[indexNumber + 1]			,	indexPerCent	)	;
		mPlayer.transform.rotation						= Quaternion.Lerp	(mRecordRotationList			[indexNumber]			,	mRecordRotationList				[indexNumber + 1]			,	indexPerCent	)	;
		mPlayer.kCarModelTrans.rotation					= Quaternion.Lerp	(mRecordCarModelRotationList	[indexNumber]			,	mRecordCarModelRotationList		[indexNumber + 1]			,	indexPerCent	)	;
		
		mPlayerCamera.transform.position					= Vector3.Lerp		(mRecordCameraPositionList		[indexNumber]			,	mRecordCameraPositionList		[indexNumber + 1]			,	indexPerCent	)	;
		mPlayerCamera.transform.rotation					= Quaternion.Lerp	(mRecordCameraRotationList		[indexNumber]			,	mRecordCameraRotationList		[indexNumber + 1]			,	indexPerCent	)	;
		
		float											skid								= Mathf.Lerp		(mRecordSkidList				[indexNumber]			,	mRecordSkidList					[indexNumber + 1]			,	indexPerCent	)	;
		// One recorded skid value drives both wheels.
		mPlayer.LeftSkid								(	true					, skid		, 	true	)	;
		mPlayer.RightSkid								(	true					, skid		, 	true	)	;
		
		mPlayer.kCurrentVelocity							= Mathf.Lerp		(mRecordVelocityList			[indexNumber]			,	mRecordVelocityList				[indexNumber + 1]			,	indexPerCent	)	;
		
		
		// The steering flag is a bool, so it is taken from the earlier sample without blending.
		mPlayer.SetTimeScale							(	mHandleInputList[indexNumber]	);
	}
	
	private void RecordCameraUpdate()
	{
		// Once replay time passes the recorded fall time, the fallen state and camera mode are
		// applied. This repeats every later frame.
		if(mCurrentRecordFallenTime < mCurrentRecordTime)
		{
			kPlayTimeLab									= mCurrentRecordFallenTime		;
			mPlayer.kIsFallen								= true							;
			mPlayerCamera.kMode								= PlayerCamera.Mode.Fallen		;
		}
	}
		
	/// <summary>
	/// Prepares a fresh run. This is the only place the sample lists are cleared, so it must come
	/// before PlayStart or old samples stay ahead of the new ones.
	/// </summary>
	public void ReadyToStart()
	{
		Time.timeScale										= 1.0f							;
		
		mCurrentRecordFallenTime							= float.PositiveInfinity		;
		mPlayerCamera.SetMode								(	PlayerCamera.Mode.Top		)	;
		
		mRecordPositionList.Clear							(								)	;
		mRecordRotationList.Clear							(								)	;
		mRecordCarModelRotationList.Clear					(								)	;
		mRecordCameraPositionList.Clear						(								)	;
		mRecordCameraRotationList.Clear						(								)	;
		
		mRecordSkidList.Clear								(								)	;
		mRecordVelocityList.Clear							(								)	;
		
		mHandleInputList.Clear								(								)	;
		
		kIsEnableResult										= false							;
        kIsFinishResult = false;
	}
	
	public void PlayStart()
	{
		// From here FixedUpdate samples every physics step.
		kIsPlay												= true							;
		kIsRecord											= false							;
		mPlayerCamera.kMode									= PlayerCamera.Mode.Top			;		
		mPlayer.SetPhysic                                   (false, false)					;
	}
	
	public void PlayEnd()
	{		
		// Records which car and track the sample buffer belongs to, enabling IsRecordEnble for
		// this combination.
		mOldSelectCar										= kSelectCar					;
		mOldSelectTrack										= kSelectTrack					;

		
		kIsOnceMorePlay										= true							;
		kIsEnableResult										= true							;		

		// Rearms RecordEnd for the next replay.
		mIsRequestEveryPlayCMD = false;

		UI2DManager.Instance.PlayEnd						(								)	;
		
		HierarchyMember.instance._TrackList.Reset			(								)	;

		kIsRecord											= false							;
		kIsPlay												= false							;
		
		mPlayer.Reset										(								)	;
		mPlayerCamera.Reset									(								)	;
		
		mPlayer.SetPhysic                                   (true, true)					;
		
		// Counters are zeroed, so the next run or replay starts timing from 0.
		kPlayTimeLab										= 0.0f							;
		mCurrentRecordTime									= 0.0f							;
		mCurrentFallenTime									= 0.0f							;
		mCurrentFinishTime									= 0.0f							;
		
		Time.timeScale										= 1.0f							;
	}
	
	
	
	private IEnumerator SelectCarUpdatePrepare()
	{
		// The loop body runs once and ends at the break. The loop only wraps the optional wait.
		while(true)
		{
			if( HierarchyMember.instance != null && HierarchyMember.instance._Player != null)
			{
				Destroy( HierarchyMember.instance._Player.gameObject );
			}
			// Destroy takes effect at the end of the frame, so the reference is still set here and
			// a short wait follows.
			if( HierarchyMember.instance._Player != null )
			{
				yield return new WaitForSeconds( 0.1f );
			}			
			DB.CarInfo							info										= DB.kCarInfoList[kSelectCar]						;				
			UnityEngine.Object				obj											= Resources.Load(@"Car/" + info.prefab)				;
			GameObject							gameobject									= Instantiate(obj) as GameObject					;
			Player							player										= gameobject.GetComponent<Player>()					;
			
			// Levels 1 to 10 map to fixed stats, e.g. maxSpeedLevel 4 gives 9.0. Any other level
			// leaves the prefab's value.
			switch(info.maxSpeedLevel)
			{
			case  1:	player.kMaxVelocity		= 7.0f;		break;
			case  2:	player.kMaxVelocity		= 8.0f;		break;
			case  3:	player.kMaxVelocity		= 8.5f;		break;
			case  4:	player.kMaxVelocity		= 9.0f;		break;
			case  5:	player.kMaxVelocity		= 9.5f;		break;
			case  6:	player.kMaxVelocity		= 10.0f;	break;
			case  7:	player.kMaxVelocity		= 10.5f;	break;
			case  8:	player.kMaxVelocity		= 11.0f;	break;
			case  9:	player.kMaxVelocity		= 11.5f;	break;
			case  10:	player.kMaxVelocity		= 12.0f;	break;
			}					
			
			switch(info.minSpeedLevel)
			{
			case  1:	player.kMinVelocity		= 4.0f;		break;
			case  2:	player.kMinVelocity		= 4.3f;		break;
			case  3:	player.kMinVelocity		= 4.5f;		break;
			case  4:	player.kMinVelocity		= 4.8f;		break;
			case  5:	player.kMinVelocity		= 5.0f;		break;
			case  6:	player.kMinVelocity		= 5.2f;		break;
			case  7:	player.kMinVelocity		= 5.4f;		break;
			case  8:	player.kMinVelocity		= 5.6f;		break;
			case  9:	player.kMinVelocity		= 5.8f;		break;
			case  10:	player.kMinVelocity		= 6.0f;		break;
			}
			
			switch(info.accelerationLevel)
			{
			case  1:	player.kAcceleration	= 3.5f;		break;
			case  2:	player.kAcceleration	= 4.0f;		break;
			case  3:	player.kAcceleration	= 4.5f;		break;
			case  4:	player.kAcceleration	= 5.0f;		break;
			case  5:	player.kAcceleration	= 5.5f;		break;
			case  6:	player.kAcceleration	= 6.0f;		break;
			case  7:	player.kAcceleration	= 6.5f;		break;
			case  8:	player.kAcceleration	= 7.0f;		break;
			case  9:	player.kAcceleration	= 7.5f;		break;
			case  10:	player.kAcceleration	= 8.0f;		break;
			}
			
			switch(info.breakLevel)
			{
			case  1:	player.kBreak			= 2.0f;		break;
			case  2:	player.kBreak			= 2.5f;		break;
			case  3:	player.kBreak			= 3.0f;		break;
			case  4:	player.kBreak			= 3.5f;		break;
			case  5:	player.kBreak			= 4.0f;		break;
			case  6:	player.kBreak			= 4.5f;		break;
			case  7:	player.kBreak			= 5.0f;		break;
			case  8:	player.kBreak			= 5.5f;		break;
			case  9:	player.kBreak			= 6.0f;		break;
			case  10:	player.kBreak			= 6.5f;		break;
			}
			switch(info.curveLevel)
			{
			case  1:	player.kCurve			= 4.0f;		break;
			case  2:	player.kCurve			= 4.5f ;	break;
			case  3:	player.kCurve			= 5.0f;		break;
			case  4:	player.kCurve			= 5.5f;		break;
			case  5:	player.kCurve			= 6.0f;		break;
			case  6:	player.kCurve			= 6.5f ;	break;
			case  7:	player.kCurve			= 7.0f;		break;
			case  8:	player.kCurve			= 7.5f;		break;
			case  9:	player.kCurve			= 8.0f;		break;
			case  10:	player.kCurve			= 8.5f;		break;
			}
			
			player.Prepare														()													;
			// Frees the previous prefab's assets after swapping.
			Resources.UnloadUnusedAssets										()													;
			System.GC.Collect													()													;
			break;
		}
		
		// kIsInitialCar is set only after Prepare, so readers see a ready car.
		kIsInitialCar														= true																;
		
		UI2DManager.Instance.Loading										(													false					)	;
		
	}
	
	private IEnumerator SelectTrackUpdatePrepare()
	{
		
		while(true)
		{
			if( HierarchyMember.instance != null && HierarchyMember.instance._TrackList != null)
			{
				Destroy( HierarchyMember.instance._TrackList.gameObject );
			}
			if( HierarchyMember.instance._TrackList != null )
			{
				yield return new WaitForSeconds( 0.1f );
			}			
			DB.TrackInfo						info										= DB.kTrackInfoList[kSelectTrack]					;
			
			
			UnityEngine.Object 			obj											= Resources.Load(@"Track/" + info.prefab) 			;
			GameObject						gameobject									= Instantiate(obj) as GameObject					;
			TrackList						trackList									= gameobject.GetComponent<TrackList>()				;			
			trackList.Prepare													()													;
			// Ambient light and skybox come from the same table row as the track prefab.
			RenderSettings.ambientLight							= new Color(info.ambientRed, info.ambientGreen, info.ambientBlue)	;
			
            Material mat = Resources.Load("SkyBox/" + info.skybox) as Material;
            RenderSettings.skybox = mat;

			Resources.UnloadUnusedAssets										()													;
			System.GC.Collect													()													;
			break;
		}
		
		// The loading screen is held one more second after the track spawns.
		Invoke																(	"LoadingTrackComplete"	, 1.0f	);
	}
	public void LoadingTrackComplete()
	{
		// The flag and the loading hide happen together, after the delay.
		kIsInitialTrack														= true																;					
		
		UI2DManager.Instance.Loading										(													false					)	;
	}

	public void OnReadyForRecording (bool enable) {
		if (enable) {
		}
	}

	public void UploadCloud()
	{
	}

	public void DownloadCloud ()
	{
	}

}
