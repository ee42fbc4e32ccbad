/*
 * Enables the first AnimationController on the target or its children and forces it into its
 * looped animation.
 */
using WellFired;
using UnityEngine;

[USequencerEvent("Animation/Play Default Looped Animation"), USequencerFriendlyName("Play Default Looped Animation")]
public class PlayDefaultLoopedAnimationSequenceEvent : PlayerTargetSequenceEvent
{
	public override void FireEvent()
	{
		GameObject target = GetTarget();
		if (target != null)
		{
			AnimationController anim = target.GetComponentInChildren<AnimationController>();
			anim.enabled = true;
			anim.ForceLooped();
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
}
