/*
 * Sequencer event that passes tintColor to Tint on the first SpineColorController found on the
 * target or its children. Without a target or controller, nothing happens.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Spine Color Controller Tint")]
[USequencerEvent("Graphics/Set Spine Color Controller Tint")]
public class SetSpineColorControllerTintSequenceEvent : PlayerTargetSequenceEvent
{
    public Color tintColor = Color.white;
    
    public override void FireEvent()
    {
        GameObject target = GetTarget();
        
        SpineColorController controller = (target == null) ? null : target.GetComponentInChildren<SpineColorController>();
        if (controller != null)
            controller.Tint(tintColor);
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
