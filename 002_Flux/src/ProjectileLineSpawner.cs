/*
 * Fires each shot as a fan of arrowCount projectiles spread across angleOffset degrees in the XY
 * plane, with random delays between them. Each projectile also gets a random forward or backward
 * push on Z. The sweep order follows the sign of the shot's x velocity, so the fan mirrors for
 * left and right shots. NotifyArrowFired runs once, after the last projectile.
 */
using UnityEngine;
using System.Collections;

public class ProjectileLineSpawner : ProjectileSpawner
{
	public int arrowCount = 3;
	public float lineLength = 5;
	public float angleOffset = 45;
	public float minSpacing = 1;
	public float maxSpacing = 1;
	public float spawnDelayMin = 0.1f;
	public float spawnDelayMax = 0.1f;

	protected override void ShootArrow(Vector3 vel, float flightTime, float zoffset)
	{
		StartCoroutine(ShootAllArrows(vel, flightTime, zoffset));
	}

	IEnumerator ShootAllArrows(Vector3 vel, float flightTime, float zoffset)
	{
		// Spreads the arrows over angleOffset in the XY plane, edge to edge. With 3 arrows and 45
		// degrees the step is 22.5, giving -22.5, 0 and 22.5.
		float rotPerArrow = angleOffset/(float)Mathf.Max(1, arrowCount - 1);
		for(int i = 0;i < arrowCount;i++)
		{
			if(i > 0)
				yield return new WaitForSeconds(Random.Range(spawnDelayMin, spawnDelayMax));

			float sz = Random.Range(minSpacing, maxSpacing);
			if(Random.value < 0.5f) sz = -sz;
			// Dividing by flight time sets the push so the landing point shifts by sz along Z.
			Vector3 subVel = vel + Vector3.forward * sz/flightTime;
			// For a shot toward positive x the angles run from -angleOffset/2 upward; otherwise
			// they run from +angleOffset/2 downward, so the first arrow sits at the same edge
			// relative to the direction of travel.
			subVel = Quaternion.Euler(0, 0, vel.x > 0 ? -angleOffset*0.5f+rotPerArrow*i : angleOffset*0.5f-rotPerArrow*i) * subVel;
			GameObject go = (GameObject)Instantiate(arrowPrefab, transform.position + selectedSpawnOffset + Vector3.forward*zoffset, Quaternion.identity);
			Projectile proj = go.GetComponent<Projectile>();
			proj.damageTags = damageTags;
			proj.source = overrideSource == null ? gameObject : overrideSource;
			proj.timeScaleType = timeScaleType;
			proj.terminalVelocity = terminalVelocity;
			proj.Toss(subVel);
		}

		NotifyArrowFired();
	}
}
