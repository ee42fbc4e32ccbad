/*
 * Lays a trail of flames, one every spawnCooldown of world time. Each flame is placed
 * flameSpawnStepDist along spawnDir from the last one and snapped to the nearest nav position.
 * Flames shrink with distance from the pool and inherit its source for Hazard credit. The pool
 * destroys itself once the last flame is maxDist away or no nav position is found.
 */
using UnityEngine;

public class FireBombFlamePool : MonoBehaviour {
	public GameObject flamePrefab;
    public Vector3 spawnDir = Vector3.right;
    public float maxDist = 1;
	public float scaleTaperPerDist;
	[HideInInspector]
	public GameObject source;
	float spawnTime = 0f;
    int currentSpawn = 0;
    public float flameSpawnStepDist = 1f;
    public float navSampleDist = 0.5f;
	public float spawnCooldown = 0.1f;
	public float varianceZ = 1.0f;

	Vector3 lastSpawnPos = Vector3.zero;
	
	void Start() {
        spawnTime = 0;
		lastSpawnPos = transform.position;
	}
	
	void Update() {
		spawnTime -= TimeUtils.GetDeltaTime(TimeScaleType.World);
		if (spawnTime <= 0) {
			spawnTime = spawnCooldown;
            float dist = Vector3.Distance(lastSpawnPos, transform.position);
            Vector3 spawnPos = Vector3.zero;
            // The first spawn (currentSpawn 0) samples at the last spawn position, which Start
            // sets to the pool's own position, instead of stepping.
            if (dist < maxDist && NavUtils.GetNearestPosition(lastSpawnPos + ((currentSpawn > 0) ? spawnDir * flameSpawnStepDist : Vector3.zero), navSampleDist, int.MaxValue, out spawnPos)) {
                GameObject flame = Instantiate(flamePrefab, spawnPos + UnityEngine.Random.Range(-varianceZ, varianceZ) * Vector3.forward, Quaternion.identity) as GameObject;
                // Example: a last flame 2 units from the pool with scaleTaperPerDist 0.25 gives
                // scale 0.5; from 4 units on, the scale is 0.
                float t = dist * scaleTaperPerDist;
                float targetScale = Mathf.Max(0, 1 - t);
                flame.transform.localScale = Vector3.one * targetScale;
                Hazard hazard = flame.GetComponentInChildren<Hazard>();
                if (hazard != null) {
                    hazard.overrideSource = source;
                }
                lastSpawnPos = spawnPos;
                currentSpawn++;
            } else {
                Destroy(gameObject);
            }
		}
	}
}
