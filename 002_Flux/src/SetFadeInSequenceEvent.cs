/*
 * Sequencer event that enables or disables the first SpineColorFade found on the target or its
 * children. A missing target or fader means nothing changes.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Fade In")]
[USequencerEvent("Gameplay/Set Fade In")]
public class SetFadeInSequenceEvent : PlayerTargetSequenceEvent
{
    public bool fadeEnabled = true;
    
    public override void FireEvent()
    {
        GameObject target = GetTarget();
        
        SpineColorFade fader = (target == null) ? null : target.GetComponentInChildren<SpineColorFade>();
        if (fader != null)
            fader.enabled = fadeEnabled;
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
