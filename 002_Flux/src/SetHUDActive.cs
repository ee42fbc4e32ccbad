/*
 * When triggered, sets the level controller's HUDActive flag; the controller must exist.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Set Active")]
public class SetHUDActive : TriggerHandler {

	public bool hudActive = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		LevelController.Instance.HUDActive = hudActive;
	}
}
