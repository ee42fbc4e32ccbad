/*
 * Records the target's Spine skeleton color when fired, then tints it step by step from that color
 * toward targetTintColor.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Tween Spine Color Controller Tint")]
[USequencerEvent("Graphics/Tween Spine Color Controller Tint")]
public class TweenSpineColorControllerTintSequenceEvent : PlayerTargetSequenceEvent {
	
	private SpineColorController colorController;

	public Color targetTintColor = Color.white;
	private Color origColor = Color.white;

	public override void FireEvent() {
		GameObject go = GetTarget();
		// A null target leaves the controller null, so ProcessEvent does nothing.
		colorController = go == null ? null : go.GetComponentInChildren<SpineColorController>();
		if (colorController != null) {
			origColor = new Color(colorController.spineAnimation.skeleton.R, colorController.spineAnimation.skeleton.G, colorController.spineAnimation.skeleton.B, colorController.spineAnimation.skeleton.A);
		}
	}

	public override void ProcessEvent(float deltaTime) {		
		if (colorController != null) {
			// Color.Lerp clamps the fraction, so with Duration 2 a deltaTime of 1 gives the
			// midpoint and values past 2 hold targetTintColor.
			colorController.Tint(Color.Lerp(origColor, targetTintColor, deltaTime / this.Duration));
		}
	}
	
	public override void StopEvent() {}
	public override void UndoEvent() {}
}
