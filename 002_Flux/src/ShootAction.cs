/*
 * A queued combat action that moves the enemy to a firing spot and plays a named ranged attack
 * once. Each Tick ends the action when the target is lost, when the animation finishes or after 4
 * seconds of approach. It fires once the enemy is within maxAttackDistanceZ on z, farther than
 * minDist on x and past its wait time. Otherwise it steers toward a point 1.5 × minDist to the
 * near side of the target, clamped to the camera bounds. After firing, CanInterrupt returns false,
 * but damage can still end the action if the constructor allowed it.
 */
using UnityEngine;

// Throw action.
public class ShootAction : QueuedAction
{
	public const float MaxTime = 4.0f;
	
	public const string Name = "Shoot";
	
	private EnemyBrain brain;
	private bool complete;
	private bool started;
	private EnemyBrain.AttackActionData attackData;
	private float minDist;
	private float waitTime;
	private float approachTime;
	private bool damageCanInterrupt = true;
	private string attackActionName = string.Empty;
	
	/// <summary>
	/// throwDistance is the minimum x gap needed before firing, throwWaitTime delays firing after
	/// the range is reached, and attackName is looked up with FindAttackActionData at fire time.
	/// </summary>
	public ShootAction(EnemyBrain parent, float throwDistance, float throwWaitTime = 0f, bool damageInterrupts = true, string attackName = "shoot")
	{
		actionType = QueuedActionType.Combat;
		
		brain = parent;
		minDist = throwDistance;
		waitTime = throwWaitTime;
		damageCanInterrupt = damageInterrupts;
		attackActionName = attackName;
	}
	
	public override string GetName()
	{
		return Name;
	}
	
	public override bool IsComplete()
	{
		return complete;
	}
	
	public override bool CanInterrupt(QueuedActionType actionType, string actionName)
	{
		// Do not allow interruption while shooting, just set complete to true immediately. (Set action IsComplete to true right away)
		// This must not be blocking or attacks will never get to be read.
		return !started;
	}
	
	public override void Interrupt()
	{
		// Go back to where you started, basically.
		brain.Destination = brain.transform.position;
		complete = true;
	}
	
	public override void Tick(float deltaTime)
	{
		// Losing the target also hides any attack zone left active by this action.
		if (brain.Target == null)
		{
			complete = true;
			if (attackData != null && attackData.attackZone != null)
			{
				attackData.attackZone.gameObject.SetActive(false);
			}
			
			return;
		}
		
		if (started)
		{
			// The end of the attack is detected when the animation stops playing.
			// CurrentAttackData is then cleared and ResetRoundTimer is sent to any component that
			// receives it.
			if (!brain.enemyAnimation.IsPlaying(attackData.animName))
			{
				brain.CurrentAttackData = null;
				brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
				if (attackData != null && attackData.attackZone != null)
				{
					attackData.attackZone.gameObject.SetActive(false);
				}
				complete = true;
			}
		}
		else
		{
			float zDist = Mathf.Abs(brain.transform.position.z - brain.Target.position.z);
			float xDist = Mathf.Abs(brain.transform.position.x - brain.Target.position.x);
			
			// waitTime counts down on every approach tick, so time spent moving also uses up the
			// wait.
			waitTime -= deltaTime;
			approachTime += deltaTime;
			
			if (approachTime >= MaxTime && !started)
			{
				complete = true;
				brain.CurrentAttackData = null;
				brain.StopMoving();
			}
			else if (zDist <= brain.maxAttackDistanceZ && xDist > minDist)
			{
				// In range but still waiting, the enemy holds still until waitTime reaches 0.
				if (waitTime <= 0)
				{
					attackData = brain.FindAttackActionData(attackActionName);
					if (attackData != null)
					{
						brain.StopMoving();
						brain.FaceTarget();
						
						brain.CurrentAttackData = attackData;
						// Speed falls back to 1 when the data's speed is 0 or less, then is
						// multiplied by the bonus; e.g. speed 0 with bonus 1.2 plays at 1.2.
						brain.enemyAnimation.PlayOnce(
							attackData.animName,
							0.0f,
							(attackData.attackSpeed > 0 ? attackData.attackSpeed : 1.0f) * brain.AttackSpeedBonus
						);
	
						brain.PlaySwipe(attackData);
						started = true;
					}
					else
					{
						// With no matching attack data, the action ends without firing.
						brain.CurrentAttackData = null;
						brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
						complete = true;
					}
				}
				else
				{
					brain.StopMoving();
				}
			}
			else
			{
				// Close in until we are in Z range and then some.
				
				// Calculate a point that is to our left or right.
				Vector3 target = Vector3.zero;
				
				// An enemy left of the target aims left of it, e.g. minDist 2 puts the point 3
				// units left, so it keeps to its own side.
				if (brain.transform.position.x < brain.Target.position.x)
				{
					target = brain.Target.position - Vector3.right * minDist * 1.5f;
				}
				else
				{
					target = brain.Target.position + Vector3.right * minDist * 1.5f;
				}
				
				if (CameraSystem.Instance != null)
				{
					// bounds.x and bounds.y are used as the left and right x limits.
					Vector2 bounds = CameraSystem.Instance.GetCameraBounds(1.0f);
					if (target.x < bounds.x)
					{
						target.x = bounds.x;
					}
					else if (target.x > bounds.y)
					{
						target.x = bounds.y;
					}
				}
				
				// Don't set new waypoints too much.
				if (Vector3.Distance(target, brain.Destination) > 0.1f && !brain.SetWaypoint(target))
				{
					// Can't set the waypoint for some reason, try the other direction.
					if (brain.transform.position.x < brain.Target.position.x)
					{
						// The fallback mirrors the point to the far side of the target, and its
						// SetWaypoint result is not checked.
						target = brain.Target.position + Vector3.right * minDist * 1.5f;
					}
					else
					{
						target = brain.Target.position - Vector3.right * minDist * 1.5f;
					}
					
					brain.SetWaypoint(target);
				}
			}
		}
	}
	
	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
		// A hit ends the action even mid-animation; this method does not clear CurrentAttackData
		// or hide the attack zone.
		if (damageCanInterrupt)
		{
			complete = true;
		}
	}
}
