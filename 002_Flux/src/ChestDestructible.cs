/*
 * Implements a destructible chest in two phases. While closed, non-enemy hits are counted in
 * closedHits; on reaching damagedHits the chest opens. Opening rolls pickup drops, swaps closed
 * sprites for open ones and launches each openedObjects prefab with a physics velocity. While
 * open, hits count in openHits through the base currentHit: each spawns coins until maxHits is
 * reached, and then the hit is processed as the destroying one.
 */
using System;
using UnityEngine;

public class ChestDestructible : Destructible
{
	public enum DestroyState
	{
		Closed,
		Open
	}

	public GameObject[] closedSprites;
	public GameObject[] openSprites;

	public GameObject[] openedObjects;

	/// <summary>
	/// Half-widths of the random X and Z offset given to each drop.
	/// </summary>
	public float dropVarianceX;
	public float dropVarianceZ;

	/// <summary>
	/// Coins spawned per open-phase hit before the final one.
	/// </summary>
	public int openDamageCoinCount = 1;
	/// <summary>
	/// Number of independent rolls against dropChance when the chest opens.
	/// </summary>
	public int dropCount = 1;

	DestroyState destroyState;

	int closedHits;
	int openHits;

	public override bool IsDamaged
	{
		// Only closed-phase hits count, and closedHits is never reset, so this stays true after
		// opening.
		get { return (closedHits > 0) ? true : false; }
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		if (source.CompareTag("Enemy") == true || damageData.CanHitDestructible == false)
		{
			return;
		}

		if (destroyState == DestroyState.Closed)
		{
			closedHits++;
		}
		else
		{
			openHits++;
			currentHit = openHits;
		}

		if (currentHit >= damagedHits && string.IsNullOrEmpty(damagedSpriteName) == false)
		{
			sprite.SetSprite(damagedSpriteName);
		}

		if (destroyState == DestroyState.Closed)
		{
			ProcessHit(source, damageData, false);

			if (closedHits >= damagedHits)
			{
				// Counters restart so open-phase hits are measured from zero against maxHits.
				openHits = currentHit = 0;

				destroyState = DestroyState.Open;

				for (int counter = 0; counter < dropCount; counter++)
				{
					if (UnityEngine.Random.value <= dropChance)
					{
						SpawnPickup(UnityEngine.Random.Range(-dropVarianceX, dropVarianceX), UnityEngine.Random.Range(-dropVarianceZ, dropVarianceZ), true);
					}
				}
				dropChance = 0;

				for (int counter = 0; counter < closedSprites.Length; counter++)
				{
					closedSprites[counter].SetActive(false);
				}

				for (int counter = 0; counter < openSprites.Length; counter++)
				{
					openSprites[counter].SetActive(true);
				}

				for (int counter = 0; counter < openedObjects.Length; counter++)
				{
					bool spawn = true;
					bool offsetForce = true;

					Vector3 navMeshPoint = Vector3.zero;
					// Spawn point: 2 units above the chest or its spawnPoint, jittered ±0.5 on X
					// and Y, and pulled 0.25 toward the camera along −Z.
					Vector3 spawnPosition = (spawnPoint == null ? transform.position : spawnPoint.position) + (Vector3.up * 2.0f) + (Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f)) + (Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f)) - (Vector3.forward * 0.25f);
					// The first cast uses a tight 0.1 tolerance. On a miss, a looser cast snaps
					// X/Z onto the nav mesh and zeroes the horizontal force so the object pops
					// straight up. If both casts miss, this object is skipped.
					if (NavUtils.Cast(spawnPosition + (Vector3.up * 0.25f), spawnPosition - (Vector3.up * 10.0f), int.MaxValue, 0.1f, out navMeshPoint) == false)
					{
						offsetForce = false;

						if (NavUtils.Cast(spawnPosition + (Vector3.up * 1.1f), spawnPosition - (Vector3.up * 10.0f), int.MaxValue, 1, out navMeshPoint) == true)
						{
							Debug.Log("!!! Moving drop spawn point to nav mesh !!!");

							spawnPosition.x = navMeshPoint.x;
							spawnPosition.z = navMeshPoint.z;
						}
						else
						{
							Debug.Log("!!! No nav mesh found near drop spawn point !!!");
							spawn = false;
						}
					}

					if (spawn == true)
					{
						Vector3 destroyForce = damageData.force + (Vector3.up * damageData.knockup);
						// Shaping: X of magnitude under 1 becomes ±1 (Mathf.Sign gives +1 for 0),
						// and Y of magnitude under 1.5 becomes 1.5. Example: force (0.3,0,0) with
						// no knockup becomes (1,1.5,0), which at a random factor of 1 becomes
						// (6,9,0) after the ×6.
						if (Mathf.Abs(destroyForce.x) < 1)
						{
							destroyForce.x = Mathf.Sign(destroyForce.x);
						}

						if (Mathf.Abs(destroyForce.y) < 1.5f)
						{
							destroyForce.y = 1.5f;
						}

						destroyForce *= UnityEngine.Random.Range(0.75f, 1.25f);
						destroyForce *= 6.0f;

						if (offsetForce == false)
						{
							destroyForce.x = 0;
						}

						GameObject obj = (GameObject)Instantiate(openedObjects[counter], spawnPosition + (Vector3.up * 2.0f) - (Vector3.forward * 0.1f), Quaternion.identity);

						Rigidbody body = obj.GetComponent<Rigidbody>();
						if (body != null)
						{
							body.velocity = destroyForce;

							// Spin opposes travel: a leftward launch gets positive Z angular
							// velocity.
							if (destroyForce.x < 0)
							{
								body.angularVelocity = new Vector3(0, 0, UnityEngine.Random.Range(25.0f, 55.0f));
							}
							else
							{
								body.angularVelocity = new Vector3(0, 0, -UnityEngine.Random.Range(25.0f, 55.0f));
							}
						}
					}
				}
			}
		}
		else
		{
			// maxHits is compared against the open-phase count, since currentHit was reset on
			// opening.
			if (currentHit >= maxHits)
			{
				ProcessHit(source, damageData, true);
			}
			else
			{
				if (openDamageCoinCount > 0)
				{
					SpawnCoins(openDamageCoinCount, true);
				}

				ProcessHit(source, damageData, false);
			}
		}
	}
}
