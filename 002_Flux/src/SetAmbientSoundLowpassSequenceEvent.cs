/*
 * Writes a lowpass cutoff and resonance, unchanged, to two exposed audio mixer parameters. With no
 * mixer assigned the event does nothing.
 */
using UnityEngine;
using UnityEngine.Audio;
using WellFired;

[USequencerEvent("Audio/Set Ambient Sound Lowpass")]
[USequencerFriendlyName("Set Ambient Sound Lowpass")]
public class SetAmbientSoundLowpassSequenceEvent : USEventBase {

    public AudioMixer audioMixer;
    [Tooltip("Frequency cutoff for the lowpass filter")]
    public float cutoff;
    [Tooltip("Resonance setting for the lowpass filter")]
    public float resonance;

    public override void FireEvent() {
        if (audioMixer != null) {
            // The keys must match the mixer's exposed parameter names; AudioMixer.SetFloat returns
            // false and drops the value when no parameter has that name.
            audioMixer.SetFloat("EnvLowpassCutoffFreq", cutoff);
            audioMixer.SetFloat("EnvLowpassResonance", resonance);
        }
    }
    
    public override void ProcessEvent(float deltaTime) {
    }
    
    public override void StopEvent() {
    }
}
