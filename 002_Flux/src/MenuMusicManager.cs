/*
 * Plays looping menu music on this object's AudioSource, using the first clip or a random one.
 * Each frame the volume eases toward music volume × baseVolume in unscaled time, and drops to 0
 * while the app is paused or out of focus. FadeAndDestroy switches to a linear fade of one volume
 * unit per real second, then destroys the object.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MenuMusicManager : SingletonResource<MenuMusicManager>
{
	public AudioSource source;

	public AudioClip[] clips;

	public bool randomizeClips = true;

	public bool playOnStart = true;

	public float baseVolume = 1f;

	private bool shuttingDown;

	private bool isPaused;

	private float lastRealTime;

	private void Awake()
	{
		source = GetComponent<AudioSource>();
	}

	private IEnumerator Start()
	{
		if (playOnStart)
		{
			source.volume = 0f;
			yield return null;
			// Needs at least one clip; the integer Random.Range excludes its upper bound, so every
			// index is valid.
			source.clip = ((!randomizeClips) ? clips[0] : clips[Random.Range(0, clips.Length)]);
			source.loop = true;
			source.Play();
		}
	}

	private void Update()
	{
		if (shuttingDown)
		{
			float elapsed = Time.realtimeSinceStartup - lastRealTime;
			lastRealTime = Time.realtimeSinceStartup;
			// For example, a volume of 0.6 reaches zero after 0.6 real seconds.
			source.volume -= elapsed;
			if (source.volume <= 0f)
			{
				Destroy();
			}
		}
		else
		{
			source.volume = (isPaused ? 0f : Mathf.Lerp(source.volume, GlobalVariables.musicVolume * baseVolume, Mathf.Clamp01(Time.unscaledDeltaTime * 5f)));
		}
	}

	public void FadeAndDestroy()
	{
		shuttingDown = true;
		lastRealTime = Time.realtimeSinceStartup;
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		isPaused = !hasFocus;
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		isPaused = pauseStatus;
	}
}
