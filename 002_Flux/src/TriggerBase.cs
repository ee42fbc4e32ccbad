using System.Collections;
using UnityEngine;

/// <summary>
/// Common trigger logic with fire-once, filters and an optional delay, shared by zone and event
/// triggers.
/// </summary>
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

	/// <summary>
	/// Forcing bypasses fireOnce, canTrigger and the filters, but it still honours the delay.
	/// </summary>
	public void ForceTrigger(GameObject triggeringObject, object[] args = null)
	{
		Trigger(triggeringObject, args, force: true);
	}

	protected virtual void Trigger(GameObject triggeringObject, object[] args = null, bool force = false)
	{
		// Without force, firing needs canTrigger, and also needs either fireOnce off or no earlier
		// firing.
		if ((force || !fireOnce || !hasFired) && (force || canTrigger))
		{
			GameObject gameObject = triggeringObject;
			// A hit from a DamageZone is credited to its source object, so filters and listeners
			// see the attacker.
			if (gameObject != null)
			{
				DamageZone component = gameObject.GetComponent<DamageZone>();
				if (component != null && component.source != null)
				{
					gameObject = component.source.gameObject;
				}
			}
			if (!force && filters != null)
			{
				TriggerFilter[] array = filters;
				foreach (TriggerFilter triggerFilter in array)
				{
					if (!triggerFilter.ShouldFire(this, gameObject, args))
					{
						return;
					}
				}
			}
			// While a delayed firing is pending, further triggers are dropped rather than queued.
			if (!delayFiring)
			{
				if (delay > 0f)
				{
					delayFiring = true;
					StartCoroutine(DelayedTrigger(gameObject, args));
				}
				else
				{
					FireTrigger(gameObject, args);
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

	/// <summary>
	/// hasFired is set after the listeners run, so a listener that triggers again during the
	/// callback is not blocked by fireOnce.
	/// </summary>
	private void FireTrigger(GameObject triggeringObject, object[] args)
	{
		if (this.OnTriggered != null)
		{
			this.OnTriggered(this, triggeringObject, args);
		}
		hasFired = true;
	}
}
