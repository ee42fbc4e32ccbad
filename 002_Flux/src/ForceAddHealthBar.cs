/*
 * Registers the assigned enemy with the scene's enemy HUD manager, using the enemy's own HUD
 * prefab for its bar.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Enemies/Force Add Health Bar")]
public class ForceAddHealthBar : TriggerHandler
{
    public EnemyBrain enemy;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        SceneManager<EnemyHUDManager>.Instance.AddEnemy(enemy, enemy.hudPrefab);
    }
}
