/*
 * Sequencer event that switches the target's hero brain, hero animation and character controller
 * activity on or off together. When enabling, it first activates an inactive object; when
 * disabling, it leaves the object active.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Hero Enabled")]
[USequencerEvent("Gameplay/Set Hero Enabled")]
public class SetHeroEnabledSequenceEvent : PlayerTargetSequenceEvent
{
    public bool active = true;

    public override void FireEvent()
    {
        GameObject target = GetTarget();
        HeroBrain hero = (target == null) ? null : target.GetComponent<HeroBrain>();

        if( hero != null )
        {
            if( active && !hero.gameObject.activeSelf )
                hero.gameObject.SetActive( true );

            hero.enabled = active;
            hero.heroAnimation.enabled = active;
            hero.characterController.controllerActive = active;
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
