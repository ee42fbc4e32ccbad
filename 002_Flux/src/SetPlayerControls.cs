/*
 * When triggered, writes six ability flags into global variables, then for dash or jump turned off
 * cancels that action on each player.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Set Player Controls")]
public class SetPlayerControls : TriggerHandler {
	public bool canDash = true;
	public bool canJump = true;
	public bool canMove = true;
	public bool canRage = true;
	public bool canSpecial = true;
	public bool canSpawn = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		GlobalVariables.canDash = canDash;
		GlobalVariables.canJump = canJump;
		GlobalVariables.canMove = canMove;
		GlobalVariables.canRage = canRage;
		GlobalVariables.canSpecial = canSpecial;
		GlobalVariables.canSpawn = canSpawn;

		// Only dash and jump are cancelled here; the other four flags act solely through the
		// globals.
		if(canDash == false || canJump == false) {
			if(LevelController.Instance != null) {
				for(int i = 0; i < LevelController.Instance.PlayerCount; ++i) {
					if(LevelController.Instance.players[i] != null) {
						// Turning dash off also cancels a lunge.
						if(canDash == false) {
							LevelController.Instance.players[i].characterInput.CancelDash();
							LevelController.Instance.players[i].CancelLunge();
						}

						if(canJump == false) {
							LevelController.Instance.players[i].characterInput.CancelJump();
						}
					}
				}
			}
		}
	}
}
