/*
 * Drives a touch-steered car over track pieces. Touches set a steering value, and each Update
 * turns it into wheel rotation, speed and forward motion. Downward raycasts under the four wheel
 * colliders then snap the car's height and tilt to the ground. The same raycasts detect when the
 * car moves onto another track piece or reaches the finish track. If fewer than two wheels touch
 * ground, the car is marked fallen and handed to the rigidbody. LateUpdate then pushes it along
 * the heading averaged in FixedUpdate. Prepare must set up the skid mark objects before the skid,
 * finish and reset code use them.
 */
using UnityEngine;
using System.Collections.Generic;
using InnerDriving;

public class Player : MonoBehaviour
{
	/// <summary>
	/// Seconds a hard turn must be held before skid marks appear. It also scales mark intensity as
	/// (t - 0.3) / 0.7, so t = 0.3 gives 0 and t = 1.0 gives 1.
	/// </summary>
	public const float SKIDMARK_TIME = 0.3f;
	
	/// <summary>
	/// Average of the recent forward * velocity samples kept by InertialUpdate. MoveUpdate uses it
	/// as drift, and LateUpdate uses it as the horizontal velocity while fallen.
	/// </summary>
	private  Vector3 mInertialDir = Vector3.zero;
	/// <summary>
	/// Holds at most 61 samples: one is removed only when the count is over 60, then one is added.
	/// </summary>
	private  List<Vector3> mInertialList = new List<Vector3>();

	private  SkidMark mLeftSkidMark;
	private  SkidMark mRightSkidMark;
	/// <summary>
	/// Each AddSkidMark result is passed back as the previous index on the next call. Reset and the
	/// first FinishMove call set these back to -1.
	/// </summary>
	private  int mLeftSkidMarkIndex = -1;
	private  int mRightSkidMarkIndex = -1;
	private  ParticleEmitter mLeftSkidEmitter;
	private  ParticleEmitter mRightSkidEmitter;

	/// <summary>
	/// Wheel collider transforms. They are used as raycast origins, and Start measures axle widths
	/// from them.
	/// </summary>
	private  Transform mWheelLFCollider;
	private  Transform mWheelRFCollider;
	private  Transform mWheelLRCollider;
	private  Transform mWheelRRCollider;

	/// <summary>
	/// Stored with a kEditorName + "/" prefix, which Start strips before calling transform.Find.
	/// </summary>
	[HideInInspector]
	public string kLeftBackWheelPath = string.Empty;
	[HideInInspector]
	public string kRightBackWheelPath = string.Empty;
	[HideInInspector]
	public  Transform kLeftBackWheelModel;
	[HideInInspector]
	public  Transform kRightBackWheelModel;

	[HideInInspector]
	public  bool kIsSteeringHandle = false;
	[HideInInspector]
	public float kCurrentVelocity = 0.0f;
	[HideInInspector]
	public float kCurrentWheelRot = 0.0f;
	[HideInInspector]
	public float kBreakTime = 0.0f;
	[HideInInspector]
	public float kHandleValue = 0.0f;

	/// <summary>
	/// Set by WheelStateUpdate. EffectUpdate runs before it in Update, so it reads the previous
	/// frame's rear-wheel flags.
	/// </summary>
	private  bool mIsWheelLF_Landing = true;
	private  bool mIsWheelRF_Landing = true;
	private  bool mIsWheelLR_Landing = true;
	private  bool mIsWheelRR_Landing = true;

	[HideInInspector]
	public  bool kIsFallen = false;
	[HideInInspector]
	public  bool kIsFinish = false;

	private  Vector3 mStartPosition;
	private  Quaternion mStartRotation;

	private  Ray mCarCenterRay = new Ray();
	private  Ray mLF_WheelRay = new Ray();
	private  Ray mRF_WheelRay = new Ray();
	private  Ray mLR_WheelRay = new Ray();
	private  Ray mRR_WheelRay = new Ray();
	[HideInInspector]
	public  Transform kCurrentTrack = null;
	/// <summary>
	/// The finish track's "To" child, found when the finish is reached. FinishMove lerps the car
	/// toward it.
	/// </summary>
	private  Transform mToOfFinish;
	private  PlayerCamera mPlayerCamera;

	[HideInInspector]
	public  Transform kCarModelTrans = null;

	[HideInInspector]
	public string kEditorName = string.Empty;

