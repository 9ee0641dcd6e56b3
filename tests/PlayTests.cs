/*
 * Drives the game's play loop end to end through a host that advances simulated time. It covers
 * start-up, car and track choice, driving, finishing, falling, replay recording and the back key,
 * and then the rules beneath them: level-to-stat mapping, XML defaults, track unlocking, skid-mark
 * meshes and a one-time prefs update. Tests start from Launch or build the scene themselves, steer
 * the game with Program.Command text commands or direct Stage calls, and advance time with
 * Host.Run, Host.Frame or RunUntil. They assert on game state, saved ObscuredPrefs values, widget
 * visibility and lines in the captured Log. Many tests end on Host.Errors being zero, so an
 * exception thrown anywhere during the run also fails them.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using InnerDriving;
using UnityEngine;
using Xunit;

/// <summary>The play loop (jobs J1–J8) and the rules it rests on.</summary>
public class PlayTests : GameTest
{
	/// <summary>
	/// Reads a non-public instance field of the owner's runtime type by reflection. A misspelt name
	/// makes GetField return null, so the call throws instead of failing an assertion.
	/// </summary>
	private static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
	}

	/// <summary>
	/// Counts non-overlapping occurrences of the literal text in the whole log; Regex.Escape stops
	/// brackets such as those in [GooglePlay] from being read as a character class.
	/// </summary>
	private int Count(string text) { return Regex.Matches(Log, Regex.Escape(text)).Count; }

	/// <summary>
	/// activeSelf is the widget's own flag, so a widget under an inactive parent still counts as
	/// shown.
	/// </summary>
	private bool Shown(string widget) { return Widget(widget).activeSelf; }

	/// <summary>
	/// Starts a replay and waits past the start of recording: J7 shows recording still off at 0.9 s
	/// and on by 1.1 s, so 1.2 s leaves a margin.
	/// </summary>
	private void Replay()
	{
		Program.Command("replay");
		Host.Run(1.2f);
		Assert.True(Stage.kIsRecord);
	}

	// J1
	[Fact]
	public void StartUp_RestoresSavedChoiceAndShowsTitle()
	{
		// The saved choices are written before the scene is built so that start-up reads car 1 and
		// track 2; track index 2 is the third row, hence the Track03 clone checked below.
		ObscuredPrefs.SetInt("SelectCar", 1);
		ObscuredPrefs.SetInt("SelectTrack", 2);
		Scene.Build();
		GameObject tap = Scene.kTitle.transform.Find("TapToPlay").gameObject;
		// The camera and the tap prompt stay hidden through 0.9 s and appear by 1.1 s, which
		// brackets the title's reveal time.
		Host.Run(0.9f);
		Assert.False(Stage.kMainCamera.gameObject.activeSelf || tap.activeSelf);
		Host.Run(0.2f);
		Assert.True(Stage.kMainCamera.gameObject.activeSelf && tap.activeSelf);

		Assert.Equal(3, DB.kCarInfoList.Count);
		Assert.Equal("Summit Road", DB.kTrackInfoList[2].name);
		// The test never writes Car01 or Track01, so start-up itself must set both to 1.
		Assert.Equal(1, ObscuredPrefs.GetInt("Car01"));
		Assert.Equal(1, ObscuredPrefs.GetInt("Track01"));
		Assert.Equal(9.5f, Car.kMaxVelocity);
		Assert.Equal("Track03(Clone)", HierarchyMember.instance._TrackList.name);
		Assert.Equal("TOUCH TO PLAY", tap.GetComponent<UILabel>().text);
		Assert.Equal("title_main", Scene.kTitle.transform.Find("TitleMain").GetComponent<UISprite>().spriteName);
		// Within the next second, Google Play is asked to connect exactly once and already reports
		// itself connected.
		Host.Run(1.0f);
		Assert.Equal(1, Count("[GooglePlay] connect asked"));
		Assert.Equal(GPConnectionState.STATE_CONNECTED, GooglePlayConnection.state);
		Assert.Equal(0, Host.Errors);
	}

	// J2
	[Fact]
	public void SelectCar_SavesAndRebuildsWithLevelStats()
	{
		Launch();
		Player old = Car;
		// Switching cars destroys the old Player. Unity's overloaded == makes a destroyed object
		// compare equal to null, which is why == is used here rather than Assert.Null.
		Program.Command("car 2");
		Assert.Equal(2, ObscuredPrefs.GetInt("SelectCar"));
		Assert.True(old == null);
		// Car 2's stats after the rebuild, in the order max velocity, min velocity, acceleration,
		// break and curve.
		Assert.Equal(new float[] { 11.0f, 5.4f, 7.0f, 5.0f, 7.5f }, new float[] { Car.kMaxVelocity, Car.kMinVelocity, Car.kAcceleration, Car.kBreak, Car.kCurve });
		Assert.Equal(0, Host.Errors);
	}

	// J3
	[Fact]
	public void SelectTrack_SavesRebuildsAndLightsFromRow()
	{
		Launch();
		TrackList old = HierarchyMember.instance._TrackList;
		// The loading overlay is raised before the switch so the test can see it stay up through
		// 0.5 s and close by 1.2 s.
		UI2DManager.Instance.Loading(true);
		Stage.SetSelectTrack(2);
		Host.Run(0.5f);
		Assert.Equal(2, ObscuredPrefs.GetInt("SelectTrack"));
		Assert.True(old == null);
		Assert.Equal("Track03(Clone)", HierarchyMember.instance._TrackList.name);
		// Ambient colour and skybox come from track 2's data row; the row's channel values are
		// divided by 255 to reach Unity's 0–1 colour range.
		Assert.Equal(new Color(96f / 255, 110f / 255, 160f / 255), RenderSettings.ambientLight);
		Assert.Equal("Night", RenderSettings.skybox.name);
		Assert.True(Shown("Loading"));
		Host.Run(0.7f);
		Assert.False(Shown("Loading"));
		Assert.Equal(0, Host.Errors);
	}

	// J4
	[Fact]
	public void Drive_AcceleratesSteersSkidsAndSamples()
	{
		Launch();
		Play();
		// After 2.5 s the car is at top speed. The 240–260 recorded positions over those 2.5 s
		// work out to roughly 100 samples a second.
		Host.Run(2.5f);
		Assert.Equal(Car.kMaxVelocity, Car.kCurrentVelocity);
		Assert.Equal(0.0f, Car.transform.position.y, 3);
		Assert.InRange(Stage.kPlayTimeLab, 2.4f, 2.6f);
		Assert.InRange(Field<List<Vector3>>(Stage, "mRecordPositionList").Count, 240, 260);
		// The current track size is polled because it is set some time after play starts; once
		// set, it equals one piece length.
		RunUntil(() => Stage.kCurrentTrackSize > 0, 5.0f);
		Assert.Equal(Scene.PIECE_LENGTH, Stage.kCurrentTrackSize);

		Program.Command("left");
		Host.Run(0.5f);
		Assert.False(Car.kIsFallen);
		// Steering left sets the handle to -1. The skid that follows keeps speed at least 1 below
		// the top and slows time to between 0.8 and 0.95, while smoke, skid sound and skid-mark
		// vertices all appear.
		Assert.Equal(-1.0f, Car.kHandleValue);
		Assert.InRange(Car.kCurrentVelocity, Car.kMinVelocity, Car.kMaxVelocity - 1.0f);
		Assert.InRange(Time.timeScale, 0.8f, 0.95f);
		Assert.True(Car.transform.Find("SkidSmoke_LB").GetComponent<ParticleEmitter>().emit);
		Assert.True(SoundManager.instance.transform.Find("SkidEffect").GetComponent<AudioSource>().isPlaying);
		Assert.NotEmpty(Field<SkidMark>(Car, "mLeftSkidMark").GetComponent<MeshFilter>().mesh.vertices);

		// The wheel angle is kept so the test can check that it at least halves within 0.3 s. Time
		// scale returns to 1 on release itself, before any frame runs.
		float turning = Mathf.Abs(Car.kCurrentWheelRot);
		Program.Command("release");
		Assert.Equal(1.0f, Time.timeScale);
		Host.Run(0.3f);
		Assert.InRange(Mathf.Abs(Car.kCurrentWheelRot), 0.0f, turning / 2);
		Assert.Equal(0, Host.Errors);

		// A default-layer collider that belongs to no piece is driven over without leaving the piece.
		GameObject bump = new GameObject("Bump");
		// The bump sits 3 units ahead, twice the road width across and 4 units long, so the car
		// reaches it within the half second that follows.
		bump.transform.position = Car.transform.position + new Vector3(0.0f, 0.0f, 3.0f);
		bump.AddComponent<BoxCollider>().size = new Vector3(Scene.ROAD_WIDTH * 2, 0.2f, 4.0f);
		Transform piece = Car.kCurrentTrack;
		Host.Run(0.5f);
		Assert.Equal(piece, Car.kCurrentTrack);
		Assert.Equal(0, Host.Errors);
	}

	// J5
	[Fact]
	public void Finish_RecordsTimeOpensNextTrackAndSavesBest()
	{
		Launch();
		DriveToFinish();
		// A lap of 3–6 s is what DriveToFinish is expected to produce, and the play timer must
		// stop at the same value.
		float lap = Stage.kTimeLab;
		Assert.InRange(lap, 3.0f, 6.0f);
		Assert.Equal(lap, Stage.kPlayTimeLab);
		Vector3 from = Stage.kFinishTrack.transform.Find("From").position;
		// Only x and z are compared: the car is placed horizontally at the finish piece's From
		// point, while its height is left free.
		Assert.Equal(new Vector2(from.x, from.z), new Vector2(Car.transform.position.x, Car.transform.position.z));
		Assert.Equal(PlayerCamera.Mode.Finish, HierarchyMember.instance._PlayerCamera.kMode);
		// Finishing track 1 unlocks Track02 and shows the new-track notice at once, before the
		// result screen.
		Assert.Equal(1, ObscuredPrefs.GetInt("Track02"));
		Assert.Equal("New track open!", Widget("Notice").GetComponent<UILabel>().text);
		Assert.True(Shown("Notice") && Shown("NewTrack"));

		// The result screen appears between 2.8 and 3.1 s after the finish, together with the
		// saved best time and the board submission; the rank and the analytics event follow 0.1 s
		// later.
		Host.Run(2.8f);
		Assert.False(Shown("Result"));
		Host.Run(0.3f);
		Assert.True(Shown("Result"));
		Assert.Equal(lap, ObscuredPrefs.GetFloat("Track01BestTime"));
		// The cast to long truncates, so a lap of 4.5678 s would be submitted as 4567.
		Assert.Contains("[GooglePlay] submit " + (long)(lap * 1000) + " to board board_track_1", Log);
		Host.Run(0.1f);
		Assert.Equal(1, ObscuredPrefs.GetInt("WorldRank0"));
		Assert.Contains("[Tapjoy] event RACE/FINISH = 0", Log);
		Assert.Equal(0, Host.Errors);
	}

	// J6
	[Fact]
	public void Fall_EndsTheRunAfterADelay()
	{
		Launch();
		DriveOffRoad();
		// A fall stores positive infinity as the lap time, and the result screen later shows it as
		// FALL.
		Assert.Equal(float.PositiveInfinity, Stage.kTimeLab);
		Assert.Equal(PlayerCamera.Mode.Fallen, HierarchyMember.instance._PlayerCamera.kMode);
		// The run still counts as playing 1.2 s after the fall and ends within the next second; by
		// then the car's fallen flag is cleared.
		Host.Run(1.2f);
		Assert.True(Stage.kIsPlay);
		RunUntil(() => !Stage.kIsPlay, 1.0f);
		Assert.False(Car.kIsFallen);
		Assert.Equal("FALL", Widget("Result/Time").GetComponent<UILabel>().text);
		Assert.Contains("[Tapjoy] event RACE/DROP = 0", Log);
		Assert.Equal(0, Host.Errors);
	}

	// J7, with a speed hack detected before the replay
	[Fact]
	public void Replay_PlaysSamplesRecordsAndReturns()
	{
		Launch();
		DriveToFinish();
		Host.Run(3.2f);
		// A speed hack is detected just before the replay, and the rest of the test expects the
		// replay to play and record regardless.
		SpeedHackDetector.Detect();
		Program.Command("replay");
		Assert.True(Shown("Record"));
		Host.Run(0.9f);
		Assert.False(Stage.kIsRecord);
		Host.Run(0.2f);
		Assert.True(Stage.kIsRecord);
		Assert.Contains("[Everyplay] start recording asked", Log);
		// Over 1 s of replay the car must move more than 5 units along z, which shows the samples
		// are being played back.
		float z = Car.transform.position.z;
		Host.Run(1.0f);
		Assert.True(Car.transform.position.z > z + 5.0f);

		// The replay stops on its own within 25 s. kTimeLab then holds a value between 100000 and
		// 600000, and the metadata record is that value passed through TimeText.
		RunUntil(() => !Stage.kIsRecord, 25.0f);
		Assert.True(Shown("Result"));
		Assert.Equal(1, Count("[Everyplay] stop recording asked"));
		Assert.InRange(Stage.kTimeLab, 100000, 600000);
		Assert.Contains("[Everyplay] metadata track = Harbor Loop", Log);
		Assert.Contains("[Everyplay] metadata title = FINISHED", Log);
		Assert.Contains("[Everyplay] metadata record = " + UI2DManager.TimeText(Stage.kTimeLab), Log);
		Assert.Equal(0, Host.Errors);
	}

	// J8: the back key's two branches
	[Fact]
	public void BackKey_OpensQuitPanelOrStopsReplay()
	{
		Launch();
		// Outside a replay the back key toggles the quit panel. During a replay it leaves the
		// panel closed and sends one stop request, and the recording flag clears on the following
		// frame.
		Program.Command("back");
		Assert.True(Shown("QuitPannel"));
		Program.Command("back");
		Assert.False(Shown("QuitPannel"));

		DriveToFinish();
		Host.Run(3.2f);
		Replay();
		Program.Command("back");
		Assert.False(Shown("QuitPannel"));
		Assert.Equal(1, Count("[Everyplay] stop recording asked"));
		Host.Frame();
		Assert.False(Stage.kIsRecord);
		Assert.Equal(0, Host.Errors);
	}

	[Fact]
	public void CarStats_LevelOutsideOneToTenKeepsPrefabValue()
	{
		Launch();
		// The row's levels are edited in place before the car is chosen. Levels 0 and 11 lie
		// outside 1–10 and keep the prefab's max and min velocity, while levels 1 and 10 map to
		// 3.5 acceleration and 8.5 curve.
		DB.CarInfo info = DB.kCarInfoList[1];
		info.maxSpeedLevel = 0;
		info.minSpeedLevel = 11;
		info.accelerationLevel = 1;
		info.curveLevel = 10;
		Program.Command("car 1");
		Assert.Equal(new float[] { 10.0f, 5.0f, 3.5f, 8.5f }, new float[] { Car.kMaxVelocity, Car.kMinVelocity, Car.kAcceleration, Car.kCurve });
	}

	[Fact]
	public void Xml_UnknownClassOrLevelKeepsDefaultAndOpenTrackIsOptional()
	{
		string car = "<Data><ID>0</ID><Name>a</Name><MaxSpeed>1</MaxSpeed><MinSpeed>1</MinSpeed><Acceleration>1</Acceleration>"
			+ "<Break>1</Break><Curve>1</Curve><Price>0</Price><Class>{0}</Class><Prefab>p</Prefab><Sprite>s</Sprite></Data>";
		string track = "<Data><ID>0</ID><Name>a</Name><SkyBox>k</SkyBox><AmbientRed>0</AmbientRed><AmbientGreen>0</AmbientGreen>"
			+ "<AmbientBlue>0</AmbientBlue><Prefab>p</Prefab><Level>{0}</Level>{1}<Sprite>s</Sprite><Mission1>1</Mission1>"
			+ "<Mission2>1</Mission2><Mission3>1</Mission3><Mission4>1</Mission4></Data>";
		// Every row uses the same template with only the class or level filled in. Classes D, X
		// and d give D, S and S, so only the exact uppercase name matches and anything else gives
		// S. Levels Extreme and EXTREME give Extreme and Easy.
		Host.Resolver = path => new TextAsset(path == "Data/RuleCar"
			? "<Car>" + string.Format(car, "D") + string.Format(car, "X") + string.Format(car, "d") + "</Car>"
			: "<Track>" + string.Format(track, "Extreme", "<OpenTrack>q</OpenTrack>") + string.Format(track, "EXTREME", "") + "</Track>");
		// The loaders are non-public static methods, so they are invoked by reflection with the
		// resource name as their only argument.
		typeof(DB).GetMethod("CarXmlLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "RuleCar" });
		typeof(DB).GetMethod("TrackXmlLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "RuleTrack" });

		Assert.Equal(new[] { DB.CarClass.D, DB.CarClass.S, DB.CarClass.S }, DB.kCarInfoList.ConvertAll(c => c.classLevel));
		Assert.Equal(new[] { DB.DriveLevel.Extreme, DB.DriveLevel.Easy }, DB.kTrackInfoList.ConvertAll(t => t.driveLevel));
		// A row without an OpenTrack element leaves openTrack null rather than empty.
		Assert.Equal("q", DB.kTrackInfoList[0].openTrack);
		Assert.Null(DB.kTrackInfoList[1].openTrack);
	}

	[Fact]
	public void NextTrack_AnnouncedOnlyWhileClosed()
	{
		Launch();
		// Track02 is already open, so finishing track 1 must not announce it; the same check is
		// then made on track 2 with Track03 preset.
		ObscuredPrefs.SetInt("Track02", 1);
		DriveToFinish();
		Assert.False(Shown("Notice") || Shown("NewTrack"));

		Host.Run(3.2f);
		ObscuredPrefs.SetInt("Track03", 1);
		Program.Command("track 2");
		DriveToFinish();
		Assert.False(Shown("Notice") || Shown("NewTrack"));
		Assert.Equal(0, Host.Errors);
	}

	[Fact]
	public void Replay_OnlyOnTheLastRunsCarAndTrack()
	{
		Launch();
		DriveOffRoad();
		Host.Run(2.0f);
		// After a fall, changing car makes the last run's replay unavailable: the command's reply
		// starts with no replay, and nothing records or shows the record widget.
		Program.Command("car 1");
		Assert.StartsWith("no replay", Program.Command("replay"));
		Host.Run(1.2f);
		Assert.False(Stage.kIsRecord || Shown("Record"));

		Program.Command("car 0");
		ObscuredPrefs.SetInt("Track02", 1);
		Program.Command("track 1");
		// Going back to car 0 on another track is refused as well; only the original car and track
		// together replay.
		Assert.StartsWith("no replay", Program.Command("replay"));
		Program.Command("track 0");
		Replay();
		// RecordStop followed by one frame ends the replay, so no recording is left running.
		Stage.RecordStop();
		Host.Frame();
		Assert.Equal(0, Host.Errors);
	}

	[Fact]
	public void ReplayStop_SentOncePerReplay()
	{
		Launch();
		DriveToFinish();
		Host.Run(3.2f);
		Replay();
		Host.Run(2.0f);
		Assert.True(Shown("RecordButton"));
		// Two stop calls send a single stop request, and the next replay sends its own, which
		// brings the count to 2.
		Stage.RecordStop();
		Stage.RecordStop();
		Assert.False(Shown("RecordButton"));
		Assert.Equal(1, Count("[Everyplay] stop recording asked"));
		Host.Frame();
		Assert.False(Stage.kIsRecord);
		Replay();
		Stage.RecordStop();
		Assert.Equal(2, Count("[Everyplay] stop recording asked"));
		Assert.Equal(0, Host.Errors);
	}

	[Fact]
	public void ReplayMetadata_TimeAsMinutesSecondsMillisOrFallTitle()
	{
		Launch();
		DriveToFinish();
		Host.Run(3.2f);
		// 60.0625 s is formatted as minutes:seconds:milliseconds, giving 1:00:062, so the 62.5 ms
		// is truncated rather than rounded.
		Stage.kTimeLab = 60.0625f;
		Replay();
		Stage.RecordStop();
		Assert.Contains("[Everyplay] metadata record = 1:00:062", Log);

		Host.Frame();
		DriveOffRoad();
		Host.Run(2.0f);
		Replay();
		RunUntil(() => !Stage.kIsRecord, 10.0f);
		Assert.Contains("[Everyplay] metadata title = DROP", Log);
		// After a fall the title is DROP and the record value is empty, so the logged line ends
		// right after the equals sign and its space.
		Assert.Contains("[Everyplay] metadata record = " + System.Environment.NewLine, Log);
		Assert.Equal(0, Host.Errors);
	}

	[Fact]
	public void TopParentComponent_FindsTopmostHolderOrNull()
	{
		GameObject root = new GameObject("root");
		root.AddComponent<Track>();
		GameObject piece = Scene.Child(root, "piece");
		piece.AddComponent<Track>();
		GameObject road = Scene.Child(Scene.Child(piece, "mid"), "road");
		// TopParentComponent climbs to the highest ancestor that holds the named component. Both
		// root and piece hold Track and root wins; with no holder at all it returns null.
		Assert.Same(root.transform, road.transform.TopParentComponent("Track"));
		Assert.Null(road.transform.TopParentComponent("TrackList"));
	}

	[Fact]
	public void SkidMark_JoinsStripsAndFadesOnlyWithAutoHide()
	{
		SkidMark mark = new GameObject("mark").AddComponent<SkidMark>();
		mark.gameObject.AddComponent<MeshFilter>();
		// Each AddSkidMark returns the new point's index; -1 as the last argument starts a new
		// strip, and an index joins the point to that earlier one.
		mark.kAutoHide = false;
		mark.CreateMeshInfo();
		Mesh mesh = mark.GetComponent<MeshFilter>().mesh;
		int a = mark.AddSkidMark(Vector3.zero, Vector3.up, 1, 0.4f, -1);
		int b = mark.AddSkidMark(Vector3.forward, Vector3.up, 1, 0.4f, a);
		int c = mark.AddSkidMark(Vector3.right, Vector3.up, 1, 0.4f, -1);
		Host.Frame();
		Assert.Equal(new[] { 0, 1, 2 }, new[] { a, b, c });
		// One joined pair gives 4 vertices, while the lone third point adds none. Joining a fourth
		// point to it makes two segments, so 2 × 2 triangles × 3 indices = 12, and with auto-hide
		// off nothing fades over 5 s.
		Assert.Equal(4, mesh.vertices.Length);
		mark.AddSkidMark(Vector3.right + Vector3.forward, Vector3.up, 1, 0.4f, c);
		Host.Run(5.0f);
		Assert.Equal(12, mesh.triangles.Length);
		mark.Reset();
		Assert.Empty(mesh.vertices);

		// With auto-hide on, a joined pair is visible after one frame and has disappeared 4.1 s
		// later.
		mark.kAutoHide = true;
		mark.AddSkidMark(Vector3.forward, Vector3.up, 1, 0.4f, mark.AddSkidMark(Vector3.zero, Vector3.up, 1, 0.4f, -1));
		Host.Frame();
		Assert.NotEmpty(mesh.vertices);
		Host.Run(4.1f);
		Assert.Empty(mesh.vertices);
	}

	[Fact]
	public void PatchUpdate_OpensTracksAfterBestTimesOnce()
	{
		// A best time on Track02 before start-up makes the one-time update open Track03, leave
		// Track02 closed and set ExtremeUpdate. Applying the update again after a Track01 best
		// changes nothing.
		ObscuredPrefs.SetFloat("Track02BestTime", 30.0f);
		Launch();
		Assert.Equal(1, ObscuredPrefs.GetInt("ExtremeUpdate"));
		Assert.Equal(1, ObscuredPrefs.GetInt("Track03"));
		Assert.Equal(0, ObscuredPrefs.GetInt("Track02"));
		ObscuredPrefs.SetFloat("Track01BestTime", 30.0f);
		PatchUpdate.Apply();
		Assert.Equal(0, ObscuredPrefs.GetInt("Track02"));
	}
}
