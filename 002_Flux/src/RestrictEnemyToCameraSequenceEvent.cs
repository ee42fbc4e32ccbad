/*
 * Copies two camera-restriction flags onto the EnemyBrain of the affected object when fired. An
 * object without an EnemyBrain is left alone, and nothing is reverted when the event stops.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Restrict Enemy to Camera")]
[USequencerEvent("Camera/Restrict Enemy to Camera")]
public class RestrictEnemyToCameraSequenceEvent : USEventBase {
    public bool restrictToCameraAfterInBounds = false;
    public bool restrictToCamera = true;

    public override void FireEvent() {
        EnemyBrain brain = AffectedObject.GetComponent<EnemyBrain>();
        if (brain != null) {
            brain.restrictToCamera = restrictToCamera;
            brain.restrictToCameraAfterInBounds = restrictToCameraAfterInBounds;
        }
    }

    public override void ProcessEvent(float deltaTime) {

    }

    public override void StopEvent() {

    }
}
