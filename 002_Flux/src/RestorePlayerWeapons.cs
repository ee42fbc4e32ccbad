/*
 * When triggered, asks the level controller, if one exists, to restore player weapons, passing the
 * three inspector flags for weapon, projectile and strong weapon.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Restore Player Weapons")]
public class RestorePlayerWeapons : TriggerHandler {
	public bool dropWeapon;
	public bool dropProjectile;
	public bool dropStrongWeapon;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(LevelController.Instance != null)
			LevelController.Instance.RestorePlayerWeapons(dropWeapon, dropProjectile, dropStrongWeapon);
	}
}
