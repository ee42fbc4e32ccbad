/*
 * When fired, finds the first property on the assigned timeline that animates Transform position
 * as a Vec3. It then overwrites the first key of the x and y curves with the current position of
 * the target from GetTarget. The z curve and all later keys keep their recorded values.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Sequence/Sync Position Keyframe")]
[USequencerFriendlyName("Sync Position Keyframe")]
public class SyncPositionKeyframeSequenceEvent : PlayerTargetSequenceEvent
{
    // have to refer to tweener to sync
    public USTimelineProperty propertyTimeline;

    public override void FireEvent()
    {
        if(propertyTimeline != null)
        {
            for(int i = 0; i < propertyTimeline.Properties.Count; ++i)
            {
                USPropertyInfo info = propertyTimeline.Properties[i];
                if(info.PropertyType == PropertyTypeInfo.Vec3 &&
                   info.ComponentType == "Transform" &&
                   info.propertyName == "position")
                {
                    SyncPosition(info);
                    // Only the first matching property is changed; any later position property is
                    // left as recorded.
                    break;
                }
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }

    private void SyncPosition(USPropertyInfo info)
    {
        // Exactly three curves are required and are read as x, y, z in order; a curve with no keys
        // is skipped on its own.
        if(info.curves.Count == 3)
        {
            GameObject target = GetTarget();
            if(target != null)
            {
                USInternalCurve curve = info.curves[0];
                if(curve.Keys.Count > 0)
                {
                    curve.Keys[0].Value = target.GetComponent<Transform>().position.x;
                }

                curve = info.curves[1];
                if(curve.Keys.Count > 0)
                {
                    curve.Keys[0].Value = target.GetComponent<Transform>().position.y;
                }
            }
        }
    }
}
