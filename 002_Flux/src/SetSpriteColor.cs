/*
 * When triggered, tints the triggering object and each secondary target, covering both a Spine
 * skeleton and a tk2d sprite.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Sprites/Set Sprite Color")]
public class SetSpriteColor : TriggerHandler {
	public GameObject[] secondaryTargets;

	public Color color = Color.white;

	public override void HandleTrigger(GameObject other, object[] args) {
		SetColor(other);

		for(int i = 0; i < secondaryTargets.Length; ++i) {
			SetColor(secondaryTargets[i]);
		}
	}

	void SetColor(GameObject go) {
		// Only the first matching component in each hierarchy is tinted, and one object can
		// receive both tints.
		SkeletonAnimation skeleton = go.GetComponentInChildren<SkeletonAnimation>();
		if(skeleton != null) {
			skeleton.skeleton.A = color.a;
			skeleton.skeleton.R = color.r;
			skeleton.skeleton.G = color.g;
			skeleton.skeleton.B = color.b;
		}

		tk2dSprite sprite = go.GetComponentInChildren<tk2dSprite>();
		if(sprite != null) {
			sprite.color = color;
		}
	}
}
