/*
 * Fires its trigger for each object that stays inside the zone for activationTime seconds.
 * Entering starts or resets a timer for that object, and leaving drops it. While canTrigger is
 * set, Update advances all timers and fires for each one that runs out. Because it overrides the
 * enter and exit callbacks, triggerType has no effect on those two; the inherited stay callback
 * still fires when triggerType is Stay.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Melroto/Triggers/Timed Trigger Zone")]
public class TimedTriggerZone : TriggerZone
{
	private class TriggerState
	{
		public GameObject go;

		public float time;
	}

	public float activationTime = 1f;

	private Dictionary<GameObject, TriggerState> states = new Dictionary<GameObject, TriggerState>();

	private HashSet<GameObject> stateRemovals = new HashSet<GameObject>();

	public override void OnTriggerEnter(Collider collider)
	{
		TriggerState triggerState = null;
		foreach (KeyValuePair<GameObject, TriggerState> state in states)
		{
			// The scan matches the stored object, which is also the dictionary key, so re-entry
			// finds the existing state and only resets its timer to 0.
			if (state.Value.go == collider.gameObject)
			{
				triggerState = state.Value;
				break;
			}
		}
		if (triggerState == null)
		{
			triggerState = new TriggerState();
			triggerState.go = collider.gameObject;
		}
		triggerState.time = 0f;
		states[triggerState.go] = triggerState;
	}

	public override void OnTriggerExit(Collider collider)
	{
		states.Remove(collider.gameObject);
	}

	private void Update()
	{
		// While canTrigger is false the timers pause rather than reset.
		if (!canTrigger || states.Count <= 0)
		{
			return;
		}
		// An object past activationTime fires once and drops its timer; it is re-armed when it
		// enters again.
		foreach (KeyValuePair<GameObject, TriggerState> state in states)
		{
			TriggerState value = state.Value;
			value.time += TimeUtils.deltaTime;
			if (value.time >= activationTime)
			{
				Trigger(value.go, null);
				// Removals wait until after the loop because removing from a dictionary while
				// enumerating it throws.
				stateRemovals.Add(value.go);
			}
		}
		foreach (GameObject stateRemoval in stateRemovals)
		{
			states.Remove(stateRemoval);
		}
		stateRemovals.Clear();
	}
}
