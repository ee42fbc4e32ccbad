/*
 * Runs an enemy archer as a state machine that SelectActions steps once per decision tick. It
 * moves between idle, travelling toward the target, resting on screen, queued melee or shoot
 * actions, circling, avoiding and, above level 1, a two-stage arrow barrage. Update flags running
 * for the moving states and ticks two timers: shootTime counts down from shootCooldown, which is
 * set when a "shoot" animation event spawns an arrow, and barrageTime counts up toward
 * barrageCooldown. restTime is a rest countdown, and while avoiding it also serves as the move's
 * duration. Damage, knockdown recovery and dodge notifications can force a new state and restTime.
 */
using UnityEngine;

public class RomanArcherBrain : EnemyBrain
{
	/// <summary>
	/// Each value has a branch in SelectActions; Attack, Traveling, Circling and Avoiding are the
	/// ones Update treats as running.
	/// </summary>
	public enum SoldierState
	{
		Idle = 0,
		Traveling = 1,
		Resting = 2,
		Attack = 3,
		Shooting = 4,
		Circling = 5,
		Avoiding = 6,
		Barraging = 7
	}

	public float arrowSpeed = 10f;

	public float shootCooldown = 1f;

	/// <summary>
	/// Each return to Resting draws restTime between restMinCountdown and restMaxCountdown; with
	/// both at zero, a rest ends on its first tick.
	/// </summary>
	public float restMinCountdown;

	public float restMaxCountdown;

	/// <summary>
	/// Compared as Random.value &lt;= circleChance on each tick where circling is otherwise
	/// allowed, so 0.5 passes about half of those ticks.
	/// </summary>
	public float circleChance = 0.5f;

	public Transform arrowShootRoot;

	public GameObject arrowPrefab;

	public float barrageCooldown = 10f;

	public GameObject barragePrefab;

	public string drawArrowAnimName = string.Empty;

	public string barrageAnimName = string.Empty;

	/// <summary>
	/// Above 1 this enables the barrage and removes the 2.5x X-distance limit on evasive moves.
	/// </summary>
	public int level = 1;

	private SoldierState soldierState;

	private float restTime;

	private float travelUpdateTime;

	private float travelOffsetDist;

	private float shootTime;

	private float currentUpSpeed;

	private float circleTime;

	private float barrageTime;

	/// <summary>
	/// False while the draw animation plays and true once the barrage object has been spawned.
	/// </summary>
	private bool barrageSpawned;

	public override bool CanGrapple()
	{
		return base.CanGrapple();
	}

	protected override void Start()
	{
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
		// A large start value lets the first encroach reaction pass the attackReactionTime >=
		// attackReactionCooldown check at once, unless the cooldown exceeds 100.
		attackReactionTime = 100f;
		// A random head start staggers when each archer's first barrage becomes possible.
		barrageTime = UnityEngine.Random.Range(0f, barrageCooldown);
		base.Start();
		// With two or more players, health is scaled and refilled; a max of 40 becomes 50.
		if (LevelController.Instance.PlayerCount >= 2)
		{
			vitals.maxHealth *= 1.25f;
			vitals.Health = vitals.maxHealth;
		}
	}

