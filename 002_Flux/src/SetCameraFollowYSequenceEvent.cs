/*
 * In play mode, passes the Y-follow flag and the minY and maxY limits straight to the camera
 * system, skipping when no instance exists.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Camera/Set Camera Y Limits")]
[USequencerFriendlyName("Set Camera Y Limits")]
public class SetCameraFollowYSequenceEvent : USEventBase {
    public bool followY = true;
    public float minY;
    public float maxY;

    public override void FireEvent() {
        if (Application.isPlaying && CameraSystem.Instance != null) {
            CameraSystem.Instance.SetCameraYFollow(followY, minY, maxY);
        }
    }
    
    public override void ProcessEvent(float deltaTime) {
    }
    
    public override void StopEvent() {
    }
}
