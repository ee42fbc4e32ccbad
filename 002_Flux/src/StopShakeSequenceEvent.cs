/*
 * During play, stops the shake effect on the object returned by GetTarget. It does nothing outside
 * play mode or when no target is found.
 */
using UnityEngine;

[WellFired.USequencerEvent("Object/Stop Shake")]
[WellFired.USequencerFriendlyName("Stop Shake")]
public class StopShakeSequenceEvent : PlayerTargetSequenceEvent
{
	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			GameObject player = GetTarget();
			if (player != null)
			{
				ShakeEffect.Stop(player);
			}
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
