/*
 * During play, restores the players' weapons through the level controller, passing the three drop
 * flags. Afterwards, if clearSavedWeapons is set, it calls the controller's weapon clear.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Restore Weapons")]
[USequencerEvent("Gameplay/Restore Weapons")]
public class RestoreWeaponsSequenceEvent : USEventBase
{
	public bool dropWeapon;
	public bool dropProjectile;
	public bool dropStrongWeapon;
	
	public bool clearSavedWeapons = true;
	
	public override void FireEvent()
	{
		if (Application.isPlaying && LevelController.Instance != null) {
			LevelController.Instance.RestorePlayerWeapons(dropWeapon, dropProjectile, dropStrongWeapon);
			// The clear comes after the restore, so the restore call runs before that data is
			// cleared.
			if (clearSavedWeapons) {
				LevelController.Instance.ClearPlayerWeapons();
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
