using UnityEngine;

/// <summary>
/// Sets the ambient for the fullscreen ambient lighpass.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Graphics/Set Ambient Light")]
public class SetAmbientLight : TriggerHandler {
	public Color color;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(CameraSystem.Instance != null) {
			CameraSystem.Instance.SetGlobalAmbient(color);
		}
	}
}
