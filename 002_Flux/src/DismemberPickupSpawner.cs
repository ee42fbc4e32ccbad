/*
 * Turns a severed piece into pickups once it comes to rest. When the rigidbody sleeps, or the
 * maxTime countdown runs out, and blood is enabled, a coroutine waits spawnDelay frames. It then
 * instantiates the main pickup and one pickup per child spawner, drops any Projectile, and links
 * the spawned projectiles to one another. The source object is destroyed afterwards if
 * destroyOnSpawn is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DismemberPickupSpawner : MonoBehaviour
{
    private Rigidbody rigidbody;
    private bool spawning;

    /// <summary>
    /// Extra pickup spawned at its own parent transform with its own rotation offset and clean
    /// flag; parent must be set.
    /// </summary>
    [System.Serializable]
    public class ChildSpawner
    {
        public GameObject pickupPrefab;
        public Transform parent;
        public bool spawnClean;
        public Vector3 offsetRotation = Vector3.zero;
    };

    public GameObject pickupPrefab;
    public ChildSpawner[] childSpawners;
    /// <summary>
    /// Counted in frames, not seconds.
    /// </summary>
    public int spawnDelay = 1;
    public bool spawnClean = false;
    public bool destroyOnSpawn = true;

    public Vector3 offsetRotation = Vector3.zero;
    /// <summary>
    /// Countdown in seconds. Zero or a negative value turns it off, so only sleeping starts a
    /// spawn.
    /// </summary>
    public float maxTime = -1;

    // Use this for initialization
    void Start()
    {
        rigidbody = this.GetComponent<Rigidbody>();
    }

    void Update()
    {
        bool forceSpawn = false;

        if (maxTime > 0)
        {
            // With 0.05 left and a deltaTime of 0.016, the values run 0.034, 0.018, 0.002, -0.014,
            // so the spawn is forced on the fourth frame.
            maxTime -= TimeUtils.deltaTime;
            if (maxTime < -0)
                forceSpawn = true;
        }

        if (!spawning)
        {
            if (rigidbody.IsSleeping() || forceSpawn)
            {
                // With blood disabled nothing is started and spawning stays false, so the check
                // repeats each frame.
                if (GlobalVariables.bloodEnabled)
                {
                    Debug.Log("Slept!");
                    StartCoroutine(DelayedSpawn());
                    // Keeps Update from starting a second coroutine while the first is waiting.
                    spawning = true;
                }
            }
        }
    }

    private IEnumerator DelayedSpawn()
    {
        int currentDelay = 0;

        // With spawnDelay 1 the spawn happens on the frame after the coroutine starts.
        while (currentDelay < spawnDelay)
        {
            yield return null;
            ++currentDelay;
        }

        List<Projectile> spawnedProjectiles = null;

        // The list exists only when child spawners do, so a lone main pickup is never linked.
        if (childSpawners.Length > 0)
            spawnedProjectiles = new List<Projectile>();

        GameObject go = (GameObject)Instantiate(pickupPrefab, transform.position, transform.rotation * Quaternion.Euler(offsetRotation));

        // Tells the new pickup which object it came from; objects with no receiver are not an
        // error.
        go.SendMessage("OnDismemberSpawn", gameObject, SendMessageOptions.DontRequireReceiver);

        Projectile p = go.GetComponent<Projectile>();

        if (p != null)
        {
            p.dropOnStart = false;
            p.Drop(transform.position, 0.0f, transform.rotation * Quaternion.Euler(offsetRotation), true, false);

            if (spawnClean)
            {
                p.ShowClean();
            }

            // Position is set again after Drop, putting the pickup exactly at the source position.
            go.transform.position = transform.position;

            if (spawnedProjectiles != null)
                spawnedProjectiles.Add(p);
        }

        Weapon w = go.GetComponent<Weapon>();

        if (w != null)
        {
            
        }

        for (int i = 0; i < childSpawners.Length; ++i)
        {
            go = (GameObject)Instantiate(childSpawners[i].pickupPrefab, childSpawners[i].parent.position, childSpawners[i].parent.rotation *
                                                                    Quaternion.Euler(childSpawners[i].offsetRotation));

            go.SendMessage("OnDismemberSpawn", gameObject, SendMessageOptions.DontRequireReceiver);

            p = go.GetComponent<Projectile>();

            if (p != null)
            {
                p.dropOnStart = false;
                p.Drop(childSpawners[i].parent.position, 0.0f, childSpawners[i].parent.rotation * Quaternion.Euler(childSpawners[i].offsetRotation), true, false);

                if (childSpawners[i].spawnClean)
                {
                    p.ShowClean();
                }

                go.transform.position = childSpawners[i].parent.position;

                if (spawnedProjectiles != null)
                    spawnedProjectiles.Add(p);
            }

            w = go.GetComponent<Weapon>();

            if (w != null)
            {
             
            }
        }

        {
            // Every projectile is linked to every other one: three projectiles give each one two
            // links, six adds in all. linkedProjectiles must already exist on each.
            if (spawnedProjectiles != null && spawnedProjectiles.Count > 0)
            {
                for (int i = 0; i < spawnedProjectiles.Count; ++i)
                {
                    for (int s = 0; s < spawnedProjectiles.Count; ++s)
                    {
                        if (spawnedProjectiles[i] != spawnedProjectiles[s])
                        {
                            spawnedProjectiles[i].linkedProjectiles.Add(spawnedProjectiles[s]);
                        }
                    }
                }
            }
        }

        if (destroyOnSpawn)
            Destroy(this.gameObject);
    }
}
