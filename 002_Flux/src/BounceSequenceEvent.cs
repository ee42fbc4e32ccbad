/*
 * Sequencer event that, only in play mode, uses ShakeEffect to bounce the player target by vec
 * over time seconds after delay seconds; Update keeps the event's Duration equal to time.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Bounce")]
[USequencerEvent("Object/Bounce")]
public class BounceSequenceEvent : PlayerTargetSequenceEvent
{
    public float delay = 0;
    
    public Vector3 vec = Vector3.zero;
    
    public float time = 1;
    
    public void Update()
    {
        Duration = time;
    }
    
    public override void FireEvent()
    {
        if(Application.isPlaying){
            GameObject target = GetTarget();
            if(target != null)
            {
                ShakeEffect.Bounce(target, vec, time, delay);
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
