/*
 * Plays voice clips on eight channels, one AudioSource per VoiceOverChannelType, loading clips by
 * Resources path into a capped cache. Every Play path ends in Play(AudioClip, ...), which
 * configures the channel's source and schedules OnVoiceOverComplete. Each frame, Update fades
 * channels that follow a target by its distance outside the camera's horizontal bounds. It also
 * ducks voice channels behind earlier playing ones and asks AudioStreamManager to lower music and
 * SFX while narration or dialog plays. Instance is set in Awake and cleared in OnDestroy, so it is
 * null before Awake.
 */
using System.Collections;
using UnityEngine;


public class VoiceOverPlayer : MonoBehaviour
{
	/// <summary>
	/// Raised clip-length seconds after Play starts a clip, with its name and length; Stop()
	/// cancels pending ones, Stop(channelType) does not.
	/// </summary>
	public delegate void VoiceOverCompleteDelegate(string name, float length);
	public event VoiceOverCompleteDelegate OnVoiceOverComplete;

    /// <summary>
    /// Once more than 20 clips are cached, UnloadExtraClips frees up to 4 that no channel source
    /// still holds.
    /// </summary>
    public const int MaxLoadedAudioClips = 20;
    public const int TargetUnloadAudioClips = 4;

    private static VoiceOverPlayer inst = null;
	public static VoiceOverPlayer Instance
	{
		get { return inst; }
	}

	[System.Serializable]
	public class VoiceOverChannel
	{
		public VoiceOverChannelType channelType = VoiceOverChannelType.Utterance;
		public AudioSource source = null;
		public string lastPlayed = string.Empty;
		public string tag = string.Empty;
		public bool wasPlaying = false;
		public bool duckMusic = true;
		public bool duckSFX = true;
		public float clipVolume = 1f;
		public float currentVolume = 1f;
		public Transform followTarget;
	}

	private VoiceOverChannel[] channels;
    private System.Collections.Generic.List<AudioClip> loadedClips = new System.Collections.Generic.List<AudioClip>();

	/// <summary>
	/// duckVolume is the level for ducked music, SFX and later voice channels; duckSpeed is the
	/// volume change per second.
	/// </summary>
	public float duckVolume = 0.5f;
	public float duckSpeed = 0.5f;
	/// <summary>
	/// Fade width as a fraction of the bounds' width: with bounds 0 to 20 and 0.5, a target at x =
	/// 25 is 5 of 10 units out, giving falloff 0.5.
	/// </summary>
	public float fadeBoundsFactor = 0.5f;

	/// <summary>
	/// Current multipliers sent to AudioStreamManager, ramped toward duckVolume or 1 in Update.
	/// </summary>
	private float musicDuckVolume = 1f;
	private float sfxDuckVolume = 1f;

	private void Awake()
	{
		inst = this;
		// One channel per enum value, indexed by (int)channelType, so channel enum values must
		// stay within 0 to 7.
		channels = new VoiceOverChannel[8];
		for (int i = 0; i < channels.Length; ++i)
		{
			channels[i] = new VoiceOverChannel();
			channels[i].channelType = (VoiceOverChannelType)i;
			channels[i].source = gameObject.AddComponent<AudioSource>();
		}
	}

	private void OnDestroy()
	{
		inst = null;
	}

