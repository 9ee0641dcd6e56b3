using System;
using System.IO;
using UnityEngine;
using Xunit;

// The scripts keep static state (singletons, DB lists, PlayerPrefs), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's scene anew for each test, with clean tables and saved data, and captures what
/// the game and the stand-ins log.
/// </summary>
public abstract class GameTest : IDisposable
{
	private readonly TextWriter mOut = Console.Out;
	private readonly StringWriter mLog = new StringWriter();

	protected GameTest()
	{
		Host.Reset();
		PlayerPrefs.DeleteAll();
		DB.kCarInfoList.Clear();
		DB.kTrackInfoList.Clear();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Console.SetOut(mLog);
	}

	public virtual void Dispose()
	{
		Host.Reset();
		Console.SetOut(mOut);
	}

	protected StagePlayManager Stage { get { return StagePlayManager.Instance; } }
	protected Player Car { get { return HierarchyMember.instance._Player; } }
	protected string Log { get { return mLog.ToString(); } }

	// The scene as Unity would load it, run until the title is ready.
	protected void Launch()
	{
		Scene.Build();
		Host.Run(2.0f);
		Assert.Equal(0, Host.Errors);
	}

	protected GameObject Widget(string name) { return UI2DManager.Instance.transform.Find(name).gameObject; }

	protected void RunUntil(Func<bool> done, float seconds)
	{
		for (int frames = (int)(seconds * 60); frames > 0 && !done(); frames--) Host.Frame();
		Assert.True(done(), "not reached in " + seconds + " s");
	}

	protected void Play()
	{
		Program.Command("play");
	}

	// Plays a straight run until the car reaches the finish piece.
	protected void DriveToFinish()
	{
		Play();
		RunUntil(() => Car.kIsFinish, 20.0f);
	}

	// Plays a run and steers left off the road until the car falls.
	protected void DriveOffRoad()
	{
		Play();
		Host.Run(0.3f);
		Program.Command("left");
		RunUntil(() => Car.kIsFallen, 5.0f);
	}
}
