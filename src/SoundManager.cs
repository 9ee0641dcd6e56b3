/*
 * Drives three child AudioSources that Start finds by name: the engine, the skid effect and the
 * background music. Music and sound toggles are kept in ObscuredPrefs, and Awake sets each to 1 if
 * it is missing, so Start can always read them. Update waits until a player exists, then sets the
 * engine pitch from the player's speed and starts a new random music track whenever the current
 * one has stopped and music is neither off nor paused. Skid tracks the left and right sides
 * separately, so the one shared skid sound stops only when both sides are off.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class SoundManager : MonoBehaviour 
{
	public static SoundManager instance = null;

	public AudioClip[] kBGMSuffleList;

	private AudioSource mSkidEffect;
	private AudioSource mCarEngine;
	private AudioSource mBGM;

	private Player mPlayer;

	public bool kIsMusic = false;
	public bool kIsSound = false;

	private bool mRightSkidOff = true;
	private bool mLeftSkidOff = true;
	private bool mIsMusicPause = false;

	void Awake()
	{
		instance = this;
		
		if ( !ObscuredPrefs.HasKey("Music") )
		{
			ObscuredPrefs.SetInt("Music", 1);			
		}

		if ( !ObscuredPrefs.HasKey("Sound") )
		{
			ObscuredPrefs.SetInt("Sound", 1);			
		}
	}

	// Use this for initialization
	void Start () 
	{
		mCarEngine = transform.Find("CarEngine").GetComponent<AudioSource>();
		mSkidEffect = transform.Find("SkidEffect").GetComponent<AudioSource>();
		mBGM = transform.Find("BGM").GetComponent<AudioSource>();
				
		if ( ObscuredPrefs.GetInt("Music") == 1 )
		{
			SetMusic(true);
		}
		else
		{
			SetMusic(false);
		}
		
		if ( ObscuredPrefs.GetInt("Sound") == 1 )
		{
			SetSound(true);
		}
		else
		{
			SetSound(false);
		}

	}
	
	// Update is called once per frame
	void Update () 
	{
		if(mPlayer == null)
		{
			// No pitch is set until the player is found.
			mPlayer = HierarchyMember.instance._Player;

			return;
		}

		if(mPlayer.kIsFallen)
			mCarEngine.pitch = 2.6f;
		else
			mCarEngine.pitch = (mPlayer.kCurrentVelocity / mPlayer.kMaxVelocity) * 2.0f + 0.3f;

        // SetMusic picks a random clip each time, so a finished track is replaced by a shuffled
        // one.
        if (kIsMusic && !mBGM.isPlaying && !mIsMusicPause)
        {
            SetMusic(true);
        }
	}

	public void Puase(bool _isEffect, bool isMusic)
	{
		if ( _isEffect )
		{
			mSkidEffect.Stop();
			mCarEngine.Stop();
		}

		if (isMusic)
		{
			mBGM.Stop();
			// The flag stops Update from restarting the music until Continue clears it.
			mIsMusicPause = true;
		}
	}

	public void Continue()
	{
		mIsMusicPause = false;
        // Only the engine is restarted here; music returns through Update on a later frame if it
        // is enabled.
        instance.SetSound(instance.kIsSound);
	}

    public void SetMusic(bool _on)
    {
        kIsMusic = _on;

        if ( kIsMusic )
        {
            ObscuredPrefs.SetInt("Music", 1);
        }
        else
        {
            ObscuredPrefs.SetInt("Music", 0);
        }

        if (_on)
        {
            if (kBGMSuffleList.Length > 0)
            {
				// The integer overload excludes the upper bound, so the index is between 0 and
				// Length minus 1.
				int index = UnityEngine.Random.Range(0, kBGMSuffleList.Length);
				Debug.Log("SOUND INDEX " + index.ToString());
				
                mBGM.clip = kBGMSuffleList[index];
				mBGM.Play();
            }
        }
        else
        {
            mBGM.Stop();
        }
    }

    public void SetSound(bool _on)
    {
        kIsSound = _on;

        if ( kIsSound )
        {
            ObscuredPrefs.SetInt("Sound", 1);
        }
        else
        {
            ObscuredPrefs.SetInt("Sound", 0);
        }

        if (!_on)
        {
            mSkidEffect.Stop();
            mCarEngine.Stop();
        }
        else
        {
            // The skid sound is not started here; Skid plays it on demand.
            mCarEngine.Play();
        }
    }

	public float CarEnginePitch()
	{
		return mCarEngine.pitch;
	}

	public void Skid(bool _on, bool _right)
	{
		// Skid changes are ignored entirely while sound is off.
		if ( !kIsSound )
			return;

		if ( _on )
		{
			if ( _right )
				mRightSkidOff = false;
			else
				mLeftSkidOff = false;

			if ( !mSkidEffect.isPlaying )
			{
				mSkidEffect.Play();
			}
		}
		else
		{
			if ( _right )
				mRightSkidOff = true;
			else
				mLeftSkidOff = true;

			// The sound stops only when the left and right sides have both been turned off.
			if ( mSkidEffect.isPlaying && mLeftSkidOff && mRightSkidOff )
			{
				mSkidEffect.Stop();
			}
		}


	}
}
