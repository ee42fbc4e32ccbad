/*
 * Forwards every query, and the spawned-object update, to childPolicy unchanged. The only
 * exception is priority, which passes through GetWrapperPriority, a virtual hook that by default
 * returns the child's value as is so that subclasses can rescale it.
 */
using System;
using UnityEngine;

[Serializable]
public class WrapperSpawnPolicy : SpawnPolicy
{
	public SpawnPolicy		childPolicy;

    protected virtual float GetWrapperPriority(GameSession session, float childPriority)
    {
        return childPriority;
	}

    public override float GetPriority(GameSession session)
    {
        float pri = childPolicy.GetPriority(session);
        return GetWrapperPriority(session, pri);
    }

    public override bool IsValid(GameSession session)
    {
        return childPolicy.IsValid(session);
    }

    public override GameObject GetPrefab(GameSession session)
    {
        return childPolicy.GetPrefab(session);
    }

    public override void UpdateSpawnedObject(GameSession session, GameObject spawned)
    {
        childPolicy.UpdateSpawnedObject(session, spawned);
    }
}
