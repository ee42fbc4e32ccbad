/*
 * Stops every voice-over through the parameterless Stop when fired, doing nothing without a player
 * instance; Update keeps Duration at -1.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Audio/Stop Voice Overs")]
[USequencerFriendlyName("Stop Voice Overs")]
public class StopVoiceOverSequenceEvent : USEventBase
{
	public void Update()
	{
		Duration = -1;
	}

	public override void FireEvent()
	{
		if (VoiceOverPlayer.Instance != null)
		{
			VoiceOverPlayer.Instance.Stop();
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
