/*
 * Restarts the score screen transition by stopping the PlayTransition coroutine by name and
 * starting it again with false. Stopping first keeps two runs of the same coroutine from
 * overlapping.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "transition_score_screen", Description = "Plays the transition animations for the score screen." )]
public class Cmd_TransitionScoreScreen : CPlayModeCommand
{
	public void Execute()
	{
		if ( SceneManagerAssetBundle<ScoreScreenUI>.Exists )
		{
			SceneManagerAssetBundle<ScoreScreenUI>.Instance.StopCoroutine( "PlayTransition" );
			SceneManagerAssetBundle<ScoreScreenUI>.Instance.StartCoroutine( "PlayTransition", false );
		}
		else
		{
			PrintError( "ScoreScreenUI doesn't exist." );
		}
	}
}
