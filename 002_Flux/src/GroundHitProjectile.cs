/*
 * When the projectile hits scene geometry, it looks for ground under itself and spawns each prefab
 * in spawnedGroundObjects at that point, then runs the base hit handling.
 */
using UnityEngine;

public class GroundHitProjectile : Projectile
{
	public GameObject[] spawnedGroundObjects;
	
	public float maxGroundDistance;
	
	public float maxGroundSampleRadius;
	
	public GroundHitProjectile()
	{
		this.maxGroundDistance = 3f;
		this.maxGroundSampleRadius = 0.5f;
	}
	
	protected override void OnSceneHit(UnityEngine.Collider hitCollider, UnityEngine.Vector3 hitPt, UnityEngine.Vector3 hitNormal)
	{
		UnityEngine.Vector3 groundPoint = UnityEngine.Vector3.zero;
		// The segment starts one unit above the projectile and ends (1 + maxGroundDistance) below
		// it. With the defaults it runs from 1 up to 4 down.
		if (NavUtils.Cast(base.transform.position + UnityEngine.Vector3.up, base.transform.position - UnityEngine.Vector3.up * (1f + this.maxGroundDistance), 2147483647, this.maxGroundSampleRadius, out groundPoint))
		{
			for (int i = 0; i < this.spawnedGroundObjects.Length; i++)
			{
				UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.spawnedGroundObjects[i], groundPoint, UnityEngine.Quaternion.identity);
			}
		}
		// This runs after any spawning, and it still runs when no ground was found.
		base.OnSceneHit(hitCollider, hitPt, hitNormal);
	}
}
