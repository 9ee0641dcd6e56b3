using UnityEngine;

public enum EVERYPLAYCMD { START, STOP }

/// <summary>
/// Records the replay through Everyplay; when the recording has stopped the game returns from the
/// replay through StagePlayManager.PlayEnd.
/// </summary>
public class EveryplayManager : MonoBehaviour {

	public static EveryplayManager instance = null;

	void Awake () {
		instance = this;
		Everyplay.RecordingStopped += OnRecordingStopped;
	}

	void OnDestroy () {
		Everyplay.RecordingStopped -= OnRecordingStopped;
	}

	public void Command (EVERYPLAYCMD _cmd) {
		if (_cmd == EVERYPLAYCMD.START) {
			Everyplay.StartRecording();
		} else {
			Everyplay.StopRecording();
		}
	}

	public void SetMetaData (string _track, string _title, string _record) {
		Everyplay.SetMetadata("track", _track);
		Everyplay.SetMetadata("title", _title);
		Everyplay.SetMetadata("record", _record);
	}

	private void OnRecordingStopped () {
		// Only a replay in progress returns; PlayEnd clears kIsRecord.
		if (StagePlayManager.Instance != null && StagePlayManager.Instance.kIsRecord) {
			StagePlayManager.Instance.PlayEnd();
		}
	}
}
