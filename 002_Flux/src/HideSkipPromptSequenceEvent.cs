/*
 * Registers a Hide Skip entry in the sequencer's GUI menu; all three overrides are empty, so
 * firing it changes nothing.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Hide Skip")]
[USequencerEvent("GUI/Hide Skip")]
public class HideSkipPromptSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
