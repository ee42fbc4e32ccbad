/*
 * Base for handlers that act on a chosen object. GetTarget returns the assigned reference object,
 * or the first or second entry of the AI blackboard's player list, and subclasses such as MoveTo
 * call it when triggered.
 */
using UnityEngine;

public abstract class PlayerTargetHandler : TriggerHandler
{
    public enum TargetType
    {
        Reference,
        Player1,
        Player2
    }

    public GameObject referenceObj;
    public TargetType targetType = TargetType.Reference;

    public GameObject GetTarget()
    {
        switch (targetType)
        {
            case TargetType.Reference:
                return referenceObj;
            case TargetType.Player1:
                return AIBlackboard.Instance.Players[0];
            case TargetType.Player2:
                return AIBlackboard.Instance.Players[1];
            default:
                return null;
        }
    }
}
