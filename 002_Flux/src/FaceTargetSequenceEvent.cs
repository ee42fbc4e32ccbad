/*
 * Makes the affected object's EnemyBrain face its target when fired; objects without an EnemyBrain
 * are left alone, and the event keeps no state.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Face Target")]
[USequencerEvent("Gameplay/Face Target")]
public class FaceTargetSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        var brain = AffectedObject.GetComponent<EnemyBrain>();
        if (brain != null)
            brain.FaceTarget();
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
