/*
 * During play with a level controller present, only logs an error that directs use of the Restore
 * Weapons event; it changes no game state.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Restore Drop Weapons")]
[USequencerEvent("Gameplay/Restore Drop Weapons")]
public class RestoreDropWeaponsSequenceEvent : USEventBase
{
	public bool dropStrongWeapons = true;

	public override void FireEvent()
	{
		if (Application.isPlaying && LevelController.Instance != null) {
			Debug.LogError("Restore Drop Weapons is deprecated! Use Restore Weapons instead.");
		}
	}

	public override void ProcessEvent(float deltaTime)
	{

	}

	public override void StopEvent()
	{
		
	}
}
