/*
 * When triggered, asks the camera system, if present, to blend to the assigned LUT texture over
 * blendTime.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Amplify/Set LUT")]
public class SetAmplifyLUT : TriggerHandler {
	public Texture2D lut;
	public float blendTime = 0.5f;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(CameraSystem.Instance != null) {
			CameraSystem.Instance.BlendLUT(lut, blendTime);
		}
	}
}
