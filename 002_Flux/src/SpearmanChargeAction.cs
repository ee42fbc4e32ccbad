/*
 * Runs a spearman's charge attack as a queued combat action in two phases. Before the charge
 * starts, Tick moves the unit to a spot chargeMinDistance beside the target on the unit's own
 * side, with currentTime counting toward maxWaitTime. Once the target is inside the z and x attack
 * band, Charge traces a straight path along x and Tick begins dashing at chargeSpeed, with the
 * attack zone on, until the unit arrives or chargingTime reaches the same limit. CanInterrupt
 * allows interruption only before the dash has started.
 */
using UnityEngine;

public class SpearmanChargeAction : QueuedAction {

	public const string Name = "SpearmanCharge";

	/// <summary>
	/// Owning brain; it supplies the transform, target, animation, nav agent and all charge tuning
	/// values.
	/// </summary>
	private SpearmanBrain brain;

	// support variables
	private bool complete;
	/// <summary>
	/// Set once Charge finds a destination; it switches Tick from positioning to dashing and blocks
	/// interruption.
	/// </summary>
	private bool started;
	/// <summary>
	/// Limit in seconds that applies separately to the positioning phase (currentTime) and to the
	/// dash (chargingTime).
	/// </summary>
	private float maxWaitTime;
	private float currentTime;
	// action vars
	
	private Vector3 chargeDest = Vector3.zero;
	/// <summary>
	/// Seconds spent dashing; it ends the charge even if chargeDest is never reached.
	/// </summary>
	private float chargingTime;
	
	public SpearmanChargeAction(SpearmanBrain parent, float maxTime = 5f) {
		actionType = QueuedActionType.Combat;
		brain = parent;
		maxWaitTime = maxTime;
	}

	public override string GetName() {
		return Name;
	}

	public override bool IsComplete() {
		return complete;
	}

	public override bool CanInterrupt(QueuedActionType actionType, string actionName) {
		return !started;
	}

	/// <summary>
	/// Turns off any active attack zone and sets Destination to the current position so that
	/// movement toward an earlier destination stops.
	/// </summary>
	public override void Interrupt() {
		if (brain.CurrentAttackData != null) {
			brain.CurrentAttackData.attackZone.gameObject.SetActive(false);
			brain.CurrentAttackData = null;
		}
		
		brain.Destination = brain.transform.position;

		complete = true;
	}

