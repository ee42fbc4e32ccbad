/*
 * When a pause menu exists, destroys any open tablet popup and then resumes the level through
 * LevelController.OnResume, in that order.
 */
using System;

using UnityEngine;

using LunarPlugin;


[CCommand( "force_close_pause_menu", Description = "Hides the pause menu and any other panels that were opened by the pause menu." )]
public class Cmd_ForceClosePauseMenu : CPlayModeCommand
{
	public void Execute()
	{
		if ( SceneManagerAssetBundle<PauseMenu>.Exists )
		{
			if ( SceneManagerAssetBundle<TabletPopup>.Exists )
			{
				UnityEngine.Object.Destroy( SceneManagerAssetBundle<TabletPopup>.Instance.gameObject );
			}
		
			LevelController.Instance.OnResume( false );		
		}
	}
}
