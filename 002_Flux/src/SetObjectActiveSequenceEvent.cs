/*
 * Sequencer event that sets the active state of the resolved target object, and does nothing when
 * no target is resolved.
 */
using System;
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Object Active")]
[USequencerEvent("Object/Set Object Active")]
public class SetObjectActiveSequenceEvent : PlayerTargetSequenceEvent
{
    public bool active = true;

    public override void FireEvent()
    {
        GameObject target = GetTarget();

        if (target != null)
            target.SetActive(active);
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
