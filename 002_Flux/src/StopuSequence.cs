using UnityEngine;
using WellFired;

/// <summary>
/// Auto stop sequences after activating a trigger.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Sequence/Stop uSequence")]
public class StopuSequence : TriggerHandler
{
	/// <summary>
	/// Sequences to stop with this Trigger.
	/// </summary>
	public USSequencer[] sequencesToStop;
    
    /// <summary>
    /// Process trigger.
    /// </summary>
    public override void HandleTrigger(GameObject other, object[] args)
	{
		// Entries are not null-checked, so an empty slot in the array throws and the remaining
		// sequences are not stopped.
		for (int i = 0; i < sequencesToStop.Length; i++)
		{
            sequencesToStop[i].Stop();
		}
	}
}
