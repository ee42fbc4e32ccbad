/*
 * Sequencer event that starts a position shake on the target through ShakeEffect.Shake, passing
 * its offset vector, speed, time and delay. It does this only in play mode.
 */
using System;
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Shake")]
[USequencerEvent("Object/Shake")]
public class ShakeSequenceEvent : PlayerTargetSequenceEvent
{
    public float delay;
    public Vector3 vec = Vector3.zero;
    public float speed = 10;
    public float time = 1;
    
    /// <summary>
    /// Keeps the event's Duration equal to time whenever Update runs.
    /// </summary>
    public void Update() {
        Duration = time;
    }

    public override void FireEvent()
    {
        if (Application.isPlaying) {
            GameObject target = GetTarget();

            if (target != null) {
                ShakeEffect.Shake(target, vec, speed, time, delay, ShakeEffect.ShakeTarget.Position);
            }
        }
    }

    public override void ProcessEvent(float deltaTime) { }
    public override void StopEvent() { }
}
