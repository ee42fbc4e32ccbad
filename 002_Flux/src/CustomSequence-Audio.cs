/*
 * Three sequencer events that act only when fired during play: one stops every instance of a named
 * MasterAudio sound, and the other two stop either a tagged layer or the whole song through the
 * AudioStreamManager singleton. Their ProcessEvent and StopEvent hooks do nothing.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[WellFired.USequencerEvent("Audio/Stop MasterAudio")]
[WellFired.USequencerFriendlyName("Stop MasterAudio")]
public class StopMasterAudioSequenceEvent : WellFired.USEventBase
{
	public string audioName;

	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(this.audioName);
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
[WellFired.USequencerEvent("Audio/Stop Song Layer")]
[WellFired.USequencerFriendlyName("Stop Song Layer")]
public class StopSongLayerSequenceEvent : WellFired.USEventBase
{
	public string layerTag;
	public bool fadeOut;

	public void Update()
	{
		// Whenever Update runs, a negative Duration is replaced with 2 seconds.
		if (Duration < 0.0f)
			Duration = 2.0f;
	}
	
	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			// The fade time is Duration only when fadeOut is set and Duration is positive. For
			// example, fadeOut with a Duration of 3 passes 3, and anything else passes 0.
			SingletonResource<AudioStreamManager>.Instance.StopLayer(layerTag, fadeOut && Duration > 0.0f ? Duration : 0.0f);
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}

[WellFired.USequencerEvent("Audio/Stop Song")]
[WellFired.USequencerFriendlyName("Stop Song")]
public class StopSongSequenceEvent : WellFired.USEventBase
{
	public bool fadeOut;

	public void Update()
	{
		if (Duration < 0.0f)
			Duration = 2.0f;
	}

	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			SingletonResource<AudioStreamManager>.Instance.Stop(fadeOut && Duration > 0.0f ? Duration : 0.0f);
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
