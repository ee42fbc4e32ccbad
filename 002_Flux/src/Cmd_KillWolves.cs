/*
 * Destroys the wolves of the level's current wolf pack. It prints an error when there is no level
 * controller and does nothing when no pack is present.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "kill_wolves", Description = "Kill all current wolves." )]
public class Cmd_KillWolves : CPlayModeCommand
{
	public void Execute()
	{
		if ( LevelController.Instance == null )
		{
			PrintError( "LevelController is null." );
			return;
		}
		
		if ( LevelController.Instance.HasWolfPack )
		{
			LevelController.Instance.CurrentWolfPack.DestroyWolves();
		}
	}
}
