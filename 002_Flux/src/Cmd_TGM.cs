/*
 * Flips the global god mode flag and prints its new state as ON or OFF, so two calls restore it.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "tgm", Description = "Toggles god mode." )]
public class Cmd_TGM : CPlayModeCommand
{
	public void Execute()
	{
		GlobalVariables.godMode = !GlobalVariables.godMode;
		Print( "God mode is now " + ( GlobalVariables.godMode ? "ON" : "OFF" ) );
	}
}
