/*
 * Runs a queued combat action in which an enemy takes up a position level with its target on Z,
 * optionally plays a wind-up animation, then dashes along X and chains numbered attacks. Tick is a
 * state machine: Moving, then optionally Starting, then Rushing, then Attacking. Attacking loops
 * back to Rushing while a next numbered attack exists, and otherwise goes to Finished. StartAttack
 * looks up the attack data, plays its animation, advances attackNumber and locates the Spine track
 * used to time the lunge. Every state works through the shared brain: its waypoints, move lock,
 * NavAgent enabled flag and CurrentAttackData.
 */
using UnityEngine;
using Spine;

public class ChargingChainAttackAction : QueuedAction
{
	protected enum AttackState
	{
		Moving,
		Starting,
		Rushing,
		Attacking,
		Finished
	}

	public const string Name = "ChargingChainAttack";
	/// <summary>
	/// Seconds allowed for the Moving phase before the action gives up; currentTime only
	/// accumulates toward this while Moving.
	/// </summary>
	public const float MaxTime = 3f;

	protected AttackState attackState;

	protected EnemyBrain brain;
	protected bool complete;
	protected bool lunge;
	protected float approachTime;
	protected float attackDistanceFudgeFactor;
	protected float currentTime;
	protected float startAnimPlaySpeed = 1f;
	/// <summary>
	/// Seconds of dashing before each attack fires. Attacking resets currentTime and returns to
	/// Rushing, so the same interval also separates chained attacks.
	/// </summary>
	protected float attackIntervalTime;
	/// <summary>
	/// Counts attacks started. Lookups use attackNumber + 1, so names are 1-based: the first lookup
	/// is "chargeattack1", the next "chargeattack2".
	/// </summary>
	protected int attackNumber;
	protected string animName = string.Empty;
	protected string attackName = string.Empty;
	protected string runAnimName = string.Empty;
	protected string startAnimName = string.Empty;
	/// <summary>
	/// Unit X direction, fixed when the charge begins. It is not updated while Rushing, so the dash
	/// keeps its line even if the target crosses over.
	/// </summary>
	protected Vector3 chargeDir = Vector3.zero;
	protected EnemyBrain.AttackActionData attackData;

	/// <summary>
	/// Spine track entry of the current attack animation; its Time is compared against lungeDelay.
	/// </summary>
	private TrackEntry attackTrack;

	/// <summary>
	/// runAnimName is captured from the parent's animation here. An empty startAnimName makes the
	/// charge skip the Starting state.
	/// </summary>
	public ChargingChainAttackAction(EnemyBrain parent, float distanceFudge, float timeBetweenAttacks, string startAnimName = "", float startAnimSpeed = 1)
	{
		actionType = QueuedActionType.Combat;
		brain = parent;
		approachTime = 0;
		attackIntervalTime = timeBetweenAttacks;
		attackDistanceFudgeFactor = distanceFudge;
		runAnimName = parent.enemyAnimation.runAnimName;

		startAnimPlaySpeed = startAnimSpeed;
		this.startAnimName = startAnimName;
	}

	public override string GetName()
	{
		return Name;
	}

	public override bool IsComplete()
	{
		return complete;
	}

	/// <summary>
	/// Only the approach can be preempted; once the wind-up or dash starts, this action keeps
	/// control.
	/// </summary>
	public override bool CanInterrupt(QueuedActionType actionType, string actionName)
	{
		return attackState == AttackState.Moving;
	}

	public override void Interrupt()
	{
		if (attackState == AttackState.Moving)
		{
			brain.StopMoving();
			complete = true;
		}
	}

