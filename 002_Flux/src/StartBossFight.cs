/*
 * When triggered, tells the level controller a boss fight has started; the controller must exist.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Start Boss Fight")]
public class StartBossFight : TriggerHandler {
	public override void HandleTrigger(GameObject other, object[] args) {
		LevelController.Instance.NotifyStartBossFight();
	}
}
