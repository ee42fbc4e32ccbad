/*
 * Passes the wrapped policy's priority through only once LevelController.LevelTime reaches
 * minLevelTime, and returns zero before that. With no LevelController, the child's priority is
 * used unchanged.
 */
using UnityEngine;

public class LimitLevelTimeWrapperSpawnPolicy : WrapperSpawnPolicy
{
    public float minLevelTime = 0.0f;

    public LimitLevelTimeWrapperSpawnPolicy()
    {
    
    }

    protected override float GetWrapperPriority(GameSession session, float childPriority)
    {
        if (LevelController.Instance != null)
        {
            return LevelController.Instance.LevelTime >= minLevelTime ? childPriority : 0.0f;
        }
        else
        {
            return childPriority;
        }
    }
}
