/*
 * When triggered, copies the inspector restriction mode onto each player the level controller
 * lists, up to PlayerCount; a LevelController instance must exist.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Camera/Restrict To Camera")]
public class RestrictToCamera : TriggerHandler {
	public bool locked = true;
	public HeroBrain.CameraRestriction restriction = HeroBrain.CameraRestriction.Both;

	public override void HandleTrigger(GameObject other, object[] args) {
		for (int i = 0; i < LevelController.Instance.PlayerCount; ++i) {
			HeroBrain player = LevelController.Instance.players[i];
			// Empty player slots are skipped.
			if(player != null) {
				player.restrictToCamera = restriction;
			}
		}
	}
}
