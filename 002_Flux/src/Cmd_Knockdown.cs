/*
 * Console command that knocks down the selected hero or enemy with 1 damage, ignoring block. A
 * static hidden source object and a static DamageData are reused across calls, and the push sign
 * depends on the target's side of the camera. IgnoreInvincible is never set here. A selection
 * without HeroBrain or EnemyBrain gets no effect and no message.
 */
using UnityEngine;
using LunarPlugin;

[CCommand("knockdown", Description = "Knock down the selected player or enemy (does 1 damage).")]
public class Cmd_Knockdown : CPlayModeCommand
{
    /// <summary>
    /// Built on first use with DontSave, so the scene never saves it. This class alone reuses it.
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

        damageData.baseDamage = 1.0f;
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        // Reset each call so an earlier flipped sign does not carry over. It remains +x when no
        // CameraSystem exists.
        damageData.force = Vector3.right * 2.5f;
        damageData.knockup = 1.8f;
        damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);

        HeroBrain hero = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
        if (hero != null)
        {
            // Flip the direction if damage source is behind
            if (CameraSystem.Instance != null)
            {
                // Example: hero x = 0 and camera x = 0 are not less-than, so force is (2.5, 0, 0).
                if (hero.transform.position.x < CameraSystem.Instance.transform.position.x)
                {
                    damageData.force = -Vector3.right * 2.5f;
                }
                else
                {
                    damageData.force = Vector3.right * 2.5f;
                }
            }

            // Returning after the hero means an object with both brains is knocked down once.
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
