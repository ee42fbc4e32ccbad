/*
 * A queued combat action that plays the attack named "shoot" once the enemy is within
 * maxAttackDistanceZ on z, with no x distance requirement. Until then, each Tick heads to the
 * target's depth while keeping the enemy's own x, clamped to the camera bounds and checked through
 * NavUtils. If no valid path point is found, the enemy stops. The action ends when the animation
 * stops, the target is lost, 4 seconds pass without firing, or, if enabled, on damage.
 */
using UnityEngine;
using Spine;

// Throw action.
public class ShootFastAction : QueuedAction
{
	public const float MaxTime = 4.0f;
	
	public const string Name = "ShootFast";
	
	private EnemyBrain brain;
	private bool complete;
	private bool started;
	private EnemyBrain.AttackActionData attackData;
	private float waitTime;
	private float approachTime;
	private bool damageCanInterrupt = true;
	
	/// <summary>
	/// throwWaitTime delays firing once in range, and damageInterrupts decides whether OnDamaged
	/// ends the action.
	/// </summary>
	public ShootFastAction(EnemyBrain parent, float throwWaitTime = 0f, bool damageInterrupts = true)
	{
		actionType = QueuedActionType.Combat;
		
		brain = parent;
		waitTime = throwWaitTime;
		damageCanInterrupt = damageInterrupts;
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
			// The shot is over once its animation stops. Round state is then reset and the attack
			// zone is hidden.
			if (!brain.enemyAnimation.IsPlaying(attackData.animName))
			{
				brain.CurrentAttackData = null;
				brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
				if (attackData.attackZone != null)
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
			
			waitTime -= deltaTime;
			approachTime += deltaTime;
			
			// This caps the approach: after 4 seconds in total without firing, the action gives up
			// and stops the enemy.
			if (approachTime >= MaxTime && !started)
			{
				complete = true;
				brain.CurrentAttackData = null;
				brain.StopMoving();
			}
			else if (zDist <= brain.maxAttackDistanceZ)
			{
				if (waitTime <= 0)
				{
					// The attack name is fixed to "shoot"; if it is missing, the action ends at
					// once without firing.
					attackData = brain.FindAttackActionData("shoot");
					if (attackData != null)
					{
						brain.StopMoving();
						brain.FaceTarget();
						
						brain.CurrentAttackData = attackData;
						// Speed falls back to 1 when attackSpeed is 0 or less, then is scaled by
						// AttackSpeedBonus.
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
				// Close in until we are in Z range.
				Vector3 target = brain.Target.position;
				// Keeping the enemy's own x closes only the z gap; e.g. an enemy at x 5 with the
				// target at (2,0,8) heads for (5,0,8) before clamping.
				target.x = brain.transform.position.x;
				
				if (CameraSystem.Instance != null)
				{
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
				
				Vector3 pos = Vector3.zero;
				
				// Only the position returned by FindValidPathPosition becomes the waypoint, not
				// the raw clamped point.
				if (NavUtils.FindValidPathPosition(brain.transform.position, target, int.MaxValue, 5.0f, out pos))
				{
					brain.SetWaypoint(pos);
				}
				else
				{
					// Can't close in for some reason.
					brain.StopMoving();
				}
			}
		}
	}
	
	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
		// When allowed, a hit ends the action even during the animation.
		if (damageCanInterrupt)
		{
			complete = true;
		}
	}
}
