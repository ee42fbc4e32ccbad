/*
 * When triggered during play, shakes or bounces both the camera system's shake target and the
 * HUD's shake target in one random direction.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Shake Camera")]
public class ShakeCamera : TriggerHandler {
	public bool isBounce;
	public float delay;
	public float strength = 1.0f;
	public float shakeSpeed = 10.0f;
	public float time = 1.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(Application.isPlaying && CameraSystem.Instance != null) {
			// Right is rotated 0 to 180 degrees about z and then scaled by strength, so the
			// direction never points below the horizontal.
			Vector3 vec = (Quaternion.Euler(0.0f, 0.0f, Random.Range(0.0f, 180.0f)) * Vector3.right) * strength;

			if(isBounce) {
				ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, vec, time, delay, ShakeEffect.ShakeTarget.Position);
				// The HUD receives ten times the camera's offset.
				ShakeEffect.Bounce(HUDController.Instance.shakeTarget, vec * 10.0f, time, delay, ShakeEffect.ShakeTarget.Position);
			} else {
				ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, vec, shakeSpeed, time, delay, ShakeEffect.ShakeTarget.Position);
				ShakeEffect.Shake(HUDController.Instance.shakeTarget, vec * 10.0f, shakeSpeed, time, delay, ShakeEffect.ShakeTarget.Position);
			}
		}
	}
}
