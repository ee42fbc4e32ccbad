/*
 * When triggered, passes the assigned lut texture to the camera system's SetLUT, and skips the
 * call when no camera system exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Camera/Change Lut Handler")]
public class ChangeLutHandler : TriggerHandler
{
	public Texture2D lut;

	public override void HandleTrigger(GameObject other, object[] args)
	{
		if (CameraSystem.Instance != null)
		{
			CameraSystem.Instance.SetLUT(lut);
		}
	}
}