	private void Update()
	{
		// Calculate bounds
		Vector2 bounds = CameraSystem.Instance.GetCameraBounds(0f);
		// bounds.x and bounds.y are used as the left and right world X limits.
		float traversalDistance = bounds.y - bounds.x;

		// Separate loop for calculating whether or not any channel is playing
		bool isVoicePlaying = false;
		bool isMusicPlaying = false;
		bool isSFXPlaying = false;
		for (int i = 0; i < channels.Length; ++i)
		{
			// Only narration and dialog channels with audible volume can duck music or SFX, each
			// according to its own flag.
			if (channels[i].channelType == VoiceOverChannelType.Narration || channels[i].channelType == VoiceOverChannelType.Narration2
				|| channels[i].channelType == VoiceOverChannelType.Dialog || channels[i].channelType == VoiceOverChannelType.Dialog2 || channels[i].channelType == VoiceOverChannelType.Dialog3)
			{
				if (channels[i].source.isPlaying && channels[i].source.volume > 0f)
				{
					if (channels[i].duckMusic)
						isMusicPlaying = true;
					if (channels[i].duckSFX)
						isSFXPlaying = true;
				}
			}

			// Calculate volume falloff based on distance from camera
			float falloff = 1f;
			// For a playing channel with a follow target, volume is overwritten each frame: 1
			// inside the bounds, falling linearly to 0 across the fade width outside.
			if (channels[i].source.isPlaying && channels[i].followTarget != null)
			{
				if (channels[i].followTarget.position.x < bounds.x)
				{
					falloff = Mathf.Lerp(1f, 0f, Mathf.Clamp01((bounds.x - channels[i].followTarget.position.x) / (traversalDistance * fadeBoundsFactor)));
				}
				else if (channels[i].followTarget.position.x > bounds.y)
				{
					falloff = Mathf.Lerp(1f, 0f, Mathf.Clamp01((channels[i].followTarget.position.x - bounds.y) / (traversalDistance * fadeBoundsFactor)));
				}
                channels[i].source.volume = falloff;
			}

			// isVoicePlaying is set at the bottom of each iteration, so it reflects only
			// lower-index channels. While one plays, this channel drops toward duckVolume at
			// duckSpeed per second; otherwise it rises back toward falloff.
			if (isVoicePlaying)
			{
				if (channels[i].source.volume > Mathf.Min(falloff, duckVolume))
				{
					channels[i].source.volume = Mathf.Max(duckVolume, channels[i].source.volume - duckSpeed*Time.deltaTime);
				}
			}
			else
			{
				if (channels[i].source.volume < falloff)
				{
					channels[i].source.volume = Mathf.Min(falloff, channels[i].source.volume + duckSpeed * Time.deltaTime);
				}
			}

			// Example: voiceVolume 0.8 and clipVolume 1 give currentVolume 0.8, so a falloff of 1
			// is snapped to 0.8 while a falloff of 0.5 is kept.
			if (channels[i].source.volume > Mathf.Min(GlobalVariables.voiceVolume, channels[i].currentVolume))
			{
				channels[i].source.volume = channels[i].currentVolume; // prioritize narration volume over falloff
			}
			
			if (channels[i].source.isPlaying)
				isVoicePlaying = true;
		}

		float targetDuckVolume = isMusicPlaying ? duckVolume : 1f;
		// Captured before ramping so the frame on which music returns to 1 still sends one last
		// request.
		bool volumeWasDucked = musicDuckVolume < 1f;
		if (musicDuckVolume > targetDuckVolume)
		{
			// Music and SFX ramps use TimeUtils global delta time, whereas the channel volumes
			// above use Time.deltaTime.
			musicDuckVolume = Mathf.Max(targetDuckVolume, musicDuckVolume - duckSpeed * TimeUtils.GetDeltaTime(TimeScaleType.Global));
		}
		else if (musicDuckVolume < targetDuckVolume)
		{
			musicDuckVolume = Mathf.Min(targetDuckVolume, musicDuckVolume + duckSpeed * TimeUtils.GetDeltaTime(TimeScaleType.Global));
		}

		targetDuckVolume = isSFXPlaying ? duckVolume : 1f;
		if (sfxDuckVolume > targetDuckVolume)
		{
			sfxDuckVolume = Mathf.Max(targetDuckVolume, sfxDuckVolume - duckSpeed * TimeUtils.GetDeltaTime(TimeScaleType.Global));
		}
		else if (sfxDuckVolume < targetDuckVolume)
		{
			sfxDuckVolume = Mathf.Min(targetDuckVolume, sfxDuckVolume + duckSpeed * TimeUtils.GetDeltaTime(TimeScaleType.Global));
		}

		if (musicDuckVolume < 1f || volumeWasDucked)
		{
			// A request is added every frame music is ducked, plus the frame it recovers, then
			// applied to streams already playing.
			AudioStreamManager.Instance.AddSingleFrameVolumeRequest(musicDuckVolume, AudioStreamManager.VolumeOperation.Modulate, AudioStreamManager.VolumeTargetType.Music);
			AudioStreamManager.Instance.UpdateVolumeOnPlayingStreams();
		}

		if (sfxDuckVolume < 1f)
		{
			// SFX requests stop as soon as sfxDuckVolume reaches 1.
			AudioStreamManager.Instance.AddSingleFrameVolumeRequest(sfxDuckVolume, AudioStreamManager.VolumeOperation.Modulate, AudioStreamManager.VolumeTargetType.SFX);
		}

	}

	public IEnumerator PlayDelayed(float delay, string name, VoiceOverChannelType channelType, float clipVolume = 1f, bool loadAsync = false, bool duckMusic = true, bool duckSFX = true, Transform followTarget = null)
	{
		yield return new WaitForSeconds(delay);
		if (loadAsync)
			yield return PlayAsync(name, channelType, clipVolume, duckMusic, duckSFX, followTarget);
		else
			Play(name, channelType, clipVolume, duckMusic, duckSFX, followTarget);
	}

