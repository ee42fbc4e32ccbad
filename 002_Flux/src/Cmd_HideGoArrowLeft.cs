/*
 * Hides the HUD's left go arrow, doing nothing when no HUDController instance exists.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "hide_go_arrow_left", Description = "Hides the left hand go arrow." )]
public class Cmd_HideGoArrowLeft : CPlayModeCommand
{
	public void Execute()
	{
		if ( HUDController.Instance != null )
		{
			HUDController.Instance.HideGoLeft( );
		}
	}
}
