/*
 * When fired, calls Debug.Break to pause the Unity editor. This only happens in play mode inside
 * the editor, so builds and edit-mode runs are unaffected.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Debug/Break")]
[USequencerFriendlyName("Debug Break")]
public class DebugBreakSequenceEvent : USEventBase 
{
    public override void FireEvent()
    {
        if (Application.isPlaying && Application.isEditor)
        {
            Debug.Break();
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
        
    }

    public override void StopEvent()
    {
        
    }
}
