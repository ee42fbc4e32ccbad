/*
 * Moves the environment, foreground and oblique cameras to positions stored as floats in the game
 * session, only while playing and when the camera system and session exist. loadX and loadY choose
 * which axes are read. Each read defaults to the camera's current coordinate, so a missing key
 * leaves that axis where it is. The Z coordinate is never changed.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Restore Camera Offsets")]
[USequencerEvent("Camera/Restore Camera Offsets")]
public class RestoreCameraOffsetsSequenceEvent : USEventBase {
    public bool loadX = true;
    public bool loadY = true;

    public override void FireEvent() {
        if (Application.isPlaying && CameraSystem.Instance != null &&
            GlobalVariables.gameSession != null) {
            // Positions are copied into Vector3 locals, edited per axis and written back together;
            // editing a copied Vector3 does not move a camera until the assignments below.
            Vector3 envPos = CameraSystem.Instance.environmentCamera.transform.position;
            Vector3 fgPos = CameraSystem.Instance.foregroundCamera.transform.position;
            Vector3 oblPos = CameraSystem.Instance.obliqueCamera.transform.position;
            if (loadX) {
                // Each camera and axis has its own key, so one stored value changes only that
                // camera's coordinate.
                envPos.x = GlobalVariables.gameSession.GetFloat("__INTERNAL_CAMERA_OFFSET_BACKGROUND_X", CameraSystem.Instance.environmentCamera.transform.position.x);
                fgPos.x = GlobalVariables.gameSession.GetFloat("__INTERNAL_CAMERA_OFFSET_FOREGROUND_X", CameraSystem.Instance.foregroundCamera.transform.position.x);
                oblPos.x = GlobalVariables.gameSession.GetFloat("__INTERNAL_CAMERA_OFFSET_OBLIQUE_X", CameraSystem.Instance.obliqueCamera.transform.position.x);
            }
            if (loadY) {
                envPos.y = GlobalVariables.gameSession.GetFloat("__INTERNAL_CAMERA_OFFSET_BACKGROUND_Y", CameraSystem.Instance.environmentCamera.transform.position.y);
                fgPos.y = GlobalVariables.gameSession.GetFloat("__INTERNAL_CAMERA_OFFSET_FOREGROUND_Y", CameraSystem.Instance.foregroundCamera.transform.position.y);
                oblPos.y = GlobalVariables.gameSession.GetFloat("__INTERNAL_CAMERA_OFFSET_OBLIQUE_Y", CameraSystem.Instance.obliqueCamera.transform.position.y);
            }
            // All three cameras are written even if both flags are false, which rewrites their
            // current positions unchanged.
            CameraSystem.Instance.environmentCamera.transform.position = envPos;
            CameraSystem.Instance.foregroundCamera.transform.position = fgPos;
            CameraSystem.Instance.obliqueCamera.transform.position = oblPos;
        }
    }

    public override void ProcessEvent(float deltaTime) {

    }

    public override void StopEvent() {

    }
}
