using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Root of a built track. Its Track children, in child order, run from the start piece to the
/// finish piece.
/// </summary>
public class TrackList : MonoBehaviour {

	private List<Track> mTrackList = new List<Track>();

	public void Prepare () {
		HierarchyMember.instance._TrackList = this;

		mTrackList.Clear();
		float totalSize = 0.0f;
		for (int i = 0; i < transform.childCount; i++) {
			Track track = transform.GetChild(i).GetComponent<Track>();
			if (track != null) {
				mTrackList.Add(track);
				totalSize += track.kTrackSize;
			}
		}

		StagePlayManager stage = StagePlayManager.Instance;
		stage.kStartTrack = mTrackList[0];
		stage.kFinishTrack = mTrackList[mTrackList.Count - 1];
		stage.kTotalTrackSize = totalSize;

		// A car built before this track still points at a piece of the destroyed one, and only
		// Player.Reset would move it on, so it starts from the new start piece.
		Player player = HierarchyMember.instance._Player;
		if (player != null) {
			player.kCurrentTrack = stage.kStartTrack.transform;
		}
	}

	public void Reset () {
		for (int i = 0; i < mTrackList.Count; i++) {
			List<GameObject> hideList = mTrackList[i].kHideList;
			for (int index = 0; index < hideList.Count; index++) {
				hideList[index].SetActive(true);
			}
		}
		StagePlayManager.Instance.kCurrentTrackSize = 0.0f;
	}
}