    public IEnumerator PlayAfterSlowdown(float delay, string name, VoiceOverChannelType channelType, float clipVolume = 1f, bool loadAsync = false, bool duckMusic = true, bool duckSFX = true, Transform followTarget = null)
    {
        // Wait until fully slowed to start playing
        if (SlowdownManager.Exists)
        {
            // Polls every frame until global slow motion ends; skipped when no SlowdownManager
            // exists.
            while (SlowdownManager.Instance.IsSlow(TimeScaleType.Global))
                yield return null;
        }

        // Wait the given delay (in real time)
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        if (loadAsync)
            yield return PlayAsync(name, channelType, clipVolume, duckMusic, duckSFX, followTarget);
        else
            Play(name, channelType, clipVolume, duckMusic, duckSFX, followTarget);
    }

	public IEnumerator PlayAsync(string name, VoiceOverChannelType channelType, float clipVolume = 1f, bool duckMusic = true, bool duckSFX = true, Transform followTarget = null)
	{
        // Reuses a cached clip; otherwise loads it over later frames and caches it, and a missing
        // asset plays nothing.
        AudioClip clip = GetCachedClip(name);
        if (clip == null)
        {
            ResourceRequest req = Resources.LoadAsync(name);
            yield return req;
            if (req.asset != null)
            {
                clip = (AudioClip)req.asset;
                loadedClips.Add(clip);
            }
        }

        if (clip != null)
        {
            Play(clip, channelType, clipVolume, duckMusic, duckSFX, followTarget);
            // Runs after Play so the new clip is already on a channel source and cannot be among
            // those unloaded.
            UnloadExtraClips();
        }
	}

	public void Play(string name, VoiceOverChannelType channelType, float clipVolume = 1f, bool duckMusic = true, bool duckSFX = true, Transform followTarget = null)
	{
        AudioClip clip = GetCachedClip(name);
        if (clip == null)
        {
            Object load = Resources.Load(name);
            if (load != null)
            {
                clip = (AudioClip)load;
                loadedClips.Add(clip);
            }
        }
		
        if (clip != null)
        {
            Play(clip, channelType, clipVolume, duckMusic, duckSFX, followTarget);
            UnloadExtraClips();
        }
	}

	public void Play(AudioClip clip, VoiceOverChannelType channelType, float clipVolume = 1f, bool duckMusic = true, bool duckSFX = true, Transform followTarget = null)
	{
		VoiceOverChannel channel = channels[(int)channelType];
		// A busy channel gets a fresh AudioSource so the new clip starts now; the old one keeps
		// playing, outside channel volume control, until a coroutine destroys it.
		if (channel.source.isPlaying)
		{
			Debug.LogWarning("Already playing voice over in channel \"" + channelType + "\"; creating a new one");
			// Create a new source to play the utterance so it plays immediately, but finish the current one first
			AudioSource oldSource = channel.source;
			channel.source = gameObject.AddComponent<AudioSource>();
			StartCoroutine(DelayedRemoveOldSource(oldSource));
		}
        channel.source.loop = false;
        channel.source.clip = clip;
        channel.source.playOnAwake = false;
		channel.source.Play();
		channel.clipVolume = clipVolume;
		// clipVolume is kept so the Volume setter can rescale this channel later.
		channel.currentVolume = GlobalVariables.voiceVolume * clipVolume;
		channel.source.volume = channel.currentVolume;
		channel.lastPlayed = clip.name;
		channel.duckMusic = duckMusic;
		channel.duckSFX = duckSFX;
		channel.wasPlaying = false;
		channel.followTarget = followTarget;

		// The end notice is timed from clip length alone, not from the source's playback state.
		StartCoroutine(DelayedNotifyEnd(clip.name, clip.length));
	}

	public bool IsPlaying(string name)
	{
		for (int i = 0; i < channels.Length; ++i)
		{
			if (channels[i].source.isPlaying)
			{
				// A null or empty name matches any playing channel; otherwise it is compared with
				// the clip asset name stored by Play.
				if (string.IsNullOrEmpty(name) || name == channels[i].lastPlayed)
					return true;
			}
		}
		return false;
	}

    public bool IsPlaying(VoiceOverChannelType channelType)
    {
        VoiceOverChannel channel = channels[(int)channelType];
        return channel.source.isPlaying;
    }

