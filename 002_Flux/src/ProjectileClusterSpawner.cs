/*
 * Turns each shot into a burst of arrowCount projectiles spaced by random delays. Each
 * projectile's velocity gets a random sideways push on X and Z, so the landing spots scatter
 * around the aimed point. Every projectile is watched per frame and its velocity is logged when it
 * drops below 90% of arrowSpeed. NotifyArrowFired runs once, after the last projectile of the
 * burst.
 */
using UnityEngine;
using System.Collections;

public class ProjectileClusterSpawner : ProjectileSpawner
{
	public int arrowCount = 3;
	public float minSpacing = 1;
	public float maxSpacing = 1;
	public float spawnDelayMin = 0.1f;
	public float spawnDelayMax = 0.1f;

	protected override void ShootArrow(Vector3 vel, float flightTime, float zoffset)
	{
		if(vel.magnitude < arrowSpeed*0.9f)
			Debug.Log("Arrow speed is weird! "+vel);
		StartCoroutine(ShootAllArrows(vel, flightTime, zoffset));
	}

	IEnumerator ShootAllArrows(Vector3 vel, float flightTime, float zoffset)
	{
		for(int i = 0;i < arrowCount;i++)
		{
			if(i > 0)
				yield return new WaitForSeconds(Random.Range(spawnDelayMin, spawnDelayMax));
			float sx = Random.Range(minSpacing, maxSpacing);
			float sz = Random.Range(minSpacing, maxSpacing);
			// Each axis gets an independent random sign, so a landing spot can fall on any side of
			// the aimed point.
			if(Random.value < 0.5f) sx = -sx;
			if(Random.value < 0.5f) sz = -sz;
			// Spacing divided by flight time adds the velocity that shifts the landing point by sx
			// and sz over the flight; sx = 1 with flightTime 0.5 adds 2 to the x velocity.
			Vector3 subVel = vel + Vector3.right * sx/flightTime + Vector3.forward * sz/flightTime;
			GameObject go = (GameObject)Instantiate(arrowPrefab, transform.position + selectedSpawnOffset + Vector3.forward*zoffset, Quaternion.identity);
			Projectile proj = go.GetComponent<Projectile>();
			proj.damageTags = damageTags;
			proj.source = overrideSource == null ? gameObject : overrideSource;
			proj.timeScaleType = timeScaleType;
			proj.terminalVelocity = terminalVelocity;
			proj.dropOnStart = false;
			proj.Toss(subVel);
			proj.StartCoroutine(proj.DelyedEnableRotator());
			StartCoroutine(MonitorArrowSpeed(proj));
		}

		// Runs only after every delay has elapsed, once per burst rather than once per projectile.
		NotifyArrowFired();
	}

	/// <summary>
	/// Polls each frame until the projectile is destroyed or HasHit is set.
	/// </summary>
	IEnumerator MonitorArrowSpeed(Projectile projectile)
	{
		while(projectile != null && !projectile.HasHit)
		{
			if(projectile.velocity.magnitude <= arrowSpeed*0.9f)
				Debug.Log("Arrow speed is weird! "+projectile.velocity);
			yield return null;
		}
	}
}
