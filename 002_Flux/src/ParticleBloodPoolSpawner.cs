/*
 * Turns particle hits into blood decals: every collision event reported for the struck object
 * spawns a flat pooled blood prefab near the hit point, spun to a random heading and grown from
 * nothing to a random size.
 */
using UnityEngine;
using PathologicalGames;

public class ParticleBloodPoolSpawner : MonoBehaviour {
	public ParticleSystem particleSystem;
	public GameObject bloodPoolPrefab;
	public float scaleMin = 1.0f;
	public float scaleMax = 5.0f;
	private ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[16];
	
	void OnParticleCollision(GameObject other) {
		int safeLength = particleSystem.GetSafeCollisionEventSize();
		// The event buffer only grows, to the size the particle system asks for, so no collision
		// events are cut off.
		if (collisionEvents.Length < safeLength)
			collisionEvents = new ParticleCollisionEvent[safeLength];
		
		int numCollisionEvents = particleSystem.GetCollisionEvents(other, collisionEvents);
		for (int i = 0; i < numCollisionEvents; i++)
		{
			Vector3 pos = collisionEvents[i].intersection;
			SpawnBloodPool(pos);
		}
	}

	void SpawnBloodPool(Vector3 pos) {
        Vector3 spawnPos = Vector3.zero;
		// Hits for which NavUtils.GetNearestPosition returns false spawn nothing.
		if(NavUtils.GetNearestPosition(pos, 0.5f, int.MaxValue, out spawnPos)) {
            Transform trans = PoolManager.Pools["Blood"].Spawn(bloodPoolPrefab, spawnPos, Quaternion.Euler(90.0f, 0.0f, 0.0f));
            trans.Rotate(0.0f, Random.Range(0.0f, 359.0f), 0.0f, Space.World);
            trans.Rotate(25.0f, 0.0f, 0.0f, Space.World);//Hack to make sure the blood doesnt leak into the outline at edges
            
            trans.localScale = Vector3.zero;
            LeanTween.scale(trans.gameObject, Vector3.one * Random.Range(scaleMin, scaleMax), 1.0f);
		}
	}
}
