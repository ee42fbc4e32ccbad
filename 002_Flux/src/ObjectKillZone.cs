/*
 * Caps the remaining lifetime of weapons, projectiles and special chunk pickups that touch this
 * trigger at maxLifetime. If the collider carries a DamageZone with a source, the source object is
 * capped; otherwise the collider's own object is. Each collider object is handled once and
 * remembered in alreadyProcessed, so repeated stay callbacks do nothing further.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Melroto/Triggers/Object Kill Zone")]
public class ObjectKillZone : MonoBehaviour
{
    public float maxLifetime = 1f;

    /// <summary>
    /// Keyed by the collider's object, not the resolved source. A multi-part item is capped once
    /// per part, which gives the same result because the cap only lowers.
    /// </summary>
    private List<GameObject> alreadyProcessed = new List<GameObject>();    // For multi-part objects

    public virtual void OnTriggerEnter(Collider collider)
    {
        if (CheckProcessed(collider.gameObject))
        {
            return;
        }

        DamageZone zone = collider.GetComponent<DamageZone>();
        if (zone != null && zone.source != null)
        {
            UpdateWeaponLifetime(zone.source.gameObject);
        }
        else
        {
            UpdateWeaponLifetime(collider.gameObject);
        }
        alreadyProcessed.Add(collider.gameObject);
    }

    public virtual void OnTriggerStay(Collider collider)
    {
        if (CheckProcessed(collider.gameObject))
        {
            return;
        }

        DamageZone zone = collider.GetComponent<DamageZone>();
        if (zone != null && zone.source != null)
        {
            UpdateWeaponLifetime(zone.source.gameObject);
        }
        else
        {
            UpdateWeaponLifetime(collider.gameObject);
        }
        alreadyProcessed.Add(collider.gameObject);
    }

    private void UpdateWeaponLifetime(GameObject go)
    {
        Weapon w = go.GetComponent<Weapon>();
        if (w != null)
        {
            // Example: a weapon with 5 s left drops to 1 s at the default cap, while one with 0.3
            // s keeps 0.3 s.
            w.lifetime = Mathf.Min(maxLifetime, w.lifetime);
        }
        Projectile p = go.GetComponent<Projectile>();
        if (p != null)
        {
            p.lifetime = Mathf.Min(maxLifetime, p.lifetime);
        }
        SpecialChunkPickup sc = go.GetComponent<SpecialChunkPickup>();
        if (sc != null)
        {
            sc.lifetime = Mathf.Min(maxLifetime, sc.lifetime);
        }
    }

    /// <summary>
    /// Also prunes entries whose objects were destroyed. It scans the whole list instead of
    /// stopping at a match, so pruning always completes.
    /// </summary>
    private bool CheckProcessed(GameObject go)
    {
        bool retVal = false;

        int i = 0;
        while (i < alreadyProcessed.Count)
        {
            if (alreadyProcessed[i] == null)
            {
                alreadyProcessed.RemoveAt(i);
                continue;
            }

            if (alreadyProcessed[i] == go)
            {
                retVal = true;
            }
            i++;
        }

        return retVal;
    }
}
