/*
 * Combines an array of child policies into one by choosing a child with Max, Min, First or Random
 * and reporting that child's priority. The chosen child is stored in lastSelected during
 * GetPriority, and the other overrides forward to it, so GetPriority has to run first.
 */
using UnityEngine;
using System;

[Serializable]
public class MetaSpawnPolicy : SpawnPolicy
{
    public enum MetaOperation
    {
        Max,
        Min,
        First,
        Random
    }

    public SpawnPolicy[] childPolicies;
    public MetaOperation operation;
    private SpawnPolicy lastSelected = null;

    public MetaSpawnPolicy()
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

        if (operation == MetaOperation.Max)
        {
            lastSelected = null;

            // Ties keep the earliest child because only a strictly greater priority replaces the
            // best. With no children, the result is float.MinValue and nothing is selected.
            float best = float.MinValue;
            for (int i = 0; i < childPolicies.Length; ++i)
            {
                float priority = childPolicies[i].GetPriority(session);
                if (priority > best)
                {
                    lastSelected = childPolicies[i];
                    best = priority;
                }
            }

            return best;
        }
        else if (operation == MetaOperation.Min)
        {
            lastSelected = null;

            // Min can select a child whose priority is zero, and that child still becomes the
            // forwarding target.
            float best = float.MaxValue;
            for (int i = 0; i < childPolicies.Length; ++i)
            {
                float priority = childPolicies[i].GetPriority(session);
                if (priority < best)
                {
                    lastSelected = childPolicies[i];
                    best = priority;
                }
            }

            return best;
        }
        else if (operation == MetaOperation.First)
        {
            // Picks the first child with a positive priority. If none has one, zero is returned
            // and lastSelected keeps its earlier value.
            for (int i = 0; i < childPolicies.Length; ++i)
            {
                float priority = childPolicies[i].GetPriority(session);
                if (priority > 0.0f)
                {
                    lastSelected = childPolicies[i];
                    return priority;
                }
            }
        }
        else if (operation == MetaOperation.Random)
        {
            // The integer Random.Range excludes the upper bound, so each index from 0 to Length -
            // 1 is equally likely whatever its priority.
            SpawnPolicy selected = childPolicies[UnityEngine.Random.Range(0, childPolicies.Length)];
            lastSelected = selected;
            return selected.GetPriority(session);
        }

        return 0.0f;
    }

    public override bool IsValid(GameSession session)
    {
        // With nothing selected, the spawn counts as valid.
        return lastSelected == null || lastSelected.IsValid(session);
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
