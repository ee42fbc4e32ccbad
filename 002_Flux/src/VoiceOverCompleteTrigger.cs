/*
 * Fires the trigger, with no instigator, when VoiceOverPlayer reports that the clip named clipName
 * has finished. It subscribes in Awake or, with addListenerOnAwake off, in Start, after the
 * scene's Awake calls. It unsubscribes on destroy.
 */
using System;
using UnityEngine;

[AddComponentMenu("Melroto/Triggers/Voice Over Complete Trigger")]
public class VoiceOverCompleteTrigger : TriggerBase
{
	public string clipName = string.Empty;

	public bool stringCompareNoCase;

	public bool addListenerOnAwake = true;

	private void Awake()
	{
		if (addListenerOnAwake && VoiceOverPlayer.Instance != null)
		{
			VoiceOverPlayer.Instance.OnVoiceOverComplete += OnVoiceOverComplete;
		}
	}

	private void Start()
	{
		if (!addListenerOnAwake && VoiceOverPlayer.Instance != null)
		{
			VoiceOverPlayer.Instance.OnVoiceOverComplete += OnVoiceOverComplete;
		}
	}

	private void OnDestroy()
	{
		if (VoiceOverPlayer.Instance != null)
		{
			VoiceOverPlayer.Instance.OnVoiceOverComplete -= OnVoiceOverComplete;
		}
	}

	private void OnVoiceOverComplete(string name, float length)
	{
		// The exact-case comparison is always tried as well, so turning stringCompareNoCase on
		// only adds case-insensitive matches.
		if (canTrigger && ((stringCompareNoCase && name.Equals(clipName, StringComparison.InvariantCultureIgnoreCase)) || name.Equals(clipName)))
		{
			Trigger(null, null);
		}
	}
}
