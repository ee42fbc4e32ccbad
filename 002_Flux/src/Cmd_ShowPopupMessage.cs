/*
 * Queues the given text in the bottom popup bar without clearing earlier messages, and requires a
 * LevelController to be present.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "show_popup_message", Description = "Displays a message using the bottom popup bar message system." )]
public class Cmd_ShowPopupMessage : CPlayModeCommand
{
	public void Execute( string message )
	{
		if ( LevelController.Instance == null )
		{
			PrintError( "LevelController is null" );
			return;
		}
		
		SceneManagerResource<ModelessPopup>.Instance.QueueMessage( message, string.Empty );
	}
}
