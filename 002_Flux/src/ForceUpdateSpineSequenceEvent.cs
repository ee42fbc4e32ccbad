/*
 * Calls UpdateSkeleton with a zero time step on the affected object's SkeletonAnimation when
 * fired; objects without one are ignored.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Force Update Spine")]
[USequencerEvent("Animation/Force Update Spine")]
public class ForceUpdateSpineSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        var anim = AffectedObject.GetComponent<SkeletonAnimation>();
        if (anim != null)
            anim.UpdateSkeleton(0f);
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
