/*
 * When triggered, enables or disables each listed behaviour according to activate, skipping null
 * entries; their GameObjects are left as they are.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Set Components Active")]
public class SetComponentsActive : TriggerHandler {
	public MonoBehaviour[] components;
	public bool activate = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		for (int i = 0; i < components.Length; i++) {
			if(components[i] != null) {
				components[i].enabled = activate;
			}
		}
	}
}
