/*
 * Forces rage on the resolved target's HeroBrain when fired, passing the free rage and animation
 * options through. A target without a HeroBrain logs an error pointing at that object; no target
 * does nothing.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Force Rage")]
[USequencerEvent("Gameplay/Force Rage")]
public class ForceRageSequenceEvent : PlayerTargetSequenceEvent
{
    public bool freeRage;
    public bool playAnimation = true;

    public override void FireEvent()
    {
        var go = GetTarget();
        if (go != null)
        {
            var hero = go.GetComponent<HeroBrain>();
            if (hero != null)
            {
                hero.ForceRage(freeRage, playAnimation);
            }
            else
            {
                Debug.LogError("Cannot force rage on non-hero target", go);
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
