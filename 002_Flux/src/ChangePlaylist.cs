/*
 * Switches MasterAudio to the named playlist when triggered, then applies the stored music volume
 * to the playlist master volume.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[AddComponentMenu("Melroto/Handlers/Audio/Change Playlist")]
public class ChangePlaylist : TriggerHandler
{
	public string playlistName = string.Empty;

	public override void HandleTrigger(GameObject other, object[] args)
	{
		MasterAudio.ChangePlaylistByName(playlistName, true);
		MasterAudio.PlaylistMasterVolume = GlobalVariables.musicVolume;
	}
}
