/*
 * Spawns a drop from a named spawn policy group each time the hit count reaches hitsPerDrop and a
 * random roll passes dropChance. OnHit picks a policy and prefab and instantiates it at a random
 * spawn point, or at this object when that point is null. Projectiles and weapons go to the
 * base-class drop helpers, pickups are settled onto the nav mesh, the policy updates the new
 * object, and its lifetime may be overridden. The counter resets only after a successful spawn.
 */
using System;
using UnityEngine;

// Spawns drop every n hits
public class IndestructibleSpawnEveryN : IndestructibleDamageSpawner
{
	public bool breakOnSpawn;
	private int currentHit = 0;
    public float dropChance = 1.0f;                 // Percentile chance of it actually dropping
    public string dropSpawnName = string.Empty;     // Name of spawn policy we should choose from for drops
	public int hitsPerDrop = 2;                     // How many hits before we should trigger a drop
    
    /// <summary>
    /// Priming sets the counter to the threshold so the very first hit passes the count check: with
    /// hitsPerDrop 2 the first hit makes it 3.
    /// </summary>
    protected override void Start()
    {
        if (startPrimed)
        {
            currentHit = hitsPerDrop;
        }
    }

	public override void OnHit(GameObject source, DamageData damageData)
	{			
		currentHit++;
        // A failed roll does not reset the counter, so once the threshold is reached every later
        // hit rolls again: with hitsPerDrop 2 and dropChance 0.5, hit 2 rolls and, on a miss, hit
        // 3 rolls too.
        if (!string.IsNullOrEmpty(dropSpawnName) && currentHit >= hitsPerDrop && UnityEngine.Random.value < dropChance)
        {
            GameObject drop = null;
            SpawnPolicy policy = null;

            SpawnPolicyGroup policyGroup = SingletonResource<SpawnPolicyManager>.Instance.GetPolicyGroup(dropSpawnName);
            if (policyGroup != null)
            {
                policy = policyGroup.SelectPolicy(GlobalVariables.gameSession);
                if (policy != null)
                {
                    drop = policy.GetPrefab(GlobalVariables.gameSession);
                }
            }
            if (drop == null)
            {
                Debug.LogWarning("Couldn't find prefab from spawn policy " + dropSpawnName);
                // Returning here leaves the counter untouched, so the next hit retries the lookup.
                return;
            }

            Transform spawnPoint = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
            GameObject spawnedObject = Instantiate(drop, spawnPoint == null ? transform.position : spawnPoint.position, spawnPoint == null ? transform.rotation : spawnPoint.rotation) as GameObject;
            if (spawnedObject != null)
            {
				Projectile projectile = spawnedObject.GetComponent<Projectile>();
				if (projectile != null)
				{
					DropProjectile(projectile);
				}
                Weapon weapon = spawnedObject.GetComponent<Weapon>();
                if (weapon != null)
                {
                    DropWeapon(weapon);
                }
				Pickup pickup = spawnedObject.GetComponent<Pickup>();
				if (pickup != null)
				{
                    // It appears the navmesh is actually elevated slightly, raycast down to find it and spawn on it properly
                    Vector3 spawnPos = Vector3.zero;
					// Casts from one unit above the spawned position to five units below and moves
					// the pickup onto the hit point; on failure it stays where it was
					// instantiated.
					if (NavUtils.Cast(spawnedObject.transform.position + Vector3.up, spawnedObject.transform.position - Vector3.up * 5.0f, int.MaxValue, 0.25f, out spawnPos))
					{
						spawnedObject.transform.position = spawnPos;
					}
					else
					{
						Debug.LogWarning("Failed to find spawn point on nav mesh for pickup");
					}
				}
                if (policy != null)
                {
                    policy.UpdateSpawnedObject(GlobalVariables.gameSession, spawnedObject);
                }
                currentHit = 0;
            }
            
            // A pickup's lifetime is changed only through a TimedDestroy component, so pickups
            // without one keep their own.
            if (spawnedObject != null && overrideDropLifetime)
            {
                Projectile projectile = spawnedObject.GetComponent<Projectile>();
                if (projectile != null)
                {
                    projectile.lifetime = dropLifetime;
                }
                Weapon weapon = spawnedObject.GetComponent<Weapon>();
                if (weapon != null)
                {
                    weapon.lifetime = dropLifetime;
                }
                Pickup pickup = spawnedObject.GetComponent<Pickup>();
                if (pickup != null)
                {
                    if (spawnedObject.GetComponent<TimedDestroy>() != null)
                    {
                        spawnedObject.GetComponent<TimedDestroy>().delay = dropLifetime;
                    }
                }
            }
        }
    }
}
