/*
 * Passes when the named voice-over clip's playing state matches isPlaying, and never passes when
 * no voice-over player exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Filters/Voice Over")]
public class VoiceOverTriggerFilter : TriggerFilter
{
	public bool isPlaying;

	public string clipName = string.Empty;

	public override bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
	{
		return VoiceOverPlayer.Instance != null && VoiceOverPlayer.Instance.IsPlaying(clipName) == isPlaying;
	}
}
