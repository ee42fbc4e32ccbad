/*
 * Prints the players known to the AI blackboard, one line each, or an error when the blackboard is
 * missing.
 */
using System.Collections.Generic;

using UnityEngine;

using LunarPlugin;


[CCommand( "list_players", Description = "List players from the AI Blackboard.")]
public class Cmd_ListPlayers : CPlayModeCommand
{
	public void Execute()
	{
		if ( AIBlackboard.Instance == null )
		{
			PrintError( "AIBlackboard is null." );
			return;
		}


		List<string> player_info = new List<string>();

		for ( int i = 0; i < AIBlackboard.Instance.Players.Count; ++i )
		{
			GameObject player_object = AIBlackboard.Instance.Players[i];

			// Each entry is index, dot, object name, for example "0.Hero". The index is the one
			// select_player takes.
			player_info.Add( i.ToString() + "." +  player_object.name );
		}


		string[] player_names = player_info.ToArray();

		Print( player_names );
	}
}
