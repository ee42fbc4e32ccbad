/*
 * Spawns at most one drop from a named spawn policy group, on the first hit at or past dropHits
 * whose random roll passes dropChance. Spawning, nav-mesh placement for pickups, policy update and
 * lifetime override follow the same steps as the every-n spawner, but hasSpawned latches after a
 * successful instantiation instead of a counter being reset.
 */
using System;
using UnityEngine;

// Spawns drop only once
public class IndestructibleSpawnOnce : IndestructibleDamageSpawner
{
	private bool hasSpawned = false;                // Has the drop already spawned
	private int currentHit = 0;
    public float dropChance = 1.0f;                 // Percentile chance of it actually dropping
	public string dropSpawnName = string.Empty;     // Name of policy we should choose from for drops
	/// <summary>
	/// With the default of 1 the first hit already qualifies; zero behaves the same, since the
	/// counter is incremented before the check.
	/// </summary>
	public int dropHits = 1;                        // Minimum hits to spawn

	public override void OnHit(GameObject source, DamageData damageData)
	{			
		currentHit++;
		// A failed roll or an empty policy name leaves hasSpawned false, so each later hit gets
		// another chance.
		if (!hasSpawned && !string.IsNullOrEmpty(dropSpawnName) && currentHit >= dropHits && UnityEngine.Random.value < dropChance)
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
				// Unlike the every-n spawner this returns without a warning, and the drop stays
				// available for later hits.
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
					// Casts from one unit above to five units below the spawned position and moves
					// the pickup onto the hit point.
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
                // Set only once instantiation succeeded, so a failed Instantiate still allows
                // another attempt.
                hasSpawned = true;
			}
			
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
