/*
 * Periodically drops a randomly chosen item at its own position, but only while that spot is
 * clear. Each frame it checks for pickups inside a box around the spawner, and for weapons or
 * projectiles within their own pickup range. While the spot is clear, a world-time timer runs;
 * when it reaches spawnCooldown, an item is created, placed at the nearest navigation position
 * found and dropped.
 */
using UnityEngine;

public class ItemSpawner : MonoBehaviour
{
    public SpawnChance[] spawns;
    public float spawnCooldown = 1;
    public float blockingWidth = 1;
    public float blockingDepth = 1;

    /// <summary>
    /// The box is blockingWidth by blockingDepth with a height of 1. Awake sets it once from the
    /// position at that time, so moving the spawner later does not move the box.
    /// </summary>
    private Bounds blockingBounds = new Bounds(Vector3.zero, Vector3.one);

    private float spawnTime;

    // Private Methods
    void Awake()
    {
        blockingBounds.center = transform.position;
        blockingBounds.size = (Vector3.right * blockingWidth) + (Vector3.forward * blockingDepth) + Vector3.up;
    }

    void Update()
    {
        bool blocked = false;

        for (int i = 0; i < AIBlackboard.Instance.Pickups.Count; i++)
        {
            if (blockingBounds.Contains(AIBlackboard.Instance.Pickups[i].transform.position))
            {
                blocked = true;
                break;
            }
        }

        if (!blocked)
        {
            for (int i = 0; i < AIBlackboard.Instance.Weapons.Count; i++)
            {
                // A weapon blocks when it lies within its own pickup distance on both axes. For
                // example, at 1.5 units away in X with pickupMaxDistanceX 2, dx becomes -0.5 and
                // that axis counts as close.
                float dx = Mathf.Abs(AIBlackboard.Instance.Weapons[i].transform.position.x - transform.position.x);
                float dz = Mathf.Abs(AIBlackboard.Instance.Weapons[i].transform.position.z - transform.position.z);

                Weapon pickup = AIBlackboard.Instance.Weapons[i];
                dx -= pickup.pickupMaxDistanceX;
                dz -= pickup.pickupMaxDistanceZ;

                if (dx <= 0 && dz <= 0)
                {
                    blocked = true;
                    break;
                }
            }

            for (int i = 0; i < AIBlackboard.Instance.Projectiles.Count; i++)
            {
                float dx = Mathf.Abs(AIBlackboard.Instance.Projectiles[i].transform.position.x - transform.position.x);
                float dz = Mathf.Abs(AIBlackboard.Instance.Projectiles[i].transform.position.z - transform.position.z);

                Projectile pickup = AIBlackboard.Instance.Projectiles[i];
                dx -= pickup.pickupMaxDistanceX;
                dz -= pickup.pickupMaxDistanceZ;

                if (dx <= 0 && dz <= 0)
                {
                    blocked = true;
                    break;
                }
            }
        }

        if (!blocked)
        {
            // The timer only advances while the spot is unblocked, and blocking does not reset it,
            // so time already counted carries over.
            spawnTime += TimeUtils.GetDeltaTime(TimeScaleType.World);

            if (spawnTime >= spawnCooldown)
            {
                spawnTime = 0;
                // A null result places nothing, although the timer has already restarted.
                GameObject spawn = SpawnChance.Instantiate(spawns, transform.position, transform.rotation) as GameObject;
                if (spawn != null)
                {
                    spawn.transform.position = spawn.transform.position + Vector3.up * 2;

                    Vector3 pos = spawn.transform.position;
                    Vector3 nearPos = Vector3.zero;
                    bool foundPos = false;

                    // Starting two units above the spawner, this probes downward one unit at a
                    // time for up to ten steps and keeps the first point found within radius 1. If
                    // none is found, the raised position is used.
                    for (int i = 0; i < 10; i++)
                    {
                        if (NavUtils.GetNearestPosition(pos - Vector3.up * i, 1f, int.MaxValue, out nearPos))
                        {
                            foundPos = true;
                            break;
                        }
                    }

                    Projectile projectile = spawn.GetComponent<Projectile>();
                    if (projectile != null)
                    {
                        projectile.dropOnStart = false;
                        if (projectile.rigidbody != null)
                        {
                            // The final argument matches whether the item has a rigidbody.
                            projectile.Drop(foundPos ? nearPos : spawn.transform.position, 3, Quaternion.identity, false, true);
                        }
                        else
                        {
                            projectile.Drop(foundPos ? nearPos : spawn.transform.position, 3, Quaternion.identity, false, false);
                        }
                    }

                    Weapon weapon = spawn.GetComponent<Weapon>();
                    if (weapon!= null)
                    {
                        weapon.dropOnStart = false;
                        if (weapon.rigidbody != null)
                        {
                            weapon.Drop(foundPos ? nearPos : spawn.transform.position, 3, Quaternion.identity, false, true);
                        }
                        else
                        {
                            weapon.Drop(foundPos ? nearPos : spawn.transform.position, 3, Quaternion.identity, false, false);
                        }
                    }
                }
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Draws the same box that Awake builds, but from the current position.
        Gizmos.DrawWireCube(transform.position, (Vector3.right * blockingWidth) + (Vector3.forward * blockingDepth) + Vector3.up);
    }
}
