/*
 * Drives a civilian NPC on top of EnemyBrain's update loop. The civilian follows the nearest
 * living player as mainAlly and treats the nearest living enemy as the target to avoid. It
 * registers itself with the blackboard as an ally. On Start it picks one cosmetic detail per group
 * by weighted chance and reveals its skeleton slots. An optional offscreen indicator pins to the
 * screen edge while the civilian is beyond the camera's X range and flashes when health drops.
 * SelectActions moves between Idle, Traveling, Resting and Avoiding, with brainType deciding
 * whether the civilian cowers, retreats from threats or returns near its ally.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CivilianBrain : EnemyBrain
{
	public enum BrainState
	{
		Idle,
		Traveling,
		Resting,
		Cowering,
		Fleeing,
		Avoiding
	}

	public enum BrainType
	{
		CowerOnly,
		CowerAndAvoid,
		AvoidOnly,
		Flee
	}

	[Serializable]
	public class RandomDetail
	{
		/// <summary>
		/// Slots named here get alpha 1 when this detail is chosen; one detail is chosen per group,
		/// weighted by priority.
		/// </summary>
		public string[] slotNames;
		public int group = 1;
		public float priority = 1;
	}

	public GameObject offscreenIndictorPrefab;

	/// <summary>
	/// Range for the rest countdown, rerolled each time a rest restarts.
	/// </summary>
	public float restMinCountdown;
	public float restMaxCountdown;
	/// <summary>
	/// Minimum seconds of Time.time between retreats.
	/// </summary>
	public float avoidCooldown = 2.0f;

	/// <summary>
	/// While resting, an out-of-view civilian goes back to Idle to travel in; this setting also
	/// clamps retreat X to the camera.
	/// </summary>
	public bool moveInsideBounds;
	public BrainType brainType = BrainType.CowerAndAvoid;

	public Transform fleeTarget;

	public string[] cowerAnimNames;
	public RandomDetail[] randomDetails;

	/// <summary>
	/// Nearest active, living player, refreshed every two seconds by SelectAlly.
	/// </summary>
	protected Transform mainAlly;
	protected Dictionary<int, RandomDetail> detailGroups = new Dictionary<int, RandomDetail>();

	protected OffscreenHUDController offscreenIndicator;
	protected Camera obliqueCamera;
	protected Camera foregroundCamera;

	BrainState brainState;
	float restTime;
	/// <summary>
	/// Traveling timer. It is set to 100 to force an immediate check on return and to −10 after a
	/// retreat to delay the checks.
	/// </summary>
	float travelUpdateTime;
	float travelOffsetDist;
	float lastRetreatTime;
	float updateAllyTime;

	float lastHealth;

	public override bool CanGrapple()
	{
		return false;
	}

	public void Despawn()
	{
		blinkRenderers = GetComponentsInChildren<Renderer>();
		StopMoving(0.1f);
		canMove = false;
		currentStatus = ActionStatus.Dead;
	}

	protected override void Awake()
	{
		// Cleared before base.Awake so the flag is already false when the base runs; the civilian
		// then registers as an ally instead.
		addToBlackboard = false;
		base.Awake();

		AIBlackboard.Instance.AddAlly(gameObject);
	}

	protected override void Start()
	{
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = UnityEngine.Random.Range(0.5f, 1.0f);

		base.Start();

		// Weighted pick per group. Distinct group numbers are collected in first-seen order, their
		// priorities summed, a roll made in [0,total), and cumulative sums walked. Example:
		// priorities 1 and 3 give a total of 4, and a roll of 2.5 passes 1, stops at 4, and picks
		// the second.
		List<int> groups = new List<int>();
		for (int counter = 0; counter < randomDetails.Length; counter++)
		{
			if (groups.Contains(randomDetails[counter].group) == false)
			{
				groups.Add(randomDetails[counter].group);
			}
		}

		for (int groupSelect = 0; groupSelect < groups.Count; groupSelect++)
		{
			float totalPriority = 0;

			for (int counter = 0; counter < randomDetails.Length; counter++)
			{
				if (randomDetails[counter].group == groups[groupSelect])
				{
					totalPriority += randomDetails[counter].priority;
				}
			}

			RandomDetail detail = null;
			float check = UnityEngine.Random.Range(0, totalPriority);
			float counterPriority = 0;
			for (int counter = 0; counter < randomDetails.Length; counter++)
			{
				if (randomDetails[counter].group != groups[groupSelect])
				{
					continue;
				}

				counterPriority += randomDetails[counter].priority;
				if (check < counterPriority)
				{
					detail = randomDetails[counter];
					break;
				}
			}

			if (detail != null)
			{
				for (int slotCounter = 0; slotCounter < detail.slotNames.Length; slotCounter++)
				{
					// Slot names not found on the skeleton are skipped.
					Spine.Slot slot = enemyAnimation.spineAnimation.Skeleton.FindSlot(detail.slotNames[slotCounter]);
					if (slot != null)
					{
						slot.A = 1;
					}
				}

				detailGroups[detail.group] = detail;
			}
		}

		if (offscreenIndictorPrefab != null)
		{
			GameObject arrow = (GameObject)GameObject.Instantiate(offscreenIndictorPrefab);
			offscreenIndicator = arrow.GetComponent<OffscreenHUDController>();
		}

		// Starting at max health makes the first damage flash the indicator.
		lastHealth = vitals.maxHealth;
	}

	protected override void OnDestroy()
	{
		AIBlackboard.Instance.RemoveAlly(gameObject);

		if (offscreenIndicator != null)
		{
			Destroy(offscreenIndicator.gameObject);
		}

		base.OnDestroy();
	}

	protected override void Update()
	{
		float deltaTime = TimeUtils.GetDeltaTime(currentTimeScaleType);

		// Refreshed before base.Update, so the actions selected this frame see the current ally.
		updateAllyTime += deltaTime;
		if (updateAllyTime >= 2)
		{
			updateAllyTime = 0;
			SelectAlly();
		}

		base.Update();

		if (offscreenIndicator != null)
		{
			// Bounds are (min X, max X). The −1 set detects leaving view and the +1 set gives the
			// edge position. The point is projected through the oblique camera to the screen and
			// back into the foreground camera's world, so the arrow draws at the screen edge.
			Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-1);
			Vector2 cameraBuffer = CameraSystem.Instance.GetCameraBounds(1);
			Vector3 screenPos = (CenterOfMass == null ? transform.position + Vector3.up : CenterOfMass.transform.position);

			if (screenPos.x < cameraBounds.x || screenPos.x > cameraBounds.y)
			{
				if (screenPos.x < cameraBounds.x)
				{
					screenPos.x = cameraBuffer.x;
				}
				else if (screenPos.x > cameraBounds.y)
				{
					screenPos.x = cameraBuffer.y;
				}

				if (obliqueCamera == null)
				{
					obliqueCamera = CameraSystem.Instance.obliqueCamera.GetComponent<Camera>();
				}

				if (foregroundCamera == null)
				{
					foregroundCamera = CameraSystem.Instance.foregroundCamera.GetComponent<Camera>();
				}

				Vector3 worldToScreen = obliqueCamera.WorldToScreenPoint(screenPos);
				screenPos = foregroundCamera.ScreenToWorldPoint(worldToScreen);

				offscreenIndicator.transform.position = screenPos;
				if (offscreenIndicator.gameObject.activeSelf == false)
				{
					offscreenIndicator.gameObject.SetActive(true);
				}
			}
			else
			{
				if (offscreenIndicator.gameObject.activeSelf == true)
				{
					offscreenIndicator.gameObject.SetActive(false);
				}
			}

			// lastHealth only moves down, so after healing, health must fall below the previous
			// low before the indicator flashes again.
			if (vitals.Health < lastHealth)
			{
				offscreenIndicator.FlashNotice();
				lastHealth = vitals.Health;
			}
		}

		if (stateLabel != null && stateLabelParent.activeSelf == true)
		{
			stateLabel.text = brainState.ToString() + " - " + brainType.ToString();
		}
	}

	/// <summary>
	/// Nearest by straight-line distance among active players with living Vitals. With no players
	/// the previous mainAlly is kept; with players but none alive it becomes null.
	/// </summary>
	protected virtual void SelectAlly()
	{
		if (AIBlackboard.Instance.Players.Count > 0)
		{
			float targetDist = float.MaxValue;
			mainAlly = null;
			for (int counter = 0; counter < AIBlackboard.Instance.Players.Count; counter++)
			{
				Vitals vitals = AIBlackboard.Instance.Players[counter].GetComponent<Vitals>();
				if (AIBlackboard.Instance.Players[counter].activeSelf == true && vitals != null && vitals.IsDead == false)
				{
					float dist = Vector3.Distance(AIBlackboard.Instance.Players[counter].transform.position, transform.position);
					if (mainAlly == null || dist < targetDist)
					{
						mainAlly = AIBlackboard.Instance.Players[counter].transform;
						targetDist = dist;
					}
				}
			}
		}
	}

	/// <summary>
	/// Mirrors SelectAlly over enemies; forcedTargetingType is not consulted.
	/// </summary>
	protected override void SelectTarget(TargetingType forcedTargetingType)
	{
		if (AIBlackboard.Instance.Enemies.Count > 0)
		{
			float targetDist = float.MaxValue;
			target = null;
			for (int counter = 0; counter < AIBlackboard.Instance.Enemies.Count; counter++)
			{
				Vitals vitals = AIBlackboard.Instance.Enemies[counter].Vitals;
				if (AIBlackboard.Instance.Enemies[counter].gameObject.activeSelf == true && vitals != null && vitals.IsDead == false)
				{
					float dist = Vector3.Distance(AIBlackboard.Instance.Enemies[counter].transform.position, transform.position);
					if (target == null || dist < targetDist)
					{
						target = AIBlackboard.Instance.Enemies[counter].transform;
						targetDist = dist;
					}
				}
			}
		}
	}

	protected override void SelectActions()
	{
		// Do nothing if set to hold position
		if (canMove)
		{
			float distZ = target == null ? 0 : Mathf.Abs(target.position.z - transform.position.z);
			float distX = target == null ? 0 : Mathf.Abs(target.position.x - transform.position.x);

			if (brainState == BrainState.Idle)
			{
				// Idle heads for the ally if there is one, otherwise starts a fresh rest.
				if (mainAlly != null)
				{
					Destination = mainAlly.position;
					brainState = BrainState.Traveling;
				}
				else
				{
					brainState = BrainState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}

				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
			}
			else if (brainState == BrainState.Traveling)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				alwaysFaceTarget = false;

				// After half a second of travel while inside the camera, the civilian stops and
				// rests. Otherwise every 3 s it repaths toward the ally.
				if (travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(transform) == true)
				{
					StopMoving();
					brainState = BrainState.Resting;
				}
				else
				{
					travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

					if (travelUpdateTime > 3)
					{
						travelUpdateTime = 0;

						MoveToward();
					}
				}
			}
			else if (brainState == BrainState.Resting)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				alwaysFaceTarget = true;

				if (brainType == BrainType.CowerOnly || brainType == BrainType.CowerAndAvoid || brainType == BrainType.CowerAndAvoid)
				{
					if (cowerAnimNames.Length > 0 && enemyAnimation.IsPlaying() == false)
					{
						enemyAnimation.PlayOnce(cowerAnimNames[UnityEngine.Random.Range(0, cowerAnimNames.Length)]);
					}
				}

				// Outside the widened view for more than a second of idleTime, the civilian
				// returns to Idle. The timer set to 100 makes Traveling act on its next check. The
				// early return holds the rest countdown meanwhile.
				if (moveInsideBounds == true)
				{
					if (brainType == BrainType.AvoidOnly || brainType == BrainType.CowerAndAvoid || brainType == BrainType.CowerOnly)
					{
						if (CameraSystem.Instance.InsideCameraBounds(transform, 1) == false)
						{
							idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
							if (idleTime > 1)
							{
								travelUpdateTime = 100;
								brainState = BrainState.Idle;
							}

							return;
						}
					}
				}

				// When the countdown expires, options are tried in order: retreat from a target
				// within 4 units if the cooldown has passed; walk back toward an ally more than 6
				// units away; otherwise stop and rest again.
				restTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);

				if (restTime <= 0)
				{
					if (brainType == BrainType.AvoidOnly || brainType == BrainType.CowerAndAvoid)
					{
						if (target != null && Vector3.Distance(transform.position, target.position) < 4 && Time.time - lastRetreatTime >= avoidCooldown)
						{
							MoveAway((moveInsideBounds == true || restrictToCamera == true));
							return;
						}
					}

					if (brainType == BrainType.AvoidOnly || brainType == BrainType.CowerAndAvoid)
					{
						if (mainAlly != null && Vector3.Distance(transform.position, mainAlly.position) > 6)
						{
							Vector3 offset = transform.position - mainAlly.position;
							// Example: a civilian 10 units right of its ally heads to 4 units
							// right of it.
							offset = offset.normalized * 4;

							Destination = mainAlly.position + offset;
							isRunning = false;
							restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
							return;
						}
					}

					StopMoving();
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			else if (brainState == BrainState.Avoiding)
			{
				alwaysFaceTarget = false;

				// Avoiding ends on arrival within 0.5 units or once moveSpeed is not positive.
				if (Vector3.Distance(Destination, transform.position) <= 0.5f || moveSpeed <= 0)
				{
					brainState = BrainState.Resting;

					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
		}
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// Self-inflicted and Player-tagged damage are ignored before the base handling runs.
		if (source == gameObject || source.CompareTag("Player") == true)
		{
			return;
		}

		base.OnDamaged(source, damageData);
	}

	/// <summary>
	/// Jitters the ally's Z by ±3 and takes the nearest nav point within 3. If none is found,
	/// Destination is unchanged but the state is still set to Traveling.
	/// </summary>
	protected void MoveToward()
	{
		if (mainAlly != null)
		{
			Vector3 targetPosition = mainAlly.position;
			Vector3 destination = Vector3.zero;
			targetPosition.z += UnityEngine.Random.Range(-3f, 3f);
			if (NavUtils.GetNearestPosition(targetPosition, 3, int.MaxValue, out destination) == true)
			{
				Destination = destination;
			}

			brainState = BrainState.Traveling;
		}
	}

	/// <summary>
	/// Steps 4 on X and 2 on Z away from the target. Z is clamped inside the lane shrunk by 0.75 of
	/// its width, capped at 1 per side; for example lane (0,4) becomes (1,3).
	/// </summary>
	protected void MoveAway(bool restrictToCamera)
	{
		if (target != null)
		{
			Vector3 targetPosition = transform.position;
			Vector3 destination = Vector3.zero;
			Vector2 bounds = GetZBounds(transform.position);
			float distance = Mathf.Abs(bounds.x - bounds.y) * 0.75f;
			if (distance > 1)
			{
				distance = 1;
			}

			bounds.x += distance;
			bounds.y -= distance;

			if (target.position.x < transform.position.x)
			{
				targetPosition.x += 4;
			}
			else
			{
				targetPosition.x -= 4;
			}

			if (target.position.z < transform.position.z)
			{
				targetPosition.z += 2;
			}
			else
			{
				targetPosition.z -= 2;
			}

			targetPosition.z = Mathf.Clamp(targetPosition.z, bounds.x, bounds.y);

			Debug.Log("Moving from " + transform.position + " to " + targetPosition);

			if (restrictToCamera == true && CameraSystem.Instance != null)
			{
				Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1);

				if (targetPosition.x < cameraBounds.x)
				{
					targetPosition.x = cameraBounds.x;
				}
				else if (targetPosition.x > cameraBounds.y)
				{
					targetPosition.x = cameraBounds.y;
				}
			}

			// State and timers change only when a valid path position exists. The −10 timer pushes
			// back Traveling's checks by ten seconds.
			if (NavUtils.FindValidPathPosition(transform.position, targetPosition, int.MaxValue, 5, out destination) == true)
			{
				Destination = destination;

				travelUpdateTime = -10;
				lastRetreatTime = Time.time;
				brainState = BrainState.Avoiding;
			}
		}
	}

	/// <summary>
	/// Draws a white line to the ally and a red line to the target.
	/// </summary>
	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();

		if (mainAlly != null)
		{
			Gizmos.color = Color.white;
			Gizmos.DrawLine(transform.position, mainAlly.position);
		}

		if (target != null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(transform.position, target.position);
		}
	}
}
