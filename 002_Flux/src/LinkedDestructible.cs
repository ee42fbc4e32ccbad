/*
 * Destructible that ignores explosions, knockback and hits, breaking only when the
 * `parentDestructible` wired in `Start` raises `OnDestroyed`, passing the parent's destroyer as
 * the source.
 */
using UnityEngine;

public class LinkedDestructible : Destructible
{
    public Destructible parentDestructible;

    void Start()
    {
        if (parentDestructible != null)
        {
            parentDestructible.OnDestroyed += OnParentDestroyed;
        }
    }

    // This should NEVER take damage itself
    public override void OnExplosion(GameObject source) { }

    public override void Knockback(Vector3 force) { }

    protected override void ProcessHit(GameObject source, DamageData damageData, bool isDestroyed) { }

    protected void OnParentDestroyed(GameObject source)
    {
        Break(source, true);
    }
}
