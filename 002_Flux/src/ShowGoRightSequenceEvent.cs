/*
 * Sequencer event that calls the HUD controller's ShowGoRight when fired, and does nothing if no
 * HUD controller instance exists.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Show Go Right")]
[USequencerEvent("GUI/Show Go Right")]
public class ShowGoRightSequenceEvent : USEventBase
{

    public override void FireEvent()
    {
        if( HUDController.Instance != null )
            HUDController.Instance.ShowGoRight();
    }

    public override void ProcessEvent( float deltaTime ) { }
    public override void StopEvent() { }
}
