/*
 * Sequencer event that, when fired and a HUDController exists, tells it to show or hide the black
 * bars, with or without animation; the other hooks are empty.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Black Bars")]
[USequencerEvent("Camera/Black Bars")]
public class BlackBarsSequenceEvent : USEventBase
{
    public bool active = false;
    
    public bool animate = true;

    public override void FireEvent()
    {
        if(HUDController.Instance != null)
        {
            HUDController.Instance.SetBlackBars(active, animate);
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {        
    }
}
