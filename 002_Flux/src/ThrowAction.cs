/*
 * Makes an EnemyBrain throw at its target from a distance, as a combat QueuedAction. Before the
 * throw, each Tick either sets a destination toward a throwing spot and completes at once, or
 * holds position while in range until the wait runs out. Once the wait is over it starts one of
 * three throw attacks, and it completes when that animation stops. Losing the target, being
 * damaged or being interrupted before the throw also completes it.
 */
using UnityEngine;

public class ThrowAction : QueuedAction 
{
	public override string GetName() { return Name; }
	public const string Name = "Throw";

	private EnemyBrain brain;
	private bool complete;
	private bool started;

	private EnemyBrain.AttackActionData attackData;

	private float minDist;

	private float waitTime;

	/// <summary>
	/// throwDistance is the smallest horizontal gap allowed for throwing; throwWaitTime counts down
	/// only on ticks before the throw.
	/// </summary>
	public ThrowAction(EnemyBrain parent, float throwDistance, float throwWaitTime)
	{
		actionType		= QueuedActionType.Combat;
		brain			= parent;
		minDist			= throwDistance;
		waitTime		= throwWaitTime;

	}

	public override bool IsComplete()
	{
		return complete;
	}

	public override bool CanInterrupt(QueuedActionType actionType, string actionName)
	{
		// The incoming action is ignored; only a throw that has already started refuses
		// interruption.
		return !started;
	}

	public override void Interrupt()
	{
		// Setting the destination to the current position stops any approach before completing.
		brain.Destination = brain.transform.position;
		complete = true;
	}

	public override void Tick(float deltaTime)
	{
		if(brain.Target == null)
		{
			complete = true;
			// A throw that lost its target mid-animation still has its attack zone switched off.
			if(attackData != null && attackData.attackZone != null)
			{
				attackData.attackZone.gameObject.SetActive(false);
			}
			return;
		}

		if(started)
		{
			// The throw ends when its animation stops playing; the attack zone, if any, is then
			// switched off.
			if(!brain.enemyAnimation.IsPlaying(attackData.animName))
			{
				brain.CurrentAttackData = null;

				brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);

				if(attackData.attackZone != null)
				{
					attackData.attackZone.gameObject.SetActive(false);
				}
				complete = true;
			}
		}
		else
		{
			float zDelta = Mathf.Abs(brain.CachedTransform.position.z - brain.Target.position.z);
			float xDelta = Mathf.Abs(brain.CachedTransform.position.x - brain.Target.position.x);

			waitTime -= deltaTime;

			// The target must be close in depth but farther than minDist across, so being too near
			// also counts as out of range.
			if(zDelta <= brain.maxAttackDistanceZ && xDelta > minDist)
			{
				// In range!
				// Attack
				if(waitTime <= 0f)
				{
					// The three throws split about 30/30/40; for example 0.45 picks throw2.
					float randomValue = Random.value;
					if(randomValue < 0.3f)
					{
						attackData = brain.FindAttackActionData("throw1");
					}
					else if(randomValue < 0.6f)
					{
						attackData = brain.FindAttackActionData("throw2");
					}
					else
					{
						attackData = brain.FindAttackActionData("throw3");
					}

					if(attackData != null)
					{
						brain.StopMoving(0.25f);
						brain.FaceTarget();

						brain.CurrentAttackData = attackData;

						// A non-positive attackSpeed is treated as 1 before the brain's bonus
						// applies, e.g. 1.2 times a bonus of 1.5 plays at 1.8.
						brain.enemyAnimation.PlayOnce(attackData.animName, 0f, (attackData.attackSpeed > 0f ? attackData.attackSpeed : 1f) * brain.AttackSpeedBonus, 0f, 0f);

						brain.PlaySwipe(attackData);
						started = true;
					}
					else
					{
						brain.CurrentAttackData = null;

						brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);

						complete = true;
					}
				}
				else if(zDelta <= brain.maxAttackDistanceZ)
				{
					// Still waiting to throw, hold position
					brain.StopMoving(0.25f);
				}
			}
			// Out of range
			else
			{
				// Try to move closer
				Vector3 desiredDest = Vector3.zero;
				// The spot is 1.5 × minDist from the target on the side the enemy is already on:
				// with minDist 4, enemy at x 2 and target at x 10, it is x 4. It is then clamped
				// between the camera bound pair's x and y.
				if(brain.CachedTransform.position.x < brain.Target.position.x)
				{
					desiredDest = brain.Target.position - (Vector3.right * minDist * 1.5f);
				}
				else
				{
					desiredDest = brain.Target.position + (Vector3.right * minDist * 1.5f);
				}

				if(CameraSystem.Instance != null)
				{
					Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);

					if(desiredDest.x < cameraBounds.x)
					{
						desiredDest.x = cameraBounds.x;
					}
					else if(desiredDest.x > cameraBounds.y)
					{
						desiredDest.x = cameraBounds.y;
					}
				}

				Vector3 newDest = Vector3.zero;
				if(NavUtils.FindValidPathPosition(brain.CachedTransform.position, desiredDest, int.MaxValue, 5f, out newDest))
				{
					brain.Destination = newDest;
				}
				else
				{
					brain.StopMoving(0.25f);
				}

				// The action ends after only setting a destination, so the brain moves on its own
				// rather than inside this action.
				complete = true;
			}
		}
	}

	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
		// Any damage ends the action, even during the throw animation.
		complete = true;
	}
}
