/*
 * Base for components that raise OnTriggered when a condition is met. Trigger applies the
 * fire-once and canTrigger gates, swaps a DamageZone for its source object and runs every filter.
 * It then fires at once or after delay seconds. ForceTrigger passes force to skip the gates and
 * filters, but still waits out the delay.
 */
using System.Collections;
using UnityEngine;

public class TriggerBase : MonoBehaviour
{
	public delegate void TriggeredDelegate(TriggerBase trigger, GameObject other, object[] args);

	public float delay;

	public TriggerFilter[] filters;

	public bool fireOnce = true;

	public bool canTrigger = true;

	protected bool hasFired;

	protected bool delayFiring;

	public event TriggeredDelegate OnTriggered;

	public bool HasFired => hasFired;

	public void ForceTrigger(GameObject triggeringObject, object[] args = null)
	{
		Trigger(triggeringObject, args, force: true);
	}

	protected virtual void Trigger(GameObject triggeringObject, object[] args = null, bool force = false)
	{
		// hasFired is set only when the event actually fires, so during a pending delay a
		// fire-once trigger is held back by delayFiring instead, and any call in that window is
		// dropped.
		if ((force || !fireOnce || !hasFired) && (force || canTrigger))
		{
			GameObject instigator = triggeringObject;
			if (instigator != null)
			{
				DamageZone damageZone = instigator.GetComponent<DamageZone>();
				if (damageZone != null && damageZone.source != null)
				{
					// Filters and listeners get the object that owns the damage zone rather than
					// the zone itself.
					instigator = damageZone.source.gameObject;
				}
			}
			if (!force && filters != null)
			{
				foreach (TriggerFilter triggerFilter in filters)
				{
					if (!triggerFilter.ShouldFire(this, instigator, args))
					{
						return;
					}
				}
			}
			if (!delayFiring)
			{
				if (delay > 0f)
				{
					delayFiring = true;
					StartCoroutine(DelayedTrigger(instigator, args));
				}
				else
				{
					FireTrigger(instigator, args);
				}
			}
		}
	}

	protected IEnumerator DelayedTrigger(GameObject triggeringObject, object[] args)
	{
		yield return new WaitForSeconds(delay);
		delayFiring = false;
		FireTrigger(triggeringObject, args);
	}

	private void FireTrigger(GameObject triggeringObject, object[] args)
	{
		if (this.OnTriggered != null)
		{
			this.OnTriggered(this, triggeringObject, args);
		}
		hasFired = true;
	}
}
