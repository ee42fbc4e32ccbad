/*
 * Console command that hurts the selected hero or enemy by the given amount, ignoring block and
 * invincibility. One hidden source object and one DamageData are kept in static fields and reused
 * by every call. A hero is tried first, then an enemy. A selection with neither component gets no
 * effect and no message.
 */
using UnityEngine;
using LunarPlugin;

[CCommand("damage", Description = "Hurts the player or enemy selected.")]
public class Cmd_Damage : CPlayModeCommand
{
    /// <summary>
    /// Created on the first call, with DontSave so it is not saved with the scene.
    /// </summary>
    static private GameObject damageSource = null;
    static private DamageData damageData = new DamageData();

	public void Execute(float dmg)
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

        damageData.baseDamage = dmg;
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreInvincible, true);
        // Reset on every call because the static DamageData keeps a flipped force from an earlier
        // call. This +x value stands when no CameraSystem exists.
        damageData.force = Vector3.right * 2.5f;
        damageData.knockup = 1.8f;

        HeroBrain hero = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
        if (hero != null)
        {
            // Flip the direction if damage source is behind
            if (CameraSystem.Instance != null)
            {
                // Example: hero at x = 3 and camera at x = 5 give force (-2.5, 0, 0). A hero at or
                // right of the camera x gets (2.5, 0, 0).
                if (hero.transform.position.x < CameraSystem.Instance.transform.position.x)
                {
                    damageData.force = -Vector3.right * 2.5f;
                }
                else
                {
                    damageData.force = Vector3.right * 2.5f;
                }
            }

            // Returning here means an object that carries both HeroBrain and EnemyBrain is hit
            // only once, as a hero.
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