	public override void Tick(float deltaTime)
	{
		// Axis distances are measured separately and are zero without a target.
		float distZ = brain.Target == null ? 0 : Mathf.Abs(brain.transform.position.z - brain.Target.position.z);
		float distX = brain.Target == null ? 0 : Mathf.Abs(brain.transform.position.x - brain.Target.position.x);

		if (attackState == AttackState.Moving)
		{
			currentTime += deltaTime;

			if (brain.Target == null || (currentTime >= MaxTime))
			{
				brain.StopMoving();
				complete = true;
			}
			else
			{
				brain.alwaysFaceTarget = false;
				// The charge triggers once the target is within the Z attack band and at least 1
				// unit away on X. When they are closer than that on X, the enemy keeps
				// repositioning, because a horizontal dash needs room.
				if (distZ <= brain.maxAttackDistanceZ && distX >= 1)
				{
					// Example: enemy at x=2 and target at x=7 give Vector3.right.
					chargeDir = (brain.transform.position.x < brain.Target.position.x) ? Vector3.right : -Vector3.right;
					brain.StopMoving();
					brain.FaceTarget();
					brain.alwaysFaceTarget = false;

					// Resets the timer so Rushing measures its interval from zero.
					currentTime = 0;
					if (string.IsNullOrEmpty(startAnimName) == true)
					{
						brain.FaceTarget();
						attackState = AttackState.Rushing;
					}
					else
					{
						brain.FaceTarget();
						brain.enemyAnimation.PlayOnce(startAnimName, 0, startAnimPlaySpeed, 0, 0);
						attackState = AttackState.Starting;
					}
					return;
				}

				Vector3 target = Vector3.zero;

				if (brain.transform.position.x < brain.Target.position.x)
				{
					// Stages at three times MaxAttackDistanceX on the enemy's current side.
					// Example: MaxAttackDistanceX 2, target x 10, enemy on the left gives a
					// staging point at x 4, which is then clamped to the camera's X range
					// (bounds.x to bounds.y).
					target = brain.Target.position - (Vector3.right * brain.MaxAttackDistanceX * 3.0f);
				}
				else
				{
					target = brain.Target.position + (Vector3.right * brain.MaxAttackDistanceX * 3.0f);
				}

				if (CameraSystem.Instance != null)
				{
					Vector2 bounds = CameraSystem.Instance.GetCameraBounds();
					if (target.x < bounds.x)
					{
						target.x = bounds.x;
					}
					else if (target.x > bounds.y)
					{
						target.x = bounds.y;
					}
				}

				Vector3 destination = Vector3.zero;
				// If no valid path position is found, the enemy stops and the staging point is
				// recomputed on the next tick.
				if (NavUtils.FindValidPathPosition(brain.transform.position, target, int.MaxValue, 5, out destination) == true)
				{
					brain.SetWaypoint(destination);
				}
				else
				{
					brain.StopMoving();
				}
			}
		}

		else if (attackState == AttackState.Starting)
		{
			// The short move lock is reapplied every tick so the brain stays put while the wind-up
			// plays. It is released the moment the animation ends.
			brain.SetMoveLock(0.1f);

			if (brain.enemyAnimation.IsPlaying(startAnimName) == false)
			{
				brain.SetMoveLock(0);
				currentTime = 0;
				attackState = AttackState.Rushing;
			}
		}

		else if (attackState == AttackState.Rushing)
		{
			currentTime += deltaTime;
			// The lock stops the brain's own movement from fighting the manual dash below.
			brain.SetMoveLock(0.033f);

			if (currentTime >= attackIntervalTime)
			{
				brain.SetMoveLock(0);

				StartAttack();

				// With no attack data, the action ends here with the nav agent re-enabled and
				// looping animation restored.
				if (attackData == null)
				{
					if (brain.NavAgent != null)
					{
						brain.NavAgent.enabled = true;
					}
					brain.StopMoving();
					brain.enemyAnimation.ForceLooped();
					complete = true;
				}
				else
				{
					attackState = AttackState.Attacking;
				}
			}
			else
			{
				Vector3 origPos = brain.transform.position;

				float distance = brain.runSpeed * deltaTime;
				if (brain.NavAgent != null)
				{
					brain.NavAgent.enabled = true;
					// Moving through NavAgent.Move keeps the dash on the nav mesh; without an
					// agent the transform is moved directly.
					brain.NavAgent.Move(chargeDir * distance);
				}
				else
				{
					brain.transform.position = brain.transform.position + (chargeDir * distance);
				}

				// Speed is the larger per-axis displacement divided by the frame time, so blocked
				// motion reads low. Example: 0.2 moved on X in 0.05 s gives 4. A zero delta yields
				// 0 instead of dividing.
				brain.Speed = deltaTime <= 0 ? 0 : Mathf.Max(Mathf.Abs(brain.transform.position.x - origPos.x), Mathf.Abs(brain.transform.position.z - origPos.z)) / deltaTime; 

				if (brain.Speed > 0 && string.IsNullOrEmpty(brain.enemyAnimation.runAnimName) == false)
				{
					float scale = brain.enemyAnimation.runSpeedMultiplier;

					if (brain.enemyAnimation.IsPlaying(runAnimName) == false)
					{
						brain.enemyAnimation.PlayOnce(runAnimName, 0, scale, 0, 0);
					}
				}
			}
		}

		else if (attackState == AttackState.Attacking)
		{
			// The lunge fires once, when the attack track reaches lungeDelay. The nav agent is
			// disabled so LeanTween can move the transform maxLungeDistance in the facing
			// direction, over lungeDuration or 0.2 s when that is not positive.
			if (attackData != null && lunge == true)
			{
				if (attackTrack != null && attackTrack.Time >= attackData.lungeDelay)
				{
					lunge = false;

					if (brain.NavAgent != null)
					{
						brain.NavAgent.enabled = false;
					}

					Vector3 dir = ((brain.Direction < 0 ? -Vector3.right : Vector3.right) * attackData.maxLungeDistance);
					LeanTween.move(brain.gameObject, brain.transform.position + dir, (attackData.lungeDuration > 0) ? attackData.lungeDuration : 0.2f);
				}
			}
			
			// When the attack animation ends, its zone is hidden and the data is cleared here and
			// on the brain. The next numbered attack is then peeked: if it exists, another dash
			// and interval follow; otherwise the action finishes.
			if (brain.enemyAnimation.IsPlaying(attackData.animName) == false)
			{
				if (attackData.attackZone != null)
				{
					attackData.attackZone.gameObject.SetActive(false);
				}

				if (brain.NavAgent != null)
				{
					brain.NavAgent.enabled = false;
				}

				attackData = null;
				brain.CurrentAttackData = null;
				currentTime = 0;
				EnemyBrain.AttackActionData nextAttack = brain.FindAttackActionData("chargeattack" + (attackNumber + 1));
				if (nextAttack == null)
				{
					attackState = AttackState.Finished;
				}
				else
				{
					attackState = AttackState.Rushing;
				}
			}
		}
		else if (attackState == AttackState.Finished)
		{
			// The agent was disabled after the last attack, so it is restored before completing.
			if(brain.NavAgent != null)
			{
				brain.NavAgent.enabled = true;
			}
			complete = true;
		}
	}

	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{

	}

