/*
 * Sequencer event that enables or disables the RaycastCharacterController on the target, and skips
 * targets that have none.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Hero Controller Enabled")]
[USequencerEvent("Gameplay/Set Hero Controller Enabled")]
public class SetHeroControllerEnabledSequenceEvent : PlayerTargetSequenceEvent
{
    public bool active = true;

    public override void FireEvent()
    {
        GameObject target = GetTarget();
        RaycastCharacterController characterController = (target == null) ? null : target.GetComponent<RaycastCharacterController>();

        if (characterController != null) {
            // Enabling first activates an inactive object. Disabling only turns off the controller
            // and leaves the object active.
            if (active && !characterController.gameObject.activeSelf) {
                characterController.gameObject.SetActive(true);
            }

            characterController.enabled = active;
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
