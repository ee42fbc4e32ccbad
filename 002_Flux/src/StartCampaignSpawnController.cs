/*
 * When triggered, starts spawning on the assigned campaign spawn controller, doing nothing when
 * none is assigned.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Start Campaign Spawner")]
public class StartCampaignSpawnController : TriggerHandler {
	public CampaignSpawnController spawnController;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(spawnController != null) {
			spawnController.TriggerSpawning();
		}
	}
}
