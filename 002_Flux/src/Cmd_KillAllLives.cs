/*
 * Console command that zeroes the selected target's lives and then hits it with 10000 damage,
 * knockdown and a push. Hero lives are set through LevelController by player number, and enemy
 * lives through the Vitals component. The source object and DamageData are static and created or
 * reset lazily. A selection that is neither hero nor enemy is ignored silently.
 */
using UnityEngine;
using LunarPlugin;

[CCommand("kill_all_lives", Description = "Kill the selected player or enemy and remove all their lives.")]
public class Cmd_KillAllLives : CPlayModeCommand
{
    /// <summary>
    /// Created once and marked DontSave; later calls reuse it as the damage source.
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
        // Force is reset because the static DamageData keeps the previous call's sign. This +x
        // value is used when no CameraSystem exists.
        damageData.force = Vector3.right * 2.5f;
        damageData.knockup = 1.8f;
        damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);

        HeroBrain hero = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
        if (hero != null)
        {
            // Reset life to 0 if this is a player
            if (LevelController.Instance != null)
            {
                // Lives are set to 0 before OnDamaged runs, so that call already sees no lives
                // remaining. Without a LevelController the hero is still hit, but its lives are
                // unchanged.
                LevelController.Instance.SetLives(hero.characterInput.playerNum, 0);
            }

            // Flip the direction if damage source is behind
            if (CameraSystem.Instance != null)
            {
                // Example: hero x = 7 and camera x = 4 keep force (2.5, 0, 0). Only a hero left of
                // the camera gets a negative force.
                if (hero.transform.position.x < CameraSystem.Instance.transform.position.x)
                {
                    damageData.force = -Vector3.right * 2.5f;
                }
                else
                {
                    damageData.force = Vector3.right * 2.5f;
                }
            }

            hero.OnDamaged(damageSource, damageData);
            return;
        }

        EnemyBrain enemy = ObjectCommandData.primarySelection.GetComponent<EnemyBrain>();
        if (enemy != null)
        {
            Vitals vitals = ObjectCommandData.primarySelection.GetComponent<Vitals>();
            // An enemy without Vitals is still hit, but its lives are not touched.
            if (vitals != null)
            {
                vitals.Lives = 0;
            }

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
