/*
 * Adds a hard cooldown to the fixed-priority policy: after any policy in the same
 * cooldownGroupName spawns, the priority is zero until minCooldown seconds of real time pass. The
 * static lastTimes table is keyed by group name, exposed through LastTimes and also used by
 * ComplexCooldownSpawnPolicy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class CooldownSpawnPolicy : SimpleSpawnPolicy
{
    private static Dictionary<string, float> lastTimes = new Dictionary<string, float>();
    
    public string cooldownGroupName = string.Empty;
    public float minCooldown = 1.0f;

    public CooldownSpawnPolicy()
    {
    
    }

    public static Dictionary<string, float> LastTimes
    {
        get
        {
            return lastTimes;
        }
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

        float lastTime = 0.0f;
        if (lastTimes.TryGetValue(cooldownGroupName, out lastTime))
        {
            float currentTime = Time.realtimeSinceStartup;

            // With minCooldown 10 and a spawn at 100 seconds, the priority is zero at 105 and back
            // to priority at 110. A group with no recorded spawn is never on cooldown.
            if (currentTime - lastTime >= minCooldown)
            {
                return this.priority;
            }
            else
            {
                return 0.0f;
            }
        }
        else
        {
            return this.priority;
        }
    }

    public override GameObject GetPrefab(GameSession session)
    {
        // Recorded before the lookup, so a null result while prefab data is loading still starts
        // the cooldown.
        lastTimes[cooldownGroupName] = Time.realtimeSinceStartup;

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
