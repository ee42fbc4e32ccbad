/*
 * When triggered, writes the zoom value to the camera system, if one exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Camera/Set Camera Zoom")]
public class SetCameraZoom : TriggerHandler {
	public float zoom = 1.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(CameraSystem.Instance != null) {
			CameraSystem.Instance.zoom = zoom;
		}
	}
}
