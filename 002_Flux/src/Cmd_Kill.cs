/*
 * Console command that hits the selected hero or enemy with 10000 damage, knockdown and a sideways
 * push. It reuses a lazily created hidden source object and a static DamageData. IgnoreInvincible
 * is never set on this class's DamageData, so invincibility handling follows that object's own
 * default. The hero is tried first, then the enemy.
 */
using UnityEngine;
using LunarPlugin;

[CCommand("kill", Description = "Kill the selected player or enemy.")]
public class Cmd_Kill : CPlayModeCommand
{
    /// <summary>
    /// Each command class has its own static pair, so the source object and DamageData are not
    /// shared with the damage or knockdown commands.
    /// </summary>
    static private GameObject damageSource = null;
    static private DamageData damageData = new DamageData();

	public void Execute()
    {
        if (ObjectCommandData.primarySelection == null)
        {
            PrintError("No object currently selected.");
            return;
        }

        if (damageSource == null)
        {
            damageSource = new GameObject("StaticDamageSource");
            damageSource.hideFlags = HideFlags.DontSave;
        }

        damageData.baseDamage = 10000.0f;
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        // Reset per call because the static DamageData keeps the sign chosen on the previous call.
        // It stays +x when no CameraSystem exists.
        damageData.force = Vector3.right * 2.5f;
        damageData.knockup = 1.8f;
        damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);

        HeroBrain hero = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
        if (hero != null)
        {
            // Flip the direction if damage source is behind
            if (CameraSystem.Instance != null)
            {
                // Example: hero x = -1 and camera x = 0 give force (-2.5, 0, 0).
                if (hero.transform.position.x < CameraSystem.Instance.transform.position.x)
                {
                    damageData.force = -Vector3.right * 2.5f;
                }
                else
                {
                    damageData.force = Vector3.right * 2.5f;
                }
            }

            // The early return keeps an object with both brains from being hit twice.
            hero.OnDamaged(damageSource, damageData);
            return;
        }

        EnemyBrain enemy = ObjectCommandData.primarySelection.GetComponent<EnemyBrain>();
        if (enemy != null)
        {
            Vitals vitals = ObjectCommandData.primarySelection.GetComponent<Vitals>();

            // Flip the direction if damage source is behind
            if (CameraSystem.Instance != null)
            {
                if (enemy.transform.position.x < CameraSystem.Instance.transform.position.x)
                {
                    damageData.force = -Vector3.right * 2.5f;
                }
                else
                {
                    damageData.force = Vector3.right * 2.5f;
                }
            }

            enemy.OnDamaged(damageSource, damageData);
            return;
        }
    }
}