	[HideInInspector]
	public float kCurve = 8.0f;
	[HideInInspector]
	public float kMinVelocity = 5.0f;
	[HideInInspector]
	public float kMaxVelocity = 10.0f;
	[HideInInspector]
	public float kBreak = 3.5f;
	[HideInInspector]
	public float kAcceleration = 4.0f;

	void OnEnable ()
	{
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	/// <summary>
	/// Prepare unparents the skid mark objects, so they would outlive the car unless they are
	/// destroyed here.
	/// </summary>
	void OnDisable ()
	{
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;

		if (mLeftSkidMark != null) {
			mLeftSkidMark.Reset ();
			Destroy (mLeftSkidMark.gameObject);
		}
		if (mRightSkidMark != null) {
			mRightSkidMark.Reset ();
			Destroy (mRightSkidMark.gameObject);
		}
	}

	void OnDestroy ()
	{
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	private float mFrontWheelDist;
	private float mRearWheelDist;
	/// <summary>
	/// UpLift clears rigidbody motion and puts the car at (0, 2, 0) before Start records the start
	/// pose.
	/// </summary>
	void Awake ()
	{
		UpLift ();
	}

	private float mCurYawAngle;
	/// <summary>
	/// Records the start pose for Reset and aims all rays straight down. Layer mask 1 limits the
	/// casts to the Default layer. The track under the car is taken as the parent of whatever the
	/// centre ray, cast from 2 units above, hits. The axle widths are measured here for
	/// WheelStateUpdate.
	/// </summary>
	void Start ()
	{
		name = "Player";

		mStartPosition = transform.position;
		mStartRotation = transform.rotation;

		mCarCenterRay.direction = -Vector3.up;

		mLF_WheelRay.direction = -Vector3.up;
		mRF_WheelRay.direction = -Vector3.up;
		mLR_WheelRay.direction = -Vector3.up;
		mRR_WheelRay.direction = -Vector3.up;

		mLeftSkidEmitter = transform.Find ("SkidSmoke_LB").GetComponent<ParticleEmitter> ();
		mRightSkidEmitter = transform.Find ("SkidSmoke_RB").GetComponent<ParticleEmitter> ();

		mWheelLFCollider = transform.Find ("Wheel_LF_Collider");
		mWheelRFCollider = transform.Find ("Wheel_RF_Collider");
		mWheelLRCollider = transform.Find ("Wheel_LB_Collider");
		mWheelRRCollider = transform.Find ("Wheel_RB_Collider");

		kLeftBackWheelModel = transform.Find (kLeftBackWheelPath.Replace (kEditorName + "/", string.Empty));
		kRightBackWheelModel = transform.Find (kRightBackWheelPath.Replace (kEditorName + "/", string.Empty));
	
		mCarCenterRay.origin = transform.position + Vector3.up * 2.0f;
		RaycastHit rayHit;
		if (Physics.Raycast (mCarCenterRay, out rayHit, float.PositiveInfinity, 1)) {
			kCurrentTrack = rayHit.transform.parent;
		}

		mPlayerCamera = HierarchyMember.instance._PlayerCamera;

		kCarModelTrans = transform.Find ("Model");

		mFrontWheelDist = Vector3.Distance (mWheelLFCollider.position, mWheelRFCollider.position);
		mRearWheelDist = Vector3.Distance (mWheelLRCollider.position, mWheelRRCollider.position);
	}
	
	/// <summary>
	/// Registers this car and detaches both skid mark objects at the world origin, so the car's
	/// motion no longer moves them. Marks are then placed at world-space hit points.
	/// </summary>
	public void Prepare ()
	{
		HierarchyMember.instance._Player = this;

		mLeftSkidMark = transform.Find ("LeftSkidMark").GetComponent<SkidMark> ();
		mRightSkidMark = transform.Find ("RightSkidMark").GetComponent<SkidMark> ();
		mLeftSkidMark.transform.parent = null;
		mLeftSkidMark.transform.position = Vector3.zero;
		mRightSkidMark.transform.parent = null;
		mRightSkidMark.transform.position = Vector3.zero;
		mLeftSkidMark.CreateMeshInfo ();
		mRightSkidMark.CreateMeshInfo ();
	}
	
	/// <summary>
	/// Only a missing manager or pause stops TrackUpdate, so track changes and finish detection
	/// still run while not playing or while recording. Driving runs in this order: steering,
	/// effects (from last frame's landing), movement, then ground snapping.
	/// </summary>
	void Update ()
	{
		if (StagePlayManager.Instance == null) {
			return;
		}

		if (StagePlayManager.Instance.kIsPause) {
			return;
		}

		TrackUpdate ();

		if (StagePlayManager.Instance.kIsPlay == false) {
			return;
		}

		if (StagePlayManager.Instance.kIsRecord) {
			return;
		}

		if (kIsFinish) {
			return;
		}
		
		if (kIsFallen) {
			return;
		}

		HandleUpdate ();
		EffectUpdate ();
		MoveUpdate ();
		WheelStateUpdate ();
	}

	/// <summary>
	/// On the first call (_timeRatio 0), the skid indices are cleared so new strips start. Adding
	/// 0.7 pushes the ratio past SKIDMARK_TIME. A ratio of 0 becomes 0.7, which gives intensity
	/// (0.7 - 0.3) / 0.7 ≈ 0.57. The position lerp keeps the current height.
	/// </summary>
	public void FinishMove (float _timeRatio)
	{
		if (_timeRatio == 0.0f) {
			mLeftSkidMarkIndex = -1;
			mRightSkidMarkIndex = -1;
			mLeftSkidMark.kAutoHide = false;
			mRightSkidMark.kAutoHide = false;
		}
		_timeRatio += 0.7f;
		
		Vector3 toPosition = mToOfFinish.position;
		toPosition.y = transform.position.y;
		transform.position = Vector3.Lerp (transform.position, toPosition, Time.deltaTime);			
		transform.rotation = Quaternion.Lerp (transform.rotation, mToOfFinish.rotation, Time.deltaTime);

		LeftSkid (true, _timeRatio);
		RightSkid (true, _timeRatio);
	}

	/// <summary>
	/// Samples inertia at the physics rate. Sampling stops once fallen, so the last average stays
	/// fixed for LateUpdate.
	/// </summary>
	void FixedUpdate ()
	{
		if (StagePlayManager.Instance.kIsPause) {
			return;
		}

		if (!StagePlayManager.Instance.kIsPlay) {
			return;
		}
		
		if (StagePlayManager.Instance.kIsRecord) {
			return;
		}

		if (kIsFallen) {
			return;
		}
			
		InertialUpdate ();
	}

	/// <summary>
	/// Only touches that pick no object steer. For example, x = 300 on a 1080-wide screen gives
	/// 0.28, which becomes -1. Exactly mid-screen gives 0.
	/// </summary>
	private void On_TouchDown (Gesture gesture)
	{
		if (!StagePlayManager.Instance.kIsPlay) {
			return;
		}

		if (gesture.pickObject == null) {
			float handleValue = gesture.position.x / Screen.width;
			if (handleValue > 0.5f) {
				handleValue = 1;
			} else if (handleValue < 0.5f) { 
				handleValue = -1;
			} else {
				handleValue = 0;
			}

			kHandleValue = handleValue;
			kIsSteeringHandle = true;
		}
	}
	
	/// <summary>
	/// Any touch release clears steering and restores timeScale to 1, undoing SetTimeScale's
	/// slowdown.
	/// </summary>
	private void On_TouchUp (Gesture gesture)
	{
		Time.timeScale = 1.0f;
		kHandleValue = 0.0f;
		kIsSteeringHandle = false;
	}

	/// <summary>
	/// While fallen and non-kinematic, the horizontal velocity is overwritten with twice the
	/// inertial direction. The vertical velocity from gravity is kept.
	/// </summary>
	void LateUpdate ()
	{
		if (StagePlayManager.Instance.kIsPause) {
			return;
		}

		if (!StagePlayManager.Instance.kIsPlay) {
			return;
		}
		
		if (StagePlayManager.Instance.kIsRecord) {
			return;
		}

		if (kIsFallen && rigidbody.isKinematic == false) {
			Vector3 velocity = rigidbody.velocity;
			velocity.x = mInertialDir.x * 2.0f;
			velocity.z = mInertialDir.z * 2.0f;
			rigidbody.velocity = velocity;
		}
	}

	public void UpLift ()
	{
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.freezeRotation = true;
		transform.position = new Vector3 (0.0f, 2.0f, 0.0f);
		transform.rotation = Quaternion.identity;
	}

	/// <summary>
	/// The || chain stops at the first ray that hits, checked in LF, RF, LR, RR order, so rayHit
	/// belongs to that wheel. Each track piece's Track component is found through
	/// TopParentComponent("Track").
	/// </summary>
	private void TrackUpdate ()
	{		
		if (kIsFinish) {
			return;
		}
		
		if (kCurrentTrack == null) {
			return;
		}
		
		mLF_WheelRay.origin = mWheelLFCollider.position + Vector3.up;
		mRF_WheelRay.origin = mWheelRFCollider.position + Vector3.up;
		mLR_WheelRay.origin = mWheelLRCollider.position + Vector3.up;
		mRR_WheelRay.origin = mWheelRRCollider.position + Vector3.up;
		RaycastHit rayHit;
		
		if (Physics.Raycast (mLF_WheelRay, out rayHit, 3.0f, 1) 
		    || Physics.Raycast (mRF_WheelRay, out rayHit, 3.0f, 1) 
		    || Physics.Raycast (mLR_WheelRay, out rayHit, 3.0f, 1) 
		    || Physics.Raycast (mRR_WheelRay, out rayHit, 3.0f, 1)) {
			//Change Track
			if (rayHit.transform.TopParentComponent ("Track") != null && kCurrentTrack != rayHit.transform.TopParentComponent ("Track")) {
				// Leaving a piece shows its hidden objects again and adds its kTrackSize to the
				// progress total before the new piece hides its own list.
				Track oldTrack = kCurrentTrack.GetComponent<Track> ();
				for (int index = 0; index < oldTrack.kHideList.Count; index++) {
					oldTrack.kHideList [index].SetActive (true);
				}

				StagePlayManager.Instance.kCurrentTrackSize += kCurrentTrack.GetComponent<Track> ().kTrackSize;
				kCurrentTrack = rayHit.transform.TopParentComponent ("Track");
				Track curTrack = kCurrentTrack.GetComponent<Track> ();
				if (curTrack.kExtremeTrackLink != null) {
					curTrack.kExtremeTrackLink.StartAnimation ();
				}
				for (int index = 0; index < curTrack.kHideList.Count; index++) {
					curTrack.kHideList [index].SetActive (false);
				}							
			}

			Transform hitTrackTrans = rayHit.transform.TopParentComponent ("Track");
			if (hitTrackTrans == null) {
				return;
			}
			Track hitTrack = hitTrackTrans.GetComponent<Track> ();
			if (hitTrack == null) {
				return;
			}

			// Reaching the finish track stops driving through kIsFinish. The lap time is copied
			// only while playing. The car is set at the "From" pose, keeping its height, and the
			// camera is placed at the "Camera" child.
			if (hitTrack == StagePlayManager.Instance.kFinishTrack) {
				if (StagePlayManager.Instance.kIsPlay) {
					StagePlayManager.Instance.kTimeLab = StagePlayManager.Instance.kPlayTimeLab;
				}								
				kIsFinish = true;
				StagePlayManager.Instance.kIsFinishResult = true;
				mToOfFinish = StagePlayManager.Instance.kFinishTrack.transform.Find ("To");
				Transform fromOfFinish = StagePlayManager.Instance.kFinishTrack.transform.Find ("From");	
				Transform cameraOfFinish = StagePlayManager.Instance.kFinishTrack.transform.Find ("Camera");	
				mPlayerCamera.transform.position = cameraOfFinish.position;
				mPlayerCamera.SetMode (PlayerCamera.Mode.Finish);
				float heightPosition = transform.position.y;
				Vector3 fromPosition = fromOfFinish.position;
				fromPosition.y = heightPosition;
				transform.position = fromPosition;
				transform.rotation = fromOfFinish.rotation;

				//DB 해금 불린 상태 저장
				int openTrackIndex = StagePlayManager.Instance.kSelectTrack + 1;
				// A notice is shown when the next track's prefab key reads 0. The text comes from
				// "GameData" if it exists, otherwise a fixed string. The current track's openTrack
				// key is then set to 1.
				if (openTrackIndex < DB.kTrackInfoList.Count && CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt (DB.kTrackInfoList [openTrackIndex].prefab) == 0) {
					DocsPin.DocsData newData = DocsPin.DocsRoot.findData ("GameData");
					if (newData != null)
						UI2DManager.Instance.NoticMesssage (newData.get<string> ("TRACK.NEWCOURSE", "content"));
					else
						UI2DManager.Instance.NoticMesssage ("New Track Open!");
					UI2DManager.Instance.NewTrack (true);
				}

				int curSelectTrack = StagePlayManager.Instance.kSelectTrack;
				CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt (DB.kTrackInfoList [curSelectTrack].openTrack, 1);
				TapjoyUnity.Tapjoy.SetUserLevel (curSelectTrack);
				TapjoyUnity.TJPlacement.CreatePlacement ("Track Open");

				// Clears the skid marks and makes the body kinematic, so physics stops moving the
				// car during FinishMove.
				mLeftSkidMark.Reset ();
				mRightSkidMark.Reset ();
				SetPhysic (false, false);
			}
		}
	}

	/// <summary>
	/// Each ray starts 1 unit above its collider and is 3 long, so ground up to 2 units below a
	/// collider counts as landed. Only the y of the position is changed here; x and z come from
	/// MoveUpdate.
	/// </summary>
	public void WheelStateUpdate ()
	{
		mLF_WheelRay.origin = mWheelLFCollider.position + Vector3.up;
		mRF_WheelRay.origin = mWheelRFCollider.position + Vector3.up;
		mLR_WheelRay.origin = mWheelLRCollider.position + Vector3.up;
		mRR_WheelRay.origin = mWheelRRCollider.position + Vector3.up;
		RaycastHit rayHit;

		Vector3 lFPosition = Vector3.zero;
		mIsWheelLF_Landing = Physics.Raycast (mLF_WheelRay, out rayHit, 3.0f, 1);
		if (mIsWheelLF_Landing) {
			lFPosition = rayHit.point;
			lFLandingNormal = rayHit.normal;
		}
		
		Vector3 rFPosition = Vector3.zero;
		mIsWheelRF_Landing = Physics.Raycast (mRF_WheelRay, out rayHit, 3.0f, 1);
		
		if (mIsWheelRF_Landing) {
			rFPosition = rayHit.point;
			rFLandingNormal = rayHit.normal;
		}

		Vector3 lRPosition = Vector3.zero;
		mIsWheelLR_Landing = Physics.Raycast (mLR_WheelRay, out rayHit, 3.0f, 1);
		if (mIsWheelLR_Landing) {
			lRPosition = rayHit.point;
			lRLandingNormal = rayHit.normal;
		}

		Vector3 rRPosition = Vector3.zero;
		mIsWheelRR_Landing = Physics.Raycast (mRR_WheelRay, out rayHit, 3.0f, 1);
		if (mIsWheelRR_Landing) {
			rRPosition = rayHit.point;
			rRLandingNormal = rayHit.normal;
		}

		int isLandingCount = 0;
		if (mIsWheelLF_Landing) {
			++isLandingCount;
		}
		if (mIsWheelRF_Landing) {
			++isLandingCount;
		}
		if (mIsWheelLR_Landing) {
			++isLandingCount;
		}
		if (mIsWheelRR_Landing) {
			++isLandingCount;
		}

		// One or no wheels touching ground counts as a fall. An infinite kTimeLab marks the lap as
		// having no valid time. The rigidbody gets gravity and free rotation.
		if (isLandingCount <= 1) {
			if (!kIsFallen) {
				StagePlayManager.Instance.kTimeLab = float.PositiveInfinity;
				kIsFallen = true;			
				if (!StagePlayManager.Instance.kIsRecord) {
					StagePlayManager.Instance.mCurrentRecordFallenTime = StagePlayManager.Instance.kPlayTimeLab;
				}
				kBreakTime = 0.0f;
				LeftSkid (false, 0.0f);
				RightSkid (false, 0.0f);
				SetPhysic (true, false);
				mPlayerCamera.SetMode (PlayerCamera.Mode.Fallen);
			}
		} else {
			Vector3 frontCenterPosition = Vector3.zero;
			// A missing wheel on an axle is rebuilt from its partner using the collider's right
			// axis and the axle width. For example, RF at (2, 0, 5), right (1, 0, 0) and width 1.5
			// give LF at (0.5, 0, 5).
			if (!mIsWheelLF_Landing && mIsWheelRF_Landing) {
				lFPosition = rFPosition - (mWheelRFCollider.right * mFrontWheelDist);
			}
			if (mIsWheelLF_Landing && !mIsWheelRF_Landing) {
				rFPosition = lFPosition + (mWheelLFCollider.right * mFrontWheelDist);
			}

			if (mIsWheelLF_Landing || mIsWheelRF_Landing) {
				frontCenterPosition = (lFPosition - rFPosition) * 0.5f + rFPosition;
			}

			Vector3 rearCenterPosition = Vector3.zero;
			if (!mIsWheelLR_Landing && mIsWheelRR_Landing) {
				lRPosition = rRPosition - (mWheelRRCollider.right * mRearWheelDist);
			}
			if (mIsWheelLR_Landing && !mIsWheelRR_Landing) {
				rRPosition = lRPosition + (mWheelLRCollider.right * mRearWheelDist);
			}

			if (mIsWheelLR_Landing || mIsWheelRR_Landing) {
				rearCenterPosition = (lRPosition - rRPosition) * 0.5f + rRPosition;
			}

			// With the front axle off the ground, only the rear axle sets the roll and height. The
			// next case does the same for the front axle.
			if (!mIsWheelLF_Landing && !mIsWheelRF_Landing) {
				transform.right = rRPosition - lRPosition;
				
				Vector3 position = (rRPosition - lRPosition) * 0.5f + lRPosition;				
				Vector3 lerpPosition = transform.position;
				lerpPosition.y = position.y;
				transform.position = lerpPosition; 
			} else if (!mIsWheelLR_Landing && !mIsWheelRR_Landing) {
				transform.right = rFPosition - lFPosition;
				Vector3 position = (rFPosition - lFPosition) * 0.5f + lFPosition;
				Vector3 lerpPosition = transform.position;
				lerpPosition.y = position.y;
				transform.position = lerpPosition;
			} else {
				// Both axles have a contact here. Height comes from the midpoint of the two axle
				// centres. Up is the cross product of the rear-to-front vector with the
				// left-to-right front vector.
				Vector3 position = (frontCenterPosition - rearCenterPosition) * 0.5f + rearCenterPosition;				
				Vector3 lerpPosition = transform.position;
				lerpPosition.y = position.y;
				transform.position = lerpPosition;
				
				Vector3 up = Vector3.Cross (frontCenterPosition - rearCenterPosition, rFPosition - lFPosition);
				transform.LookAt (transform.position + frontCenterPosition - rearCenterPosition, up);
				transform.forward = (frontCenterPosition - rearCenterPosition);
			}
		}
	}

	/// <summary>
	/// While steering above the minimum speed, speed drops by brake * |handle| per second and is
	/// held at the minimum. At or below the minimum it rises, with no maximum in that branch. With
	/// zero bonuses and a full turn, 10 falls to 5 in about 1.43 s. Not steering accelerates up to
	/// the maximum.
	/// </summary>
	private void MoveUpdate ()
	{
		if (kIsSteeringHandle) {
			float minVelocity = kMinVelocity + PlayerPrefs.GetFloat ("MIN_VELOCITY");
			if (kCurrentVelocity > minVelocity) {
				float breakValue = kBreak + PlayerPrefs.GetFloat ("BREAK_ABILITY");
				kCurrentVelocity -= Time.deltaTime * breakValue * Mathf.Abs (kHandleValue);

				if (kCurrentVelocity < minVelocity) {
					kCurrentVelocity = minVelocity;
				}
			} else {
				float acceleration = kAcceleration + PlayerPrefs.GetFloat ("ACCELATION");
				kCurrentVelocity += acceleration * Time.deltaTime;
			}
		} else {
			float maxVelocity = kMaxVelocity + PlayerPrefs.GetFloat ("MAX_VELOCITY");
			float acceleration = kAcceleration + PlayerPrefs.GetFloat ("ACCELATION");
			kCurrentVelocity += acceleration * Time.deltaTime;
			if (kCurrentVelocity > maxVelocity) {
				kCurrentVelocity = maxVelocity;
			}
		}
		
		transform.position += transform.forward * kCurrentVelocity * Time.deltaTime;
		// Adds drift along the averaged recent heading, so turns carry some sideways slide.
		transform.position += mInertialDir * Time.deltaTime * 3.5f;
	}

	private void InertialUpdate ()
	{
		if (kIsFallen) {
			return;
		}
		
		if (mInertialList.Count > 60) {
			mInertialList.RemoveAt (0);
		}
		
		// The divisor is at least 1 because a sample is added just before.
		mInertialList.Add (transform.forward * kCurrentVelocity);
		mInertialDir = Vector3.zero;
		for (int index = 0; index < mInertialList.Count; index++) {
			mInertialDir += mInertialList [index];
		}

		mInertialDir = mInertialDir / mInertialList.Count;
	}

	private void HandleUpdate ()
	{
		float curve = kCurve + PlayerPrefs.GetFloat ("WHEEL_SENSITIVITY");
		// The target turn rate is handle * 150 degrees per second. When not steering the handle is
		// 0, so the second lerp pulls the rate toward 0 faster.
		kCurrentWheelRot = Mathf.Lerp (kCurrentWheelRot, kHandleValue * 150.0f, Time.deltaTime * curve);
		if (kIsSteeringHandle == false) {
			kCurrentWheelRot = Mathf.Lerp (kCurrentWheelRot, 0.0f, Time.deltaTime * curve);
		}
		
		transform.RotateAround (transform.position, transform.up, kCurrentWheelRot * Time.deltaTime);
			
		SetTimeScale (kHandleValue != 0.0f);
			
		// The model's local yaw is a visual lean opposite the turn, clamped to ±10 degrees, and
		// eased back to 0 after release.
		if (kIsSteeringHandle == false) {
			Vector3 eulerAngles = kCarModelTrans.transform.localEulerAngles;
			mCurYawAngle = Mathf.Lerp (mCurYawAngle, 0.0f, Time.deltaTime * 5.0f);
			eulerAngles.y = -mCurYawAngle;
			Quaternion localRotation = kCarModelTrans.transform.localRotation;
			localRotation.eulerAngles = eulerAngles;
			kCarModelTrans.transform.localRotation = localRotation;
		} else {
			mCurYawAngle -= kCurrentWheelRot * Time.deltaTime * 0.1f;
			if (mCurYawAngle > 10.0f) {
				mCurYawAngle = 10.0f;
			}
			if (mCurYawAngle < -10.0f) {
				mCurYawAngle = -10.0f;
			}
			Vector3 eulerAngles = kCarModelTrans.transform.localEulerAngles;
			eulerAngles.y = -mCurYawAngle;
			Quaternion localRotation = kCarModelTrans.transform.localRotation;
			localRotation.eulerAngles = eulerAngles;
			kCarModelTrans.transform.localRotation = localRotation;
		}
	}

	public void SetTimeScale (bool _down)
	{
		float targetTimeScale = 1.0f;
		if (_down) {
			targetTimeScale = 0.8f;
		}

		// Eases timeScale toward 0.8 while a steering value is held and back toward 1 otherwise.
		Time.timeScale = Mathf.Lerp (Time.timeScale, targetTimeScale, Time.deltaTime * 10.0f);
	}

	/// <summary>
	/// Marks need a landed wheel, a break time of at least SKIDMARK_TIME and _skidMark. The ray is
	/// cast down from 1 above the rear wheel model, up to 10 long. The mark sits 0.1 above the hit
	/// and the smoke 0.2 above it. The second Skid argument is true for the right wheel.
	/// </summary>
	public void RightSkid (bool _landing, float _breakTime, bool _skidMark = true)
	{
		if (_landing && _breakTime >= SKIDMARK_TIME && _skidMark) {
			mCarCenterRay.origin = kRightBackWheelModel.position + Vector3.up;
			RaycastHit rayHit;
			if (Physics.Raycast (mCarCenterRay, out rayHit, 10.0f, 1)) {
				Vector3 skidMarkPosition = rayHit.point;
				skidMarkPosition.y += 0.1f;
				mRightSkidMarkIndex = mRightSkidMark.AddSkidMark (skidMarkPosition, Vector3.up, (_breakTime - SKIDMARK_TIME) / (1.0f - SKIDMARK_TIME), 0.4f, mRightSkidMarkIndex);

				skidMarkPosition.y += 0.1f;
				mRightSkidEmitter.transform.position = skidMarkPosition;
				mRightSkidEmitter.emit = true;
				SoundManager.instance.Skid (true, true);
			}
		}

		// When _skidMark is false but the other conditions hold, neither branch runs, and the
		// emitter and sound keep their state.
		if (!_landing || _breakTime < SKIDMARK_TIME) {
			mRightSkidEmitter.emit = false;
			SoundManager.instance.Skid (false, true);
		}
	}
	
	/// <summary>
	/// Mirrors RightSkid for the left rear wheel, passing false as the Skid side flag.
	/// </summary>
	public void LeftSkid (bool _landing, float _breakTime, bool _skidMark = true)
	{
		if (_landing && _breakTime >= SKIDMARK_TIME && _skidMark) {			
			mCarCenterRay.origin = kLeftBackWheelModel.position + Vector3.up;
			RaycastHit rayHit;
			if (Physics.Raycast (mCarCenterRay, out rayHit, 10.0f, 1)) {
				Vector3 skidMarkPosition = rayHit.point;
				skidMarkPosition.y += 0.1f;
				mLeftSkidMarkIndex = mLeftSkidMark.AddSkidMark (skidMarkPosition, Vector3.up, (_breakTime - SKIDMARK_TIME) / (1.0f - SKIDMARK_TIME), 0.4f, mLeftSkidMarkIndex);
				
				skidMarkPosition.y += 0.1f;
				mLeftSkidEmitter.transform.position = skidMarkPosition;
				mLeftSkidEmitter.emit = true;			
				SoundManager.instance.Skid (true, false);
			}
		}
		
		if (!_landing || _breakTime < SKIDMARK_TIME) {
			mLeftSkidEmitter.emit = false;			
			SoundManager.instance.Skid (false, false);
		}
	}
	
	/// <summary>
	/// Holding a hard turn raises break time by 1 per second, up to 1. After release it falls at 2
	/// per second, so from 1.0 it drops below SKIDMARK_TIME after 0.35 s. Holding for 0.5 s gives
	/// intensity (0.5 - 0.3) / 0.7 ≈ 0.29.
	/// </summary>
	private void EffectUpdate ()
	{
		if (kIsSteeringHandle) {
			float handleValue = Mathf.Abs (kHandleValue);
			if (handleValue > 0.9f) {
				kBreakTime += Time.deltaTime;
				if (kBreakTime > 1.0f) {
					kBreakTime = 1.0f;
				}
			} else {
				kBreakTime = 0.0f;
			}
		} else {
			kBreakTime -= Time.deltaTime * 2.0f;
			if (kBreakTime < 0.0f) {
				kBreakTime = 0.0f;
			}
		}

		LeftSkid (mIsWheelLR_Landing, kBreakTime);
		RightSkid (mIsWheelRR_Landing, kBreakTime);
	}

	/// <summary>
	/// Start and Prepare must have run, since this uses the start pose, skid marks, emitters and
	/// camera. The landing flags are set back to true so that EffectUpdate does not see stale
	/// falls.
	/// </summary>
	public void Reset ()
	{
		kCarModelTrans.transform.localRotation = Quaternion.identity;
		mCurYawAngle = 0.0f;
		transform.position = mStartPosition;
		transform.rotation = mStartRotation;
		kBreakTime = 0.0f;
		kHandleValue = 0.0f;
		kCurrentVelocity = 0.0f;
		kCurrentWheelRot  = 0.0f;
		SetPhysic (false, false);		
		kIsSteeringHandle = false;

		mLeftSkidMark.Reset ();
		mRightSkidMark.Reset ();
		mLeftSkidMarkIndex = -1;
		mRightSkidMarkIndex = -1;
		mLeftSkidEmitter.emit = false;			
		mRightSkidEmitter.emit = false;
		SoundManager.instance.Skid (false, true);
		SoundManager.instance.Skid (false, false);

		mInertialList.Clear ();	
		mInertialDir = Vector3.zero;
		kIsFallen = false;
		kIsFinish = false;
		kCurrentTrack = StagePlayManager.Instance.kStartTrack.transform;
		mPlayerCamera.SetMode (PlayerCamera.Mode.Top);

		mIsWheelLF_Landing = true;
		mIsWheelRF_Landing = true;
		mIsWheelLR_Landing = true;
		mIsWheelRR_Landing = true;
	}

	/// <summary>
	/// Passing true turns on gravity and dynamic physics. Passing false makes the body kinematic
	/// and zeroes its velocities, but only if gravity was on. freezeRotation takes _rot directly,
	/// and the calls in this file pass false.
	/// </summary>
	public void SetPhysic (bool _on, bool _rot = false)
	{
		rigidbody.freezeRotation = _rot;

		if ((rigidbody.useGravity && _on == false)) {
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
		}
		rigidbody.useGravity = _on;
		rigidbody.isKinematic = !_on;
	}

	/// <summary>
	/// Each keeps its last hit normal when its ray misses, starting as straight up.
	/// </summary>
	private Vector3 lFLandingNormal = Vector3.up;
	private Vector3 rFLandingNormal = Vector3.up;
	private Vector3 lRLandingNormal = Vector3.up;
	private Vector3 rRLandingNormal = Vector3.up;
}
