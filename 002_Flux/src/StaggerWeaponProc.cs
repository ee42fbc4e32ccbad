/*
 * Staggers an unblocked enemy, pushing it away from the attacker. On success it adds a flash, a
 * time slowdown, sounds and, for one-handed weapons, a forced perfect block. OnProc returns false
 * when the hit is blocked, the enemy can't be weapon-stunned, or the enemy is dead. Otherwise it
 * returns true, even if no stagger was applied.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class StaggerWeaponProc : WeaponProc
{
    public string sourceEffectName;
    public string weaponEffectName;
    public string[] soundNames;
    public float slowdownDuration = 0.5f;
    /// <summary>
    /// Hidden anchor for the source effect, created in Awake and destroyed in OnDestroy.
    /// </summary>
    Transform tempEffectTarget;

    public override void Awake()
    {
        base.Awake();

        GameObject obj = new GameObject("StaggerEffectTarget");
        obj.hideFlags = HideFlags.HideInHierarchy;

        tempEffectTarget = obj.transform;
    }

    void OnDestroy()
    {
        if (tempEffectTarget != null)
        {
            Destroy(tempEffectTarget.gameObject);
        }
    }

    public override bool OnProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
    {
        if (!blocked)
        {
            EnemyBrain enemyBrain =target.GetComponent <EnemyBrain>();

            // Checked before any effect plays, so these enemies get no visuals.
            if (enemyBrain != null && !enemyBrain.CanWeaponStun())
            {
                Debug.Log("STAGGER not proc enemy is knocked down or immune to stun");
                return false;
            }

            if (!string.IsNullOrEmpty(sourceEffectName) && weapon.HoldingHero != null)
            {
                // The anchor copies the hit point's position and the holder's model rotation; this
                // only runs while a hero holds the weapon.
                tempEffectTarget.position = weapon.hitEffectTarget.position;
                tempEffectTarget.rotation =weapon.HoldingHero.animatedObject.rotation;
                NamedActionData.CreateAllActionEffects(source, sourceEffectName, ActionEffectData.TriggerTime.Start, tempEffectTarget);
            }
            if (!string.IsNullOrEmpty(weaponEffectName))
            {
                NamedActionData.CreateAllActionEffects(this.gameObject, weaponEffectName, ActionEffectData.TriggerTime.Start, weapon.hitEffectTarget);
            }

            // Dead enemies have already received the effects above but still return false.
            if (enemyBrain != null && enemyBrain.Vitals.IsDead)
            {
                return false;
            }

            if (enemyBrain != null && enemyBrain.canStagger && enemyBrain.CurrentStatus == EnemyBrain.ActionStatus.Normal)
            {
                // +1 when the enemy is right of the source, otherwise -1. An enemy at x=3 and a
                // source at x=1 are pushed along +x.
                float direction = enemyBrain.transform.position.x > source.transform.position.x ? 1 : -1;
                // The follow-up only runs when NotifyStagger reports that the stagger took.
                if (enemyBrain.NotifyStagger(this.gameObject, Vector3.right * direction))
                {
                    enemyBrain.colorController.Flash(enemyBrain.damageFlashColor, 0.15f);
                    if (SingletonResource<SlowdownManager>.Instance != null)
                    {
                        SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.World, 0.3f, slowdownDuration);
                        SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.Enemy, 0.3f, slowdownDuration);
                        SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.Player, 0.65f, slowdownDuration);
                    }
                    for (int i = 0; i < soundNames.Length; i++)
                    {
                        MasterAudio.PlaySound3DAndForget(soundNames[i], this.transform);
                    }

                    if (weapon.HoldingHero != null && weapon.attackType == Weapon.AttackType.OneHanded)
                    {
                        weapon.HoldingHero.ForcePerfectBlock(enemyBrain);
                    }
                }
            }
            // Also reached for targets without an EnemyBrain and for enemies that could not be
            // staggered.
            return true;
        }
        return false;
    }
}
