using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script that launches an arbitrary number of projectiles, fancy huh?
/// </summary>
public class ThrowProjectilesDestructible : Destructible 
{
	public GameObject[] projectilePrefabs; // Assign multiple prefabs here to gain the ability to throw different projectiles.
	public Transform[] projectileSpawnPoints; // A transform array for where each projectile should spawn from. Make sure this is assigned before start!
	public GameObject[] overheadProjectilePickups; // A GameObject array for each pickup that may be associated with an overhead projectile.  They will be automatically detached before destroying the Destructible object.
	public float[] throwSpeeds; // How fast each object will be thrown.

	public bool destroySpawnPoints = true; // Option to automatically destroy the spawnpoints for the projectile after they are instantiated and thrown.  Default is true.

	public Vector3 spawnOffset = Vector3.zero; // Optional offset value for all projectiles in regards to their original spawnpoint location.

	public tkColorFlash[] childFlashes;

	protected override void ProcessHit(GameObject source, DamageData damageData, bool isDestroyed) 
	{
		base.ProcessHit(source, damageData, isDestroyed);

		for(int i = 0; i < childFlashes.Length; ++i)
		{
			childFlashes[i].gameObject.SetActive(true);
			childFlashes[i].FlashColor(childFlashes[i].flashSpeed);
		}

		StopCoroutine("DelayedDisableChildHighlights");
		// Highlight time is one flash cycle of this object's own colorFlash; a restart on each hit
		// keeps the highlights on through fast repeated hits.
		StartCoroutine("DelayedDisableChildHighlights", 1f / colorFlash.flashSpeed);

		if(isDestroyed) 
		{
			// The toss comes from the killing hit's force plus knockup, with a floor of 1.5 on x
			// (keeping its sign) and 2 upward, so weak hits still fling things clear. Example:
			// force (0.5,0,0), knockup 0 becomes (1.5,2,0), then about x6 gives roughly (9,12,0).
			Vector3 tossForce = damageData.force + (Vector3.up * damageData.knockup);
			
			if (Mathf.Abs(tossForce.x) < 1.5f)
			{
				// Mathf.Sign returns 1 for 0, so a hit with no x force throws to the right.
				tossForce.x = Mathf.Sign(tossForce.x) * 1.5f;
			}
			if (Mathf.Abs(tossForce.y) < 2f)
			{
				tossForce.y = 2f;
			}

			tossForce *= Random.Range(0.9f,1.1f);
			tossForce *= 6;

			GameObject proj = null;

			// projectileSpawnPoints and throwSpeeds are indexed with the same i, so each must be
			// at least as long as projectilePrefabs.
			for (int i = 0; i < projectilePrefabs.Length; ++i)
			{
				proj = GameObject.Instantiate(projectilePrefabs[i],projectileSpawnPoints[i].position + spawnOffset, projectileSpawnPoints[i].rotation) as GameObject;
				if (proj != null)
				{
					Projectile projComp = proj.GetComponent<Projectile>();
					if (projComp != null)
					{
						// Detach our overhead pickups if they are used here.
						if (projComp is OverheadProjectile)
						{
						    // Pickups are matched by index; unparenting one keeps it alive when
						    // this object and its children are destroyed.
						    if (i < overheadProjectilePickups.Length)
						    {
								(projComp as OverheadProjectile).sourceObject = overheadProjectilePickups[i];
								overheadProjectilePickups[i].transform.parent = null;
							}
						}

						projComp.source = source;
						projComp.enabled = true;
						projComp.DamageTag = "Enemy";
						projComp.dropOnStart = false;
						projComp.SetShadowsVisible(true);
						// Half of throwSpeeds[i] is added along the toss direction and half
						// straight along x in the toss's horizontal direction.
						projComp.Toss(tossForce + (tossForce.normalized * throwSpeeds[i] * 0.5f) + ((tossForce.x >= 0 ? Vector3.right : -Vector3.right) * throwSpeeds[i] * 0.5f));
						projComp.StartCoroutine(projComp.DelyedEnableRotator());
					}
				}
			}

			// Kill off all attached spawn points.
			if (destroySpawnPoints)
			{
				// Runs after every projectile is spawned, since spawning reads these transforms.
				for (int i = 0; i < projectileSpawnPoints.Length; ++i)
				{
					Object.Destroy(projectileSpawnPoints[i].gameObject);
				}
			}
		}
	}

	protected IEnumerator DelayedDisableChildHighlights(float delay)
	{
		yield return new WaitForSeconds(delay);

		for(int i = 0; i < childFlashes.Length; ++i)
		{
			// Children may have been destroyed during the delay, so each one is null-checked.
			if(childFlashes[i] != null)
			{
				childFlashes[i].gameObject.SetActive(false);
			}
		}
	}
}
