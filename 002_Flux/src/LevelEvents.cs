/*
 * Two sequencer events. One tells the level controller that the level is complete. The other moves
 * a chosen transform to the average position of the players still in play.
 */
using WellFired;
using System;
using UnityEngine;

[USequencerEvent("Levels/Level Complete"), USequencerFriendlyName("Level Complete")]
public class LevelCompleteSequenceEvent : USEventBase
{
	public LevelCompleteSequenceEvent()
	{
	}

	public override void FireEvent()
	{
		if (LevelController.Instance != null)
		{
			LevelController.Instance.NotifyLevelComplete();
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}


[USequencerEvent("Object/Move to Players"), USequencerFriendlyName("Move to Players")]
public class MoveToPlayersSequenceEvent : USEventBase
{
	public Transform targetObject;

	public MoveToPlayersSequenceEvent()
	{
	}

	public override void FireEvent()
	{
		if (AIBlackboard.Instance.Players.Count > 0)
		{
			Vector3 position = Vector3.zero;
			
			int count = 0;
			for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
			{
				if (AIBlackboard.Instance.Players[i].gameObject.activeSelf)
				{
					Vitals player = AIBlackboard.Instance.Players[i].GetComponent<Vitals>();
					// A player is counted when it is active and either has no Vitals or has lives
					// left. Players at x 0 and x 4, plus one with 0 lives, place the object at x
					// 2. If no player is counted, the object does not move.
					if (player == null || player.Lives > 0)
					{
						position += AIBlackboard.Instance.Players[i].transform.position;
						count++;
					}
				}
			}
			
			if (count > 0)
			{
				position /= count;
				
				targetObject.position = position;				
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
