/*
 * Flips the global unlimitedWolfs flag and prints its new state as ON or OFF, so two calls restore
 * it.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "tuw", Description = "Toggles unlimited wolves." )]
public class Cmd_TUW : CPlayModeCommand
{
	public void Execute()
	{
		GlobalVariables.unlimitedWolfs = !GlobalVariables.unlimitedWolfs;
		Print( "Unlimited wolves is now " + ( GlobalVariables.unlimitedWolfs ? "ON" : "OFF" ) );
	}
}
