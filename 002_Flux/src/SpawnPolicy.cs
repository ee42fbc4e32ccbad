/*
 * Base component for spawn policies, giving a priority of 1 and no prefab by default.
 */
using UnityEngine;
using System;

[Serializable]
public class SpawnPolicy : MonoBehaviour
{
    public bool suppressInWulverMode = false;

    public SpawnPolicy()
    {
    
    }

    public virtual float GetPriority(GameSession session)
    {
        // Zero only when suppressInWulverMode is set and the session is a CampaignSession with
        // isBeast true; every other session, including null, gets the default.
        if (suppressInWulverMode &&
            session != null &&
            session is CampaignSession &&
            (session as CampaignSession).isBeast == true)
        {
            return 0.0f;
        }

        return 1.0f;
    }

    public virtual bool IsValid(GameSession session)
    {
        return true;
    }

    public virtual GameObject GetPrefab(GameSession session)
    {
        return null;
    }

    public virtual void UpdateSpawnedObject(GameSession session, GameObject spawned)
    {

    }
}
