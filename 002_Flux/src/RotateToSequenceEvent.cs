/*
 * Sets the target's world or local rotation to targetRotation on the selected axes, keeping the
 * current angle on the others. FireEvent saves the prior rotation first, and StopEvent and
 * UndoEvent write that saved value back, so they rely on FireEvent having run.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Rotate To")]
[USequencerEvent("Object/Rotate To")]
public class RotateToSequenceEvent : PlayerTargetSequenceEvent {
    public bool useLocalRotation = false;
    public Vector3 targetRotation = Vector3.zero;

    public bool changeX = true;
    public bool changeY = true;
    public bool changeZ = true;

    /// <summary>
    /// Identity until FireEvent runs, so undoing before any fire sets the target to no rotation.
    /// </summary>
    private Quaternion origRotation = Quaternion.identity;

    public override void FireEvent() {
        GameObject target = GetTarget();
        if (target != null) {
            origRotation = useLocalRotation ? target.transform.localRotation : target.transform.rotation;
            // Kept axes come from eulerAngles in the 0 to 360 range, e.g. -30 degrees reads as
            // 330, giving the same rotation.
            Vector3 origEuler = origRotation.eulerAngles;
            if (useLocalRotation) {
                target.transform.localRotation = Quaternion.Euler(
                    changeX ? targetRotation.x : origEuler.x,
                    changeY ? targetRotation.y : origEuler.y,
                    changeZ ? targetRotation.z : origEuler.z);
            } else {
                target.transform.rotation = Quaternion.Euler(
                    changeX ? targetRotation.x : origEuler.x,
                    changeY ? targetRotation.y : origEuler.y,
                    changeZ ? targetRotation.z : origEuler.z);
            }
        }
    }

    public override void ProcessEvent(float deltaTime) {

    }

    public override void StopEvent() {
        UndoEvent();
    }

    public override void UndoEvent() {
        // The target is resolved again here; if it now resolves to another object, that object
        // receives the saved rotation.
        GameObject target = GetTarget();
        if (target != null) {
            if (useLocalRotation) {
                target.transform.localRotation = origRotation;
            } else {
                target.transform.rotation = origRotation;
            }
        }
    }
}
