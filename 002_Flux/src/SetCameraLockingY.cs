/*
 * When triggered, passes followY and the minY and maxY limits to the camera system's vertical
 * follow setting, skipping when no camera system exists.
 */
using UnityEngine;

/// <summary>
/// Sets the camera's vertical locking.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Camera/Set Camera Locking Y")]
public class SetCameraLockingY : TriggerHandler {
	public float minY;
	public float maxY;
	public bool followY = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(CameraSystem.Instance != null) {
			CameraSystem.Instance.SetCameraYFollow(followY, minY, maxY);
		}
	}
}
