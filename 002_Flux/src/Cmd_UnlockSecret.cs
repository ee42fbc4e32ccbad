/*
 * In a campaign session, calls NotifySecretFound on the level controller and then prints the
 * session's secretsFound count. It refuses with an error when no level controller exists or the
 * session is not a CampaignSession.
 */
using UnityEngine;

using LunarPlugin;


[CCommand( "unlock_secret", Description = "Increments the secret found count in this level." )]
public class Cmd_UnlockSecret : CPlayModeCommand
{
	public void Execute()
	{
		if ( LevelController.Instance == null )
		{
			PrintError( "LevelController is null" );
			return;
		}
		
		if ( !( GlobalVariables.gameSession is CampaignSession ) )
		{
			PrintError( "Game session is not a campaign" );
			return;
		}
		
		LevelController.Instance.NotifySecretFound( true, true, 0.0f );
		
		Print( "Secrets unlocked: " + ( GlobalVariables.gameSession as CampaignSession ).secretsFound );
	}
}