    public void Stop()
	{
        // Also cancels pending delayed plays, end notices and old-source cleanup coroutines.
        StopAllCoroutines();
		for (int i = 0; i < channels.Length; ++i)
		{
			channels[i].source.Stop();
			channels[i].lastPlayed = string.Empty;
		}
	}

	public void Stop(VoiceOverChannelType channelType)
	{
		if (channels[(int)channelType] != null)
		{
			channels[(int)channelType].source.Stop();
			channels[(int)channelType].lastPlayed = string.Empty;
		}
	}

	public void StopAndUnloadAll()
	{
		Stop();
		for (int i = 0; i < loadedClips.Count; ++i)
		{
			if (loadedClips[i] != null)
			{
				if (loadedClips[i].loadState == AudioDataLoadState.Loaded)
				{
					// Frees the sample data before unloading the clip asset itself.
					loadedClips[i].UnloadAudioData();
				}
				Resources.UnloadAsset(loadedClips[i]);
			}
		}
		loadedClips.Clear();
	}

	public void PauseAll()
	{
		for (int i = 0; i < channels.Length; ++i)
		{
			if (channels[i].source != null && channels[i].source.isPlaying)
			{
				// Flags only sources this call paused, so ResumeAll leaves channels stopped some
				// other way alone.
				channels[i].wasPlaying = true;
				channels[i].source.Pause();
			}
		}
	}

	public void ResumeAll()
	{
		for (int i = 0; i < channels.Length; ++i)
		{
			if (channels[i].source != null && channels[i].wasPlaying)
			{
				channels[i].source.UnPause();
				channels[i].wasPlaying = false;
			}
		}
	}

	public void SetTag(VoiceOverChannelType channelType, string tag)
	{
		if (channels[(int)channelType] != null)
		{
			channels[(int)channelType].tag = tag;
		}
	}
	public string GetTag(VoiceOverChannelType channelType)
	{
		if (channels[(int)channelType] != null)
		{
			return channels[(int)channelType].tag;
		}
		return string.Empty;
	}

	public float Volume
	{
		get { return GlobalVariables.voiceVolume; }
		// Rescales each channel's currentVolume and live volume; GlobalVariables.voiceVolume,
		// which the getter returns and Play uses, is not written here.
		set
		{
			for (int i = 0; i < channels.Length; ++i)
			{
				if (channels[i].source != null)
				{
					channels[i].currentVolume = value * channels[i].clipVolume;
					channels[i].source.volume = channels[i].currentVolume;
				}
			}
		}
	}

	private IEnumerator DelayedNotifyEnd(string clipName, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		if (OnVoiceOverComplete != null)
			OnVoiceOverComplete(clipName, waitTime);
	}

    private IEnumerator DelayedRemoveOldSource(AudioSource source)
    {
        while (source.isPlaying)
            yield return null;
        Destroy(source);
    }

    /// <summary>
    /// Linear search by clip name that also drops entries whose clips were destroyed.
    /// </summary>
    private AudioClip GetCachedClip(string name)
    {
        int i = 0;
        while (i < loadedClips.Count)
        {
            if (loadedClips[i] == null)
            {
                loadedClips.RemoveAt(i);
                continue;
            }
            if (loadedClips[i].name == name)
                return loadedClips[i];
            ++i;
        }
        return null;
    }

    private void UnloadExtraClips()
    {
        // Walks from the earliest cached entry, skipping clips held by any channel source. For
        // example, 21 cached with the first two in use unloads entries 3 to 6, leaving 17.
        if (loadedClips.Count > MaxLoadedAudioClips)
        {
            // Unload some, making sure we don't unload any that are currently being attached to an audio source
            int i = 0;
            int removed = 0;
            while (i < loadedClips.Count)
            {
                if (loadedClips[i] == null)
                {
                    loadedClips.RemoveAt(i);
                    continue;
                }

                bool isCurrentlyLoadedInChannel = false;
                for (int j = 0; j < channels.Length; ++j)
                {
                    if (channels[j] != null && channels[j].source != null && channels[j].source.clip == loadedClips[i])
                    {
                        isCurrentlyLoadedInChannel = true;
                        break;
                    }
                }
                if (!isCurrentlyLoadedInChannel)
                {
                    Resources.UnloadAsset(loadedClips[i]);
                    loadedClips.RemoveAt(i);
                    ++removed;
                }
                else ++i;

                if (removed >= TargetUnloadAudioClips)
                    break;
            }
            if (removed > 0)
                Debug.Log("Unloaded " + removed + " voice over clips");
        }
    }
    
}
