using UnityEngine;

/// <summary>
/// Sets how often the camera double checks that it's locked by boundaries.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Camera/Set Camera Update Locking Every Frame")]
public class SetCameraUpdateLockingEveryFrame : TriggerHandler {
	public bool updateMinX;
	public bool updateMaxX;

	/// <summary>
	/// Each flag decides whether that bound is enforced again every frame, not only when it is set.
	/// </summary>
	public override void HandleTrigger(GameObject other, object[] args) {
		if(CameraSystem.Instance != null) {
			CameraSystem.Instance.updateMaxXEveryFrame = updateMaxX;
			CameraSystem.Instance.updateMinXEveryFrame = updateMinX;
		}
	}
}
