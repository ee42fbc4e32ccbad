/*
 * When triggered, sets canMove on each listed enemy; entries are not null-checked, so every slot
 * must be assigned.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Enemies/Can Move")]
public class SetCanMove : TriggerHandler {
	public EnemyBrain[] enemies;

	public bool canMove = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		for (int i = 0; i < enemies.Length; i++) {
			enemies[i].canMove = canMove;
		}
	}
}
