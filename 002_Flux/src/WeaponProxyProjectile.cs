/*
 * A projectile that stands in for a thrown sourceWeapon. On hitting a damage zone, it moves the
 * weapon to its own position. If the weapon is a ProcOnHitWeapon, it also fires the weapon's
 * procs, passing whether a shield blocked the hit. On hitting the scene, it waits one frame,
 * re-enables the weapon where it landed, and costs the weapon one use if it damaged something. It
 * then drops the weapon three units further along its flight and destroys itself.
 */
using System.Collections;
using UnityEngine;

public class WeaponProxyProjectile : Projectile
{
    public Weapon sourceWeapon;
    
    protected override void OnDamageZoneHit(DamageZone damageZone)
    {
		if(sourceWeapon != null && sourceWeapon is ProcOnHitWeapon)
		{
			sourceWeapon.transform.position = transform.position;
	        // The weapon takes the projectile's rotation turned 180 degrees about Z.
	        sourceWeapon.transform.rotation = Quaternion.Euler(0f, 0f, 180f) * transform.rotation;

            bool isBlocked = false;
            ShieldBlock shieldBlock = damageZone.source == null ? null : damageZone.source.GetComponent<ShieldBlock>();
            // The hit counts as blocked only if the zone's source has a ShieldBlock that is
            // blocking and facing this projectile.
            if (shieldBlock != null && shieldBlock.isBlocking && shieldBlock.IsFacing(transform))
            {
                isBlocked = true;
            }
                
			(sourceWeapon as ProcOnHitWeapon).TriggerProcs(source, damageZone.source == null ? null : damageZone.source.gameObject, isBlocked);
		}
    }
    
    protected override void OnSceneHit(Collider hitCollider, Vector3 hitPt, Vector3 hitNormal)
	{
		base.OnSceneHit(hitCollider, hitPt, hitNormal);
        StartCoroutine(DelayedSpawnWeapon());
    }
    
    protected IEnumerator DelayedSpawnWeapon()
    {
        yield return null;

        sourceWeapon.gameObject.SetActive(true);
        sourceWeapon.transform.position = transform.position;
        // A projectile whose right axis points toward world +x leaves the weapon turned 180
        // degrees about Y; otherwise it gets no rotation.
        sourceWeapon.transform.rotation = (Vector3.Dot(transform.right, Vector3.right) > 0f) ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
        sourceWeapon.dropOnStart = false;
        sourceWeapon.enabled = true;

        if(hasDamaged)
        {
            Debug.Log("Throwable weapon has hit something!");
            // One use is removed per landing, however many hits came before it.
            sourceWeapon.uses = sourceWeapon.uses - 1;
        }

        // For example, a projectile flying right that lands at x = 10 drops the weapon at x = 13.
        sourceWeapon.Drop(transform.position + (Vector3.Dot(transform.right, Vector3.right) > 0f ? Vector3.right : -Vector3.right) * 3f, 1f, sourceWeapon.transform.rotation);

        Destroy(gameObject);
    }
}
