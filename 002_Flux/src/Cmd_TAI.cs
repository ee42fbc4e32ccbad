/*
 * Toggles AI by flipping the enabled flag of EnemyBrain components. If the selection has an
 * EnemyBrain, only that enemy is toggled. Otherwise each blackboard enemy that is active in the
 * hierarchy is toggled.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "tai", Description = "Toggles the AI of the selected enemy or all AI if no enemy is selected." )]
public class Cmd_TAI : CPlayModeCommand
{
	public void Execute()
	{
		if ( ObjectCommandData.primarySelection != null && ObjectCommandData.primarySelection.GetComponent<EnemyBrain>() != null )
		{
			EnemyBrain enemy = ObjectCommandData.primarySelection.GetComponent<EnemyBrain>();
			
			// This path checks activeSelf while the all-enemies path checks activeInHierarchy, so
			// an enemy under an inactive parent is toggled only when selected.
			if ( enemy.gameObject.activeSelf )
			{
				enemy.enabled = !enemy.enabled;
			}
		}
		else
		{
			if ( AIBlackboard.Instance == null )
			{
				PrintError( "AIBlackboard is null." );
				return;
			}
			
			for ( int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i )
			{
				EnemyBrain enemy = AIBlackboard.Instance.Enemies[i];
				
				if ( enemy.gameObject.activeInHierarchy )
				{
					enemy.enabled = !enemy.enabled;
				}
			}
		}
	}
}
