// Stand-in for the Android native plug-in's Google Play games: a connection that needs the network, and leaderboards kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GPConnectionState { STATE_UNCONFIGURED, STATE_DISCONNECTED, STATE_CONNECTING, STATE_CONNECTED }
public enum GPBoardTimeSpan { TODAY, WEEK, ALL_TIME }
public enum GPCollectionType { GLOBAL, FRIENDS }

public class GooglePlayResult
{
	public bool isSuccess;
	public string message;
	public GooglePlayResult(bool success, string message) { isSuccess = success; this.message = message; }
}

public class GP_GamesResult : GooglePlayResult
{
	public string leaderboardId;
	public GP_GamesResult(string leaderboardId, bool success, string message) : base(success, message) { this.leaderboardId = leaderboardId; }
}

public class GooglePlayConnectionResult
{
	public const int SUCCESS = 0, NETWORK_ERROR = 7;
	public int code;
	public bool IsSuccess { get { return code == SUCCESS; } }
}

public class GPScore
{
	public string leaderboardId;
	public long score;
	public int rank;
}

public class GPLeaderBoard
{
	public string id, name;
	public bool kHasPlayerScore;
	public long kPlayerScore;

	// The player is the only one on a board here, so the rank is 1 once a score of theirs is on it.
	public GPScore GetCurrentPlayerScore(GPBoardTimeSpan span, GPCollectionType collection)
	{
		// The time span and collection are ignored in this stub, unlike the plug-in, which gives
		// the score kept for the asked span and collection.
		return new GPScore { leaderboardId = id, score = kPlayerScore, rank = kHasPlayerScore ? 1 : -1 };
	}
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
	public static GPConnectionState state = GPConnectionState.STATE_DISCONNECTED;
	public static event Action ActionPlayerConnected, ActionPlayerDisconnected;
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	public void connect()
	{
		Debug.Log("[GooglePlay] connect asked, state " + state);
		if (state != GPConnectionState.STATE_CONNECTED) state = GPConnectionState.STATE_CONNECTING;
		Host.Later(() =>
		{
			// Only network reachability decides the outcome in this stub, while the plug-in signs
			// the player in to Google Play Games services.
			bool online = Application.internetReachability != NetworkReachability.NotReachable;
			GooglePlayConnectionResult result = new GooglePlayConnectionResult { code = online ? GooglePlayConnectionResult.SUCCESS : GooglePlayConnectionResult.NETWORK_ERROR };
			state = online ? GPConnectionState.STATE_CONNECTED : GPConnectionState.STATE_DISCONNECTED;
			Debug.Log("[GooglePlay] connection " + (online ? "succeeded" : "failed, no network (code " + result.code + ")") + ", state " + state);
			if (ActionConnectionResultReceived != null) ActionConnectionResultReceived(result);
			if (online && ActionPlayerConnected != null) ActionPlayerConnected();
		});
	}

	public void disconnect()
	{
		Debug.Log("[GooglePlay] disconnect asked");
		state = GPConnectionState.STATE_DISCONNECTED;
		Host.Later(() => { Debug.Log("[GooglePlay] player disconnected"); if (ActionPlayerDisconnected != null) ActionPlayerDisconnected(); });
	}

	// With the component gone there is no connection.
	void OnDestroy() { state = GPConnectionState.STATE_DISCONNECTED; }
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	public static event Action<GP_GamesResult> ActionScoreSubmited, ActionPlayerScoreUpdated;
	public static event Action<GooglePlayResult> ActionLeaderboardsLoaded, ActionScoreRequestReceived;

	private readonly Dictionary<string, GPLeaderBoard> mBoards = new Dictionary<string, GPLeaderBoard>();

	private static bool Connected { get { return GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED; } }

	public GPLeaderBoard GetLeaderBoard(string id)
	{
		GPLeaderBoard board;
		return id != null && mBoards.TryGetValue(id, out board) ? board : null;
	}

	public void SubmitScoreById(string id, long score)
	{
		Debug.Log("[GooglePlay] submit " + score + " to board " + id);
		Host.Later(() => Submit(id, id, score));
	}

	public void SubmitScore(string name, long score)
	{
		Debug.Log("[GooglePlay] submit " + score + " to board named " + name);
		Host.Later(() =>
		{
			foreach (GPLeaderBoard board in mBoards.Values)
				if (board.name == name) { Submit(board.id, name, score); return; }
			Submit(name, name, score);
		});
	}

	// The board is made when missing; the player's score on it becomes the one sent.
	private void Submit(string id, string name, long score)
	{
		GP_GamesResult result;
		if (id == null) result = new GP_GamesResult(null, false, "no board id");
		else if (!Connected) result = new GP_GamesResult(id, false, "not connected");
		else
		{
			GPLeaderBoard board = GetLeaderBoard(id);
			if (board == null) mBoards[id] = board = new GPLeaderBoard { id = id, name = name };
			board.kHasPlayerScore = true;
			// Any score replaces the kept one here, even a lower one, while Google Play keeps the
			// player's best score on a board.
			board.kPlayerScore = score;
			result = new GP_GamesResult(id, true, "score " + score + " kept on " + id);
		}
		Debug.Log("[GooglePlay] score submit " + (result.isSuccess ? "succeeded: " : "failed: ") + result.message);
		if (ActionScoreSubmited != null) ActionScoreSubmited(result);
	}

	public void LoadLeaderBoards()
	{
		Debug.Log("[GooglePlay] load leaderboards asked");
		// Only boards made by earlier submits are counted in this stub, while the plug-in loads
		// the boards set up for the game on Google Play.
		Host.Later(() => Raise(ActionLeaderboardsLoaded, Connected ? new GooglePlayResult(true, mBoards.Count + " leaderboards loaded") : new GooglePlayResult(false, "not connected")));
	}

	public void UpdatePlayerScore(string id, GPBoardTimeSpan span, GPCollectionType collection)
	{
		Debug.Log("[GooglePlay] player score asked on " + id + " " + span + " " + collection);
		Host.Later(() => Raise(ActionPlayerScoreUpdated, Check(id)));
	}

	public void LoadPlayerCenteredScores(string id, GPBoardTimeSpan span, GPCollectionType collection, int maxResults)
	{
		Debug.Log("[GooglePlay] " + maxResults + " player-centred scores asked on " + id + " " + span + " " + collection);
		Host.Later(() => Raise(ActionScoreRequestReceived, Check(id)));
	}

	public void ShowLeaderBoardsUI()
	{
		// Nothing is shown in this stub, only logged, while the plug-in opens the Google Play
		// leaderboards screen.
		Debug.Log("[GooglePlay] leaderboards (" + mBoards.Count + "):");
		foreach (GPLeaderBoard board in mBoards.Values)
			Debug.Log("  " + board.id + " " + board.name + ": " + (board.kHasPlayerScore ? "#1 " + board.kPlayerScore : "no score"));
	}

	private GP_GamesResult Check(string id)
	{
		if (!Connected) return new GP_GamesResult(id, false, "not connected");
		GPLeaderBoard board = GetLeaderBoard(id);
		if (board == null) return new GP_GamesResult(id, false, "no board " + id);
		return new GP_GamesResult(id, true, board.kHasPlayerScore ? "player score " + board.kPlayerScore + ", rank 1" : "no player score");
	}

	private static void Raise<R>(Action<R> listeners, R result) where R : GooglePlayResult
	{
		Debug.Log("[GooglePlay] answer: " + (result.isSuccess ? "success, " : "failed, ") + result.message);
		if (listeners != null) listeners(result);
	}
}
