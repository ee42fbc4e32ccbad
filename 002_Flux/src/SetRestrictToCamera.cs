/*
 * When triggered, applies the restriction mode to each non-null player, warning when locked
 * disagrees with whether the mode is Off.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Camera/Set Restrict To Camera")]
public class SetRestrictToCamera : TriggerHandler {
	public bool locked = true;
	public HeroBrain.CameraRestriction restriction = HeroBrain.CameraRestriction.Both;

	public override void HandleTrigger(GameObject other, object[] args) {
		// The mismatch only logs a warning: locked true with Off, or false with another mode,
		// still applies restriction unchanged.
		if((locked && restriction == HeroBrain.CameraRestriction.Off) || (!locked && restriction != HeroBrain.CameraRestriction.Off)) {
			Debug.LogWarning("SetRestrictToCamera: new camera restriction setting is out of sync with old setting", this.gameObject);
		}

		for (int i = 0; i < LevelController.Instance.PlayerCount; ++i) {
			HeroBrain player = LevelController.Instance.players[i];
			if(player != null) {
				player.restrictToCamera = restriction;
			}
		}
	}
}
