/*
 * When triggered, locks the camera's horizontal range around the oblique camera's current x,
 * widened by rangeFactor; the editor gizmo draws that range around this object.
 */
using UnityEngine;

/// <summary>
/// Sets the camera to a locked range centered over the current location.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Camera/Set Camera Locked Range")]
public class SetCameraLockedRange : TriggerHandler {
	public tk2dCamera obliqueCamera;
	public bool locked = true;
	public float rangeFactor = 1.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		float maxSize = CameraSystem.Instance.obliqueCamera.CameraSettings.orthographicSize;
		// Factors below 1 count as 1.
		float size = maxSize * Mathf.Max(1.0f, rangeFactor);
		float xPos = CameraSystem.Instance.obliqueCamera.transform.position.x;
		// Each bound gives back one orthographic size: size 5, factor 3 and x 100 give size 15 and
		// limits 90 to 110; factor 1 gives 100 to 100.
		CameraSystem.Instance.SetCameraLocking(locked, xPos - size + maxSize, xPos + size - maxSize);
	}

	void OnDrawGizmosSelected() {
		// The gizmo looks up the scene's CameraSystem when the field is unset.
		if(obliqueCamera == null) {
			CameraSystem cameraSystem = (CameraSystem)FindObjectOfType(typeof(CameraSystem));
			if(cameraSystem != null) {
				obliqueCamera = cameraSystem.obliqueCamera;
			}
		}

		if(obliqueCamera != null) {
			Gizmos.color = Color.white;
			Gizmos.DrawWireCube(transform.position, new Vector3(obliqueCamera.CameraSettings.orthographicSize * rangeFactor * 2.0f, 10.0f, 10.0f));
		}
	}
}
