/*
 * Passes while the assigned vitals are not dead and the base filter allows firing.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Filters/Vitals Alive")]
public class VitalsAliveTriggerFilter : TriggerFilter
{
	public Vitals vitals;
	
	public override bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
	{
        return !vitals.IsDead && base.ShouldFire(trigger, triggerObject, args);
	}
}
