/*
 * Base filter that passes when canFilter is set. Subclasses override ShouldFire and may combine
 * their own test with this result.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerFilter : MonoBehaviour
{
	public bool canFilter = true;

	public virtual bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
	{
		return canFilter;
	}
}
