/*
 * Creates in code the objects of the game scene. Through a resolver set on Host, it also creates
 * car, track and skybox assets the first time each path is asked for, and caches them by path.
 * Components that look up their children by name are added only after those children exist. Kept
 * references let Program reach the title and the spark effect.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The host's part of the scene: the objects that Unity would load with the game scene, and the car,
/// track and skybox assets that Resources.Load asks for.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Each track has four straight pieces of 40 units, so TrackList.Prepare sums a total track
	/// size of 160.
	/// </summary>
	public const int TRACK_PIECES = 4;
	public const float PIECE_LENGTH = 40.0f;
	public const float ROAD_WIDTH = 8.0f;

	public static GameObject kTitle;
	public static GameObject kSpark;

	private static readonly Dictionary<string, Object> mAssets = new Dictionary<string, Object>();

	public static void Build()
	{
		// The resolver is set first, so asset requests made while components start up are answered
		// by Resolve.
		Host.Resolver = Resolve;

		GameObject stage = new GameObject("StagePlayManager");
		StagePlayManager stagePlayManager = stage.AddComponent<StagePlayManager>();
		GameObject mainCamera = Child(stage, "Main Camera");
		mainCamera.AddComponent<Camera>();
		mainCamera.SetActive(false);
		stagePlayManager.kMainCamera = mainCamera.GetComponent<Camera>();

		GameObject hierarchy = new GameObject("HierarchyMember");
		HierarchyMember member = hierarchy.AddComponent<HierarchyMember>();
		GameObject playerCamera = Child(hierarchy, "PlayerCamera");
		playerCamera.transform.position = new Vector3(0.0f, 3.0f, -6.0f);
		member._PlayerCamera = playerCamera.AddComponent<PlayerCamera>();
		Child(playerCamera, "Camera").AddComponent<Camera>();

		GameObject sound = new GameObject("SoundManager");
		SoundManager soundManager = sound.AddComponent<SoundManager>();
		foreach (string source in new string[] { "CarEngine", "SkidEffect", "BGM" })
			Child(sound, source).AddComponent<AudioSource>().clip = new AudioClip { name = source };
		soundManager.kBGMSuffleList = new AudioClip[] { new AudioClip { name = "BGM_A" }, new AudioClip { name = "BGM_B" }, new AudioClip { name = "BGM_C" } };

		// Kept so Program can check whether TapToPlay is shown.
		GameObject title = kTitle = new GameObject("TitlePannel");
		title.AddComponent<TitlePannel>();
		Child(title, "TapToPlay").AddComponent<UILabel>().text = "TAP TO PLAY";
		UISprite titleMain = Child(title, "TitleMain").AddComponent<UISprite>();
		titleMain.width = 640;
		titleMain.height = 320;

		BuildUI(new GameObject("UI2DManager"));

		new GameObject("IAPManager").AddComponent<IAPManager>();
		new GameObject("StoreGameAssistManager").AddComponent<StoreGameAssistManager>();
		new GameObject("GoogleAnalyticsManager").AddComponent<GoogleAnalyticsManager>();
		new GameObject("AdsManager").AddComponent<AdsManager>();
		new GameObject("EveryplayManager").AddComponent<EveryplayManager>();
		new GameObject("ObjectPoolManager").AddComponent<ObjectPoolManager>();

		// An effect prefab placed in the scene: played by `effect`, pooled after its duration.
		kSpark = new GameObject("Spark");
		kSpark.AddComponent<ParticleSystem>().duration = 0.5f;
		kSpark.AddComponent<ParticlePoolObject>();
	}

	// UI2DManager's widgets, found by name under it.
	private static void BuildUI(GameObject root)
	{
		// The widgets that are only shown and hidden are plain objects. Coin, Notice and the
		// Result labels get a UILabel because UI2DManager reads one from each of them.
		foreach (string widget in new string[] { "Loading", "NewCar", "NewTrack", "AdButton", "NoAdButton", "QuitPannel", "Record", "RecordButton" })
			Child(root, widget);
		Child(root, "Coin").AddComponent<UILabel>();
		Child(root, "Notice").AddComponent<UILabel>();
		GameObject result = Child(root, "Result");
		Child(result, "Time").AddComponent<UILabel>();
		Child(result, "Best").AddComponent<UILabel>();
		// Added last, because its Awake finds every widget with transform.Find. Adding it earlier
		// would find nothing and fail on the missing child.
		root.AddComponent<UI2DManager>();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		// A child takes its parent's layer, so every part of a car is on the player layer. Its
		// local position is zero until the caller moves it.
		child.layer = parent.layer;
		child.transform.parent = parent.transform;
		child.transform.localPosition = Vector3.zero;
		return child;
	}

	/// <summary>
	/// The first lookup of a path builds the asset, and later lookups return the cached one. The
	/// name is the text after the first '/', so "Car/Red" gives "Red". A path with an unknown
	/// prefix caches null.
	/// </summary>
	private static Object Resolve(string path)
	{
		Object asset;
		if (mAssets.TryGetValue(path, out asset)) return asset;
		string name = path.Substring(path.IndexOf('/') + 1);
		if (path.StartsWith("Car/")) asset = Host.Asset(BuildCar(name));
		else if (path.StartsWith("Track/")) asset = Host.Asset(BuildTrack(name));
		else if (path.StartsWith("SkyBox/")) asset = new Material(name);
		mAssets[path] = asset;
		return asset;
	}

	// The car on the player layer, with every child that Player finds by name.
	private static GameObject BuildCar(string name)
	{
		GameObject car = new GameObject(name);
		car.layer = NumDef.LAYER_PLAYER;
		car.AddComponent<Rigidbody>();
		Player player = car.AddComponent<Player>();
		player.kEditorName = name;
		// The wheel paths start at the car's own name, so "Red" gives "Red/Model/Wheel_LB".
		player.kLeftBackWheelPath = name + "/Model/Wheel_LB";
		player.kRightBackWheelPath = name + "/Model/Wheel_RB";

		GameObject model = Child(car, "Model");
		Child(model, "Wheel_LB").transform.localPosition = new Vector3(-0.8f, 0.0f, -1.2f);
		Child(model, "Wheel_RB").transform.localPosition = new Vector3(0.8f, 0.0f, -1.2f);
		Child(car, "LookAt").transform.localPosition = new Vector3(0.0f, 0.0f, 5.0f);
		Child(car, "SkidSmoke_LB").AddComponent<ParticleEmitter>();
		Child(car, "SkidSmoke_RB").AddComponent<ParticleEmitter>();
		// The wheel colliders sit 0.8 either side of centre, with the front pair at +1.2 and the
		// back pair at -1.2. The back pair matches the model's wheels.
		Child(car, "Wheel_LF_Collider").transform.localPosition = new Vector3(-0.8f, 0.0f, 1.2f);
		Child(car, "Wheel_RF_Collider").transform.localPosition = new Vector3(0.8f, 0.0f, 1.2f);
		Child(car, "Wheel_LB_Collider").transform.localPosition = new Vector3(-0.8f, 0.0f, -1.2f);
		Child(car, "Wheel_RB_Collider").transform.localPosition = new Vector3(0.8f, 0.0f, -1.2f);
		foreach (string skid in new string[] { "LeftSkidMark", "RightSkidMark" })
		{
			GameObject mark = Child(car, skid);
			// SkidMark.CreateMeshInfo puts its mesh into this MeshFilter.
			mark.AddComponent<MeshFilter>();
			mark.AddComponent<SkidMark>().kAutoHide = true;
		}
		return car;
	}

	// A straight road of pieces along +Z on the default layer; the car starts over the first one.
	// The second piece hides its scenery while the car is on it and starts a linked animation.
	private static GameObject BuildTrack(string name)
	{
		GameObject trackRoot = new GameObject(name);
		trackRoot.AddComponent<TrackList>();
		for (int index = 0; index < TRACK_PIECES; index++)
		{
			GameObject piece = Child(trackRoot, "Piece" + index);
			// Piece i starts at z = 40i - 5, giving -5, 35, 75 and 115. The road box then spans
			// local z 0 to 40, and its top face is at y 0.
			piece.transform.position = new Vector3(0.0f, 0.0f, index * PIECE_LENGTH - 5.0f);
			Track track = piece.AddComponent<Track>();
			track.kTrackSize = PIECE_LENGTH;
			GameObject road = Child(piece, "Road");
			BoxCollider box = road.AddComponent<BoxCollider>();
			box.center = new Vector3(0.0f, -0.5f, PIECE_LENGTH * 0.5f);
			box.size = new Vector3(ROAD_WIDTH, 1.0f, PIECE_LENGTH);
			if (index == 1)
			{
				track.kHideList.Add(Child(piece, "Scenery"));
				GameObject link = Child(piece, "Link");
				// ExtremeTrackLink.StartAnimation plays this Animation component.
				link.AddComponent<Animation>();
				track.kExtremeTrackLink = link.AddComponent<ExtremeTrackLink>();
			}
			if (index == TRACK_PIECES - 1)
			{
				// Only the last piece gets the From, To and Camera markers: at local z 2 and 38,
				// and to the side and above the piece's middle.
				Child(piece, "From").transform.localPosition = new Vector3(0.0f, 0.0f, 2.0f);
				Child(piece, "To").transform.localPosition = new Vector3(0.0f, 0.0f, PIECE_LENGTH - 2.0f);
				Child(piece, "Camera").transform.localPosition = new Vector3(6.0f, 4.0f, PIECE_LENGTH * 0.5f);
			}
		}
		return trackRoot;
	}
}
