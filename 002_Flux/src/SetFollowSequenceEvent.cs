/*
 * Sequencer event that attaches the target to followTarget or detaches it. The target may carry
 * several FollowWithOffset components, one per followed transform, so the event first finds the
 * one already pointing at followTarget. Enabling reuses that component or adds a new one, and
 * disabling destroys only that one.
 */
using System;
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Follow")]
[USequencerEvent("Gameplay/Set Follow Target")]
public class SetFollowSequenceEvent : PlayerTargetSequenceEvent
{
    public Transform followTarget;
    public bool followEnabled = true;

    public override void FireEvent()
    {
        GameObject target = GetTarget();
        if (target != null && followTarget != null)
        {
            FollowWithOffset[] follows = target.GetComponents<FollowWithOffset>();
            FollowWithOffset follow = null;
            for (int i = 0; i < follows.Length; i++) {
                if (follows[i].target == followTarget) {
                    follow = follows[i];
                    break;
                }
            }
        
            if (followEnabled)
            {
                if (follow == null)
                    follow = target.AddComponent<FollowWithOffset>();

                follow.enabled = true;
                follow.target = followTarget;

                // Every enable resets rotation following and both offsets, so a reused component
                // loses its earlier settings.
                follow.followRotation = false;
                follow.localOffset = follow.globalOffset = Vector3.zero;
            }
            else if (!followEnabled && follow != null) {

                UnityEngine.Object.Destroy(follow);
            }
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
