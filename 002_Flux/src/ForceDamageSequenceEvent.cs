/*
 * Builds a damage description from inspector values when fired at the resolved target, then looks
 * up the target's HeroBrain and EnemyBrain. One DamageData instance is kept and overwritten on
 * each fire.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Force Damage")]
[USequencerEvent("Gameplay/Force Damage")]
public class ForceDamageSequenceEvent : PlayerTargetSequenceEvent
{
    public float damage;
    /// <summary>
    /// The sign picks the knockback side: zero or positive pushes along +x, negative along -x.
    /// </summary>
    public int direction = 1;
    public float knockback = 1.0f;
    public float knockdownSpeed = 1.0f;
    public float knockup;
    public float hitStopDuration;
    public bool shake;
    public float shakeDelay;
    public float shakeDuration;
    public float shakeStrength = 0.25f;
    public bool useKnockupDelay = true;
    public bool forceGore;
    public GoreSlotType[] goreSlotTypes;
    public DamageEffectFlags[] damageEffectFlags;

    private DamageData damageData = new DamageData();

    public override void FireEvent()
    {
        var go = GetTarget();
        if (go != null)
        {
            damageData.baseDamage = damage;
            damageData.hitStopDuration = hitStopDuration;
            // Example: direction -1 with knockback 2 gives a force of (-2, 0, 0).
            damageData.force = (direction >= 0 ? Vector3.right : -Vector3.right) * knockback;
            damageData.knockdownSpeed = knockdownSpeed;
            damageData.knockup = knockup;
            damageData.shake = shake;
            damageData.shakeDelay = shakeDelay;
            damageData.shakeDuration = shakeDuration;
            damageData.shakeStrength = shakeStrength;
            damageData.useKnockupDelay = useKnockupDelay;
            damageData.forceGore = forceGore;

            // The mask is cleared first so slots from an earlier fire do not linger, then each
            // listed slot type is ORed in as a bit; an empty array leaves 0.
            damageData.goreSlotMask = 0;
            for (int i = 0; i < goreSlotTypes.Length; i++)
                damageData.goreSlotMask = damageData.goreSlotMask | (int)goreSlotTypes[i];
            damageData.SetDamageEffectFlags(damageEffectFlags);

            var hero = go.GetComponent<HeroBrain>();
            if (hero != null)
            {

            }

            var enemy = go.GetComponent<EnemyBrain>();
            if (enemy != null)
            {
                
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
