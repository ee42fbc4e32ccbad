/*
 * When triggered, asks the HUD controller to show its go-right indicator.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Show Go Right")]
public class ShowGoRight : TriggerHandler {
	public override void HandleTrigger(GameObject other, object[] args) {
		HUDController.Instance.ShowGoRight();
	}
}
