/*
 * Turns a Projectile into a bomb that, when OnHit fires with no target object, plays the death
 * action effects, optionally throws wood chunks, and destroys itself. Awake subscribes to the
 * projectile and, if spawnWoodChunks is set, loads eight chunk prefabs from Resources.
 * SpawnGoreChunks shapes chunk velocities the same way BombBarrel.SpawnChunks does, but it
 * instantiates the chunks instead of using a pool.
 */
using UnityEngine;

public class ExplodingBomb : MonoBehaviour {
    public bool spawnWoodChunks = true;
    Projectile projectile;

    GameObject[] chunkPrefabs;

    void Awake() {
        projectile = GetComponent<Projectile>();
        projectile.OnHit += OnHit;
        if (spawnWoodChunks) {
            // Loads WoodChunk1 through WoodChunk8. A missing resource leaves a null entry, which
            // SpawnGoreChunks skips.
            chunkPrefabs = new GameObject[8];
            for (int i = 0; i < chunkPrefabs.Length; i++) {
                chunkPrefabs[i] = Resources.Load("Chunks/WoodChunk" + (i + 1)) as GameObject;
            }
        }
    }

    void OnHit(GameObject obj, Projectile projectile) {
        // Only a hit reporting no object sets off the bomb; hits on an object do nothing here.
        if (obj == null) {
            CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
            if (spawnWoodChunks) {
                SpawnGoreChunks(6, 10, 15);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// chunkPrefabs is only filled when spawnWoodChunks was true in Awake.
    /// </summary>
    public void SpawnGoreChunks(float minForce, float maxForce, int chunkCount) {
        for (int i = 0; i < chunkCount; i++) {
            Vector3 chunkVelocity = Vector3.up * Random.Range(minForce, maxForce);
            chunkVelocity = Quaternion.Euler(0, 0, Random.Range(-60f, 60f)) * chunkVelocity;
            chunkVelocity += Vector3.up * maxForce * Mathf.Clamp01(Vector3.Dot(Vector3.up, chunkVelocity));
            GameObject prefab = chunkPrefabs[Random.Range(0, chunkPrefabs.Length)];
            if (prefab != null) {
                GameObject chunk = Instantiate(prefab, transform.position + Vector3.up * 2 + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f), Quaternion.identity) as GameObject;
                Rigidbody rigidbody = chunk.GetComponent<Rigidbody>();
                Quaternion deviationRotation = Quaternion.Euler(0, 0, Random.Range(-30f, 30f));
                chunkVelocity = deviationRotation * chunkVelocity;
                chunkVelocity.z = Random.Range(-1.0f, 1.0f);
                rigidbody.velocity = chunkVelocity;
                rigidbody.angularVelocity = new Vector3(0, 0, (Random.value < 0.5f) ? Random.Range(-6 * 360, -2.5f * 360) : Random.Range(6 * 360, 2.5f * 360));
                tk2dSprite chunkSprite = chunk.GetComponentInChildren<tk2dSprite>();
                float chunkScale = Random.Range(1, 2.5f);
                // Multiplies the sprite's existing scale by 1 to 2.5 rather than replacing it.
                Vector3 newScale = chunkSprite.scale;
                newScale.x *= chunkScale;
                newScale.y *= chunkScale;
                chunkSprite.scale = newScale;
            }
        }
    }


}