	protected override void Update()
	{
		// isRunning is set before base.Update runs.
		isRunning = soldierState == SoldierState.Attack || soldierState == SoldierState.Traveling || soldierState == SoldierState.Circling || soldierState == SoldierState.Avoiding;
		base.Update();
		// shootTime can go negative, which is harmless because it is only compared with <= 0;
		// barrageTime keeps growing until a barrage resets it.
		shootTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
		barrageTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			stateLabel.text = soldierState.ToString();
		}
	}

	protected override void SelectActions()
	{
		if (!(target != null))
		{
			return;
		}
		float distanceX = ((!(target == null)) ? Mathf.Abs(target.position.x - base.transform.position.x) : 0f);
		float distanceZ = ((!(target == null)) ? Mathf.Abs(target.position.z - base.transform.position.z) : 0f);
		HeroBrain cachedTargetHeroBrain = CachedTargetHeroBrain;
		// While the hero is down or stood up less than 0.25s ago, the archer pauses with a 0.25s
		// rest, except during Attack, Circling or Shooting.
		if (cachedTargetHeroBrain != null && (cachedTargetHeroBrain.IsKnockedDown || cachedTargetHeroBrain.TimeSinceStandUp < 0.25f) && soldierState != SoldierState.Attack && soldierState != SoldierState.Circling && soldierState != SoldierState.Shooting)
		{
			if (cachedTargetHeroBrain.IsFloored)
			{
				FaceTarget();
			}
			StopMoving(0.25f);
			enemyAnimation.enabled = true;
			enemyAnimation.TimeScale = 1f;
			soldierState = SoldierState.Resting;
			restTime = 0.25f;
		}
		else
		{
			if (soldierState == SoldierState.Idle)
			{
				// Idle aims straight at the target, while MoveToward later adds a random z offset.
				Destination = target.position;
				soldierState = SoldierState.Traveling;
				// Clearing currentAttackData once no actions are queued stops OnAnimationEvent
				// from acting on a finished attack.
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				return;
			}
			if (soldierState == SoldierState.Traveling)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				if (distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
				{
					currentActions.Add(new PowerAttackAction(this, "attack1", 1.5f));
					soldierState = SoldierState.Attack;
					attackReactionTime = 0f;
				}
				// Travel stops once the archer is within the camera bounds with a margin of 3.
				// Otherwise it re-paths every 3 seconds; when arriving from Resting,
				// travelUpdateTime is 100, so the first Traveling tick calls MoveToward at once.
				if (CameraSystem.Instance.InsideCameraBounds(base.transform, 3f))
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
				return;
			}
			if (soldierState == SoldierState.Resting)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				// An archer left off camera for more than 1 second of idleTime goes back to Idle
				// and travels again.
				if (!CameraSystem.Instance.InsideCameraBounds(base.transform, 1f))
				{
					idleTime += TimeUtils.deltaTime;
					if (idleTime > 1f)
					{
						travelUpdateTime = 100f;
						soldierState = SoldierState.Idle;
					}
					return;
				}
				restTime -= TimeUtils.deltaTime;
				// Circling needs an expired rest, a passed chance roll and 5 seconds since any
				// enemy last circled, a cooldown shared through AIBlackboard. This branch returns
				// whether or not circling starts, so no other rest option runs on that tick.
				if (restTime <= 0f && UnityEngine.Random.value <= circleChance && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Circle) >= 5f)
				{
					bool otherEnemyOnScreen = false;
					if (CameraSystem.Instance != null)
					{
						Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
						for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
						{
							// An enemy counts only if it is not this archer, is active, has
							// visibleToOtherEnemies set and has an x position between
							// cameraBounds.x and cameraBounds.y.
							if (!(AIBlackboard.Instance.Enemies[i] != this) || !AIBlackboard.Instance.Enemies[i].gameObject.activeInHierarchy || !AIBlackboard.Instance.Enemies[i].visibleToOtherEnemies || !(AIBlackboard.Instance.Enemies[i].transform.position.x >= cameraBounds.x) || !(AIBlackboard.Instance.Enemies[i].transform.position.x <= cameraBounds.y))
							{
								continue;
							}
							otherEnemyOnScreen = true;
							break;
						}
					}
					if (otherEnemyOnScreen && MoveAround(true))
					{
						AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
						travelUpdateTime = -10f;
						circleTime = 0f;
						soldierState = SoldierState.Circling;
					}
					return;
				}
				// Options after rest are tried in this order: evade when another enemy is
				// attacking, then barrage, then shoot, then melee. Each requires restTime <= 0.
				if (restTime <= 0f && otherAttackingEnemy != null && (level > 1 || distanceX <= MaxAttackDistanceX * 2.5f) && distanceZ <= maxAttackDistanceZ)
				{
					if (UnityEngine.Random.value < 0.5f && DodgeTarget())
					{
						float dodgeDistance = Vector3.Distance(base.transform.position, Destination);
						// The move time is distance over runSpeed plus a margin: 3 units at
						// runSpeed 6 gives 0.5s, plus 0.1–0.25s.
						restTime = dodgeDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
						soldierState = SoldierState.Avoiding;
					}
					else if (SpreadOut(1.5f, true))
					{
						alwaysFaceTarget = false;
						float spreadDistance = Vector3.Distance(base.transform.position, Destination);
						restTime = spreadDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
						soldierState = SoldierState.Avoiding;
					}
				}
				else if (restTime <= 0f && level > 1 && barrageTime >= barrageCooldown && !string.IsNullOrEmpty(barrageAnimName) && !string.IsNullOrEmpty(drawArrowAnimName))
				{
					// The barrage needs level > 1, an elapsed cooldown and both animation names
					// set. Here the draw animation starts, and the Barraging branch handles the
					// release.
					StopMoving(0.25f);
					FaceTarget();
					enemyAnimation.PlayOnce(drawArrowAnimName, 0f, 1f, 0f, 0f);
					barrageTime = 0f;
					barrageSpawned = false;
					soldierState = SoldierState.Barraging;
				}
				else if (restTime <= 0f && !HasAction("Attack") && !HasAction("Throw") && shootTime <= 0f && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Shoot) > ((GlobalVariables.Difficulty != 0) ? 5f : 8f))
				{
					// Shooting also needs this archer's shootTime to have run out and the shared
					// Shoot cooldown: more than 8s on difficulty 0, otherwise more than 5s.
					// Updating that cooldown delays every other shooter.
					AIBlackboard.Instance.UpdateCooldown(AICooldownType.Shoot);
					currentActions.Add(new ShootAction(this, MaxAttackDistanceX * 1.5f, 0.1f, true, "shoot"));
					soldierState = SoldierState.Attack;
				}
				else if (restTime <= 0f && distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
				{
					currentActions.Add(new PowerAttackAction(this, "attack1", 1.5f));
					soldierState = SoldierState.Attack;
					attackReactionTime = 0f;
				}
				return;
			}
			if (soldierState == SoldierState.Attack)
			{
				// Attack waits for all queued actions to finish and then rests for a freshly drawn
				// time.
				if (currentActions.Count == 0)
				{
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
				return;
			}
			if (soldierState == SoldierState.Circling)
			{
				circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				// Circling ends after 5s of enemy-scaled time or on reaching Destination within
				// destinationFudgeDistance.
				if (circleTime >= 5f || Vector3.Distance(base.transform.position, Destination) <= destinationFudgeDistance)
				{
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
				else if (distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
				{
					currentActions.Add(new PowerAttackAction(this, "attack1", 1.5f));
					soldierState = SoldierState.Attack;
					attackReactionTime = 0f;
				}
				return;
			}
			if (soldierState == SoldierState.Avoiding)
			{
				// When the move time runs out, a positive shootTime means a recent shot, so the
				// archer moves again; otherwise it rests. If neither DodgeTarget nor SpreadOut
				// succeeds, restTime stays <= 0 and both are retried on the next tick.
				restTime -= TimeUtils.deltaTime;
				if (restTime <= 0f)
				{
					if (shootTime > 0f)
					{
						if (UnityEngine.Random.value < 0.5f && DodgeTarget())
						{
							float dodgeDistance = Vector3.Distance(base.transform.position, Destination);
							restTime = dodgeDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
							soldierState = SoldierState.Avoiding;
						}
						else if (SpreadOut(1.5f, true))
						{
							alwaysFaceTarget = false;
							float spreadDistance = Vector3.Distance(base.transform.position, Destination);
							restTime = spreadDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
							soldierState = SoldierState.Avoiding;
						}
					}
					else
					{
						restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
						soldierState = SoldierState.Resting;
					}
				}
				return;
			}
			if (soldierState == SoldierState.Barraging)
			{
				// Refreshing both values every tick makes the cooldown count from the barrage's
				// end and keeps the archer still throughout.
				barrageTime = 0f;
				moveLockTime = 0.1f;
				if (barrageSpawned)
				{
					if (!enemyAnimation.IsPlaying(barrageAnimName))
					{
						restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
						soldierState = SoldierState.Resting;
					}
				}
				else if (!enemyAnimation.IsPlaying(drawArrowAnimName))
				{
					// After the draw animation ends, the barrage object spawns 10 units above the
					// archer and is aimed explicitly at the target with the archer as
					// overrideSource. When the barrage animation ends, the archer rests.
					GameObject barrage = UnityEngine.Object.Instantiate(barragePrefab, base.transform.position + Vector3.up * 10f, Quaternion.identity);
					ProjectileSpawner spawner = barrage.GetComponent<ProjectileSpawner>();
					spawner.targetType = ProjectileSpawner.TargetType.Explicit;
					spawner.target = target.gameObject;
					spawner.overrideSource = base.gameObject;
					barrageSpawned = true;
					enemyAnimation.PlayOnce(barrageAnimName, 0f, 1f, 0f, 0f);
				}
			}
		}
	}

	public override void NotifyDodgeTarget()
	{
		// Dodges only when no current attack animation is playing. The rest lasts the dodge
		// distance over walk or run speed, depending on isRunning, plus 0.25–0.5s.
		if (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			if (DodgeTarget())
			{
				float dodgeDistance = Vector3.Distance(base.transform.position, Destination);
				restTime = dodgeDistance / ((!isRunning) ? walkSpeed : runSpeed) + UnityEngine.Random.Range(0.25f, 0.5f);
				soldierState = SoldierState.Resting;
			}
		}
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// When the archer is offscreen and the target is edge camping, a non-lethal hit is applied
		// here instead of by the base: health drops, the archer flashes, its HUD shows, it shakes
		// and lunges for 0.1s. A lethal hit still goes to the base.
		bool edgeCamped = IsOffscreen() && IsTargetEdgeCamping(3f);
		if (edgeCamped && vitals.Health - damageData.baseDamage > 0f)
		{
			vitals.Health -= damageData.baseDamage;
			colorController.Flash(damageFlashColor, 0.1f);
			SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
			ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
			// A strong force carries over: force.x of -2 gives a lunge of -10. Otherwise the
			// archer lunges at 5 units per second away from the source.
			if (Mathf.Abs(damageData.force.x) >= 1f)
			{
				lungeVelocity = damageData.force.x * 5f;
			}
			else
			{
				Vector3 vector = ((!(source.transform.position.x > base.transform.position.x)) ? Vector3.right : (-Vector3.right));
				lungeVelocity = vector.x * 5f;
			}
			lungeTime = 0.1f;
		}
		else
		{
			base.OnDamaged(source, damageData);
		}
		// A hit from another object while currentStatus is not its zero value restarts the rest.
		if (source != base.gameObject && currentStatus != 0)
		{
			soldierState = SoldierState.Resting;
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		}
	}

	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		// Arrows fire only during an attack with data. Each spawns 0.05 back along -z, damages
		// Player and Ally tags, and flies along its right axis at arrowSpeed.
		if (arg == "shoot" && currentAttackData != null)
		{
			if (!(arrowPrefab != null) || !(arrowShootRoot != null))
			{
				return;
			}
			GameObject arrow = UnityEngine.Object.Instantiate(arrowPrefab, arrowShootRoot.position - Vector3.forward * 0.05f, arrowShootRoot.rotation);
			Projectile projectile = arrow.GetComponent<Projectile>();
			if (projectile != null)
			{
				projectile.damageTags = new string[2] { "Player", "Ally" };
				projectile.source = base.gameObject;
				projectile.timeScaleType = TimeScaleType.Enemy;
				projectile.Toss(arrow.transform.right * arrowSpeed);
			}
			// The cooldown resets even when the arrow has no Projectile component.
			shootTime = shootCooldown;
			if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, base.transform);
			}
		}
		else if (arg != "attacksound" || currentAttackData != null)
		{
			// "attacksound" events are dropped while no attack data exists; every other event goes
			// to the base.
			base.OnAnimationEvent(name, arg, intArg, floatArg);
		}
	}

	protected override void NotifyKnockdownRecover()
	{
		// After clearing actions, a melee counter has a 50% chance within 1.5x X and 1.25x Z
		// range; failing that, a dodge has a 50% chance, then a spread is tried. If all three
		// fail, the state is unchanged.
		InterruptAll();
		if (!(target != null))
		{
			return;
		}
		float distanceX = Mathf.Abs(base.transform.position.x - target.position.x);
		float distanceZ = Mathf.Abs(base.transform.position.z - target.position.z);
		if (UnityEngine.Random.value < 0.5f && distanceX <= MaxAttackDistanceX * 1.5f && distanceZ <= maxAttackDistanceZ * 1.25f)
		{
			currentActions.Add(new PowerAttackAction(this, "attack1", 1.5f));
			soldierState = SoldierState.Attack;
			attackReactionTime = 0f;
		}
		else if (UnityEngine.Random.value < 0.5f && DodgeTarget())
		{
			isRunning = true;
			float dodgeDistance = Vector3.Distance(base.transform.position, Destination);
			restTime = dodgeDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
			soldierState = SoldierState.Avoiding;
		}
		else if (SpreadOut(1.5f, true))
		{
			isRunning = true;
			alwaysFaceTarget = false;
			float spreadDistance = Vector3.Distance(base.transform.position, Destination);
			restTime = spreadDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
			soldierState = SoldierState.Avoiding;
		}
	}

	protected void MoveToward()
	{
		if (!(target != null))
		{
			return;
		}
		// The target point gets a random z offset of ±3 and snaps to the nearest nav position
		// within 3. If none is found, Destination is kept, but the state still becomes Traveling.
		Vector3 from = target.position;
		Vector3 to = Vector3.zero;
		from.z += UnityEngine.Random.Range(-3f, 3f);
		if (NavUtils.GetNearestPosition(from, 3f, int.MaxValue, out to))
		{
			Destination = to;
		}
		soldierState = SoldierState.Traveling;
	}
}
