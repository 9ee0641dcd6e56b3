// Stand-in for the Android native plug-in's popup and share sheet: both print what they would show.
using UnityEngine;

public static class AndroidMessage
{
	public static void Create(string title, string message) { Debug.Log("[AndroidMessage] " + title + ": " + message); }
}

public static class AndroidSocialGate
{
	public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern)
	{
		Debug.Log("[Share] " + caption + ": " + message + (texture == null ? " (no image)" : " with a " + texture.width + "x" + texture.height + " image")
			+ (string.IsNullOrEmpty(packageNamePattern) ? "" : " to " + packageNamePattern));
	}
}
