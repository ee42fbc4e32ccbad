/*
 * When triggered, sets each non-null player's nav-mesh restriction to the locked flag; a
 * LevelController instance must exist.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Restrict To Nav Mesh")]
public class RestrictToNavMesh : TriggerHandler {
	public bool locked = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		for (int i = 0; i < LevelController.Instance.PlayerCount; ++i) {
			HeroBrain player = LevelController.Instance.players[i];
			if(player != null) {
				player.restrictToNavMesh = locked;
			}
		}
	}
}
