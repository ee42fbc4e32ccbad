/*
 * When fired, this sequencer event sets the local scale of the object from GetTarget, using either
 * targetScale or the local scale of targetObj, and replaces only the enabled axes. The scale
 * before firing is stored, so stopping or undoing the event puts it back.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Scale To")]
[USequencerEvent("Object/Scale To")]
public class ScaleToSequenceEvent : PlayerTargetSequenceEvent
{
    public bool useTarget = false;
    public Transform targetObj = null;
    public Vector3 targetScale = Vector3.one;

    public bool changeX = true;
    public bool changeY = true;
    public bool changeZ = true;

    private Vector3 origScale = Vector3.zero;

    public override void FireEvent()
    {
        GameObject targetSet = GetTarget();

        if (targetSet != null)
        {
            origScale = targetSet.transform.localScale;

            Vector3 pos = useTarget ? targetObj.localScale : targetScale;

            // Example: origScale (1,2,3), chosen scale (5,5,5) and changeY off give (5,2,5).
            targetSet.transform.localScale = new Vector3(
                                             changeX ? pos.x : origScale.x,
                                             changeY ? pos.y : origScale.y,
                                             changeZ ? pos.z : origScale.z);
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {
        UndoEvent();
    }

    public override void UndoEvent()
    {
        GameObject targetSet = GetTarget();

        if (targetSet != null)
        {
            targetSet.transform.localScale = origScale;
        }
    }
}
