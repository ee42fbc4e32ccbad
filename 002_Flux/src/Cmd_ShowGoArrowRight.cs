using UnityEngine;

using LunarPlugin;


[CCommand( "show_go_arrow_right", Description = "Displays the right hand go arrow." )]
public class Cmd_ShowGoArrowRight : CPlayModeCommand
{
	public void Execute()
	{
		// Does nothing, and prints nothing, when no HUDController exists.
		if ( HUDController.Instance != null )
		{
			HUDController.Instance.ShowGoRight( );
		}
	}
}
