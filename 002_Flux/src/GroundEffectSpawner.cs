/*
 * At random intervals between the min and max cooldowns, measured in timeScaleType time, this
 * casts down from one unit above effectRoot to five units below it. On a hit it moves to the hit
 * point, faces along the parent projectile's horizontal direction, and plays the named action
 * effects there.
 */
using UnityEngine;
using System;
using System.Linq;
using PathologicalGames;

public class GroundEffectSpawner : MonoBehaviour
{
    public Transform effectRoot;
    public Projectile parentProjectile;
    public string effectName = string.Empty;
    public float effectSpawnCooldownMin = 0.1f;
    public float effectSpawnCooldownMax = 0.1f;
    public TimeScaleType timeScaleType = TimeScaleType.World;

    private float currentTime;
    private float currentCooldown;

    void Start()
    {
        currentCooldown = UnityEngine.Random.Range(effectSpawnCooldownMin, effectSpawnCooldownMax);
    }

    private void Update()
    {
        currentTime += TimeUtils.GetDeltaTime(timeScaleType);

        if (currentTime >= currentCooldown)
        {
            // The timer resets before the cast, so a miss still waits a full new interval before
            // the next try.
            currentTime = 0.0f;
            currentCooldown = UnityEngine.Random.Range(effectSpawnCooldownMin, effectSpawnCooldownMax);

            bool hit = false;
            Vector3 hitPoint = Vector3.zero;
            if (NavUtils.Cast(effectRoot.position + Vector3.up, effectRoot.position - Vector3.up * 5.0f, int.MaxValue, 0.25f, out hitPoint))
            {
                hit = true;
            }

            if (hit)
            {
                transform.position = hitPoint;

                if (parentProjectile != null)
                {
                    // A positive x velocity keeps the identity rotation. Zero or negative x
                    // velocity turns the object 180 degrees about Y.
                    transform.rotation = parentProjectile.velocity.x > 0.0f ? Quaternion.identity : Quaternion.Euler(0.0f, 180.0f, 0.0f);
                }

                NamedActionData.CreateAllActionEffects(gameObject, effectName, ActionEffectData.TriggerTime.Start, transform);
            }
        }
    }
}
