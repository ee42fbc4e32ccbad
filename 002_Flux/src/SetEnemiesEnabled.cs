/*
 * When triggered, applies active and canMove to each non-null listed enemy, toggling its brain and
 * animation components.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Enemies/Set Active")]
public class SetEnemiesEnabled : TriggerHandler {
	public bool active = true;
	public bool canMove = true;
	public EnemyBrain[] enemies;

	public override void HandleTrigger(GameObject other, object[] args) {
		for(int i = 0; i < enemies.Length; ++i) {
			if(enemies[i] == null) { continue; }

			// With active false the GameObject stays active; only its components are disabled.
			if(active && !enemies[i].gameObject.activeSelf)
				enemies[i].gameObject.SetActive(true);
			enemies[i].enabled = active;
			enemies[i].canMove = canMove;
			enemies[i].enemyAnimation.enabled = active;
		}
	}
}
