/*
 * Sequencer event whose fire, process and stop handlers all leave the game untouched.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Show Skip")]
[USequencerEvent("GUI/Show Skip")]
public class ShowSkipPromptSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
    }

    public override void ProcessEvent( float deltaTime ) { }
    public override void StopEvent() { }
}
