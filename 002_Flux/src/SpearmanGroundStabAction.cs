/*
 * Runs a spearman's downward stab at a target that is knocked down, as a queued combat action
 * built on a small state machine. From Idle it moves to Moving, walks toward the target, and
 * switches to Waiting while the target is airborne, going back to Moving once it is floored. When
 * the target is floored and lined up, the action plays the attack animation in Attacking until the
 * animation ends. GetTargetState reads the target's hero or enemy state. The action also ends when
 * the target stands up, after maxWaitTime, or when the spearman itself is dead, airborne or
 * floored.
 */
using UnityEngine;

public class SpearmanGroundStabAction : QueuedAction {

	public const string Name = "SpearmanGroundStab";

	private SpearmanBrain brain;

	// support variables
	private ActionState currentState;
	private bool complete;
	// timing
	private float currentTime;
	private float maxWaitTime;
	// action vars
	private float moveOffset;
	/// <summary>
	/// Attack supplied by the caller; it provides the animation name, speed, start time and damage
	/// zone.
	/// </summary>
	private EnemyBrain.AttackActionData attackData;

	public SpearmanGroundStabAction(SpearmanBrain parent, EnemyBrain.AttackActionData attack, float stabOffset = 1f, float maxTime = 5f) {
		actionType = QueuedActionType.Combat;
		brain = parent;

		attackData = attack;
		moveOffset = stabOffset;
		maxWaitTime = maxTime;
	}

	public override string GetName() {
		return Name;
	}

	public override bool IsComplete() {
		return complete;
	}

	/// <summary>
	/// Only an attack already in progress cannot be interrupted.
	/// </summary>
	public override bool CanInterrupt(QueuedActionType actionType, string actionName) {
		return currentState != ActionState.Attacking;
	}

	public override void Interrupt() {
		if (brain.CurrentAttackData != null) {
			if (brain.CurrentAttackData.attackZone != null)
				brain.CurrentAttackData.attackZone.gameObject.SetActive(false);

			brain.CurrentAttackData = null;
		}
		
		brain.StopMoving();
		complete = true;
	}

