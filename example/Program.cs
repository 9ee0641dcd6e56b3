/*
 * Runs the game without a window, driven by text commands. The save file comes from the first
 * argument, or from save.prefs next to the executable. The scene is built and two seconds of
 * frames run, then lines from standard input go to Command, which turns each into the call a
 * button, touch or key would make and returns a one-line reply. State assembles a text snapshot of
 * saved values, the race, the car, the UI widgets and the object pools. When input ends, Host is
 * reset and the prefs are saved.
 */
using System;
using System.Globalization;
using System.IO;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using TapjoyUnity;
using UnityEngine;

/// <summary>
/// The start: does the engine's part. Builds the scene, keeps saved data in a file, runs frames and turns
/// typed commands (or a piped script of them) into what a player does or a scene button calls.
/// </summary>
public static class Program
{
	private const string HELP = "commands: wait S, car N, track N, play, left, right, release, back, replay, stop, coins N, "
		+ "buy coins, buy noad, restore, music on|off, sound on|off, pause, continue, share, board, offline, online, ad, effect, "
		+ "earn, offer ITEM N, speedhack, state, quit";

	public static void Main(string[] args)
	{
		// The prefs are opened before Scene.Build because components it adds, such as AdsManager
		// and UI2DManager, read ObscuredPrefs in Awake.
		PlayerPrefs.Open(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "save.prefs"));
		Scene.Build();
		// Two seconds of frames run before the title is checked, so the components' Start and
		// first Update have already happened.
		Host.Run(2.0f);
		Console.WriteLine("title ready: TapToPlay " + (Scene.kTitle.transform.Find("TapToPlay").gameObject.activeSelf ? "shown" : "hidden"));
		Console.WriteLine(HELP);
		string line;
		// The loop ends at end of input (ReadLine returns null, as at the end of a piped script)
		// or on a line that trims to "quit". Blank lines are skipped, and every other line is
		// echoed with "> " before its reply.
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			if (line.Trim().Length == 0) continue;
			Console.WriteLine("> " + line.Trim());
			Console.WriteLine(Command(line.Trim()));
		}
		Host.Reset();
		PlayerPrefs.Save();
		Console.WriteLine("saved, bye");
	}

	// Carries out one command and says what it did.
	public static string Command(string line)
	{
		// Callers must pass non-blank text, since words[0] is read without a check.
		// RemoveEmptyEntries makes repeated spaces act as one separator.
		string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		StagePlayManager stage = StagePlayManager.Instance;
		// A missing argument becomes the empty string, which fails every TryParse below and gives
		// "bad number: ".
		string argument = words.Length > 1 ? words[1] : string.Empty;
		int number;
		float seconds;
		switch (words[0])
		{
		case "wait":
			// The invariant culture makes "1.5" parse the same on every machine locale. Negative
			// durations are refused.
			if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0) return "bad number: " + argument;
			Host.Run(seconds);
			return "waited " + seconds + " s";
		case "car":
		case "track":
			bool isCar = words[0] == "car";
			int count = isCar ? DB.kCarInfoList.Count : DB.kTrackInfoList.Count;
			// The index must lie in [0, count) of the chosen list. With three tracks, "track 3" is
			// refused.
			if (!int.TryParse(argument, out number) || number < 0 || number >= count) return "bad number: " + argument;
			// A track whose prefab key holds 0 is locked and cannot be selected. Cars get no such
			// check here.
			if (!isCar && ObscuredPrefs.GetInt(DB.kTrackInfoList[number].prefab) == 0) return "track " + number + " is locked";
			if (isCar) stage.SetSelectCar(number);
			else stage.SetSelectTrack(number);
			GoogleAnalyticsManager.instance.Select(isCar ? "CAR" : "TRACK", number);
			Host.Run(1.5f);
			return words[0] + " " + number + " selected";
		case "play":
			// No frames run here, so a following wait is what advances the race.
			stage.ReadyToStart();
			stage.PlayStart();
			GoogleAnalyticsManager.instance.Race(stage.kSelectTrack, "START", stage.kSelectCar);
			return "playing";
		case "left":
		case "right":
			// The touch lands at a quarter or three quarters of the screen width, at mid-height.
			// It stays down until release lifts it at the centre.
			EasyTouch.TouchDown(new Vector2(Screen.width * (words[0] == "left" ? 0.25f : 0.75f), Screen.height * 0.5f));
			return "touching " + words[0];
		case "release":
			EasyTouch.TouchUp(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
			return "released";
		case "back":
			// In Unity, the Android back key arrives as Escape. One frame is run so an Update can
			// see the press.
			Host.PressKey(KeyCode.Escape);
			Host.Frame();
			return "back pressed";
		case "replay":
			stage.ReadyToRecord();
			return stage.IsRecordEnble() ? "replay requested" : "no replay: car or track changed since the last run";
		case "stop":
			// The button is shown by UI2DManager.RecordButtonOn. When it is hidden, the command
			// does nothing.
			if (!UI2DManager.Instance.transform.Find("RecordButton").gameObject.activeSelf) return "no record button is shown";
			stage.RecordStop();
			return "record button pressed";
		case "coins":
			if (!int.TryParse(argument, out number)) return "bad number: " + argument;
			// Any integer is passed on, negative ones included.
			stage.SetAddMoney(number);
			return "coins " + number;
		case "buy":
			if (argument == "coins") IAPManager.instance.buyCoinBundle();
			else if (argument == "noad") IAPManager.instance.buyNoAD();
			else return "buy what? coins or noad";
			return "buying " + argument;
		case "restore":
			IAPManager.instance.restorePurchase();
			return "restoring purchases";
		case "music":
		case "sound":
			// Only the exact words on and off are accepted.
			if (argument != "on" && argument != "off") return "on or off?";
			if (words[0] == "music") SoundManager.instance.SetMusic(argument == "on");
			else SoundManager.instance.SetSound(argument == "on");
			return words[0] + " " + argument;
		case "pause":
			stage.kIsPause = true;
			SoundManager.instance.Puase(true, true);
			return "paused";
		case "continue":
			stage.kIsPause = false;
			SoundManager.instance.Continue();
			return "continued";
		case "share":
			stage.TakeScreenshot();
			return "sharing";
		case "board":
			StoreGameAssistManager.instance.showLeaderBoard();
			return "leaderboard";
		case "offline":
		case "online":
			// Reachability is set directly. Online is reported as reachable over a local network.
			Application.internetReachability = words[0] == "online" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
			return words[0];
		case "ad":
			stage.ResetAdChargeTime();
			return "ad button pressed";
		case "effect":
			// The spark object is made active before Play is called.
			Scene.kSpark.SetActive(true);
			Scene.kSpark.GetComponent<ParticlePoolObject>().Play();
			return "effect playing";
		case "earn":
			Tapjoy.EarnCurrency();
			return "Tapjoy reports its balance";
		case "offer":
			// Needs both ITEM and an integer N. With no third word, the reply is "bad number: "
			// with nothing after it.
			if (words.Length < 3 || !int.TryParse(words[2], out number)) return "bad number: " + (words.Length < 3 ? string.Empty : words[2]);
			TJPlacement.ServerRequest("Offer", argument, number);
			// N of 0 is reported as a purchase of ITEM, and any other N as that many of ITEM.
			return "Tapjoy asks for " + (number == 0 ? "a purchase of " + argument : number + " " + argument);
		case "speedhack":
			SpeedHackDetector.Detect();
			return "speed hack reported";
		case "state":
			return State();
		}
		// Words the switch does not handle fall through to here and get the help text.
		return "unknown command: " + words[0] + "\n" + HELP;
	}

	/// <summary>
	/// Builds one summary line, then a player line when a car exists, then one line per track with
	/// its open flag, best time and world rank (keyed by the track's UID). It ends with the
	/// UI2DManager children and the pool counts. Numbers use the invariant culture.
	/// </summary>
	public static string State()
	{
		StagePlayManager stage = StagePlayManager.Instance;
		Player player = HierarchyMember.instance._Player;
		string text = "coins " + ObscuredPrefs.GetInt(StrDef.MY_COIN) + ", car " + stage.kSelectCar + ", track " + stage.kSelectTrack
			+ ", lap time " + stage.kTimeLab.ToString(CultureInfo.InvariantCulture) + ", play time " + stage.kPlayTimeLab.ToString("0.00", CultureInfo.InvariantCulture)
			+ ", progress " + stage.kCurrentTrackSize + "/" + stage.kTotalTrackSize
			+ ", play " + stage.kIsPlay + ", replay " + stage.kIsRecord + ", ad time " + stage.kAdChargeTime.ToString("0.0", CultureInfo.InvariantCulture)
			+ ", music " + SoundManager.instance.kIsMusic + ", sound " + SoundManager.instance.kIsSound + ", no ads " + AdsManager.instance.mIsRemoveAD;
		// The player is null until a car has been built.
		if (player != null)
			text += "\nplayer: speed " + player.kCurrentVelocity.ToString("0.00", CultureInfo.InvariantCulture) + ", fallen " + player.kIsFallen + ", finish " + player.kIsFinish
				+ ", position " + player.transform.position;
		for (int index = 0; index < DB.kTrackInfoList.Count; index++)
		{
			DB.TrackInfo track = DB.kTrackInfoList[index];
			text += "\ntrack " + index + " " + track.name + ": open " + ObscuredPrefs.GetInt(track.prefab) + ", best " + ObscuredPrefs.GetFloat(track.prefab + StrDef.TRACK_BEST_TIME).ToString(CultureInfo.InvariantCulture)
				+ ", rank " + ObscuredPrefs.GetInt(StrDef.TRACK_BEST_TIME_WORLD_RANK + track.UID);
		}
		text += "\nwidgets:";
		// Each widget is shown as its name plus + or - for activeSelf, then its label text in
		// quotes, e.g. Coin+"120".
		foreach (Transform widget in Widgets()) text += " " + widget.name + (widget.gameObject.activeSelf ? "+" : "-") + Label(widget);
		text += "\npool:";
		foreach (var pool in ObjectPoolManager.instance.kPool) text += " " + pool.Key + " " + pool.Value.Count;
		return text;
	}

	private static System.Collections.Generic.IEnumerable<Transform> Widgets()
	{
		Transform root = UI2DManager.Instance.transform;
		for (int index = 0; index < root.childCount; index++) yield return root.GetChild(index);
	}

	private static string Label(Transform widget)
	{
		UILabel label = widget.GetComponent<UILabel>();
		return label == null ? string.Empty : "\"" + label.text + "\"";
	}
}
