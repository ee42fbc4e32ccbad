/*
 * On an unblocked hit, shows bleeding effects at the target, plays hit sounds and starts bleeding
 * damage over time on a living target. Two hidden helper transforms are made in Awake and
 * destroyed in OnDestroy. Each hit moves them to serve as the effects' spawn points instead of
 * creating new objects. OnProc returns true whether or not the hit was blocked.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BleedingWeaponProc : WeaponProc {

    public int damageTicks = 3;
    public float damagePerTick = 5f;
    public float relativeDamagePerTick = 0f;
    public float tickTime = 0.5f;
    public string weaponEffectName = string.Empty;
    public string sourceEffectName = string.Empty;
    public string hitSoundName = string.Empty;
    public string bleedingEffectSoundName = string.Empty;
    public string bleedingTickEffectSoundName = string.Empty;
    public GameObject bleedingEffectSpawner = null;

    Transform targetEffectTarget = null;
    Transform sourceEffectTarget = null;

    public override void Awake ()
    {
        base.Awake();

        // HideAndDontSave keeps the helper out of the hierarchy and out of saved scenes, so
        // OnDestroy has to remove it explicitly.
        var gtemp = new GameObject("BleedingTargetTarget");
        gtemp.hideFlags = HideFlags.HideAndDontSave;
        targetEffectTarget = gtemp.transform;

        gtemp = new GameObject("BleedingSourceTarget");
        gtemp.hideFlags = HideFlags.HideAndDontSave;
        sourceEffectTarget = gtemp.transform;
    }

    void OnDestroy()
    {
        if (targetEffectTarget != null)
            Destroy(targetEffectTarget.gameObject);
        if (sourceEffectTarget != null)
            Destroy(sourceEffectTarget.gameObject);
    }

    // attacker proc
    public override bool OnProc (Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
    {
        if (!blocked)
        {
            // show the bleeding effect at the target
            if (!string.IsNullOrEmpty(weaponEffectName))
            {
                // The helper has no parent, so setting localPosition to the target's world
                // position places it there directly.
                targetEffectTarget.localPosition = target.transform.position;

                // hack to fix flipping issues with swing up and swing down attacks
                targetEffectTarget.localRotation = source.transform.position.x > target.transform.position.x ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
                NamedActionData.CreateAllActionEffects(
                    gameObject, 
                    weaponEffectName,
                    ActionEffectData.TriggerTime.Start,
                    targetEffectTarget,
                    false,
                    Vector3.zero,
                    Vector3.zero);
            }

            if (!string.IsNullOrEmpty(sourceEffectName))
            {
                // The source effect is placed 2 units above the target, not at the attacker, and
                // is turned to match the attacker's animated body; the source needs a HeroBrain
                // here.
                sourceEffectTarget.localPosition = target.transform.position + Vector3.up * 2f;

                sourceEffectTarget.localRotation = source.GetComponent<HeroBrain>().animatedObject.rotation;
                NamedActionData.CreateAllActionEffects(
                    source,
                    sourceEffectName,
                    ActionEffectData.TriggerTime.Start,
                    sourceEffectTarget,
                    false,
                    Vector3.zero,
                    Vector3.zero);
            }

            if (!string.IsNullOrEmpty(hitSoundName))
            {
                MasterAudio.PlaySound3DAndForget(hitSoundName, source.transform);
            }

            // do separate damage over time
            var targetVitals = target.GetComponent<Vitals>();
            // Dead targets still get the hit effects and hit sound, but no bleeding damage or
            // bleeding sound.
            if (!targetVitals.IsDead)
            {
                if (!string.IsNullOrEmpty(bleedingEffectSoundName))
                {
                    MasterAudio.PlaySound3DAndForget(bleedingEffectSoundName, source.transform);
                }

                // Per-tick damage adds a fraction of max health, clamped to 0..1, to the flat
                // amount: maxHealth 200 with relativeDamagePerTick 0.05 gives 10, so 5 + 10 = 15
                // per tick; tickTime 0.5 and 3 ticks give a 1.5 s duration.
                float damageFromRelative = (targetVitals.maxHealth * Mathf.Clamp01(relativeDamagePerTick));
                var dot = DamageOverTime.AddDamageOverTime(
                    target,
                    source,
                    DamageOverTime.DamageType.Bleeding,
                    tickTime,
                    tickTime * damageTicks,
                    damagePerTick + damageFromRelative,
                    bleedingEffectSpawner);
                // The returned damage-over-time plays this sound on each tick.
                dot.soundEffectName = bleedingTickEffectSoundName;
            }
        }

        return true;
    }
}
