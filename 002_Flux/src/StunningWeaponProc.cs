/*
 * Stuns an unblocked enemy by attaching or refreshing an EnemyStunProcEffect on it. It plays one
 * effect at the struck body and another at the holder's model. Blocked hits, and enemies that
 * can't be weapon-stunned or are dead, return false. Every other unblocked hit returns true,
 * whether or not the stun was applied.
 */
using UnityEngine;

public class StunningWeaponProc: WeaponProc
{
    public string effectName;
    public string weaponEffectName;
    public GameObject stunEffectPrefab;
    public float stunDuration =1f;
    public float hitStopDuration =0;
    Transform stunEffectTarget;

    public override void Awake()
    {
        base.Awake();

        GameObject obj = new GameObject("StunTarget");
        obj.hideFlags = HideFlags.HideInHierarchy;

        stunEffectTarget = obj.transform;
    }

    void OnDestroy()
    {
        if (stunEffectTarget != null)
        {
            Destroy(stunEffectTarget.gameObject);
        }
    }

    public override bool OnProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
    {
        if (!blocked)
        {
            EnemyBrain enemyBrain = target.GetComponent<EnemyBrain>();
            if (enemyBrain != null)
            {
                if (!enemyBrain.CanWeaponStun() || enemyBrain.Vitals.IsDead)
                {
                    Debug.Log("STUN not proc enemy is knocked down or immune to stun");
                    return false;
                }
            }

            if (hitStopDuration > 0f)
            {
                // Sent as a message, so a source without an OnProjectilePause receiver simply
                // ignores it.
                source.SendMessage("OnProjectilePause", hitStopDuration, SendMessageOptions.DontRequireReceiver);
            }
            Transform sourceTarget = null;
            Transform targetTarget = null;
            if (enemyBrain != null)
            {
                sourceTarget = enemyBrain.animatedObject;
                if (!enemyBrain.IsAirborn && !enemyBrain.IsFloored)
                {
                    // The stun is skipped for airborne or floored enemies and for a charged attack
                    // with negative chargeTime; having no current attack allows it.
                    if (enemyBrain.CurrentAttackData == null || !enemyBrain.CurrentAttackData.charged || enemyBrain.CurrentAttackData.chargeTime >= 0 )
                    {
                        EnemyStunProcEffect stunEffect = enemyBrain.GetComponent<EnemyStunProcEffect>();
                        // An existing component is reused, so a new stun overwrites its settings
                        // instead of adding a second component.
                        if (stunEffect == null)
                        {
                            stunEffect = enemyBrain.gameObject.AddComponent<EnemyStunProcEffect>();
                        }
                        stunEffect.duration = stunDuration;
                        stunEffect.enemyBrain = enemyBrain;
                        stunEffect.stunEffectPrefab = stunEffectPrefab;
                        // The shake lasts at most half a second: stunDuration 1 gives 0.5, and 0.2
                        // gives 0.2.
                        ShakeEffect.Shake(enemyBrain.animatedObject.gameObject, Vector3.up * 0.3f, 12f, Mathf.Min(stunDuration,0.5f), 0.0f, ShakeEffect.ShakeTarget.Position);
                    }
                }
            }
            // A HeroBrain on the target takes precedence over the enemy model as the effect
            // position.
            HeroBrain targetBrain = target.GetComponent<HeroBrain>();
            if (targetBrain != null)
            {
                sourceTarget = targetBrain.animatedObject;
            }
            targetBrain = weapon.HoldingHero;
            if (targetBrain != null)
            {
                targetTarget = targetBrain.animatedObject;
            }

            stunEffectTarget.position = sourceTarget.position;
            // The effect takes its position from the struck body and its rotation from the source.
            stunEffectTarget.rotation = source.transform.rotation;
            if (!string.IsNullOrEmpty(effectName))
            {
                NamedActionData.CreateAllActionEffects(this.gameObject, effectName, ActionEffectData.TriggerTime.Start, stunEffectTarget);
            }
            if (!string.IsNullOrEmpty(weaponEffectName))
            {
                // targetTarget stays null when no hero holds the weapon.
                NamedActionData.CreateAllActionEffects(this.gameObject, weaponEffectName, ActionEffectData.TriggerTime.Start, targetTarget);
            }
            return true;
        }
        return false;
    }
}
