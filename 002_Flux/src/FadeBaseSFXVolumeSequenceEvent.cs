/*
 * Fades the base volume factor of the AudioBusVolumeManager on the MasterAudio object from its
 * value at fire time to toVolume, in play mode only. The manager is looked up lazily and cached in
 * both methods, so one missing at fire time is retried on each process step, with startVolume
 * keeping its previous value, 0 on first use.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

[USequencerFriendlyName("Fade Base SFX Volume")]
[USequencerEvent("Audio/Fade Base SFX Volume")]
public class FadeBaseSFXVolumeSequenceEvent : USEventBase
{
    public float toVolume;
    private float startVolume;
    private AudioBusVolumeManager volumeManager;

    public override void FireEvent()
    {
        if (!Application.isPlaying)
            return;

        if (MasterAudio.SafeInstance != null)
        {
            if (volumeManager == null)
                volumeManager = MasterAudio.SafeInstance.GetComponent<AudioBusVolumeManager>();
            if (volumeManager != null)
                startVolume = volumeManager.baseVolumeFactor;
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
        if (!Application.isPlaying)
            return;

        if (MasterAudio.SafeInstance != null)
        {
            if (volumeManager == null)
                volumeManager = MasterAudio.SafeInstance.GetComponent<AudioBusVolumeManager>();
            if (volumeManager != null)
            {
                // Example: elapsed 0.5 of a Duration of 2 gives t 0.25; fading a factor of 1
                // toward 0 writes 0.75.
                var t = Mathf.Clamp01(deltaTime / Duration);
                volumeManager.baseVolumeFactor = Mathf.Lerp(startVolume, toVolume, t);
            }
        }
    }

    public override void StopEvent()
    {
    }
}
