/*
 * Keeps a ProjectileSpawner aimed at random ground points near its position. Start picks a point
 * and subscribes to OnArrowFired, so a fresh point is chosen after every shot; Update enables the
 * spawner only while some player is within its aggro range along x. A point is chosen by casting a
 * grid of rays downward, keeping hits that are on navigable ground and, optionally, inside the
 * camera bounds, then moving this object there and rewriting the spawner's offsets.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomGridTarget : MonoBehaviour 
{
	public ProjectileSpawner projectileSpawner;

	List<Vector3> targetPoints = new List<Vector3>();

	public float gridSpaceX = 5.0f;
	public float gridSpaceZ = 5.0f;

	public float zDepth = 10.0f;

	public bool limitToCameraBounds;
	public float cameraBoundsPadding = 1.0f;

	void Start()
	{
		PickNewTarget();
		if (projectileSpawner != null) {
			projectileSpawner.OnArrowFired += PickNewTarget;
		}
	}

	void Update()
	{
		bool foundTarget = false;
		for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++) {
			GameObject playerObj = AIBlackboard.Instance.Players[i];
			float xDist = projectileSpawner.maxAggroRange;
			float minX = projectileSpawner.transform.position.x - xDist;
			float maxX = projectileSpawner.transform.position.x + xDist;
			if (playerObj.transform.position.x >= minX) {
				if (playerObj.transform.position.x <= maxX) {
					foundTarget = true;
				}
			}
			
		}
		// Disabling the spawner halts its Update timers; re-enabling it rolls a new interval
		// through its OnEnable.
		projectileSpawner.enabled = foundTarget;
	}

	public void PickNewTarget()
	{
		targetPoints.Clear();

		GameObject playerObj = null;
		if (AIBlackboard.Instance.Players.Count > 0) {
			playerObj = AIBlackboard.Instance.Players[Random.Range(0, AIBlackboard.Instance.Players.Count)];
		}

		float xDist = projectileSpawner.maxAggroRange;
		float minX = projectileSpawner.transform.position.x - xDist;
		float maxX = projectileSpawner.transform.position.x + xDist;
		if (playerObj != null) {
			if (playerObj.transform.position.x >= minX) {
				if (playerObj.transform.position.x <= maxX) {
					// Check for target point selection
					for (float x = projectileSpawner.transform.position.x - xDist; x < projectileSpawner.transform.position.x + xDist; x += gridSpaceX) {
						for (float z = projectileSpawner.transform.position.z - zDepth*0.5f; z < projectileSpawner.transform.position.z + zDepth*0.5f; z += gridSpaceZ) {
							
							RaycastHit hit;
							// Rays start at the spawner's height and skip layer 2, the Ignore
							// Raycast layer.
							if (Physics.Raycast(new Vector3(x,projectileSpawner.transform.position.y,z),-Vector3.up,out hit, 100, ~(1<<2))) { // 2 : "Ignore Raycast" layer
								Vector3 pt = Vector3.zero;
								// Keeps only ground hits that also have navigable ground within
								// five units below them.
								if (NavUtils.Cast(hit.point+Vector3.up,hit.point-Vector3.up*5,int.MaxValue,0.25f,out pt)) {
									if (limitToCameraBounds) {
										if (CameraSystem.Instance.InsideCameraBounds(hit.point, cameraBoundsPadding)) {
											targetPoints.Add(hit.point);
										}
									} else {
										targetPoints.Add(hit.point);
									}
								}
							}
						}
					}
					// With no valid points, the previous target position and offsets are kept.
					if (targetPoints.Count > 0) {
						Vector3 pos = targetPoints[Random.Range(0,targetPoints.Count)];
						transform.position = pos;
						for (int i = 0; i < projectileSpawner.spawnOffsets.Length; i++) {
							// Every offset gets the same x and z, so all of them point at the
							// chosen point and keep only their own heights.
							projectileSpawner.spawnOffsets[i].x = pos.x-projectileSpawner.transform.position.x;
							projectileSpawner.spawnOffsets[i].z = pos.z-projectileSpawner.transform.position.z;
						}
					}
				}
			}
		}
	}

	void OnDrawGizmosSelected()
	{
		float xDist = projectileSpawner.maxAggroRange;

		Gizmos.color = Color.blue;
		for (float x = projectileSpawner.transform.position.x - xDist; x < projectileSpawner.transform.position.x + xDist; x += gridSpaceX) {
			for (float z = projectileSpawner.transform.position.z - zDepth*0.5f; z < projectileSpawner.transform.position.z + zDepth*0.5f; z += gridSpaceZ) {
					
				// Each grid ray is drawn 20 units long, and candidate points from the last pick
				// appear as spheres.
				Gizmos.DrawLine(
					new Vector3(x,projectileSpawner.transform.position.y,z),
					new Vector3(x,projectileSpawner.transform.position.y-20,z));
			}
		}

		if (targetPoints.Count > 0) {
			for (int i = 0; i < targetPoints.Count; i++) {
				Gizmos.DrawWireSphere(targetPoints[i], 0.5f);
			}
		}
	}
}
