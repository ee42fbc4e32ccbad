/*
 * A movement action that holds an enemy still for a random 1 to 5 seconds. It stops movement on
 * every tick until the time runs out or an interrupt arrives.
 */
using UnityEngine;

public class PauseAction : QueuedAction
{
	public const string Name = "Pause";

	public const float MinTime = 1f;

	public const float MaxTime = 5f;

	private bool complete;

	private EnemyBrain brain;

	private float duration;

	public PauseAction(EnemyBrain parent)
	{
		actionType = QueuedActionType.Movement;
		brain = parent;
		duration = Random.Range(1f, 5f);
	}

	public override string GetName()
	{
		return "Pause";
	}

	public override bool IsComplete()
	{
		return complete;
	}

	/// <summary>
	/// Every interrupt is accepted, whatever its type or name.
	/// </summary>
	public override bool CanInterrupt(QueuedActionType actionType, string actionName)
	{
		return true;
	}

	public override void Interrupt()
	{
		complete = true;
	}

	public override void Tick(float deltaTime)
	{
		brain.StopMoving();
		duration -= deltaTime;
		if (duration <= 0f)
		{
			complete = true;
		}
	}
}
