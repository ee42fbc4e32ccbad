/*
 * Plays a start or end sound when SlowdownManager reports a slowdown starting or ending for one of
 * the listed time-scale types. The handlers subscribe in OnEnable and unsubscribe in OnDisable.
 * Types that are not listed, and empty sound names, play nothing.
 */
using UnityEngine;

public class SlowdownAudioEffect : MonoBehaviour
{
	public TimeScaleType[] timeScaleTypes;

	public string startSlowdownSoundName = string.Empty;

	public string endSlowdownSoundName = string.Empty;

	private void OnEnable()
	{
		// Removing each handler before adding it keeps at most one subscription per handler.
		SingletonResource<SlowdownManager>.Instance.OnStartSlowdown -= OnStartSlowdown;
		SingletonResource<SlowdownManager>.Instance.OnStartSlowdown += OnStartSlowdown;
		SingletonResource<SlowdownManager>.Instance.OnEndSlowdown -= OnEndSlowdown;
		SingletonResource<SlowdownManager>.Instance.OnEndSlowdown += OnEndSlowdown;
	}

	private void OnDisable()
	{
		// Unsubscribes only when the manager exists, so Instance is not used otherwise.
		if (SingletonResource<SlowdownManager>.Exists)
		{
			SingletonResource<SlowdownManager>.Instance.OnStartSlowdown -= OnStartSlowdown;
			SingletonResource<SlowdownManager>.Instance.OnEndSlowdown -= OnEndSlowdown;
		}
	}

	private void OnStartSlowdown(TimeScaleType timeScaleType, float scale)
	{
		// The scale argument is ignored; only the type is matched.
		bool isListed = false;
		for (int i = 0; i < timeScaleTypes.Length; i++)
		{
			if (timeScaleTypes[i] == timeScaleType)
			{
				isListed = true;
				break;
			}
		}
		if (isListed && !string.IsNullOrEmpty(startSlowdownSoundName))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound(startSlowdownSoundName);
		}
	}

	private void OnEndSlowdown(TimeScaleType timeScaleType)
	{
		bool isListed = false;
		for (int i = 0; i < timeScaleTypes.Length; i++)
		{
			if (timeScaleTypes[i] == timeScaleType)
			{
				isListed = true;
				break;
			}
		}
		if (isListed && !string.IsNullOrEmpty(endSlowdownSoundName))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound(endSlowdownSoundName);
		}
	}
}
