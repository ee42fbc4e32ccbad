/*
 * In play mode only, sets the base volume factor on the AudioBusVolumeManager attached to the
 * MasterAudio object.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using WellFired;

[USequencerEvent("Audio/Set Base SFX Volume")]
[USequencerFriendlyName("Set Base SFX Volume")]
public class SetBaseSFXVolumeSequenceEvent : USEventBase {

    public float volume = 1;

    public override void FireEvent() {
        if (Application.isPlaying && MasterAudio.SafeInstance != null) {
            // Only a manager on the same GameObject as MasterAudio is used; if none is attached,
            // the volume is left unchanged.
            AudioBusVolumeManager audioBusManager = MasterAudio.SafeInstance.GetComponent<AudioBusVolumeManager>();
            if (audioBusManager != null) {
                audioBusManager.baseVolumeFactor = volume;
            }
        }        
    }
    
    public override void ProcessEvent(float deltaTime) {
    }
    
    public override void StopEvent() {
    }
}
