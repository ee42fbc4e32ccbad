/*
 * Hits hero or enemy owners of damage zones touching this trigger with an overwhelming knockdown,
 * or destroys them outright. Contact is detected through a DamageZone on the entering collider,
 * and the hit goes to that zone's source object rather than to the collider. killPlayers and
 * killEnemies choose which kinds are affected. Characters whose vitals already report death are
 * skipped, so repeated stay callbacks don't keep hitting corpses.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Triggers/Kill Zone")]
public class KillZone : MonoBehaviour
{
    public bool killPlayers = false;
    public bool instantDestroy = false;
    public float knockback = 2.5f;
    public float knockup = 1.8f;
    public bool killEnemies = true;

    /// <summary>
    /// One instance is reused for every hit. KillObject rewrites its force, knockup and flags on
    /// each call.
    /// </summary>
    private DamageData damageData = new DamageData();

    public virtual void OnTriggerEnter(Collider collider)
    {
        DamageZone zone = collider.GetComponent<DamageZone>();
        if (zone != null && zone.source != null)
        {
            KillObject(zone.source.gameObject);
        }
    }

    public virtual void OnTriggerStay(Collider collider)
    {
        DamageZone zone = collider.GetComponent<DamageZone>();
        if (zone != null && zone.source != null)
        {
            KillObject(zone.source.gameObject);
        }
    }

    private void KillObject(GameObject go)
    {
        damageData.baseDamage = 10000f;
        damageData.force = Vector3.zero;
        damageData.knockup = knockup;
        damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreInvincible, true);

        if (killPlayers)
        {
            HeroBrain hero = go.GetComponent<HeroBrain>();
            if (hero != null)
            {
                if (!hero.Vitals.IsDead)
                {
                    if (instantDestroy)
                    {
                        Destroy(go);
                    }
                    else
                    {
                        // Pushes away from the zone along x. Example: a hero at x 5 with the zone
                        // at x 3 gets force (2.5, 0, 0) at the default knockback. Equal x pushes
                        // left.
                        Vector3 forceDir = hero.transform.position.x > transform.position.x ? Vector3.right : -Vector3.right;
                        damageData.force = forceDir * knockback;
                        hero.OnDamaged(gameObject, damageData);
                    }
                }
            }
        }
        if (killEnemies)
        {
            EnemyBrain enemy = go.GetComponent<EnemyBrain>();
            if (enemy != null)
            {
                if (!enemy.Vitals.IsDead)
                {
                    if (instantDestroy)
                    {
                        Destroy(go);
                    }
                    else
                    {
                        // Same horizontal push rule as for heroes. An enemy left of the zone gets
                        // a force of -knockback on x.
                        Vector3 forceDir = enemy.transform.position.x > transform.position.x ? Vector3.right : -Vector3.right;
                        damageData.force = forceDir * knockback;
                        enemy.OnDamaged(gameObject, damageData);
                    }
                }
            }
        }
    }
}
