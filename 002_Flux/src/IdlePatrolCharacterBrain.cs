using System;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Extended version of the background character brain to also have patrol functionality.
/// </summary>
public class IdlePatrolCharacterBrain : BackgroundCharacterBrain
{
	public Transform[] waypoints;
	public CanvasGroup alertCanvasGroup;
	public RectTransform alertIcon;

	public float waypointRadius = 1f;
	public float waypointMoveCooldown = 15f;
	public float avoidPlayerCooldown = 1f;
	public bool avoidPlayer = true;

	private float moveTime;
	private float avoidingTime;
	private int currentWaypoint = -1;
	private HeroBrain avoidingPlayer;
	private Collider lastTriggerCollider;
	private DamageZone lastTriggerDamageZone;
	private HeroBrain lastTriggerHeroBrain;

	protected override void Start()
	{
		// The alert is hidden at start and the first patrol move is chosen at once.
		alertCanvasGroup.alpha = 0f;
		MoveToRandomWaypoint();
	}

	protected override void Update()
	{
		// Nothing runs until the Spine skeleton is valid.
		if (!animController.spineAnimation.valid)
		{
			return;
		}

		// Attempt to always play an idle animation until it's time to move to a different waypoint
		if (currentState == BrainState.Idle)
		{
			moveTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
			if (moveTime >= waypointMoveCooldown)
			{
				// A new waypoint is only chosen once the current idle animation has finished, so
				// idles aren't cut off.
				if (string.IsNullOrEmpty(currentIdleAnimName) || !animController.IsPlaying(currentIdleAnimName))
				{
					MoveToRandomWaypoint();
				}
			}
		}

		// Only base the state machine update to only be Idling or to Move to a certain waypoint
		base.Update();

		if (currentState == BrainState.Custom)
		{
			// Custom state actually acts as a separate state where we move away from the player
			float dt = TimeUtils.GetDeltaTime(TimeScaleType.World);

			avoidingTime += dt;
			// Fleeing ends after avoidPlayerCooldown seconds. Setting moveTime to one second short
			// of the cooldown makes the character pick a new waypoint about a second later.
			if (avoidingTime >= avoidPlayerCooldown || avoidingPlayer == null)
			{
				avoidingPlayer = null;
				currentIdleAnimName = string.Empty;
				currentState = BrainState.Idle;
				idleAnimationTime = UnityEngine.Random.Range(0f, idleAnimationCooldown);
				moveTime = Mathf.Max(0f, waypointMoveCooldown - 1f);
			}
			else
			{
				Vector3 targetDir = (myTransform.position - avoidingPlayer.transform.position);
				targetDir.y = 0f;
				// Depth movement is capped at 0.25 before normalising, so fleeing stays mostly
				// horizontal.
				if (Mathf.Abs(targetDir.z) > 0.25f)
				{
					targetDir.z = Mathf.Sign(targetDir.z) * 0.25f;
				}
				targetDir.Normalize();

				float moveSpeed = isRunning ? runSpeed : walkSpeed;
				Vector3 moveDelta = targetDir * moveSpeed * dt;

				// If we can't move, normally the Nav agent would try to walk up a ledge if it was immediately above
				// so doing the following to defer the motion in the custom distance function instead.
				if (navAgent == null || !navAgent.enabled)
				{
					transform.Translate(moveDelta);
				}
				else
				{
					int hitLayerMask = NavUtils.GetLayerMask(myTransform.position + moveDelta, 0.25f);
					// The step is skipped whenever the target point lies on a Hazard nav area.
					int hazardLayerMask = 1 << NavMesh.GetAreaFromName("Hazard");

					if ((hitLayerMask & hazardLayerMask) == 0)
					{
						navAgent.Move(moveDelta);
					}
				}

				// Velocity is measured by hand for the debug label. A zero dt here would divide by
				// zero.
				lastVel = (myTransform.position - lastPos) / dt;
			}
		}
		else
		{
			avoidingPlayer = null;
		}

		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			stateLabel.text = currentState + " - Speed: " + Speed.ToString("N2") + " Velocity: " + lastVel + "\nWaypoint cooldown: " + moveTime.ToString("N2") + "/" + waypointMoveCooldown.ToString("N2")
				+ "\nIdle: " + currentIdleAnimName + " (" + animController.IsPlaying(currentIdleAnimName) + ")";
		}
	}

	protected override void OnMoveComplete()
	{
		base.OnMoveComplete();

		// Start resetting the idle timer so we don't immediately play an animation
		moveTime = 0f;
	}

	/// <summary>
	/// A flee only starts from Idle or Moving, and only when not already avoiding someone.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
		if (avoidPlayer && avoidingPlayer == null)
		{
			if (currentState == BrainState.Idle || currentState == BrainState.Moving)
			{
				if (other.gameObject.CompareTag("Player"))
				{
					DamageZone damageZone = null;
					// Component lookups are reused when the same collider stays in the trigger on
					// later frames.
					if (lastTriggerCollider == other)
					{
						// Cache always !!
						damageZone = lastTriggerDamageZone;
					}
					else
					{
						damageZone = other.GetComponent<DamageZone>();
					}

					if (damageZone != null && damageZone.source != null && damageZone.source.CompareTag("Player"))
					{
						HeroBrain heroBrain = null;
						if (lastTriggerCollider == other)
						{
							heroBrain = lastTriggerHeroBrain;
						}
						else
						{
							heroBrain = damageZone.source.GetComponent<HeroBrain>();
						}

						if (heroBrain != null && heroBrain != avoidingPlayer)
						{
							// Players who are floored, walking or running scare the character.
							// Standing still does not.
							if (heroBrain.IsFloored || heroBrain.characterController.State == CharacterState.WALKING || heroBrain.characterController.State == CharacterState.RUNNING)
							{
								animController.ForceLooped();

								avoidingPlayer = heroBrain;
								currentState = BrainState.Custom;
								avoidingTime = 0f;
								isRunning = true;

								// Cache!!
								lastTriggerCollider = other;
								lastTriggerDamageZone = damageZone;
								lastTriggerHeroBrain = heroBrain;
							}
						}
					}
				}
			}
		}
	}

	#region Move Helpers

	/// <summary>
	/// Wraps back to 0 after the last waypoint. An empty or null waypoint array isn't guarded here.
	/// </summary>
	protected void MoveToNextWaypoint()
	{
		// Move to the next patrol point in the cycle
		currentWaypoint++;
		if (currentWaypoint >= waypoints.Length)
		{
			currentWaypoint = 0;
		}
		GotoWaypoint(currentWaypoint);
	}

	protected void MoveToRandomWaypoint()
	{
		// Move to the next patrol point in random order
		if (waypoints != null && waypoints.Length > 0)
		{
			if (waypoints.Length == 1)
			{
				GotoWaypoint(0);
			}
			else
			{
				int nextWaypoint = UnityEngine.Random.Range(0, waypoints.Length);
				// Steps past the current waypoint so the same point is never picked twice in a
				// row. At least two waypoints are needed for this loop to end.
				while (nextWaypoint == currentWaypoint)
				{
					nextWaypoint++;
					if (nextWaypoint >= waypoints.Length)
					{
						nextWaypoint = 0;
					}
				}
				GotoWaypoint(nextWaypoint);
			}
		}
	}

	protected void GotoWaypoint(int index)
	{
		if (waypoints != null && index >= 0 && index < waypoints.Length)
		{
			currentWaypoint = index;
			// Adds a random offset of waypointRadius within a half circle, so visits don't land on
			// the exact same spot.
			Vector3 nextPoint = waypoints[currentWaypoint].position + (Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 180f), 0f) * Vector3.forward * waypointRadius);
			MoveTo(nextPoint, false);
		}
	}

	#endregion

	protected override void OnDrawGizmosSelected()
	{
		// Draw the way points radius in the editor
		if (waypoints != null)
		{
			for (int index = 0; index < waypoints.Length; index++)
			{
				Gizmos.color = Color.white;
				Gizmos.DrawWireSphere(waypoints[index].position, 0.5f);
				Gizmos.color = Color.red;
				Gizmos.DrawWireSphere(waypoints[index].position, waypointRadius);
			}
		}
	}
}
