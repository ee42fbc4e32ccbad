/*
 * Sequencer event that passes its color to the camera system's SetGlobalAmbient when fired, and
 * does nothing if no camera system instance exists.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Global Ambient Light")]
[USequencerEvent("Graphics/Set Global Ambient Light")]
public class SetGlobalAmbientLightSequenceEvent : USEventBase
{
    public Color color;

    public override void FireEvent()
    {
        if( CameraSystem.Instance != null )
            CameraSystem.Instance.SetGlobalAmbient(color);
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
