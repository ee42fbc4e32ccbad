/*
 * Applies four offset and scale values to the BoneFollower on the affected object and can revert
 * them. FireEvent saves the follower's current values into the old fields before overwriting them,
 * and UndoEvent writes those saved values back. hasFired links the two, so an undo restores only
 * values that were captured.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Object/Set Bone Follower Offsets")]
[USequencerFriendlyName("Set Bone Follower Offsets")]
public class SetBoneFollowerOffsetsSequenceEvent : USEventBase {
    public Vector3 localOffset = Vector3.zero;
    public Vector3 worldOffset = Vector3.zero;
    public Vector3 rotationOffset = Vector3.zero;
    public Vector3 localScale = Vector3.one;

    private Vector3 oldLocalOffset = Vector3.zero;
    private Vector3 oldWorldOffset = Vector3.zero;
    private Vector3 oldRotationOffset = Vector3.zero;
    private Vector3 oldLocalScale = Vector3.one;
    /// <summary>
    /// Set only when FireEvent found a BoneFollower. Cleared after a successful undo, so a second
    /// UndoEvent without a new fire does nothing.
    /// </summary>
    private bool hasFired;

    public override void FireEvent() {
        BoneFollower boneFollower = AffectedObject.GetComponent<BoneFollower>();
        if (boneFollower != null) {
            oldLocalOffset = boneFollower.localOffset;
            oldWorldOffset = boneFollower.worldOffset;
            oldRotationOffset = boneFollower.rotationOffset;
            oldLocalScale = boneFollower.localScale;
            boneFollower.localOffset = localOffset;
            boneFollower.worldOffset = worldOffset;
            boneFollower.rotationOffset = rotationOffset;
            boneFollower.localScale = localScale;
            hasFired = true;
        }
    }

    public override void ProcessEvent(float deltaTime) {
    }

    public override void UndoEvent() {
        if (hasFired) {
            // The component is fetched again rather than cached. If it has been removed since
            // firing, hasFired stays true and the saved values are kept.
            BoneFollower boneFollower = AffectedObject.GetComponent<BoneFollower>();
            if (boneFollower != null) {
                boneFollower.localOffset = oldLocalOffset;
                boneFollower.worldOffset = oldWorldOffset;
                boneFollower.rotationOffset = oldRotationOffset;
                boneFollower.localScale = oldLocalScale;
                hasFired = false;
            }
        }
    }
}
