/*
 * When triggered, shows a timed speech bubble on target; a hero and an enemy component are each
 * checked, so a target with both gets both.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Show Speech Prompt")]
public class ShowSpeechPrompt : TriggerHandler {
	public GameObject target;
	public float duration = 1.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		HeroBrain hero = target.GetComponent<HeroBrain>();
		if(hero != null) {
			hero.ShowAndDestroySpeechBubble(duration);
		}

		EnemyBrain enemy = target.GetComponent<EnemyBrain>();
		if(enemy != null) {
			enemy.StartCoroutine(enemy.ShowAndDestroySpeechBubble(duration));
		}
	}
}
