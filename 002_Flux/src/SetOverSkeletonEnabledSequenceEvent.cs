/*
 * Sequencer event that enables or disables the overlap Spine renderer on a hero target. With
 * checkIfHasAnimation set, it first looks up animToCheck in the overlap skeleton's data and leaves
 * the renderer untouched when no such animation exists. A target without a HeroBrain, including no
 * target at all, logs an error instead.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Over Skeleton Enabled")]
[USequencerEvent("Animation/Set Over Skeleton Enabled")]
public class SetOverSkeletonEnabledSequenceEvent : PlayerTargetSequenceEvent
{
    public bool checkIfHasAnimation = false;
    public bool active = true;
    public string animToCheck = string.Empty;
    
    public override void FireEvent()
    {
        GameObject target = GetTarget();

        HeroBrain hero = (target == null) ? null : target.GetComponent<HeroBrain>();
        if (hero != null) {
            // The animation check is skipped when there is no overlap skeleton renderer.
            if (hero.OverlapSkeletonRenderer != null && checkIfHasAnimation) {
                Spine.Animation overlapAnim = hero.OverlapSkeletonRenderer.skeleton.Data.FindAnimation(animToCheck);
                if (overlapAnim == null) {
                    return;
                }
            }

            if (hero.overlapSpineRenderer != null)
                hero.overlapSpineRenderer.enabled = active;
        } else {
            Debug.LogError("Target for SetOverSkeletonEnabledSequenceEvent does not contain a HeroBrain component", target);
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
