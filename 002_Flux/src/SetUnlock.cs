/*
 * When triggered, sets the unlock preference named by key to true.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Unlocks/Set Unlock")]
public class SetUnlock : TriggerHandler {
	public string key = string.Empty;

	public override void HandleTrigger(GameObject other, object[] args) {
		UnlockManager.Instance.SetUnlockPref(key, true);
	}
}
