/*
 * Spawns a fixed prefab with a priority that drops to minPriority right after any policy in its
 * cooldown group spawns. It returns to startingPriority once minCooldown seconds of real time have
 * passed. It reads and writes the same static timestamp table as CooldownSpawnPolicy, so both
 * kinds of policy share cooldowns by group name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class ComplexCooldownSpawnPolicy : SpawnPolicy
{
    public GameObject prefab = null;
    public string prefabResourceName = string.Empty;
    [Tooltip("This is the starting priority and the priority once the cooldown is over")]
    public float startingPriority = 1.0f;
    [Tooltip("The lowest priority once this policy has just spawned an object")]
    public float minPriority = 1.0f;
    [Tooltip("Cooldown group names allows you to share cooldowns across multiple cooldown policies")]
    public string cooldownGroupName = string.Empty;
    public float minCooldown = 1.0f;
    public bool interpolatePriority;

    public ComplexCooldownSpawnPolicy()
    {
    
    }

    public override float GetPriority(GameSession session)
    {
        if (suppressInWulverMode &&
            session != null &&
            session is CampaignSession &&
            (session as CampaignSession).isBeast == true)
        {
            return 0.0f;
        }

        Dictionary<string, float> times = CooldownSpawnPolicy.LastTimes;

        float lastTime = 0.0f;
        if (times.TryGetValue(cooldownGroupName, out lastTime))
        {
            float currentTime = Time.realtimeSinceStartup;
            
            // With interpolation, minPriority 0.2, startingPriority 1.0 and minCooldown 10, a
            // spawn 5 seconds ago gives 0.6. A minCooldown of zero always takes this first branch,
            // so the division below is not reached.
            if (currentTime - lastTime >= minCooldown)
            {
                return startingPriority;
            }
            else
            {
                if (interpolatePriority)
                {
                    return Mathf.Lerp(minPriority, startingPriority, (currentTime - lastTime) / minCooldown);
                }
                else
                {
                    return minPriority;
                }
            }
        }
        else
        {
            return startingPriority;
        }
    }

    public override GameObject GetPrefab(GameSession session)
    {
        // The timestamp is written before the prefab lookup, so the cooldown restarts even when
        // null is returned while prefab data is loading.
        CooldownSpawnPolicy.LastTimes[cooldownGroupName] = Time.realtimeSinceStartup;

        // Lookup order is the assigned prefab, then the WeaponPrefabData registry by name, then
        // Resources.Load by the same name.
        if (this.prefab == null)
        {
            if (SingletonResource<WeaponPrefabData>.Exists)
            {
                if (SingletonResource<WeaponPrefabData>.Instance.IsLoading)
                {
                    return null;
                }

                GameObject existing = SingletonResource<WeaponPrefabData>.Instance.FindPrefab(prefabResourceName, false);
                if (existing != null)
                {
                    return existing;
                }
            }

            return Resources.Load(prefabResourceName) as GameObject;
        }

        return this.prefab;
    }
}
