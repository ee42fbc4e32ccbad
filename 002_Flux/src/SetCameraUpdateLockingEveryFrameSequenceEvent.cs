/*
 * Sequencer event that, when fired, copies its two flags onto the camera system's
 * updateMinXEveryFrame and updateMaxXEveryFrame fields, and does nothing when no camera system
 * instance exists.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Camera Update Locking Every Frame")]
[USequencerEvent("Camera/Set Camera Update Locking Every Frame")]
public class SetCameraUpdateLockingEveryFrameSequenceEvent : USEventBase {
    public bool updateMinX;
    public bool updateMaxX;
    public override void FireEvent()
    {
        if (CameraSystem.Instance != null) {
            CameraSystem.Instance.updateMaxXEveryFrame = updateMaxX;
            CameraSystem.Instance.updateMinXEveryFrame = updateMinX;
        }
    }

    public override void ProcessEvent(float deltaTime) { }
    public override void StopEvent() { }
}
