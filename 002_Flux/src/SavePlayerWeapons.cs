/*
 * When triggered, asks the level controller to save player weapons, doing nothing if none exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Save Player Weapons")]
public class SavePlayerWeapons : TriggerHandler {
	public override void HandleTrigger(GameObject other, object[] args) {
		if(LevelController.Instance != null)
			LevelController.Instance.SavePlayerWeapons();
	}
}
