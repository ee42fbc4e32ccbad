/*
 * Gives a grouped spawn policy zero priority outside an ArenaSession, or when
 * GlobalVariables.LastWaveNumber falls outside the minWave to maxWave range; otherwise the group's
 * own priority is used.
 */
using UnityEngine;
using System;

[Serializable]
public class ArenaWaveMetaGroupSpawnPolicy : MetaGroupSpawnPolicy
{
    /// <summary>
    /// A negative bound is ignored, so with minWave 5 and wave 3 the priority is zero.
    /// </summary>
    public int minWave = -1;
    public int maxWave = -1;
    
    public ArenaWaveMetaGroupSpawnPolicy()
    {
    
    }

    public override float GetPriority(GameSession session)
    {
        if (session != null && session is ArenaSession)
        {
            if (minWave >= 0 &&
                minWave > GlobalVariables.LastWaveNumber)
            {
                return 0.0f;
            }

            if (maxWave >= 0 &&
                maxWave < GlobalVariables.LastWaveNumber)
            {
                return 0.0f;
            }
        }
        else
        {
            return 0.0f;
        }

        return base.GetPriority(session);
    }
}
