/*
 * Calls FinishInteraction on the HeroBrain of the resolved target when fired; a missing target or
 * a target without a HeroBrain is ignored.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Finish Interaction")]
[USequencerEvent("Gameplay/Finish Interaction")]
public class FinishInteractionSequenceEvent : PlayerTargetSequenceEvent
{
    public override void FireEvent()
    {
        var go = GetTarget();
        if (go != null)
        {
            var hero = go.GetComponent<HeroBrain>();
            if (hero != null)
                hero.FinishInteraction();
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
