/*
 * When triggered, sets the GameObject of each listed sound group active or inactive; entries must
 * not be null.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Camera/Set Restrict To Camera")]
public class SetSoundGroupEnabled : TriggerHandler {
	public SoundGroup[] groups;
	public bool enabled = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		for (int i = 0; i < groups.Length; ++i) {
			groups[i].gameObject.SetActive(enabled);
		}
	}
}
