/*
 * Sets each listed MasterAudio bus to one volume, then puts the SFX, ENV and UI buses back to the
 * global SFX volume.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using WellFired;

[USequencerEvent("Audio/Set Bus Volumes")]
[USequencerFriendlyName("Set Bus Volumes")]
public class SetBusVolumesSequenceEvent : USEventBase {
    public string[] busNames;
    public float volume = 1;

    public override void FireEvent() {
        // The restore runs after this loop, so an SFX, ENV or UI entry in busNames ends at the
        // global volume rather than at volume.
        for (int i = 0; i < busNames.Length; i++) {
            MasterAudio.SetBusVolumeByName(busNames[i], volume);
        }
        // restore global sfx volumes
        MasterAudio.SetBusVolumeByName("SFX", GlobalVariables.sfxVolume);
        MasterAudio.SetBusVolumeByName("ENV", GlobalVariables.sfxVolume);
        MasterAudio.SetBusVolumeByName("UI", GlobalVariables.sfxVolume);
    }

    public override void ProcessEvent(float deltaTime) {
    }

    public override void StopEvent() {
    }
}
