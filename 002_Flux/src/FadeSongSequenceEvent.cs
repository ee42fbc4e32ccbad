/*
 * Ramps the audio stream manager's master volume from its value at fire time to volume, pushing
 * each step to the playing streams.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Fade Song")]
[USequencerEvent("Audio/Fade Song")]
public class FadeSongSequenceEvent : USEventBase
{
    public float volume = 1.0f;

    /// <summary>
    /// Stays 1 when no manager exists at fire time, so a later process step fades from full volume.
    /// </summary>
    private float startVolume = 1.0f;

    public override void FireEvent()
    {
        if (SingletonResource<AudioStreamManager>.Exists)
            startVolume = SingletonResource<AudioStreamManager>.Instance.MasterVolume;
    }

    public override void ProcessEvent(float deltaTime)
    {
        if (SingletonResource<AudioStreamManager>.Exists)
        {
            var t = Mathf.Clamp01(deltaTime / Duration);
            SingletonResource<AudioStreamManager>.Instance.MasterVolume = Mathf.Lerp(startVolume, volume, t);
            SingletonResource<AudioStreamManager>.Instance.UpdateVolumeOnPlayingStreams();
        }
    }

    public override void StopEvent()
    {
    }
}
