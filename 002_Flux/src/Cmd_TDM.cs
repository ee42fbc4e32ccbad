/*
 * Flips the global developer mode flag and prints its new state as ON or OFF, so two calls restore
 * it.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "tdm", Description = "Toggles developer mode." )]
public class Cmd_TDM : CPlayModeCommand
{
	public void Execute()
	{
		GlobalVariables.developerMode = !GlobalVariables.developerMode;
		Print( "Developer mode is now " + ( GlobalVariables.developerMode ? "ON" : "OFF" ) );
	}
}
