using UnityEngine;

/// <summary>
/// Scene-wide references: the camera rig is set in the scene, the car by Player.Prepare and the
/// built track by TrackList.Prepare.
/// </summary>
public class HierarchyMember : MonoBehaviour {

	public static HierarchyMember instance = null;

	public Player _Player;
	public PlayerCamera _PlayerCamera;
	public TrackList _TrackList;

	void Awake () {
		instance = this;
	}
}
