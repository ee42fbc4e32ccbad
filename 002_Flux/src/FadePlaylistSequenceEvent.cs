/*
 * Fades the MasterAudio playlist to toVolume, capped at the player's music volume, over fadeTime
 * seconds when fired.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

[USequencerFriendlyName("Fade Playlist")]
[USequencerEvent("Audio/Fade Playlist")]
public class FadePlaylistSequenceEvent : USEventBase
{
    public float toVolume = 1.0f;
    public float fadeTime = 1;

    public void Update()
    {
        // Keeps the sequencer event length equal to the fade length.
        Duration = fadeTime;
    }

    public override void FireEvent()
    {
        MasterAudio.FadePlaylistToVolume(Mathf.Min(toVolume, GlobalVariables.musicVolume), fadeTime);
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
