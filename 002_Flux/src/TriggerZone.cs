/*
 * Turns Unity collider callbacks into triggers: only the callback matching triggerType calls
 * Trigger. Stay calls it on every physics step while a collider is inside, so with fireOnce off it
 * fires repeatedly. The callbacks are virtual so subclasses can replace them.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Triggers/Trigger Zone")]
public class TriggerZone : TriggerBase
{
	public enum TriggerZoneType
	{
		Enter,
		Exit,
		Stay
	}

	public TriggerZoneType triggerType;

	public virtual void OnTriggerEnter(Collider collider)
	{
		if (triggerType == TriggerZoneType.Enter)
		{
			Trigger(collider.gameObject, null);
		}
	}

	public virtual void OnTriggerExit(Collider collider)
	{
		if (triggerType == TriggerZoneType.Exit)
		{
			Trigger(collider.gameObject, null);
		}
	}

	public virtual void OnTriggerStay(Collider collider)
	{
		if (triggerType == TriggerZoneType.Stay)
		{
			Trigger(collider.gameObject, null);
		}
	}
}
