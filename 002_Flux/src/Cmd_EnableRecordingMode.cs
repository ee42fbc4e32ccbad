using LunarPlugin;

[CCommand("enable_recording_mode", Description = "Sets the camera to direct control which can be moved around independent of players.")]
public class Cmd_EnableRecordingMode : CPlayModeCommand
{
	public void Execute()
    {
        if (CameraSystem.Instance != null)
        {
            // The early return also skips disabling the players, so a second call changes nothing.
            if (CameraSystem.Instance.DirectControl)
			{
				PrintError("Camera system already has direct control.");
				return;
			}

            // Disables the camera follows
			for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; ++i)
			{
				CameraSystem.Instance.CameraFollows[i].enabled = false;
			}
            
			// Record the camera settings so that we can disable recording mode and restored it back to normal
            ObjectCommandData.cameraStartPos = CameraSystem.Instance.transform.position;
            // These saved values are what disable_recording_mode restores. Enabling twice would
            // overwrite them, which is what the check above prevents.
            ObjectCommandData.cameraStartZoom = CameraSystem.Instance.zoom;
                        
			// Sets direct control
            CameraSystem.Instance.DirectControl = true;
            
			// Print out confirmation message
            Print("Recording mode enabled");
        }

        // The players are disabled even when there is no camera system.
        if (LevelController.Instance != null)
        {
			// Disable player control
            for (int i = 0; i < LevelController.Instance.players.Length; ++i)
            {
                if (LevelController.Instance.players[i] != null)
                {
                    LevelController.Instance.players[i].enabled = false;
                    LevelController.Instance.players[i].characterInput.enabled = false;
                }
            }
		}
	}
}
