/*
 * Spawns at most one blood splat from the "Blood" pool, since hasSpawned is never reset here. A
 * splat needs three things: a collision contact facing mostly upward against a Default-layer
 * collider, spawnCooldown seconds of world time accumulated, and an environment detail setting
 * within the min to max range. The splat is placed at a downward raycast hit, then given a random
 * yaw, a tilt and a random scale.
 */
using UnityEngine;
using System;
using PathologicalGames;

public class SplatCollisionSpawner : MonoBehaviour
{
    public float spawnCooldown = 0.5f;
    public GameObject[] splats;
    public float splatScaleMin = 1.0f;
    public float splatScaleMax = 1.0f;
    public GameOption minEnvironmentDetail;
    public GameOption maxEnvironmentDetail = GameOption.High;

    private float currentTime;
    private bool hasSpawned;

    private void Update()
    {
        // currentTime is never reset, so it counts world time accumulated since this component
        // began updating.
        currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
    }

    void OnCollisionEnter(Collision collision)
    {
        int groundLayer = LayerMask.NameToLayer("Default");

        bool didHit = false;

        for (int i = 0; i < collision.contacts.Length; ++i)
        {
            // A dot product above 0.5 means the contact normal is within 60 degrees of straight
            // up.
            if (Vector3.Dot(collision.contacts[i].normal, Vector3.up) > 0.5f && collision.contacts[i].otherCollider.gameObject.layer == groundLayer)
            {
                didHit = true;
                break;
            }
        }

        if (didHit)
        {
            if (!hasSpawned && currentTime >= spawnCooldown)
            {
                if (GlobalVariables.environmentDetail >= minEnvironmentDetail && GlobalVariables.environmentDetail <= maxEnvironmentDetail)
                {
                    // The flag is set before the raycast, so a raycast miss still uses up the
                    // single spawn.
                    hasSpawned = true;

                    RaycastHit hit;
                    if (Physics.Raycast(transform.position + Vector3.up, -Vector3.up, out hit, 5.0f, Physics.DefaultRaycastLayers))
                    {
                        // The integer Random.Range excludes its max, so any index into splats can
                        // be picked.
                        GameObject spawnObj = splats[UnityEngine.Random.Range(0, splats.Length)];
                        Transform spawn = PoolManager.Pools["Blood"].Spawn(spawnObj, hit.point, Quaternion.Euler(90.0f, 0.0f, 0.0f));

                        // The random yaw is applied about the world Y axis, after the initial 90
                        // degree X rotation.
                        spawn.Rotate(0.0f, UnityEngine.Random.Range(0.0f, 359.0f), 0.0f, Space.World);

                        // An extra 25 degree tilt about world X follows the yaw.
                        spawn.Rotate(25.0f, 0.0f, 0.0f, Space.World);

                        spawn.localScale = Vector3.one * UnityEngine.Random.Range(splatScaleMin, splatScaleMax);
                    }
                }
            }
        }
    }
}
