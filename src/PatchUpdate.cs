using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Saved-data patch, run once: a track cleared before the track after it existed never opened
/// that track, so every track with a best time opens its OpenTrack.
/// </summary>
public static class PatchUpdate {

	public static void Apply () {
		if (ObscuredPrefs.GetInt(StrDef.UPDATE_EXTREME) == 1) {
			return;
		}

		foreach (DB.TrackInfo info in DB.kTrackInfoList) {
			if (ObscuredPrefs.GetFloat(info.prefab + StrDef.TRACK_BEST_TIME) != 0.0f && !string.IsNullOrEmpty(info.openTrack)) {
				ObscuredPrefs.SetInt(info.openTrack, 1);
			}
		}
		ObscuredPrefs.SetInt(StrDef.UPDATE_EXTREME, 1);
	}
}
