/*
 * When triggered, writes the three inspector colors straight into the camera system's background,
 * battlefield and foreground ambient fields; nothing happens without a camera system instance.
 */
using UnityEngine;

/// <summary>
/// Sets the background, battlefield and foreground ambient colors.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Camera/Set Ambient Light")]
public class SetAmbientLightHandler : TriggerHandler {
	public Color backgroundColor;
	public Color battlefieldColor;
	public Color foregroundColor;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(CameraSystem.Instance != null) {
			CameraSystem.Instance.backgroundAmbient = backgroundColor;
			CameraSystem.Instance.battlefieldAmbient = battlefieldColor;
			CameraSystem.Instance.foregroundAmbient = foregroundColor;
		}
	}
}
