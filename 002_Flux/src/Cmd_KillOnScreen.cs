/*
 * Console command that hits every qualifying enemy in the AIBlackboard list with 10000 damage,
 * knockdown, and block and invincibility ignored. Qualifying enemies are non-null, not dead,
 * inside the camera bounds, active in the hierarchy, and enabled. One static DamageData is reused
 * for every target, with its force sign re-chosen per enemy relative to the camera x.
 */
using UnityEngine;
using LunarPlugin;

[CCommand("kill_on_screen", Description = "Kills all enemies currently on screen.")]
public class Cmd_KillOnScreen : CPlayModeCommand
{
    /// <summary>
    /// Lazily created on the first call and marked DontSave, then reused by all later calls.
    /// </summary>
    static private GameObject damageSource = null;
    static private DamageData damageData = new DamageData();

	public void Execute()
    {
        if (CameraSystem.Instance == null)
        {
            PrintError("CameraSystem is null.");
            return;
        }

        if (damageSource == null)
        {
            damageSource = new GameObject("StaticDamageSource");
            damageSource.hideFlags = HideFlags.DontSave;
        }

        damageData.baseDamage = 10000.0f;
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreInvincible, true);
        damageData.force = Vector3.right * 2.5f;
        damageData.knockup = 1.8f;
        damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);

        for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
        {
            EnemyBrain enemy = AIBlackboard.Instance.Enemies[i];
            // An enemy failing any test is skipped without a message. InsideCameraBounds is called
            // with 1 as its second argument.
            if (enemy != null && !enemy.Vitals.IsDead && CameraSystem.Instance != null && 
                CameraSystem.Instance.InsideCameraBounds(enemy.transform, 1) && enemy.gameObject.activeInHierarchy && enemy.enabled)
            {
                // Flip the direction if damage source is behind
                if (enemy.transform.position.x < CameraSystem.Instance.transform.position.x)
                {
                    // Set for each enemy because the shared DamageData still carries the previous
                    // enemy's sign. Example: enemy x = 2 and camera x = 4 give (-2.5, 0, 0).
                    damageData.force = -Vector3.right * 2.5f;
                }
                else
                {
                    damageData.force = Vector3.right * 2.5f;
                }

                enemy.OnDamaged(damageSource, damageData);
            }
        }
    }
}
