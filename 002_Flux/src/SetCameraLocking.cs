/*
 * When triggered, sets the camera system's horizontal locking to minX and maxX and, with
 * forceAnimate, restarts every camera follower's tightness animation; the gizmo draws the span at
 * this object's height.
 */
using UnityEngine;

/// <summary>
/// Sets the camera's locking.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Camera/Set Camera Locking")]
public class SetCameraLocking : TriggerHandler {
	public bool forceAnimate;

	public float minX;
	public float maxX;
	public bool locked = true;
	public float tightnessAnimationDuration = 1.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		CameraSystem.Instance.SetCameraLocking(locked, minX, maxX);

		if (forceAnimate) {
			for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++) {
				// Each follower's current tightness animation is cleared before a new one of
				// tightnessAnimationDuration starts.
				CameraSystem.Instance.CameraFollows[i].ClearTightnessAnimation();
				CameraSystem.Instance.CameraFollows[i].AnimateTightness(tightnessAnimationDuration);
			}
		}
	}

	void OnDrawGizmosSelected() {
		Gizmos.color = Color.white;
		Gizmos.DrawLine(new Vector3(minX, this.transform.position.y, this.transform.position.z), new Vector3(maxX, this.transform.position.y, this.transform.position.z));
	}
}
