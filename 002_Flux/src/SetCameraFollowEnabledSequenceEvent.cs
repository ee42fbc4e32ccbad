/*
 * Enables or disables every camera follow on the camera system. For each follow it can also zero
 * the x of its local position and restart its tightness animation.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Camera/Set Camera Follow Enabled")]
[USequencerFriendlyName("Set Camera Follow Enabled")]
public class SetCameraFollowEnabledSequenceEvent : USEventBase {
    public bool follow = true;
    /// <summary>
    /// Read only when forceAnimate is set.
    /// </summary>
    public float animationDuration = 1;
    public bool forceAnimate;
    public bool resetCameraOffsets;

    public override void FireEvent() {
        if (CameraSystem.Instance != null) {
            for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++ ) {
                CameraSystem.Instance.CameraFollows[i].enabled = follow;
                if (resetCameraOffsets) {
                    Vector3 cameraOffset = CameraSystem.Instance.CameraFollows[i].transform.localPosition;
                    // Only x is zeroed; the y and z of the local offset are kept.
                    cameraOffset.x = 0;
                    CameraSystem.Instance.CameraFollows[i].transform.localPosition = cameraOffset;
                }
                if (forceAnimate) {
                    // Clearing first drops any tightness animation already running, so the new one
                    // of animationDuration starts fresh.
                    CameraSystem.Instance.CameraFollows[i].ClearTightnessAnimation();
                    CameraSystem.Instance.CameraFollows[i].AnimateTightness(animationDuration);
                }
            }
        }
    }
    
    public override void ProcessEvent(float deltaTime) {
    }
    
    public override void StopEvent() {
    }
}
