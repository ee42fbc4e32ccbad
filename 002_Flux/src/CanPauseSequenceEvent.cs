/*
 * When fired, copies the inspector's canPause value into the shared GlobalVariables.canPause flag.
 * Processing and stopping do nothing.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("GUI/Can Pause")]
[USequencerFriendlyName("Can Pause")]
public class CanPauseSequenceEvent : USEventBase 
{
    public bool canPause = true;
    
    public override void FireEvent()
    {
        GlobalVariables.canPause = canPause;
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
