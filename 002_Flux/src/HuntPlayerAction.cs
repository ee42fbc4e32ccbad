using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Queue action that causes the enemy to constantly run at the player using their max walk speed
/// until it kills them or the brain is told to queue a new action.
/// </summary>
public class HuntPlayerAction : QueuedAction
{
	public const string Name = "HuntPlayer";

	private EnemyBrain brain;
	private Transform target;
	private bool complete;

	public HuntPlayerAction(EnemyBrain parent, Transform player)
	{
		// Registered as a Movement action. CanInterrupt always allows any action to replace it.
		actionType = QueuedActionType.Movement;
		brain = parent;
		target = player;
	}

	public override string GetName()
	{
		return Name;
	}

	public override bool IsComplete()
	{
		// A destroyed or cleared target also ends the action.
		return target == null || complete;
	}

	public override bool CanInterrupt(QueuedActionType actionType, string actionName)
	{
		return true;
	}

	public override void Interrupt()
	{
		brain.StopMoving(0.25f);
		target = null;
		complete = true;
	}

	public override void Tick(float deltaTime)
	{
		// Seek to the player and don't stop until we're in range
		if (target != null)
		{
			// Only horizontal distance counts, so a target standing at a different depth still
			// counts as in range.
			complete = Mathf.Abs(target.position.x - brain.transform.position.x) <= brain.MaxAttackDistanceX;
			if (complete)
			{
				brain.StopMoving(0.25f);
			}
			else
			{
				// Direction runs from the target to the enemy, so the chase point sits on the
				// enemy's own side of the player.
				Vector3 targetDir = (brain.transform.position - target.position);
				targetDir.y = 0f;
				targetDir.z = 0f;
				targetDir.Normalize();

				Vector3 chasePos = Vector3.zero;
				// The point is 90% of the attack range from the target. For example, a range of 2
				// puts it 1.8 units out, safely inside the range check. The enemy's own depth is
				// kept.
				chasePos = target.position + (targetDir * brain.MaxAttackDistanceX * 0.9f);
				chasePos.z = brain.transform.position.z;
				brain.Destination = brain.FindNonConflictingPosition(chasePos, 1f);
			}
		}
	}
}
