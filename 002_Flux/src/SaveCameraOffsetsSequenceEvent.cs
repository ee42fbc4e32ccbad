/*
 * When fired during play, this sequencer event copies the current world X and/or Y positions of
 * the environment, foreground and oblique cameras into float values on the game session, each
 * under its own fixed key. The saveX and saveY flags choose which axes are written. Advancing and
 * stopping the event do nothing, so the stored values stay until they are written again.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Save Camera Offsets")]
[USequencerEvent("Camera/Save Camera Offsets")]
public class SaveCameraOffsetsSequenceEvent : USEventBase 
{
    public bool saveX = true;
    public bool saveY = true;

    public override void FireEvent()
    {
        // Outside play mode, or with no camera system or game session, nothing is written and any
        // earlier saved values are kept.
        if (Application.isPlaying && CameraSystem.Instance != null && GlobalVariables.gameSession != null)
        {
            if (saveX)
            {
                GlobalVariables.gameSession.SetFloat("__INTERNAL_CAMERA_OFFSET_BACKGROUND_X", CameraSystem.Instance.environmentCamera.transform.position.x);
                GlobalVariables.gameSession.SetFloat("__INTERNAL_CAMERA_OFFSET_FOREGROUND_X", CameraSystem.Instance.foregroundCamera.transform.position.x);
                GlobalVariables.gameSession.SetFloat("__INTERNAL_CAMERA_OFFSET_OBLIQUE_X", CameraSystem.Instance.obliqueCamera.transform.position.x);
            }

            if (saveY)
            {
                GlobalVariables.gameSession.SetFloat("__INTERNAL_CAMERA_OFFSET_BACKGROUND_Y", CameraSystem.Instance.environmentCamera.transform.position.y);
                GlobalVariables.gameSession.SetFloat("__INTERNAL_CAMERA_OFFSET_FOREGROUND_Y", CameraSystem.Instance.foregroundCamera.transform.position.y);
                GlobalVariables.gameSession.SetFloat("__INTERNAL_CAMERA_OFFSET_OBLIQUE_Y", CameraSystem.Instance.obliqueCamera.transform.position.y);
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
