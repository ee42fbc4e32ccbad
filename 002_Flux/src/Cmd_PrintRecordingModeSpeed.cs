/*
 * Console command that prints the camera's directControlMoveSpeed. It prints nothing when no
 * CameraSystem exists.
 */
using LunarPlugin;

[CCommand("print_recording_mode_camera_speed", Description = "Prints out the current camera recording mode move speed.")]
public class Cmd_PrintRecordingModeSpeed : CPlayModeCommand
{
	public void Execute()
	{
		if( CameraSystem.Instance != null )
		{
			Print(string.Empty + CameraSystem.Instance.directControlMoveSpeed);
		}
	}
}
