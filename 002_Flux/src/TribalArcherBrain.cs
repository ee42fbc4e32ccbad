/*
 * Drives a ranged enemy with a state machine that SelectActions advances each time it runs.
 * Transitions depend on the target's x and z distance, the camera bounds, and cooldowns shared
 * through AIBlackboard. Attacks are queued into currentActions, and the Attack state waits for
 * that queue to empty before returning to Resting. Arrows spawn only when the animation raises a
 * "shoot" event, which resets shootTime; Update then counts it down. restTime serves two purposes:
 * it is the rest countdown in Resting and the expected travel duration in Avoiding.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using Rewired;

public class TribalArcherBrain : EnemyBrain
{
	/// <summary>
	/// Current phase of the behaviour. Update treats Attack, Traveling, Circling and Avoiding as
	/// running, which sets isRunning.
	/// </summary>
	public enum SoldierState
	{
		Idle,
		Traveling,
		Resting,
		Attack,
		Shooting,
		Circling,
		Avoiding
	}

	/// <summary>
	/// Bounds for the random rest countdown. A new one is drawn whenever an attack, a circle, an
	/// avoid or a hit from another source ends in Resting.
	/// </summary>
	public float restMinCountdown;

	public float restMaxCountdown;

	public float arrowSpeed = 10f;

	/// <summary>
	/// Copied into shootTime after each arrow spawns. While shootTime is positive, Resting cannot
	/// queue a shot and Avoiding keeps repositioning.
	/// </summary>
	public float shootCooldown = 1f;

	public Transform arrowShootRoot;

	public GameObject arrowPrefab;

	/// <summary>
	/// Compared with Random.value on every Resting frame once restTime has expired, so a failed
	/// roll is retried on the next frame.
	/// </summary>
	public float circleChance = 0.5f;

	private TribalArcherBrain.SoldierState soldierState;

	private float restTime;

	/// <summary>
	/// Seconds accumulated in Traveling; above 3 it triggers MoveToward. Setting it to 100 forces
	/// an immediate re-path, and setting it to -10 delays one by 13 seconds.
	/// </summary>
	private float travelUpdateTime;

	private float travelOffsetDist;

	/// <summary>
	/// Counts down on the enemy time scale and can go below zero; any value of zero or less counts
	/// as ready.
	/// </summary>
	private float shootTime;

	private float currentUpSpeed;

	/// <summary>
	/// Seconds spent in Circling. Circling ends after 5.
	/// </summary>
	private float circleTime;

	public override bool CanGrapple()
	{
		return base.CanGrapple();
	}

	protected override void Start()
	{
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
		// Set high so a close-range reaction attack is not blocked by attackReactionCooldown at
		// spawn, unless that cooldown exceeds 100.
		attackReactionTime = 100f;
		base.Start();
		// With two or more players, health is raised by 25% and refilled so the archer still
		// spawns at full health.
		if (LevelController.Instance.PlayerCount >= 2)
		{
			vitals.maxHealth *= 1.25f;
			vitals.Health = vitals.maxHealth;
		}
	}

	protected override void Update()
	{
		// Computed before base.Update, and also read by NotifyDodgeTarget to choose between
		// runSpeed and walkSpeed.
		isRunning =
			soldierState == SoldierState.Attack ||
			soldierState == SoldierState.Traveling ||
			soldierState == SoldierState.Circling ||
			soldierState == SoldierState.Avoiding;
		base.Update();
		shootTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			stateLabel.text = soldierState.ToString();
		}
	}

	protected override void SelectActions()
	{
		if (target != null)
		{
			// Separate horizontal (x) and depth (z) distances, tested against MaxAttackDistanceX
			// and maxAttackDistanceZ.
			float dist0 = target == null ? 0f : Mathf.Abs(target.position.x - transform.position.x);
			float dist1 = target == null ? 0f : Mathf.Abs(target.position.z - transform.position.z);
			// While the target is down, or stood up less than 0.25 s ago, the archer pauses and
			// rests briefly unless it is already attacking or circling. Returning early skips
			// every other transition this frame.
			if (CachedTargetHeroBrain != null && (CachedTargetHeroBrain.IsKnockedDown || CachedTargetHeroBrain.TimeSinceStandUp < 0.25f))
			{
				if (soldierState != SoldierState.Attack && soldierState != SoldierState.Circling)
				{
					if (CachedTargetHeroBrain.IsFloored)
					{
						FaceTarget();
					}
					StopMoving(0.25f);
					enemyAnimation.enabled = true;
					enemyAnimation.TimeScale = 1f;
					soldierState = SoldierState.Resting;
					restTime = 0.25f;
					return;
				}
			}
			if (soldierState == SoldierState.Idle)
			{
				Destination = target.position;
				soldierState = SoldierState.Traveling;
				// Drops stale attack data once no action is queued.
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
			}
			else if (soldierState == SoldierState.Traveling)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				// When the target walks into melee range, the archer may respond with a power
				// attack, subject to a chance roll and the reaction cooldown.
				if (dist0 <= MaxAttackDistanceX && dist1 <= maxAttackDistanceZ)
				{
					if (UnityEngine.Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
					{
						currentActions.Add(new PowerAttackAction(this, "attack1", 1.5f));
						soldierState = TribalArcherBrain.SoldierState.Attack;
						attackReactionTime = 0f;
					}
				}
				// When the archer is offscreen and the target is camping the screen edge, it
				// either shoots (50% chance, within three times the melee x range) or, if closer
				// than 5 units, tries to circle.
				if (IsOffscreen() && (IsTargetEdgeCamping(3f)))
				{
					if (UnityEngine.Random.value < 0.5f && dist0 <= MaxAttackDistanceX * 3f)
					{
						currentActions.Add(new ShootAction(this, MaxAttackDistanceX * 1.5f, shootTime, true, "shoot"));
						soldierState = SoldierState.Attack;
					}
					else if (dist0 < 5f && MoveAround(false))
					{
						travelUpdateTime = -10f;
						circleTime = 0f;
						AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
						soldierState = SoldierState.Circling;
					}
				}
				// Once within 3 units of the camera bounds, the archer stops and rests. Otherwise
				// it re-paths every 3 seconds.
				if (CameraSystem.Instance.InsideCameraBounds(transform, 3f))
				{
					StopMoving(0.25f);
					soldierState = SoldierState.Resting;
				}
				else
				{
					travelUpdateTime += TimeUtils.deltaTime;
					if (travelUpdateTime > 3f)
					{
						travelUpdateTime = 0f;
						MoveToward();
					}
				}
			}
			else if (soldierState == SoldierState.Resting)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				// Outside the camera bounds, idle time accumulates. After 1 second the archer goes
				// Idle with travelUpdateTime at 100, so the first Traveling frame re-paths at
				// once.
				if (!CameraSystem.Instance.InsideCameraBounds(transform, 1f))
				{
					idleTime += TimeUtils.deltaTime;
					if (idleTime > 1f)
					{
						travelUpdateTime = 100f;
						soldierState = SoldierState.Idle;
					}
				}
				else
				{
					restTime -= TimeUtils.deltaTime;
					// Circling needs an expired rest, a circleChance roll, and 5 seconds since any
					// enemy last circled, because the cooldown is shared on the blackboard.
					if (restTime <= 0f && UnityEngine.Random.value <= circleChance && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Circle) >= 5f)
					{
						bool foundAlly = false;
						if (CameraSystem.Instance != null)
						{
							// bounds.x to bounds.y is used as the visible x range. Circling starts
							// only if some other active enemy stands inside it.
							Vector2 bounds = CameraSystem.Instance.GetCameraBounds(1f);
							for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
							{
								EnemyBrain currEnemy = AIBlackboard.Instance.Enemies[i];
								if (currEnemy != this && currEnemy.gameObject.activeInHierarchy)
								{
									if (currEnemy.transform.position.x >= bounds.x && currEnemy.transform.position.x <= bounds.y)
									{
										foundAlly = true;
										break;
									}
								}
							}
						}
						if (foundAlly && MoveAround(true))
						{
							AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
							travelUpdateTime = -10f;
							circleTime = 0f;
							soldierState = SoldierState.Circling;
						}
					}
					else
					{
						bool shotQueued = false;
						// A shot needs an expired rest, no Attack or Throw action, and a ready
						// shootTime. The shared shoot cooldown (5 s on difficulty 0, otherwise 3
						// s) spaces out shots from different enemies.
						if (restTime <= 0f && (!HasAction("Attack") && !HasAction("Throw") && shootTime <= 0f))
						{
							float shootCD = ((int)GlobalVariables.Difficulty == 0 ? 5f : 3f);
							if (AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Shoot) > shootCD)
							{
								AIBlackboard.Instance.UpdateCooldown(AICooldownType.Shoot);
								currentActions.Add(new ShootAction(this, MaxAttackDistanceX * 1.5f, shootTime, true, "shoot"));
								soldierState = SoldierState.Attack;
								shotQueued = true;
							}
						}

						if (!shotQueued)
						{
							// Without a shot, the archer melee attacks if the target is within 1.5
							// times the x range.
							if (restTime <= 0f && (!HasAction(QueuedActionType.Combat) && dist0 < MaxAttackDistanceX * 1.5f && dist1 < maxAttackDistanceZ))
							{
								currentActions.Add(new PowerAttackAction(this, "attack1", 1.5f));
								soldierState = SoldierState.Attack;
								attackReactionTime = 0f;
							}
							else if (restTime <= 0f)
							{
								// Otherwise it dodges (50% chance) or spreads out. restTime
								// becomes the travel time: for example, 6 units at runSpeed 4
								// gives 1.5 s plus 0.1 to 0.25 s.
								if (UnityEngine.Random.value < 0.5f && DodgeTarget())
								{
									float moveTime = Vector3.Distance(transform.position, Destination);
									restTime = moveTime / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
									soldierState = SoldierState.Avoiding;
								}
								else if (SpreadOut(3f, true))
								{
									alwaysFaceTarget = false;
									float moveTime2 = Vector3.Distance(transform.position, Destination);
									restTime = moveTime2 / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
									soldierState = SoldierState.Avoiding;
								}
							}
						}
					}
				}
			}
			else if (soldierState == SoldierState.Attack)
			{
				// The attack is over once its queued actions have all finished.
				if (currentActions.Count == 0)
				{
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			else if (soldierState == SoldierState.Circling)
			{
				circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				// Circling ends after 5 seconds or on arrival within destinationFudgeDistance,
				// whichever comes first.
				if (circleTime >= 5f || Vector3.Distance(transform.position, Destination) <= destinationFudgeDistance)
				{
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
				else
				{
					if (dist0 <= MaxAttackDistanceX && dist1 <= maxAttackDistanceZ)
					{
						if (UnityEngine.Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
						{
							currentActions.Add(new PowerAttackAction(this, "attack1", 1.5f));
							soldierState = SoldierState.Attack;
							attackReactionTime = 0f;
						}
					}
				}
			}
			else if (soldierState == SoldierState.Avoiding)
			{
				restTime -= TimeUtils.deltaTime;
				// When the move time runs out, the archer keeps repositioning while shootTime is
				// positive. If neither dodging nor spreading succeeds, restTime stays at or below
				// zero and the attempt repeats next frame.
				if (restTime <= 0f)
				{
					if (shootTime > 0f)
					{
						if (UnityEngine.Random.value < 0.5f && DodgeTarget())
						{
							float moveTime = Vector3.Distance(transform.position, Destination);
							restTime = moveTime / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
							soldierState = SoldierState.Avoiding;
						}
						else if (SpreadOut(3f, true))
						{
							alwaysFaceTarget = false;
							float moveTime2 = Vector3.Distance(transform.position, Destination);
							restTime = moveTime2 / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
							soldierState = SoldierState.Avoiding;
						}
					}
					else
					{
						restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
						soldierState = SoldierState.Resting;
					}
				}
			}
		}
	}

	public override void NotifyDodgeTarget()
	{
		// An attack animation that is already playing is not interrupted by a dodge.
		if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			return;
		}
		if (DodgeTarget())
		{
			float moveTime = Vector3.Distance(transform.position, Destination);
			// The rest countdown covers the dodge travel, at walk or run speed, plus 0.25 to 0.5
			// s.
			restTime = moveTime / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.25f, 0.5f);
			soldierState = TribalArcherBrain.SoldierState.Resting;
		}
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// While offscreen against an edge-camping target, non-lethal hits skip base.OnDamaged.
		// Only health, a flash, the HUD, a shake and a short lunge are applied; lethal hits still
		// go through base handling.
		bool isCamping = IsOffscreen() && IsTargetEdgeCamping(3f);
		if (isCamping && vitals.Health - damageData.baseDamage > 0f)
		{
			vitals.Health -= damageData.baseDamage;
			colorController.Flash(damageFlashColor, 0.1f);
			SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
			ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
			if (Mathf.Abs(damageData.force.x) > 0f)
			{
				// Knockback scales with force.x capped at 2, for example -5 becomes -20 and 0.5
				// becomes 5.
				lungeVelocity = Mathf.Sign(damageData.force.x) * Mathf.Min(2f, Mathf.Abs(damageData.force.x)) * 10f;
			}
			else
			{
				// With no horizontal force, the archer is pushed away from the source at speed 10.
				Vector3 dir = source.transform.position.x > transform.position.x ? -Vector3.right : Vector3.right;
				lungeVelocity = dir.x * 10f;
			}
			lungeTime = 0.1f;
		}
		else
		{
			base.OnDamaged(source, damageData);
		}
		// Damage from another object while an action status is active resets the archer to Resting
		// with a fresh countdown.
		if (source != base.gameObject && currentStatus != ActionStatus.None)
		{
			soldierState = TribalArcherBrain.SoldierState.Resting;
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		}
	}

	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		// The "shoot" event spawns the arrow at arrowShootRoot and launches it along the root's
		// right axis at arrowSpeed. The arrow can damage objects tagged Player or Ally. All other
		// events go to the base class.
		if (arg == "shoot")
		{
			if (arrowPrefab != null && arrowShootRoot != null)
			{
				GameObject projectile = (GameObject)UnityEngine.Object.Instantiate(arrowPrefab, arrowShootRoot.position, arrowShootRoot.rotation);
				Projectile script = projectile.GetComponent<Projectile>();
				if (script != null)
				{
					script.damageTags = new string[]
					{
						"Player",
						"Ally"
					};
					script.source = base.gameObject;
					script.timeScaleType = TimeScaleType.Enemy;

					script.Toss(projectile.transform.right * arrowSpeed);
				}
				// The cooldown starts even if the spawned object has no Projectile component.
				shootTime = shootCooldown;
				if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
				{
					MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, transform);
				}
			}
		}
		else
		{
			base.OnAnimationEvent(name, arg, intArg, floatArg);
		}
	}

	protected override void NotifyKnockdownRecover()
	{
		// Clears queued actions before repositioning, using a tighter 1.5 spread radius than in
		// Resting.
		InterruptAll();
		if (UnityEngine.Random.value < 0.5f && DodgeTarget())
		{
			float moveTime = Vector3.Distance(transform.position, Destination);
			restTime = moveTime / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
			soldierState = TribalArcherBrain.SoldierState.Avoiding;
		}
		else if (SpreadOut(1.5f, true))
		{
			alwaysFaceTarget = false;
			float moveTime2 = Vector3.Distance(transform.position, Destination);
			restTime = moveTime2 / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
			soldierState = TribalArcherBrain.SoldierState.Avoiding;
		}
	}

	protected void MoveToward()
	{
		if (target != null)
		{
			// Aims at the target with a random depth offset of up to 3 units either way, snapped
			// to a navigable point within 3 units. If no point is found, Destination stays
			// unchanged, but the state still becomes Traveling.
			Vector3 dest = target.position;
			Vector3 nearest = Vector3.zero;
			dest.z += UnityEngine.Random.Range(-3f, 3f);
			if (NavUtils.GetNearestPosition(dest, 3f, int.MaxValue, out nearest))
			{
				Destination = nearest;
			}
			soldierState = TribalArcherBrain.SoldierState.Traveling;
		}
	}
}
