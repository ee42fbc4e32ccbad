/*
 * Console command that stores the given value in CameraSystem's directControlMoveSpeed and prints
 * a confirmation. Without a CameraSystem it does nothing and prints nothing.
 */
using LunarPlugin;

[CCommand("set_recording_mode_camera_speed", Description = "Changes the speed of movement and zooming when the camera is in recording mode. 1 is normal speed.")]
public class Cmd_SetRecordingModeSpeed : CPlayModeCommand
{
	public void Execute(float speed)
	{
		if( CameraSystem.Instance != null )
		{
            CameraSystem.Instance.directControlMoveSpeed = speed;
            Print("Camera speed updated");
		}
	}
}