	public override void OnAttackSuccess(GameObject target)
	{

	}

	/// <summary>
	/// Missing data ends the chain, sending ResetRoundTimer to the brain. Play speed is
	/// attackSpeed, or 1 when not positive, times AttackSpeedBonus; for example 1.5 × 1.2 = 1.8.
	/// </summary>
	protected virtual void StartAttack()
	{
		attackData = brain.FindAttackActionData("chargeattack" + (attackNumber + 1));
		attackTrack = null;

		if (attackData == null)
		{
			brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
			complete = true;
		}
		else
		{
			animName = attackData.animName;
			brain.CurrentAttackData = attackData;
			brain.StopMoving();
			brain.enemyAnimation.PlayOnce(animName, 0, ((attackData.attackSpeed > 0) ? attackData.attackSpeed : 1) * brain.AttackSpeedBonus, 0, attackData.animStartTime);

			brain.PlaySwipe(attackData);

			if (complete == false)
			{
				attackNumber++;

				if(attackData != null && attackData.maxLungeDistance > 0)
				{
					lunge = true;
					int trackNodeID = 0;
					// Walks Spine tracks upward from 0 until one is playing this attack's
					// animation, so the lunge can time against it.
					while (attackTrack == null)
					{
						TrackEntry currentTrack = brain.enemyAnimation.spineAnimation.state.GetCurrent(trackNodeID);
						if (currentTrack.Animation.Name == attackData.animName)
						{
							attackTrack = currentTrack;
						}
						trackNodeID++;
					}
				}
			}
		}
	}
}
