/*
 * Flips the global unlimited rage flag and prints its new state as ON or OFF, so two calls restore
 * it.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "tur", Description = "Toggles unlimited rage." )]
public class Cmd_TUR : CPlayModeCommand
{
	public void Execute()
	{
		GlobalVariables.unlimitedRage = !GlobalVariables.unlimitedRage;
		Print( "Unlimited rage is now " + ( GlobalVariables.unlimitedRage ? "ON" : "OFF" ) );
	}
}
