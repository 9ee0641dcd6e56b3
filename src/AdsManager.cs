using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Whether ads are removed: true once the no-ads purchase is saved under "NoAd".
/// </summary>
public class AdsManager : MonoBehaviour {

	public static AdsManager instance = null;

	public bool mIsRemoveAD = false;

	void Awake () {
		instance = this;
		mIsRemoveAD = ObscuredPrefs.GetInt(StrDef.SETTING_NO_AD) == 1;
	}
}
