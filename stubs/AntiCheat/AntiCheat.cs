// Stand-in for the anti-cheat plug-in: prefs kept in plain PlayerPrefs, and a speed-hack detector that only Detect() fires.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0.0f) { return PlayerPrefs.GetFloat(key, defaultValue); }
		public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
		public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }
	}
}

namespace CodeStage.AntiCheat.Detectors
{
	public static class SpeedHackDetector
	{
		private static Action sCallback;

		public static void StartDetection(Action callback)
		{
			sCallback = callback;
			Debug.Log("[AntiCheat] speed-hack detection started");
		}

		// Stand-in only: reports a speed hack to the callback kept by StartDetection.
		public static void Detect()
		{
			Debug.Log("[AntiCheat] speed hack detected" + (sCallback == null ? ", nobody listening" : ""));
			if (sCallback != null) sCallback();
		}
	}
}
