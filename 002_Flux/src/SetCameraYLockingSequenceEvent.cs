/*
 * Sequencer event that, when fired, hands its Y-follow flag and its Y bounds to the camera system
 * in one SetCameraYFollow call, and skips this if no camera system instance exists.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Camera Y Locking")]
[USequencerEvent("Camera/Set Camera Y Locking")]
public class SetCameraYLockingSequenceEvent : USEventBase
{
    public float minY;
    public float maxY;
    public bool followY = true;
    public override void FireEvent()
    {
        if (CameraSystem.Instance != null)
        {
            CameraSystem.Instance.SetCameraYFollow( followY, minY, maxY);

        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
