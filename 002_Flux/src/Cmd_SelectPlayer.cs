/*
 * Makes the AI blackboard player at the given index the primary selection and raises
 * SelectionsUpdated so that listeners see the change.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "select_player", Description = "Select the player from the AI Blackboard.")]
public class Cmd_SelectPlayer : CPlayModeCommand
{
	public void Execute( int index )
	{
		if ( AIBlackboard.Instance == null )
		{
			PrintError( "AIBlackboard is null." );
			return;
		}


		// With two players, index 2 fails here and prints "(2 > 2)".
		if ( index < AIBlackboard.Instance.Players.Count )
		{
			ObjectCommandData.primarySelection = AIBlackboard.Instance.Players[index];

			if ( ObjectCommandData.SelectionsUpdated != null )
			{
				ObjectCommandData.SelectionsUpdated();
			}
		}
		else
		{
			PrintError( "Index is greater than the number of players available (" + index + " > " + AIBlackboard.Instance.Players.Count + ")." );
		}
	}
}
