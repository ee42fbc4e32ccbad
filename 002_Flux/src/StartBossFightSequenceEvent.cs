/*
 * When fired, tells the level controller that a boss fight is starting, and can optionally add the
 * boss to the enemy HUD.
 */
using UnityEngine;

[WellFired.USequencerEvent("Levels/Start Boss Fight")]
[WellFired.USequencerFriendlyName("Start Boss Fight")]
public class StartBossFightSequenceEvent : WellFired.USEventBase
{
	public bool forceShowBossHUD = false;
	public EnemyBrain bossBrain = null;

	public override void FireEvent()
	{
		if (LevelController.Instance != null)
		{
			LevelController.Instance.NotifyStartBossFight();

			// This runs only when forceShowBossHUD is set and a boss brain is assigned. The HUD
			// entry uses that brain's hudPrefab.
			if (forceShowBossHUD && bossBrain != null)
			{
				// manually show the boss HUD
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(bossBrain, bossBrain.hudPrefab);				
			}
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
