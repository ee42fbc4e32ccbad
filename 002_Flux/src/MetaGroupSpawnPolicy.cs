/*
 * Delegates to a named SpawnPolicyGroup. GetPriority resolves the group, asks it to select a
 * policy, remembers that choice and returns its priority scaled by priorityFactor. IsValid,
 * GetPrefab and UpdateSpawnedObject then forward to the remembered choice, so they act on whatever
 * the most recent GetPriority selected.
 */
using UnityEngine;
using System;

[Serializable]
public class MetaGroupSpawnPolicy : SpawnPolicy
{
    private SpawnPolicyGroup group = null;
    private SpawnPolicy lastSelected = null;
    public string groupName = string.Empty;
    public float priorityFactor = 1.0f;
    
    public MetaGroupSpawnPolicy()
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

        // The group is looked up once and cached; if the name is not found, the lookup is retried
        // on each call.
        if (this.group == null)
        {
            group = SingletonResource<SpawnPolicyManager>.Instance.GetPolicyGroup(groupName);
        }

        if (this.group != null)
        {
            lastSelected = this.group.SelectPolicy(session);

            if (lastSelected == null)
            {
                return 0.0f;
            }

            // A child priority of 0.5 with priorityFactor 2 gives 1.0.
            return lastSelected.GetPriority(session) * priorityFactor;
        }
        else
        {
            return 0.0f;
        }
    }

    public override bool IsValid(GameSession session)
    {
        // With no selection, IsValid reports true while GetPrefab returns null.
        if (lastSelected != null)
        {
            return lastSelected.IsValid(session);
        }
        else
        {
            return true;
        }
    }

    public override GameObject GetPrefab(GameSession session)
    {
        if (lastSelected != null)
        {
            return lastSelected.GetPrefab(session);
        }
        else
        {
            return null;
        }
    }

    public override void UpdateSpawnedObject(GameSession session, GameObject spawned)
    {
        if (lastSelected != null)
        {
            lastSelected.UpdateSpawnedObject(session, spawned);
        }
    }
}
