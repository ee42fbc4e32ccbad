/*
 * Passes fixed minX and maxX limits and a lock flag to the camera system and can restart each
 * follow's tightness animation. When the object is selected in the editor, it draws the range as a
 * gizmo.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Camera/Set Camera Locking")]
[USequencerFriendlyName("Set Camera Locking")]
public class SetCameraLockingSequenceEvent : USEventBase {
    public bool locked = true;
    public float animationDuration = 1f;
    public float minX;
    public float maxX;
    public bool forceAnimate;

    public override void FireEvent() {
        if (CameraSystem.Instance != null) {
            CameraSystem.Instance.SetCameraLocking(locked, minX, maxX);
            if (forceAnimate) {
                for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++) {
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

    void OnDrawGizmosSelected() {
        Vector3 p = transform.position;
        // For minX 2 and maxX 10, the sphere sits at x 6 with lines out to 2 and 10. Abs keeps
        // this right when the limits are swapped, and y and z come from this object's position.
        float cx = (minX + maxX) * 0.5f;
        float range = Mathf.Abs(maxX - minX);
        p.x = cx;
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(p, 0.5f);
        Gizmos.DrawLine(p, p + Vector3.right * range * 0.5f);
        Gizmos.DrawLine(p, p - Vector3.right * range * 0.5f);
    }
}
