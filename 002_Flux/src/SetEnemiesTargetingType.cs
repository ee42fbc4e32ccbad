/*
 * When triggered, assigns the targeting type to each listed enemy and makes enabled enemies choose
 * a new target at once.
 */
using System;
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Enemies/Set Enemies Targeting Type")]
public class SetEnemiesTargetingType : TriggerHandler {
	public EnemyBrain[] enemies;
	public EnemyBrain.TargetingType targetingType;

	public override void HandleTrigger(GameObject other, object[] args) {
		for (int i = 0; i < enemies.Length; i++) {
			enemies[i].targetingType = targetingType;

			// Disabled enemies only keep the new type.
			if (enemies[i].enabled) {
				enemies[i].ForceUpdateTarget();
			}
		}
	}
}
