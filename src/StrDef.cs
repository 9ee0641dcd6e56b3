/*
 * Collects string keys and identifiers as compile-time constants, grouped by prefix into player
 * data, settings, track records, updates and purchases, plus a nine-cell screen position enum.
 */
using UnityEngine;

public static class StrDef {

	public const string MY_COIN = "`MyCoin2015";
	public const string MY_SELECT_CAR = "SelectCar";
	public const string MY_SELECT_TRACK = "SelectTrack";
	public const string MY_PLAY_COUNT = "GamePlayCount";
	public const string MY_AD_TIME = "ADTime";

	public const string SETTING_MUSIC = "Music";
	public const string SETTING_SOUND = "Sound";
	public const string SETTING_NO_AD = "NoAd";
	public const string SETTING_RATE_US = "RateUS";
	public const string SETTING_QUALITYLEVEL = "QUALITYLEVEL";

	public const string ACHIEVEMENT = "Achievement";
	public const string REWARD_STATE = "RewardState";

	public const string TRACK_BEST_TIME = "BestTime";
	public const string TRACK_BEST_CAR = "BestCar";
	public const string TRACK_BEST_CAR_INDEX = "BestCarIndex";
	public const string TRACK_BEST_TIME_WORLD_RANK = "WorldRank";

	public const string TRACK_MISSION = "Mission";


	public const string UPDATE_EXTREME = "ExtremeUpdate";

	public const string UPDATE_2015_09_13 = "2015_09_13";

	/// <summary>
	/// TRACK and CAR are bare names with no group prefix, unlike the entries above.
	/// </summary>
	public const string TRACK = "Track";
	public const string CAR = "Car";

	/// <summary>
	/// Purchase product identifiers, written in reverse-domain form.
	/// </summary>
	public const string IAP_NOAD = "com.cyrorix.noad";
	public const string IAP_COIN = "com.cyrorix.coinbundle";

	public const string UPLOAD_CLOUD_DATE = "UploadCloudDate";
}

/// <summary>
/// Cells run row by row from 0, so index / 3 gives the row and index % 3 the column; LowerRight is
/// 8, row 2, column 2.
/// </summary>
public enum ScreenPosition {
	UpperLeft, UpperMiddle, UpperRight,
	Left, Middle, Right,
	LowerLeft, LowerMiddle, LowerRight
}
