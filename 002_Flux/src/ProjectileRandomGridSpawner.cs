/*
 * Turns each shot into a vertical drop on a random ground point. PickNewTarget casts rays down
 * from a grid around the spawner, keeps the hits inside the camera bounds that pass a NavUtils
 * check, and moves every spawn offset above one chosen hit. ShootArrow removes the horizontal
 * velocity so the projectile falls straight, then picks the next point. Start picks the first
 * point.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileRandomGridSpawner : ProjectileSpawner
{
	public float gridSpaceX = 5;
	public float gridSpaceZ = 5;
	public float zDepth = 10;
	public float height = 15;
	public float cameraBoundsPadding = 1;

	private List<Vector3> targetPoints = new List<Vector3>();

	void Start()
	{
		PickNewTarget();
	}

	protected override void ShootArrow(Vector3 vel, float flightTime, float zoffset)
	{
		// With no horizontal velocity the projectile drops straight down from the spawn offset
		// chosen above the target point.
		vel.x = vel.z = 0;
		base.ShootArrow(vel, flightTime, zoffset);
		PickNewTarget();
	}

	protected void PickNewTarget()
	{
		targetPoints.Clear();
		if(CameraSystem.Instance != null)
		{
			Vector2 bounds = CameraSystem.Instance.GetCameraBounds(cameraBoundsPadding);
			// Columns span from maxShootRange behind the spawner to maxShootRange ahead on X;
			// bounds.x and bounds.y act as the minimum and maximum X, and columns outside them are
			// skipped.
			for(float x = transform.position.x - maxShootRange;x < transform.position.x + maxShootRange;x += gridSpaceX)
			{
				if(x < bounds.x || x > bounds.y)
					continue;
				for(float z = transform.position.z - zDepth*0.5f;z < transform.position.z + zDepth*0.5f;z += gridSpaceZ)
				{
					RaycastHit hit;
					// Looks down up to 100 units from the spawner's height for ground under each
					// grid cell.
					if(Physics.Raycast(new Vector3(x, transform.position.y, z), -Vector3.up, out hit, 100, Physics.DefaultRaycastLayers))
					{
						Vector3 blockHit = Vector3.zero;
						// A hit is kept only when NavUtils.Cast returns true for the short segment
						// from 1 above to 5 below it.
						if(NavUtils.Cast(hit.point+Vector3.up, hit.point-Vector3.up*5, int.MaxValue, 0.25f, out blockHit))
						{
							targetPoints.Add(hit.point);
						}
					}
				}
			}

			if(targetPoints.Count > 0)
			{
				// The integer Random.Range excludes its upper bound, so any collected point can be
				// chosen.
				Vector3 pt = targetPoints[Random.Range(0, targetPoints.Count)];
				// Only X and Z are replaced, so each offset keeps its height. With no valid points
				// the offsets from the previous pick stay in place.
				for(int i = 0;i < spawnOffsets.Length;i++)
				{
					spawnOffsets[i].x = pt.x - transform.position.x;
					spawnOffsets[i].z = pt.z - transform.position.z;
				}
				// An explicit target is moved onto the chosen point.
				if(targetType == TargetType.Explicit && target != null)
				{
					target.transform.position = pt;
				}
			}
		}
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();

		Gizmos.color = Color.blue;
		// Draws every grid column without the camera filter, plus the points collected by the last
		// pick.
		for(float x = transform.position.x - maxShootRange;x < transform.position.x + maxShootRange;x += gridSpaceX)
		{
			for(float z = transform.position.z - zDepth*0.5f;z < transform.position.z + zDepth*0.5f;z += gridSpaceZ)
			{
				Gizmos.DrawLine(new Vector3(x, transform.position.y, z), new Vector3(x, transform.position.y-20, z));
			}
		}
		if(targetPoints.Count > 0)
		{
			for(int i = 0;i < targetPoints.Count;i++)
				Gizmos.DrawWireSphere(targetPoints[i], 0.5f);
		}
	}
}
