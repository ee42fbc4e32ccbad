/*
 * When triggered, sets whether the scene's dialog system can be skipped.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Dialog/Set Dialog Can Skip")]
public class SetDialogCanSkip : TriggerHandler {
	public bool canSkip = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		// Exists is checked first, so the flag is only set on a dialog system that is already
		// present.
		if(SceneManagerResource<DialogSystem>.Exists && SceneManagerResource<DialogSystem>.Instance != null) {
			SceneManagerResource<DialogSystem>.Instance.canSkip = canSkip;
		}
	}
}
