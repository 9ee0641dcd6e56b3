// Stand-in for the Everyplay plug-in: a recording is started, given metadata and stopped; its events come on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Everyplay
{
	private static bool sRecording;
	private static float sStartTime;
	private static readonly Dictionary<string, object> sMetadata = new Dictionary<string, object>();

	// Each new listener hears on a later frame that recording is available.
	public static event Action<bool> ReadyForRecording
	{
		// The listener is not kept, so remove does nothing, while Everyplay keeps its listeners
		// and reports false on devices that cannot record.
		add { Host.Later(() => { Debug.Log("[Everyplay] ready for recording: true"); value(true); }); }
		remove { }
	}
	public static event Action RecordingStarted, RecordingStopped;

	public static bool IsRecording() { return sRecording; }

	public static void StartRecording()
	{
		Debug.Log("[Everyplay] start recording asked" + (sRecording ? ", already recording" : ""));
		if (sRecording) return;
		sRecording = true;
		sStartTime = Time.time;
		sMetadata.Clear();
		Host.Later(() => { Debug.Log("[Everyplay] recording started"); if (RecordingStarted != null) RecordingStarted(); });
	}

	public static void StopRecording()
	{
		Debug.Log("[Everyplay] stop recording asked" + (sRecording ? "" : ", not recording"));
		if (!sRecording) return;
		sRecording = false;
		float length = Time.time - sStartTime;
		List<string> meta = new List<string>();
		foreach (KeyValuePair<string, object> pair in sMetadata) meta.Add(pair.Key + "=" + pair.Value);
		Host.Later(() =>
		{
			Debug.Log("[Everyplay] recording stopped: " + length.ToString("0.00") + " s, metadata {" + string.Join(", ", meta) + "}");
			if (RecordingStopped != null) RecordingStopped();
		});
	}

	public static void SetMetadata(string key, object value)
	{
		sMetadata[key] = value;
		Debug.Log("[Everyplay] metadata " + key + " = " + value);
	}
}
