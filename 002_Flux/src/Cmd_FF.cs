/*
 * Sets the global friendly fire mode by parsing the argument as a FriendlyFireOption name, which
 * is case-sensitive.
 */
using System;

using UnityEngine;

using LunarPlugin;


[CCommand( "ff", Description = "Sets the current friendly fire mode.", Values = "Off,NoDamage,Normal" )]
public class Cmd_FF : CPlayModeCommand
{
	public void Execute( string mode )
	{
		// A name that fails to parse throws, and the empty catch leaves the mode unchanged without
		// printing anything.
		try
		{
			GlobalVariables.friendlyFire = (FriendlyFireOption)Enum.Parse( typeof( FriendlyFireOption ), mode );
		}
		catch ( Exception )
		{
		}
	}
}
