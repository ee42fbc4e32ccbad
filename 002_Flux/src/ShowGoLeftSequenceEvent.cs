/*
 * Sequencer event that calls the HUD controller's ShowGoLeft when fired, and does nothing if no
 * HUD controller instance exists.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Show Go Left")]
[USequencerEvent("GUI/Show Go Left")]
public class ShowGoLeftSequenceEvent : USEventBase
{

    public override void FireEvent()
    {
        if( HUDController.Instance != null )
            HUDController.Instance.ShowGoLeft();
    }

    public override void ProcessEvent( float deltaTime ) { }
    public override void StopEvent() { }
}
