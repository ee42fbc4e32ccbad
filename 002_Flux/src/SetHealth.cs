/*
 * When triggered, sets each non-null listed enemy's health, capped at its max health: 150 against
 * a max of 100 gives 100.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Enemies/Set Health")]
public class SetHealth : TriggerHandler {
	public EnemyBrain[] enemies;
	public float health = 100.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		for(int i = 0; i < enemies.Length; ++i) {
			if(enemies[i] == null) { continue; }

			enemies[i].Vitals.Health = Mathf.Min(health, enemies[i].Vitals.maxHealth);
		}
	}
}
