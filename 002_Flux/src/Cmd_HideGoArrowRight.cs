/*
 * Hides the HUD's right go arrow, doing nothing when no HUDController instance exists.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "hide_go_arrow_right", Description = "Hides the right hand go arrow." )]
public class Cmd_HideGoArrowRight : CPlayModeCommand
{
	public void Execute()
	{
		if ( HUDController.Instance != null )
		{
			HUDController.Instance.HideGoRight( );
		}
	}
}
