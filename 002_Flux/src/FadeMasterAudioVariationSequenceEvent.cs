/*
 * Plays a MasterAudio sound when fired, then ramps the volume of the variation that played from
 * fromVolume to toVolume across the event's Duration.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

[USequencerFriendlyName("Fade Master Audio Variation")]
[USequencerEvent("Audio/Fade Master Audio Variation")]
public class FadeMasterAudioVariationSequenceEvent : USEventBase
{
    public float fromVolume = 1.0f;
    public float toVolume;
    public string soundName;
    public bool attachToOwner;
    public Transform owner;
    private SoundGroupVariation variation;

    public override void FireEvent()
    {
        variation = null;
        // No owner plays the sound unpositioned; with an owner it plays in 3D, following the owner
        // when attachToOwner is set, else at the owner's transform.
        if (owner == null)
            variation = MasterAudio.PlaySound(soundName).ActingVariation;
        else if (owner != null && attachToOwner)
            variation = MasterAudio.PlaySound3DFollowTransform(soundName, owner).ActingVariation;
        else if (owner != null)
            variation = MasterAudio.PlaySound3DAtTransform(soundName, owner).ActingVariation;
        if (variation != null)
            variation.AdjustVolume(fromVolume);
    }

    public override void ProcessEvent(float deltaTime)
    {
        // The Duration check avoids dividing by zero, and Mathf.Lerp clamps the fraction to 0..1.
        if (variation != null && Duration > 0)
            variation.AdjustVolume(Mathf.Lerp(fromVolume, toVolume, deltaTime / Duration));
    }

    public override void StopEvent()
    {
    }
}
