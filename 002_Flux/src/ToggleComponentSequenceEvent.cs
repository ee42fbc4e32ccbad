/*
 * Sets the assigned component's enabled flag to enable when fired; the component must be assigned,
 * and stopping never restores its earlier state.
 */
using System;
using UnityEngine;
using WellFired;

[USequencerEvent("Object/Toggle Component")]
[USequencerFriendlyName("Toggle Component")]
public class ToggleComponentSequenceEvent : USEventBase
{
    public MonoBehaviour component;
    public bool enable = true;

    public override void FireEvent()
    {
        component.enabled = enable;
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
