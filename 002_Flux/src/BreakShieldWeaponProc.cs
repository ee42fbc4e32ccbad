/*
 * An attacker-side proc that reacts only to blocked hits: when the target is a living EnemyBrain
 * it logs a break-block message, and it returns true in every case. The helper transform made in
 * Awake is hidden and unsaved, so OnDestroy removes it.
 */
using UnityEngine;

public class BreakShieldWeaponProc : WeaponProc {

    public float breakDamageFactor = 1f;
    public string breakEffectName = string.Empty;
    public string breakSoundName = string.Empty;

    Transform effectTarget = null;

    public override void Awake ()
    {
        base.Awake();

        var gtemp = new GameObject("BreakBlockEffectTarget");
        gtemp.hideFlags = HideFlags.HideAndDontSave;
        effectTarget = gtemp.transform;
    }

    void OnDestroy()
    {
        if (effectTarget != null)
            Destroy(effectTarget.gameObject);
    }

    // attacker proc
    public override bool OnProc (Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
    {
        if (blocked)
        {
            var enemy = target.GetComponent<EnemyBrain>();
            if (enemy != null && !enemy.Vitals.IsDead)
            {
                Debug.Log("BREAK BLOCK!!!!!");
            }
        }

        return true;
    }
}
