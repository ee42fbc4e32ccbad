/*
 * Prints the arena spawn controller's internal wave number, current wave name and current spawn
 * group. It does this only when the session is an ArenaSession and an ArenaSpawnController exists
 * in the scene. Each failed check prints its own error and stops.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "print_arena_wave", Description = "Prints info about the current wave spawned in the arena." )]
public class Cmd_PrintArenaWave : CPlayModeCommand
{
	public void Execute()
	{
		if ( GlobalVariables.gameSession == null )
		{
			PrintError( "Game session is null." );
			return;
		}
		
		if ( !( GlobalVariables.gameSession is ArenaSession ) )
		{
			PrintError( "Current game session is not an arena session." );
			return;
		}
		
		// FindObjectOfType searches the loaded scene and returns the first active instance it
		// finds.
		ArenaSpawnController spawn_controller = GameObject.FindObjectOfType<ArenaSpawnController>();
		
		if ( spawn_controller == null )
		{
			PrintError( "Failed to find ArenaSpawnController object." );
			return;
		}
		
		Print( "Internal wave number: " + spawn_controller.ModifiedWave );
		Print( "Current spawned wave: " + spawn_controller.CurrentSpawnWave.name );
		Print( "Current spawned group: " + spawn_controller.CurrentSpawnGroup );
	}
}
