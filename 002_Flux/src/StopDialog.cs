/*
 * When triggered, stops the scene's dialog system, but only if one already exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Dialog/Stop Dialog")]
public class StopDialog : TriggerHandler {
	public override void HandleTrigger(GameObject other, object[] args) {
		if(SceneManagerResource<DialogSystem>.Exists)
			SceneManagerResource<DialogSystem>.Instance.StopDialog();
	}
}