	public override void Tick(float deltaTime) {

		if (started) {

			// While the start animation plays the unit holds still; the 0.033s move lock (about
			// one frame at 30 fps) is renewed every tick, so it lapses soon after ticks stop.
			if (!string.IsNullOrEmpty(brain.chargeStartAnimName) && brain.enemyAnimation.IsPlaying(brain.chargeStartAnimName)) {
				brain.SetMoveLock(0.033f);
				return;
			} else {
				brain.SetMoveLock(0.033f);
			}

			// stop charging when reached position, or when still short of it after maxWaitTime
			if (Vector3.Distance(brain.transform.position, chargeDest) <= 0.1f || chargingTime >= maxWaitTime) {
				if (brain.CurrentAttackData != null) {
					brain.CurrentAttackData.attackZone.gameObject.SetActive(false);
					brain.CurrentAttackData = null;
				}

				// Both messages use DontRequireReceiver, so the brain raises no error when it
				// lacks either handler.
				brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);

				brain.SendMessage("OnChargeComplete", SendMessageOptions.DontRequireReceiver);

				brain.StopMoving();

				// The end animation locks movement for its clip duration divided by
				// AnimSpeedFactor, e.g. a 0.6s clip with factor 2 gives a 0.3s lock; with no end
				// animation the brain returns to looped animation.
				if (!string.IsNullOrEmpty(brain.chargeEndAnimName)) {
					var anim = brain.enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(brain.chargeEndAnimName);
					var animDuration = anim.Duration / brain.enemyAnimation.AnimSpeedFactor;

					brain.SetMoveLock(animDuration);
					brain.enemyAnimation.PlayOnce(brain.chargeEndAnimName, blendTime: 0f, speedFactor: 1f, delay: 0f, startTime: 0f);
				} else {
					brain.enemyAnimation.ForceLooped();
				}

				complete = true;

				return;
			} else {
				chargingTime += deltaTime;

				// move the charge
				var startPos = brain.transform.position;
				// If this tick's step would reach or pass the destination, the unit is placed
				// exactly on it, e.g. speed 12 with dt 0.05 gives a 0.6 step, and 0.4 remaining
				// snaps to chargeDest.
				var absMoveDistance = brain.chargeSpeed * deltaTime;
				var absRemainingDistance = Vector3.Distance(brain.transform.position, chargeDest);
				if (absMoveDistance >= absRemainingDistance) {
					if (brain.NavAgent != null) {
						// The agent is enabled before Warp or Move so that the move goes through
						// the NavMeshAgent, which keeps the unit on the navmesh.
						brain.NavAgent.enabled = true;
						brain.NavAgent.Warp(chargeDest);
					} else {
						brain.transform.position = chargeDest;
					}
				} else {
					var moveDir = (chargeDest - brain.transform.position).normalized;
					if (brain.NavAgent != null) {
						brain.NavAgent.enabled = true;
						brain.NavAgent.Move(moveDir * absMoveDistance);
					} else {
						brain.transform.position += moveDir * absMoveDistance;
					}
				}

				// Speed is the larger of the x or z displacement divided by deltaTime, e.g. 0.6 in
				// x and 0.1 in z over 0.05s gives 12; a zero deltaTime gives 0 instead of
				// dividing. A blocked unit therefore reads 0, and the run animation and damage
				// below stay off.
				brain.Speed = deltaTime <= 0f ? 0f : 
					Mathf.Max(Mathf.Abs(brain.transform.position.x - startPos.x), Mathf.Abs(brain.transform.position.z - startPos.z)) / deltaTime;

				// charging animation
				if (brain.Speed > 0f && !string.IsNullOrEmpty(brain.chargeRunAnimName) && !brain.enemyAnimation.IsPlaying(brain.chargeRunAnimName)) {
					brain.enemyAnimation.PlayOnce(brain.chargeRunAnimName, blendTime: 0f, speedFactor: 1f, delay: 0f, startTime: 0f);
				}

				// enable damage
				if (brain.Speed > 0f && brain.CurrentAttackData != null && !brain.CurrentAttackData.attackZone.gameObject.activeSelf) {
					brain.CurrentAttackData.attackZone.gameObject.SetActive(true);
				}
			}
		} else if (brain == null || brain.Target == null) {
			complete = true;
		} else {
				var dZ = Mathf.Abs(brain.transform.position.z - brain.Target.position.z);
				var dX = Mathf.Abs(brain.transform.position.x - brain.Target.position.x);

				currentTime += deltaTime;

				if (currentTime >= maxWaitTime) {
					complete = true;
					return;
				}

				// The unit charges only inside a band: z within maxAttackDistanceZ, and x within
				// maxAttackDistanceX but beyond 75% of chargeMinDistance. With chargeMinDistance
				// 4, dX must exceed 3, so a unit that is too close also repositions.
				if (dZ <= brain.maxAttackDistanceZ && dX <= brain.ChargeActionData.maxAttackDistanceX && dX > brain.chargeMinDistance * .75f) {

					brain.StopMoving();
					brain.FaceTarget();
				
					// Automatic facing is turned off so that the unit's direction does not change
					// during the dash.
					brain.alwaysFaceTarget = false;

					Vector3 dest;

					if (Charge(brain.chargeMaxDistance, brain.chargeMinDistance, out dest)) {
						brain.CurrentAttackData = brain.ChargeActionData;
						started = true;
						chargeDest = dest;

						if (!string.IsNullOrEmpty(brain.chargeStartAnimName)) {
							brain.enemyAnimation.PlayOnce(brain.chargeStartAnimName, blendTime: 0f, speedFactor: 1f, delay: 0f, startTime: 0f);
						}
					} else {
						// If there is no straight path even for the minimum distance, the action
						// ends without charging.
						complete = true;
					}
				} else {

					var moveDest = Vector3.zero;
					
					// get left or right position depending on relative position
					if (brain.transform.position.x < brain.Target.position.x) {
						moveDest = brain.Target.position - Vector3.right * brain.chargeMinDistance; // the unit is to the left
					} else {
						moveDest = brain.Target.position + Vector3.right * brain.chargeMinDistance; // the unit is to the right
					}

					// accommodate for camera bounds
					if (CameraSystem.Instance != null) {
						// bounds.x is used as the minimum x and bounds.y as the maximum, so the
						// positioning spot stays inside the camera view.
						var bounds = CameraSystem.Instance.GetCameraBounds();
						if (moveDest.x < bounds.x) {
							moveDest.x = bounds.x;
						} else if (moveDest.x > bounds.y) {
							moveDest.x = bounds.y;
						}
					}

					var validPos = Vector3.zero;
					// If no reachable spot is found the unit stops instead of keeping an old
					// destination.
					if (NavUtils.FindValidPathPosition(brain.transform.position, moveDest, int.MaxValue, 5f, out validPos)) {
						brain.Destination = validPos;
					} else {
						brain.StopMoving();
					}
				}
		}
	}

	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force) { }
	public override void OnAttackSuccess(GameObject target) { }

	/// <summary>
	/// Picks the dash end: a straight x-only line toward the target's side, tried first at
	/// maxDistance and then at minDistance. It returns the position NavUtils reports, or false with
	/// a zero dest when the target, ChargeActionData or both traces fail.
	/// </summary>
	private bool Charge(float maxDistance, float minDistance, out Vector3 dest) {
		if (brain.Target != null && brain.ChargeActionData != null) {
			// move in the direction of the target
			var dir = brain.Target.position.x < brain.transform.position.x ? -Vector3.right : Vector3.right;
			var idealDest = brain.transform.position + dir * maxDistance;
			var validDest = Vector3.zero;

			// Trace full charge
			var valid = NavUtils.FindStraightPathPosition(brain.transform.position, idealDest, int.MaxValue, 0.5f, out validDest);
			if (!valid) {
				// Trace to min charge
				idealDest = brain.transform.position + dir * minDistance;
				valid = NavUtils.FindStraightPathPosition(brain.transform.position, idealDest, int.MaxValue, 0.5f, out validDest);
			}

			if (valid) {
				Debug.Log("Charging for " + Vector3.Distance(brain.transform.position, validDest));
				dest = validDest;
				brain.CurrentAttackData = brain.ChargeActionData;
				brain.FaceTarget();
				return true;
			}
		}

		dest = Vector3.zero;
		return false;
	}
}
