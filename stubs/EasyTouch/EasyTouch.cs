// Stand-in for the EasyTouch plug-in: the host raises touches, which reach the listeners as gestures.
using System;
using UnityEngine;

public class Gesture
{
	public Vector2 position;
	public GameObject pickObject;
}

public static class EasyTouch
{
	public static event Action<Gesture> On_TouchDown, On_TouchUp;

	// Stand-in only: a finger down or up at a screen position. Nothing is rendered, so no object is under it.
	public static void TouchDown(Vector2 position) { if (On_TouchDown != null) On_TouchDown(new Gesture { position = position }); }
	public static void TouchUp(Vector2 position) { if (On_TouchUp != null) On_TouchUp(new Gesture { position = position }); }
}
