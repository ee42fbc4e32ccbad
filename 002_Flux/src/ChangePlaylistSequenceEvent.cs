/*
 * When fired, switches the MasterAudio playlist to the one named by playlistName. It then sets the
 * playlist master volume from GlobalVariables.musicVolume, so the stored music volume is applied
 * after the change.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

[USequencerEvent("Audio/Change Playlist")]
[USequencerFriendlyName("Change Playlist")]
public class ChangePlaylistSequenceEvent : USEventBase 
{
    public string playlistName = string.Empty;
    
    public override void FireEvent()
    {
        MasterAudio.ChangePlaylistByName(playlistName, true);
        MasterAudio.PlaylistMasterVolume = GlobalVariables.musicVolume;
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
