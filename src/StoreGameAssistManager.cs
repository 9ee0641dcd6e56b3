/*
 * Links the game's lap times to Google Play Games leaderboards by connecting, submitting times and
 * storing each track's rank in StagePlayManager. On first connect it loads the leaderboards and
 * asks the rank of every track with a stored best time. A missing global rank triggers one
 * player-centered score request, and the reply runs the rank lookup again. After a score is
 * submitted, a score update follows, then a rank lookup for the last uploaded track. Handlers that
 * wait for a single reply subscribe just before the request and unsubscribe themselves on arrival.
 */
using UnityEngine;
using DocsPin;

public class StoreGameAssistManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so the last instance to wake is the one reached through it.
	/// </summary>
	public static StoreGameAssistManager instance;
	
	private string mCurrentLeaderBoardID;
	/// <summary>
	/// Track UID of the last lap time uploaded through GameData; used when the score update returns
	/// and when the rank request queue is empty.
	/// </summary>
	private int mCurrentTrackUID;
	// Tracks whose rank was asked again, in the order the replies come back.
	private System.Collections.Generic.Queue<int> mRankRequestTrackUIDs = new System.Collections.Generic.Queue<int>();
	
	/// <summary>
	/// Set only after a successful leaderboard load, so a failed load is retried on the next
	/// connect.
	/// </summary>
	private bool mAlreadyGetLeaderBoardInfo = false;

	void Awake(){
		instance = this;
		Debug.Log("GameCenter Awake");
	}
	
	void Start () {
		GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
		GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
		GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
		GooglePlayManager.ActionScoreSubmited += OnScoreSubmited;
		GooglePlayManager.ActionScoreRequestReceived += ActionScoreRequestReceived;
	
		// The connected event will not fire for a session that already exists, so the handler is
		// called directly.
		if(GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED) {
			// Connected Already...
			OnPlayerConnected();
			Debug.Log("CURRENT GooglePlayGame State CONNECTED");
		}
	}

	void OnDestroy() {	
		if(GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED) {
			GooglePlayConnection.Instance.disconnect();
		}
		// Unsubscribing is skipped once the plugin singleton has been destroyed.
		if(!GooglePlayConnection.IsDestroyed) {
			GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
			GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
			GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
		}
		
		if(!GooglePlayManager.IsDestroyed) {
			GooglePlayManager.ActionScoreSubmited -= OnScoreSubmited;	
			GooglePlayManager.ActionScoreRequestReceived -= ActionScoreRequestReceived;
		}
	}
	
	public void GooglePlayManagerConnect(){
		if(GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED){
			Debug.Log("ALREADY CONNECTTED GOOGLE PLAY GAME");
			return;
		}
		
		// A connection is attempted only when some network is reachable; otherwise the call does
		// nothing.
		if(Application.internetReachability != NetworkReachability.NotReachable) {
			SA_Singleton<GooglePlayConnection>.Instance.connect();
			Debug.Log("GooglePlayGame Connectting...");
		}
	}
	
	private void OnPlayerConnected() {
		Debug.Log("GooglePlayGame Player Connected");
		if(!mAlreadyGetLeaderBoardInfo)
			loadLeaderBoards();
	}

	private void OnPlayerDisconnected() {
		Debug.Log("Player Disconnected");
	}
	
	private void loadLeaderBoards(){
		// One-shot subscription: OnLeaderBoardsLoaded removes itself when the reply arrives.
		GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderBoardsLoaded;
		SA_Singleton<GooglePlayManager>.Instance.LoadLeaderBoards();
		Debug.Log("Loading Leader Boards Data...");
	}
	
	private void OnLeaderBoardsLoaded(GooglePlayResult result) {
		GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderBoardsLoaded;
		Debug.Log("Get Leader Boards Data"+result.isSuccess);
		
		if(result.isSuccess) {
			foreach(DB.TrackInfo trackInfo in DB.kTrackInfoList)
			{
				string keyTrackBestLapTime = trackInfo.prefab+"BestTime";
				float bestTrackTime = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat(keyTrackBestLapTime);
				// A zero best time, which is what a missing key returns, skips the track.
				if(bestTrackTime!=0)
					GetTrackRank(trackInfo.UID);
			}
			mAlreadyGetLeaderBoardInfo = true;
		}else{
			Debug.Log(result.message);
		}
	}

	private void GetTrackRank(int inTrackUID, bool isTwiceReq=false) {
		DocsData docs = DocsPin.DocsRoot.findData("GameData");
		if(docs != null) {
			Debug.Log("LeaderBoard TRACK "+ inTrackUID);
			// Board IDs are keyed one-based: track UID 0 reads "TRACK.1", field "boardid".
			GPLeaderBoard leaderboard = SA_Singleton<GooglePlayManager>.Instance.GetLeaderBoard(docs.get<string>("TRACK." + (inTrackUID+1), "boardid"));
			if(leaderboard != null) {
				GPScore score = leaderboard.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
				
				// -1 is treated as no global rank yet.
				if(score.rank != -1){
					StagePlayManager.Instance.SetWorldRank (inTrackUID, score.rank);
					Debug.Log(""+inTrackUID + " WORLD RANK :" + score.rank);
				}
				else{
					// Only the first pass requests fresh scores; the reply calls back with
					// isTwiceReq true, so a rank that is still missing does not request again in a
					// loop.
					if(!isTwiceReq){
						//try req once
						SA_Singleton<GooglePlayManager>.Instance.LoadPlayerCenteredScores(docs.get<string>("TRACK." + (inTrackUID+1), "boardid"),GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL, 1);
						Debug.Log(""+inTrackUID + " REGET RANK :" + docs.get<string>("TRACK." + (inTrackUID+1), "boardid"));
						// Read back by ActionScoreRequestReceived, one reply per request.
						mRankRequestTrackUIDs.Enqueue(inTrackUID);
					}
					
					// Meanwhile the friends rank, if present, is stored in place of the world
					// rank.
					score = leaderboard.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.FRIENDS);
					
					if(score.rank != -1){
						StagePlayManager.Instance.SetWorldRank (inTrackUID, score.rank);
					}
					Debug.Log(""+inTrackUID + " FRIEND RANK :" + score.rank);	
				}
				
			} else {
				Debug.Log("LeaderBoard NONE "+ inTrackUID + " "+docs.get<string>("TRACK." + (inTrackUID+1), "boardid"));
			}
		}
	}

	private void ActionScoreRequestReceived(GooglePlayResult result) {
		// Dequeues even on failure so later replies stay matched to their tracks; with an empty
		// queue it falls back to mCurrentTrackUID.
		int trackUID = mRankRequestTrackUIDs.Count > 0 ? mRankRequestTrackUIDs.Dequeue() : mCurrentTrackUID;
		if(result.isSuccess){
			Debug.Log ("ScoreRequestRecevied "+trackUID);
			GetTrackRank(trackUID, true);
		}
	}
	
	private void ActionConnectionResultReceived (GooglePlayConnectionResult result) {
		if(result.IsSuccess) {
			Debug.Log ("CONNECTION!");
		} else {
			Debug.Log ("CONNECT FAILED with code: " + result.code);
		}
	}

	private void OnScoreSubmited(GP_GamesResult result) {
		// One-shot subscription; OnPlayerScoreUpdated removes it and reads the rank again once the
		// refreshed score arrives.
		GooglePlayManager.ActionPlayerScoreUpdated += OnPlayerScoreUpdated;
		SA_Singleton<GooglePlayManager>.Instance.UpdatePlayerScore(result.leaderboardId, GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
		Debug.Log("Score Submit Result for leaderboard " + result.leaderboardId + " :" + result.message);
	}
	
	private void OnPlayerScoreUpdated(GP_GamesResult result) {
		Debug.Log("Received Score Update Result "+mCurrentTrackUID+" :"+result.message);
		GooglePlayManager.ActionPlayerScoreUpdated -= OnPlayerScoreUpdated;
		GetTrackRank(mCurrentTrackUID);
	}
	
	public void showLeaderBoard() {
		if(Application.internetReachability != NetworkReachability.NotReachable) {
			SA_Singleton<GooglePlayManager>.Instance.ShowLeaderBoardsUI();
			Debug.Log("  "+GooglePlayConnection.state);
		}else{
			AndroidMessage.Create("NOTICE", "Network not avaliable");
		}
		// Recorded as a screen view whether or not the network was available.
		GoogleAnalyticsManager.instance.Screen("LEADERBOARD");
	}
	
	public void uploadLapTime(int course, float laptime){
		Debug.Log("Course : "+course);
		DocsData docs = DocsPin.DocsRoot.findData("GameData");
		if(docs != null) {
			int track = course+1;
			// Lap time in seconds becomes whole milliseconds, e.g. 63.25 s submits 63250; course 0
			// uses board "TRACK.1".
			SA_Singleton<GooglePlayManager>.Instance.SubmitScoreById(docs.get<string>("TRACK." + track, "boardid"), (long)(laptime*1000));
			Debug.Log("COURSE DATA UPLOAD "+track+" "+docs.get<string>("TRACK." + track, "boardid")+" "+(laptime*1000));	
			mCurrentTrackUID = course;
		}else{
			// Without GameData the score is submitted by the track's name and mCurrentTrackUID is
			// left unchanged.
			DB.TrackInfo trackInfo = DB.kTrackInfoList[course];
			SA_Singleton<GooglePlayManager>.Instance.SubmitScore(trackInfo.name, (long)(laptime*1000));
		}
	}		

}
