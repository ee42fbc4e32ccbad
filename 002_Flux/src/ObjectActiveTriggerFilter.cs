/*
 * Passes only when the base filter allows firing and the control object exists and is active in
 * the hierarchy, so an inactive parent also blocks it.
 */
using System;
using UnityEngine;

[AddComponentMenu("Melroto/Filters/Object Active")]
public class ObjectActiveTriggerFilter : TriggerFilter
{
    public GameObject controlObject;

    public override bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
    {
        return base.ShouldFire(trigger, triggerObject, args) && controlObject != null && controlObject.activeInHierarchy;
    }
}
