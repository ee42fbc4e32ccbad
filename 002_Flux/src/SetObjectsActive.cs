/*
 * When triggered, activates or deactivates each listed GameObject according to activate, skipping
 * null entries.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Set Objects Active")]
public class SetObjectsActive : TriggerHandler {
	public GameObject[] objects;
	public bool activate = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		for (int i = 0; i < objects.Length; i++) {
			if(objects[i] != null) {
				objects[i].SetActive(activate);
			}
		}
	}
}
