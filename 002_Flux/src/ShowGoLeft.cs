/*
 * When triggered, asks the HUD controller to show its go-left indicator.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Show Go Left")]
public class ShowGoLeft : TriggerHandler {
	public override void HandleTrigger(GameObject other, object[] args) {
		HUDController.Instance.ShowGoLeft();
	}
}
