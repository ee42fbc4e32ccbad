using UnityEngine;

/// <summary>
/// Kills the listed enemies by sending them one hit large enough to get past block, invincibility
/// and being floored.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Enemies/Kill Enemies")]
public class KillEnemies : TriggerHandler
{
    public EnemyBrain[] enemies;

    /// <summary>
    /// Made on the first trigger and reused after that, so repeat triggers do not add more hidden
    /// objects.
    /// </summary>
    private GameObject damageSource = null;
    private DamageData damageData = null;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        if (damageSource == null)
        {
            // A hidden object stands in as the source of the damage, since the hit does not come
            // from any real attacker.
            damageSource = new GameObject("StaticDamageSource");
            damageSource.hideFlags = HideFlags.HideInHierarchy;
        }

        if (damageData == null)
        {
            damageData = new DamageData();
        }

        // Set the base damage of the attack to an arbitrary high value.
        damageData.baseDamage = 10000;

        // Set appropriate damage effect flags.
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);

        // Trump invincibility.
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreInvincible, true);

        // Hit targets even when they are floored.
        damageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);

        // Assume that we're attacking from the left, so we knock rightward.
        damageData.force = Vector3.right * 2.5f;

        // Yeah, we want to knock them into the air a bit.
        damageData.knockup = 1.8f;

        for (int i = 0; i < enemies.Length; i ++)
        {
            if (enemies[i] == null)
            {
                continue;
            }
            // Each enemy is knocked away from the camera centre: enemies left of the camera fly
            // left, the rest fly right. Without a camera, every enemy gets the rightward force set
            // above.
            if (CameraSystem.Instance != null)
            {
                if (enemies[i].transform.position.x < CameraSystem.Instance.transform.position.x)
                {
                    damageData.force = -Vector3.right * 2.5f;
                }
                else
                {
                    damageData.force = Vector3.right * 2.5f;
                }
            }

            enemies[i].OnDamaged(damageSource, damageData);
        }
    }
}