	public override void Tick(float deltaTime) {
		// cancel if needed
		if (brain.Vitals.IsDead || brain.IsAirborn || brain.IsFloored || brain.Target == null) {
			if (attackData.attackZone != null)
				attackData.attackZone.gameObject.SetActive(false);

			complete = true;
			return;
		}

		if (currentState == ActionState.Idle) {
			// Idle lasts a single tick before movement begins.
			currentState = ActionState.Moving;
		} else if (currentState == ActionState.Moving) {
			float dZ = Mathf.Abs(brain.transform.position.z - brain.Target.position.z);
			float dX = Mathf.Abs(brain.transform.position.x - brain.Target.position.x);

			// check target
			bool targetAirborn, targetFloored;
			if (!GetTargetState(out targetAirborn, out targetFloored)) {
				complete = true;
				return;
			}

			// timing
			currentTime += deltaTime;

			// complete if necessary
			if (currentTime >= maxWaitTime || (!targetAirborn && !targetFloored)) {
				complete = true;
				return;
			}

			// Striking requires the z gap below 0.1 and the x gap within moveOffset, e.g. with the
			// default offset of 1 the unit must be within 1 unit along x.
			if (dZ <= brain.maxAttackDistanceZ && dZ < 0.1f && (dX <= moveOffset)) {
				// An airborne target cannot be stabbed yet, so the action waits for it to land.
				if (targetAirborn) {
					currentState = ActionState.Waiting;
				} else {
					Debug.Log("Attacking target");
					// start attacking
					brain.FaceTarget();
					brain.alwaysFaceTarget = false;
					brain.StopMoving();

					// our target is in range, attack it
					brain.CurrentAttackData = attackData;

					brain.enemyAnimation.spineAnimation.state.TimeScale = 1f;
					// Playback speed is attackSpeed times the brain's bonus, e.g. 1.2 × 1.5 = 1.8.
					brain.enemyAnimation.PlayOnce(attackData.animName, blendTime: 0f, speedFactor: attackData.attackSpeed * brain.AttackSpeedBonus, delay: 0f, startTime: attackData.animStartTime);
					brain.PlaySwipe(attackData);

					currentState = ActionState.Attacking;
				}
			} else {
				// figure out where to move
				var moveDest = Vector3.zero;

				// A unit more than moveOffset + 0.25 away along x heads for a spot moveOffset
				// beside the target; a closer unit heads for the target itself. Both cases add the
				// same 0.1 z offset.
				if (dX > moveOffset + .25f) {
					// get left or right position depending on relative position
					if (brain.transform.position.x < brain.Target.position.x) {
						moveDest = brain.Target.position - Vector3.right * moveOffset + Vector3.forward * 0.1f; // the unit is to the left
					} else {
						moveDest = brain.Target.position + Vector3.right * moveOffset + Vector3.forward * 0.1f; // the unit is to the right
					}
				} else {
					if (brain.transform.position.x < brain.Target.position.x) {
						moveDest = brain.Target.position + Vector3.forward * 0.1f; // target is to the left
					} else {
						moveDest = brain.Target.position + Vector3.forward * 0.1f; // target is to the right
					}
				}

				// accommodate for camera bounds
				if (CameraSystem.Instance != null) {
					var bounds = CameraSystem.Instance.GetCameraBounds();
					if (moveDest.x < bounds.x) {
						moveDest.x = bounds.x;
					} else if (moveDest.x > bounds.y) {
						moveDest.x = bounds.y;
					}
				}

				var validPos = Vector3.zero;
				if (NavUtils.FindValidPathPosition(brain.transform.position, moveDest, int.MaxValue, 5f, out validPos)) {
					// Unlike the charge action, movement here goes through SetWaypoint instead of
					// setting Destination.
					brain.SetWaypoint(validPos);
				} else {
					brain.StopMoving();
				}
			}
		} else if (currentState == ActionState.Waiting) {
			// check target
			bool targetAirborn, targetFloored;
			if (!GetTargetState(out targetAirborn, out targetFloored)) {
				complete = true;
				return;
			}

			// timing
			currentTime += deltaTime;

			// complete if necessary
			if (currentTime >= maxWaitTime || (!targetAirborn && !targetFloored)) {
				complete = true;
				return;
			}

			// Once the target lands floored the unit closes in again; if it is still airborne,
			// waiting continues until the time limit.
			if (targetFloored) {
				currentState = ActionState.Moving;
			}
		} else if (currentState == ActionState.Attacking) {
			// weapon swipe
			if (!brain.enemyAnimation.IsPlaying(attackData.animName)) {
				brain.CurrentAttackData = null;

				brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
				if (attackData.attackZone != null)
					attackData.attackZone.gameObject.SetActive(false);

				complete = true;
				return;
			}
		}
	}

	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force) { }
	public override void OnAttackSuccess(GameObject target) { }

	/// <summary>
	/// Checks HeroBrain first and then EnemyBrain; Tweening and Tweening2 count as airborne. It
	/// returns false when there is no target or neither component is present, and callers then end
	/// the action.
	/// </summary>
	private bool GetTargetState(out bool airborn, out bool floored) {
		airborn = false;
		floored = false;

		if (brain.Target == null) {
			return false;
		}

		// check if target is hero or enemy
		var targetHero = brain.Target.GetComponent<HeroBrain>();
		if (targetHero != null) {
			airborn = targetHero.CurrentState == HeroBrain.ControlState.Tweening || targetHero.CurrentState == HeroBrain.ControlState.Tweening2;
			floored = targetHero.CurrentState == HeroBrain.ControlState.Floored;
			return true;
		}

		var targetEnemy = brain.Target.GetComponent<EnemyBrain>();
		if (targetEnemy != null) {
			airborn = targetEnemy.CurrentStatus == EnemyBrain.ActionStatus.Tweening || targetEnemy.CurrentStatus == EnemyBrain.ActionStatus.Tweening2;
			floored = targetEnemy.CurrentStatus == EnemyBrain.ActionStatus.Floored;
			return true;
		}

		return false;
	}

	private enum ActionState {
		Idle,
		Moving,
		Waiting,
		Attacking
	}
}
