/*
 * Cancels forced movement on the object returned by GetTarget, whether that object has a
 * HeroBrain, an EnemyBrain or both.
 */
using UnityEngine;

[WellFired.USequencerEvent("Gameplay/Stop Force Move")]
[WellFired.USequencerFriendlyName("Stop Force Move")]
public class StopForceMoveSequenceEvent : PlayerTargetSequenceEvent
{
	public override void FireEvent()
	{
		GameObject player = GetTarget();
		if (player != null)
		{
			HeroBrain b = player.GetComponent<HeroBrain>();
			if (b != null)
			{
				b.CancelForceMove();
			}

			// This is checked separately from the HeroBrain, so an object with both components
			// gets both cancelled.
			EnemyBrain c = player.GetComponent<EnemyBrain>();
			if (c != null)
			{
				c.CancelForceMove();
			}
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
