/*
 * Locks the camera to a horizontal range centred on the oblique camera's current x and sized from
 * its orthographic size. It can also restart each follow's tightness animation over a duration of
 * 1.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Camera/Set Camera Locked Range")]
[USequencerFriendlyName("Set Camera Locked Range")]
public class SetCameraLockedRangeSequenceEvent : USEventBase {
    public bool locked = true;
    public float rangeFactor = 1;
    public bool forceAnimate;
    
    public override void FireEvent() {
        if (CameraSystem.Instance != null) {
            float orthoSize = CameraSystem.Instance.obliqueCamera.CameraSettings.orthographicSize;
            float rangeOffset = orthoSize * Mathf.Max(1, rangeFactor);
            float position = CameraSystem.Instance.obliqueCamera.transform.position.x;
            // With orthoSize 5, rangeFactor 2 and x 100, rangeOffset is 10 and the limits are 95
            // and 105. A rangeFactor at or below 1 gives equal limits, pinning the camera at its
            // current x.
            CameraSystem.Instance.SetCameraLocking(locked, position - rangeOffset + orthoSize, position + rangeOffset - orthoSize);
            if (forceAnimate) {
                for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++) {
                    CameraSystem.Instance.CameraFollows[i].ClearTightnessAnimation();
                    CameraSystem.Instance.CameraFollows[i].AnimateTightness(1);
                }
            }
        }
    }
    
    public override void ProcessEvent(float deltaTime) {
    }
    
    public override void StopEvent() {
    }
}
