/*
 * Helpers for an indestructible's damage listener that release a spawned Weapon or Projectile. The
 * item is either dropped in place or, when throwSpawnedObject is set and it has a rigidbody,
 * dropped as a physics object and launched with a randomized velocity.
 */
using System;
using UnityEngine;

/// <summary>
/// DamageSpawner MonoBehaviour added to an indestructible to trigger a spawn trigger when damage is recorded.
/// </summary>
public class IndestructibleDamageSpawner : IndestructibleDamageListener
{
	public Transform[] spawnPoints;
	public bool startPrimed;

	public bool throwSpawnedObject;
	public float throwYSpeed = 1f;
	public float throwXSpeed = 1f;
	public bool throwRandomDirection;
	public bool overrideDropLifetime;
	public float dropLifetime = 10f;

	protected void DropWeapon(Weapon weapon)
	{
		weapon.dropOnStart = false;

		// The collider and physics are switched on before the drop and throw, because a kinematic
		// body would not move under the assigned velocity.
		if (throwSpawnedObject && weapon.rigidbody != null)
		{
			if (weapon.collider != null)
				weapon.collider.enabled = true;

			weapon.rigidbody.isKinematic = false;
			weapon.Drop(weapon.transform.position, 1.5f, Quaternion.identity, false, true);

			ThrowSpawnedObject(weapon.gameObject, weapon.rigidbody);
		}
		else
		{
			weapon.Drop(weapon.transform.position, 1.5f, Quaternion.identity, false, false);
		}
	}

	protected void DropProjectile(Projectile projectile)
	{
		projectile.dropOnStart = false;

		if (throwSpawnedObject && projectile.rigidbody != null)
		{
			if (projectile.collider != null)
				projectile.collider.enabled = true;

			projectile.rigidbody.isKinematic = false;
			projectile.Drop(projectile.transform.position, 1.5f, Quaternion.identity, false, true);

			ThrowSpawnedObject(projectile.gameObject, projectile.rigidbody);
		}
		else
		{
			projectile.Drop(projectile.transform.position, 1.5f, Quaternion.identity, false, false);
		}
	}

	protected void ThrowSpawnedObject(GameObject obj, Rigidbody body)
	{
		// Speeds vary by up to 10 percent: a throwXSpeed of 5 gives 4.5 to 5.5. With
		// throwRandomDirection the X direction flips half the time, and the spin about Z is signed
		// opposite to X.
		float xSpeed = throwXSpeed + UnityEngine.Random.Range(-throwXSpeed * 0.1f, throwXSpeed * 0.1f);
		float ySpeed = throwYSpeed + UnityEngine.Random.Range(-throwYSpeed * 0.1f, throwYSpeed * 0.1f);
		Vector3 velocity = new Vector3(throwRandomDirection ? UnityEngine.Random.value < 0.5f ? xSpeed : -xSpeed : xSpeed, ySpeed, 0f);
		body.velocity = velocity;

		if (velocity.x < 0f)
		{
			body.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(25f, 55f));
		}
		else
		{
			body.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(25f, 55f));
		}
	}
}
