/*
 * Wraps a whole SpawnPolicyGroup as a single policy, so one group can sit in another group's list.
 * GetPriority resolves the group by name, makes a weighted pick from it and keeps the result in
 * lastSelected. IsValid, GetPrefab and UpdateSpawnedObject then all forward to that same pick, so
 * GetPriority must run first. Before any pick, IsValid returns true and GetPrefab returns null.
 */
using System;
using UnityEngine;

[Serializable]
public class WrapperGroupSpawnPolicy : SpawnPolicy
{
	public string           	groupName = string.Empty;

    SpawnPolicyGroup group;
    SpawnPolicy lastSelected;

    protected virtual float GetWrapperPriority(GameSession session, float childPriority)
    {
        return childPriority;
	}

    public override float GetPriority(GameSession session)
    {
        if (suppressInWulverMode
            && session != null
            && (session as CampaignSession) != null
            && (session as CampaignSession).isBeast)
            return 0.0f;

        if (group == null)
        {
            // The lookup is retried on each call until it succeeds, because the manager returns
            // null while loading; until then the priority is 0.
            group = SpawnPolicyManager.Instance.GetPolicyGroup(groupName);
        }

        if (group != null)
        {
            lastSelected = group.SelectPolicy(session);
            if (lastSelected == null)
            {
                Debug.LogError("Last Selected was NULL from group \"" + groupName + "\"");
                return 0.0f;
            }

            float pri = lastSelected.GetPriority(session);
            return GetWrapperPriority(session, pri);
        }

        return 0;
    }

    public override bool IsValid(GameSession session)
    {
        if (lastSelected != null)
            return lastSelected.IsValid(session);

        return true;
    }

    public override GameObject GetPrefab(GameSession session)
    {
        if (lastSelected != null)
            return lastSelected.GetPrefab(session);

        return null;
    }

    public override void UpdateSpawnedObject(GameSession session, GameObject spawned)
    {
        if (lastSelected != null)
            lastSelected.UpdateSpawnedObject(session, spawned);
    }
}
