/*
 * Runs a full garbage collection when fired in play mode; outside play mode it does nothing.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Force Garbage Collect")]
[USequencerEvent("Utils/Force Garbage Collect")]
public class ForceGarbageCollectSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        if (!Application.isPlaying)
            return;

        System.GC.Collect();
    }

    public override void ProcessEvent(float deltaTime)
    {
    }
}
