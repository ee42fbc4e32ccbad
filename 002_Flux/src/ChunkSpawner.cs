/*
 * Periodically fires random debris prefabs of one chunk type from the "Dismembers" pool, with a
 * randomized launch velocity and spin.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChunkSpawner : MonoBehaviour
{
	public ChunkType chunkType = ChunkType.GoreHeavy;

	public float spawnRate = 1.0f;
	public float minForce = 1;
	public float maxForce = 5;

	float currentTime;
	
	List<GameObject> chunkPrefabs;

	void Awake()
	{
		chunkPrefabs = GlobalUtils.LoadChunkPrefabs(chunkType);
	}

	void Update()
	{
		if (spawnRate > 0.0f)
		{
			currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
			float frequency = 1.0f / spawnRate;
			// spawnRate is spawns per second, so 2 gives a 0.5 s interval. Resetting to zero drops
			// any overshoot.
			if (currentTime >= frequency)
			{
				currentTime = 0.0f;
				var forceVector = Vector3.up * Random.Range(minForce, maxForce);
				forceVector = Quaternion.Euler(0, 0, Random.Range(-60f, 60)) * forceVector;
				// Adds extra lift scaled by how upward the shot is. With force 3 at 60 degrees the
				// dot is 1.5, which clamps to 1 and adds a full maxForce.
				forceVector += Vector3.up * maxForce * Mathf.Clamp01(Vector3.Dot(Vector3.up, forceVector));
				// Needs at least one prefab; the int Random.Range excludes Count.
				var chunkPrefab = chunkPrefabs[Random.Range(0, chunkPrefabs.Count)];
				if (chunkPrefab != null)
				{
					var chunk = PathologicalGames.PoolManager.Pools["Dismembers"].Spawn(chunkPrefab, transform.position + Vector3.up*2 + Vector3.right*Random.Range(-0.5f, 0.5f) + Vector3.up*Random.Range(-0.5f, 0.5f), Quaternion.identity).gameObject;
					var body = chunk.GetComponent<Rigidbody>();
					var blah = Quaternion.Euler(0, 0, Random.Range(-30.0f, 30.0f));
					forceVector = blah * forceVector;
					forceVector.z = Random.Range(-1.0f, 1.0f);
					body.velocity = forceVector;
					body.angularVelocity = new Vector3(0.0f, 0.0f, Random.value < 0.5f? Random.Range(-2160f, -900f) : Random.Range(2160f, 900f));
				}
			}
		}
	}
}
