/*
 * Console command that starts a hero's wolf summon. The hero comes from the -p index into the
 * level's player array or, when no index is given, from the selected object.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "call_wolves", Description = "Summons wolves." )]
public class Cmd_CallWolves : CPlayModeCommand
{
	[CCommandOption( ShortName = "p" )]
	private int player = -1;
	
	public void Execute()
	{
		HeroBrain brain = null;
		
		if ( player >= 0 )
		{
			if ( player < LevelController.Instance.players.Length )
			{
				brain = LevelController.Instance.players[ player ];
			}
		}
		else if ( ObjectCommandData.primarySelection != null )
		{
			brain = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
		}
		
		
		if ( brain == null )
		{
			PrintError( "Hero not selected or incorrect hero index." );
		}
		else
		{
			// The count is raised to at least one before the DelayedSummonWolves coroutine is
			// started by name.
			if ( brain.wolfCount <= 0 )
			{
				brain.wolfCount = 1;
			}
		
			brain.StartCoroutine( "DelayedSummonWolves" );
			
			PrintIndent( "Wolves have been summoned!" );
		}
	}
}
