/*
 * Teleports the selected object to the position of player one or two from the AI blackboard. It
 * first checks that the blackboard exists and that something is selected.
 */
using System.Collections.Generic;

using UnityEngine;

using LunarPlugin;


[CCommand( "move_to_player", Values="player1,player2", Description = "Move the selected object to a player.")]
public class Cmd_MoveToPlayer : CPlayModeCommand
{
	public void Execute( string playerType )
	{
		if ( AIBlackboard.Instance == null )
		{
			PrintError( "AIBlackboard is null." );
			return;
		}


		if ( ObjectCommandData.primarySelection == null )
		{
			PrintError( "No object currently selected." );
			return;
		}


		// Maps the argument to a blackboard index: player1 is 0, player2 is 1, and anything else
		// stays -1.
		int index = -1;
		if ( playerType == "player1" )
		{
			index = 0;
		}
		else if ( playerType == "player2" )
		{
			index = 1;
		}


		// An unknown name, or player2 when only one player is listed, fails this check, and the
		// command ends without a message.
		if ( index >= 0 && index < AIBlackboard.Instance.Players.Count )
		{
			GameObject targetPlayer = AIBlackboard.Instance.Players[ index ];

			ObjectCommandData.primarySelection.transform.position = targetPlayer.transform.position;
		}
	}


	/// <summary>
	/// Suggests whichever of the two fixed names start with the typed token.
	/// </summary>
	protected override IList<string> AutoCompleteArgs(string commandLine, string token )
	{
		string[] names = { "player1", "player2" };
		
		List<string> checkedNames = new List<string>();
		
		foreach ( string name in names )
		{
			if ( name.StartsWith( token ) )
			{
				checkedNames.Add( name );
			}
		}
		
		return checkedNames;
	}
}
