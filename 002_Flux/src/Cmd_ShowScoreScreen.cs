/*
 * Drives the level to its score screen. If anyone is still alive, each living hero's lives are set
 * to zero and it takes a knockdown hit that ignores block. Otherwise any existing score screen is
 * destroyed and a new one is scheduled after a colour grade blend.
 */
using System;

using UnityEngine;

using LunarPlugin;


[CCommand( "show_score_screen", Description = "Plays the score screen. Kills players if they are not dead and restarts the score screen if it is already visible." )]
public class Cmd_ShowScoreScreen : CPlayModeCommand
{
	/// <summary>
	/// Created on the first call and reused as the damage source afterwards. HideAndDontSave keeps
	/// it out of the hierarchy and out of saved scenes.
	/// </summary>
	static GameObject damageSource = null;
	static DamageData damageData = new DamageData();

	public void Execute()
	{
		if ( LevelController.Instance == null )
		{
			PrintError( "LevelController doesn't exist." );
			return;
		}
		
		if ( damageSource == null )
		{
			damageSource = new GameObject( "StaticDamageSource" );
			damageSource.hideFlags = HideFlags.HideAndDontSave;
		}
		
		// The static DamageData is shared across calls, so every field used here is set again on
		// each call.
		damageData.baseDamage = 10000.0f;
		damageData.SetDamageEffectFlag( DamageEffectFlags.IgnoreBlock, true );
		
		damageData.force = Vector3.right * 2.5f;
		damageData.knockup = 1.8f;
		damageData.SetDamageEffectFlag( DamageEffectFlags.Knockdown, true );
	
		if ( !LevelController.Instance.EveryoneReallyDead )
		{
		
			// set all players to zero lives and kill
			for ( int i = 0; i < LevelController.Instance.players.Length; ++i )
			{
				if ( LevelController.Instance.players[ i ] != null && !LevelController.Instance.players[ i ].Vitals.IsDead )
				{
					HeroBrain p = LevelController.Instance.players[ i ] as HeroBrain;
					
					if ( p != null )
					{
						if ( LevelController.Instance != null )
						{
							LevelController.Instance.SetLives( p.characterInput.playerNum, 0 );
						}
						
						if ( CameraSystem.Instance != null )
						{
							// Pushes the hero away from the camera's x. For example, a hero at x 3
							// with the camera at x 5 gets a force of -2.5 along x. Without a
							// CameraSystem, the force left by the previous hero is kept.
							if ( p.transform.position.x < CameraSystem.Instance.transform.position.x )
							{
								damageData.force = -Vector3.right * 2.5f;
							}
							else
							{
								damageData.force = Vector3.right * 2.5f;
							}
						}
						
						p.OnDamaged( damageSource, damageData );
					}
				}
			}
		}
		else
		{
            // score screen was already on the way, show score screen right away
            
			if ( SceneManagerAssetBundle<ScoreScreenUI>.Exists )
			{
				// Removing the visible UI lets DelayedShowScoreScreen show the screen again from
				// the start.
				UnityEngine.Object.Destroy( SceneManagerAssetBundle<ScoreScreenUI>.Instance.gameObject );
			}
            
            CameraSystem.Instance.BlendLUT( LevelController.Instance.killedAmplifyLUT, 0.1f );
            // The coroutine runs on LevelController, so its lifetime follows that object rather
            // than this command.
            LevelController.Instance.StartCoroutine( LevelController.Instance.DelayedShowScoreScreen( 1.5f ) );
		}
	}
}
