/*
 * Spawns one prefab at a constant priority, which is zero only when suppressed in the isBeast
 * campaign mode.
 */
using UnityEngine;
using System;

[Serializable]
public class SimpleSpawnPolicy : SpawnPolicy
{
    public GameObject prefab = null;
    public string prefabResourceName = string.Empty;
    public float priority = 1.0f;

    public SimpleSpawnPolicy()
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

        return this.priority;
    }

    public override bool IsValid(GameSession session)
    {
        return true;
    }

    public override GameObject GetPrefab(GameSession session)
    {
        // Looks up the prefab in order: the assigned reference, then WeaponPrefabData by
        // prefabResourceName, then Resources.Load by the same name.
        if (this.prefab == null)
        {
            if ( SingletonResource<WeaponPrefabData>.Exists)
            {
                if ( SingletonResource<WeaponPrefabData>.Instance.IsLoading)
                {
                    // Returns null while WeaponPrefabData is loading instead of falling back to
                    // Resources, so callers get no prefab until loading finishes.
                    return null;
                }

                GameObject existing = SingletonResource<WeaponPrefabData>.Instance.FindPrefab(prefabResourceName, false);
                if ( existing != null)
                {
                    return existing;
                }
            }

            return Resources.Load(this.prefabResourceName) as GameObject;
        }

        return this.prefab;
    }
}
