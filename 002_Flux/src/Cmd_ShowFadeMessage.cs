/*
 * Shows a plain text message in the top fade-in bar. It first clears anything already queued
 * there, so the new message is the only one shown. A LevelController must exist.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "show_fade_message", Description = "Displays a message using the top fade in bar message system." )]
public class Cmd_ShowFadeMessage : CPlayModeCommand
{
	public void Execute( string message )
	{
		if ( LevelController.Instance == null )
		{
			PrintError( "LevelController is null" );
			return;
		}
		
		SceneManagerResource<ModelessFadeIn>.Instance.ClearMessages( true );
		SceneManagerResource<ModelessFadeIn>.Instance.QueueMessage( message, false, ModelessFadeIn.MessageType.Normal, string.Empty, InputManager.ActionType.LastAction, string.Empty );
	}
}
