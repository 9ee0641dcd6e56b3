/*
 * Holds four enums numbered implicitly from 0, so RESULT_OK is 0 and every other posting result is
 * nonzero.
 */
using UnityEngine;

public enum InstagramPostResult
{
	RESULT_OK,
	NO_APPLICATION_INSTALLED,
	USER_CANCELLED,
	SYSTEM_VERSION_ERROR,
	INTERNAL_EXCEPTION,
}
public enum MP_MusicPlaybackState
{
	Stopped,
	Playing,
	Paused,
	MPMInterrupted,
	SeekingForward,
	SeekingBackward
}

public enum MP_MusicRepeatMode
{
	Default,
	None,
	One,
	All
}

public enum MP_MusicShuffleMode
{
	Default,
	Off,
	Songs,
	Albums
}
