/*
 * Ends the score screen by destroying its UI object and calling LevelController.OnScoreContinue.
 * It prints an error when the level controller or the score screen is missing.
 */
using System;

using UnityEngine;

using LunarPlugin;


[CCommand( "skip_score_screen", Description = "Skips the score screen animations." )]
public class Cmd_SkipScoreScreen : CPlayModeCommand
{
	public void Execute()
	{
		if ( LevelController.Instance == null )
		{
			PrintError( "LevelController doesn't exist." );
			return;
		}
		
		if ( SceneManagerAssetBundle<ScoreScreenUI>.Exists )
		{
			UnityEngine.Object.Destroy( SceneManagerAssetBundle<ScoreScreenUI>.Instance.gameObject );
			LevelController.Instance.OnScoreContinue();
		}
		else
		{
			PrintError( "ScoreScreenUI doesn't exist." );
		}
	}
}
