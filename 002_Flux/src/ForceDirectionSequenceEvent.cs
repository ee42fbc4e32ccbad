/*
 * Forces a facing direction on the resolved target when fired. A DirectionChecker takes priority
 * and the EnemyBrain is only used when no checker is present, so an object with both gets the
 * direction through the checker alone.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Force Direction")]
[USequencerEvent("Gameplay/Force Direction")]
public class ForceDirectionSequenceEvent : PlayerTargetSequenceEvent
{
    public int forcedDirection = 1;

    public override void FireEvent()
    {
        var go = GetTarget();
        if (go != null)
        {
            var dirChecker = go.GetComponent<DirectionChecker>();
            if (dirChecker != null)
                dirChecker.ForceDirection(forcedDirection);
            else
            {
                var enemy = go.GetComponent<EnemyBrain>();
                if (enemy != null)
                    enemy.ForceDirection(forcedDirection);
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
