/*
 * When triggered, reports a found secret to the level controller, if one exists, with fixed
 * arguments.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Secret Found")]
public class SecretFound : TriggerHandler {
	public override void HandleTrigger(GameObject other, object[] args) {
		if(LevelController.Instance != null) {
			LevelController.Instance.NotifySecretFound(true, true, 0.0f);
		}
	}
}
