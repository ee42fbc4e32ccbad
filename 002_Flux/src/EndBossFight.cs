/*
 * Tells the level controller that the boss fight has ended when triggered.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/End Boss Fight")]
public class EndBossFight : TriggerHandler
{
	public override void HandleTrigger(GameObject other, object[] args)
	{
		LevelController.Instance.NotifyEndBossFight();
	}
}
