using UnityEngine;

/// <summary>
/// A trigger that fires when its subtriggers fire
/// </summary>
[AddComponentMenu("Melroto/Triggers/Aggregate Trigger")]
public class AggregateTrigger : TriggerBase
{
	/// <summary>
	/// Source triggers that control firing of this trigger
	/// </summary>
	public TriggerBase[] sourceTriggers;

	/// <summary>
	/// Types of aggregations.
	/// </summary>
	public enum AggregateType { Any, All};

	/// <summary>
	/// Aggregation type.
	/// </summary>
	public AggregateType aggregateType;

	/// <summary>
	/// Internal state array
	/// </summary>
	private bool[] hasTriggered;

	/// <summary>
	/// Called by Unity.
	/// </summary>
	void Awake()
	{
		foreach (TriggerBase trigger in sourceTriggers)
		{
			if (trigger != null)
			{
				trigger.OnTriggered += OnInternalTriggered;
			}
		}
	}

	/// <summary>
	/// Called by Unity
	/// </summary>
	void OnDestroy()
	{
		foreach (TriggerBase trigger in sourceTriggers)
		{
			if (trigger != null)
			{
				trigger.OnTriggered -= OnInternalTriggered;
			}
		}
	}

	/// <summary>
	/// Handle sub-trigger firings.
	/// </summary>
	void OnInternalTriggered(TriggerBase trigger, GameObject other, object[] args)
	{
		// Any fires on every source firing; repeats are left to Trigger to limit.
		if (aggregateType == AggregateType.Any)
		{
			// Fire a single time
			Trigger(other, args);
		}
		else if (aggregateType == AggregateType.All)
		{
			// The state array is rebuilt when the source list changes size, which clears all
			// recorded firings.
			if (hasTriggered == null || hasTriggered.Length != sourceTriggers.Length)
			{
				hasTriggered = new bool[sourceTriggers.Length];
			}

			// Mark state for specific trigger
			bool isAllTriggered = true;

			// Check state of triggers until they are all fired
			for (int i = 0; i < sourceTriggers.Length; i++)
			{
				// The same trigger listed twice is marked at every index it occupies.
				if (sourceTriggers[i] == trigger)
				{
					hasTriggered[i] = true;
				}
				// Null slots never fire, so with All a null entry keeps the aggregate from ever
				// firing.
				if (!hasTriggered[i])
				{
					isAllTriggered = false;
				}
			}

			// Fire a single time
			if (isAllTriggered)
			{
				Trigger(other, args);
			}
		}
	}
}
