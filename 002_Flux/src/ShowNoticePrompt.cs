/*
 * When triggered, asks the prompt manager for a notice prompt hovering over target's head for
 * duration, with no extra offset.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Show Notice Prompt")]
public class ShowNoticePrompt : TriggerHandler {
	public GameObject target;
	public float duration = 1.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		SingletonResource<PromptManager>.Instance.CreateHeadHoverPrompt(target, StaticPromptType.Notice, Vector3.zero, duration);
	}
}
