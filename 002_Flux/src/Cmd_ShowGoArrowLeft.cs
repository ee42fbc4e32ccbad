using UnityEngine;

using LunarPlugin;


[CCommand( "show_go_arrow_left", Description = "Displays the left hand go arrow." )]
public class Cmd_ShowGoArrowLeft : CPlayModeCommand
{
	public void Execute()
	{
		// Does nothing, and prints nothing, when no HUDController exists.
		if ( HUDController.Instance != null )
		{
			HUDController.Instance.ShowGoLeft( );
		}
	}
}
