/*
 * Sets the mixer's exposed EnvVolume parameter to the attenuation in decibels, doing nothing when
 * no mixer is assigned.
 */
using UnityEngine;
using UnityEngine.Audio;
using WellFired;

[USequencerEvent("Audio/Set Ambient Sound Volume")]
[USequencerFriendlyName("Set Ambient Sound Volume")]
public class SetAmbientSoundVolumeSequenceEvent : USEventBase {

    public AudioMixer audioMixer;

    [Tooltip("A decibel attentuation factor between -80 > +20")]
    public float attenuation;

    public override void FireEvent() {
        if (audioMixer != null) {
            // Passed as-is with no clamping, so the -80 to +20 range is kept only by whoever sets
            // the field.
            audioMixer.SetFloat("EnvVolume", attenuation);
        }
    }
    
    public override void ProcessEvent(float deltaTime) {
    }
    
    public override void StopEvent() {
    }
}
