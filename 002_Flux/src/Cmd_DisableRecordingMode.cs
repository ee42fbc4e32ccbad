/*
 * Console command that undoes recording mode. It re-enables each camera follow, restores the
 * position and zoom that enable_recording_mode saved in ObjectCommandData, and clears
 * DirectControl. It then turns each non-null player and its input back on.
 */
using LunarPlugin;

[CCommand("disable_recording_mode", Description = "Resets the camera to follow the players again.")]
public class Cmd_DisableRecordingMode : CPlayModeCommand
{
	public void Execute()
    {
        if (CameraSystem.Instance != null)
        {
			// DirectControl is the recording-mode marker. Returning here also skips the player
			// loop below, so players are re-enabled only when a CameraSystem is absent or
			// recording mode was on.
			if (!CameraSystem.Instance.DirectControl)
			{
				PrintError("Recording mode is already off");
				return;
			}

			for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; ++i)
			{
				CameraSystem.Instance.CameraFollows[i].enabled = true;
			}

            CameraSystem.Instance.transform.position = ObjectCommandData.cameraStartPos;
            CameraSystem.Instance.zoom = ObjectCommandData.cameraStartZoom;
            CameraSystem.Instance.DirectControl = false;

            Print("Recording mode disabled");
        }

        // Runs even without a CameraSystem, so players are re-enabled whenever a LevelController
        // exists.
        if (LevelController.Instance != null)
        {
            for (int i = 0; i < LevelController.Instance.players.Length; ++i)
            {
                if (LevelController.Instance.players[i] != null)
                {
                    LevelController.Instance.players[i].characterInput.enabled = true;
                    LevelController.Instance.players[i].enabled = true;
                }
            }
		}
	}
}
