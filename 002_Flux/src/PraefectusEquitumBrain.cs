/*
 * Runs a boss enemy as a state machine built on EnemyBrain. Each frame, Update drops dead or
 * destroyed reinforcements from its list, sets short turn and move locks, and advances the
 * cooldown timers. On the last life it also applies enraged stats and flashing, and it finishes a
 * delayed grapple break. SelectActions then moves soldierState from travel and rest into spawning
 * reinforcements, lunge combos, wall-jump slams, attack chains or dodges. Animation events drive
 * the timed parts: the roar spawns reinforcements through a coroutine, and the wall-jump stages
 * pick, clamp and tween to a landing point before the slam sends out shockwave attack zones.
 * OnDamaged, knockdown recovery and direction changes share soldierState, restTime and the timers,
 * and each can start a counter or a kick.
 */
using UnityEngine;
using UnityEngine.AI;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using System.Collections;

public class PraefectusEquitumBrain : EnemyBrain 
{
	/// <summary>
	/// States of the brain. SelectActions runs exactly one branch per call, chosen by the current
	/// value.
	/// </summary>
	public enum SoldierState
	{
		Idle,
		Traveling,
		Resting,
		Attack,
		Spawning,
		Countering,
		Staggering,
		Lunging,
		WallApproaching,
		WallJumping,
		GrappleBreaking,
		ShortLunging
	}
	
	/// <summary>
	/// Holds one group per boss life. DelayedSpawnReinforcements picks the group at index Lives - 1
	/// and takes objects from spawnPool before instantiating new ones from spawns.
	/// </summary>
	[System.Serializable]
	public class ReinforcementSpawnGroup
	{
		public SpawnChance[] spawns;
		[HideInInspector]
		public List<GameObject> spawnPool = new List<GameObject>();
	}

	/// <summary>
	/// Bounds of the random rest time chosen whenever a state finishes and returns to Resting.
	/// </summary>
	public float restMinCountdown;
	public float restMaxCountdown;
	/// <summary>
	/// Seconds that must pass before the next reinforcement call. Update holds the timer at 0 while
	/// the reinforcement cap is full, so the full cooldown starts only after a reinforcement dies.
	/// </summary>
	public float spawnReinforcementsCooldown = 15;
	/// <summary>
	/// This and the three fields below take effect only while vitals.Lives is 1.
	/// </summary>
	public float enragedWalkSpeed = 5;
	public float enragedRunSpeed = 8;
	public float enragedAttackSpeed = 2;
	/// <summary>
	/// Flash interval at full health. Update scales it by the health fraction, so it reaches 0 as
	/// health drains.
	/// </summary>
	public float enragedBaseFlashCooldown = 5;
	/// <summary>
	/// The "stagger" animation event pushes the boss backwards at this speed for staggerLungeTime
	/// seconds.
	/// </summary>
	public float staggerLungeSpeed = 10;
	public float staggerLungeTime = 0.4f;
	public float lungeCooldown = 10;
	public float wallJumpCooldown = 10;
	/// <summary>
	/// Length of the LeanTween move to wallJumpTarget.
	/// </summary>
	public float wallJumpTweenDuration = 0.5f;
	public float lungeAnimEndTime = 1;
	public float shortLungeSpeed = 10;
	/// <summary>
	/// Compared against Random.value, so 0.5 means a kick half of the time the range checks pass.
	/// </summary>
	public float kickAttackChance = 0.5f;
	/// <summary>
	/// Largest x distance the wall-jump landing point may be from the boss when the target is
	/// chosen.
	/// </summary>
	public float maxSlamRange = 8;

	/// <summary>
	/// Attack names are looked up with FindAttackActionData in Start.
	/// </summary>
	public string counterAttackName = string.Empty;
	public string kickAttackName = string.Empty;
	/// <summary>
	/// Besides its own lookup, the lunge name is used with the suffixes "_short" and "2". Any
	/// current attack whose name contains it is treated as a lunge.
	/// </summary>
	public string lungeAttackName = string.Empty;
	public string lungeAttackChargeSoundName = string.Empty;
	public float lungeAnimStartTime;
	public string[] attackComboNames;
	public string spawnAnimName = string.Empty;
	public string grappleBreakAttackName = string.Empty;
	public string staggerAnimName = string.Empty;
	public string wallJumpAttackAnimName = string.Empty;
	public string groundBurstSoundName = string.Empty;
	public string slamEffectName = string.Empty;
	public string shockwaveEffectName = string.Empty;
	public string[] wallSlamSoundNames;
	public string wallJumpAttackName = string.Empty;
	public string wallJumpSoundName = string.Empty;
	public string roarVoiceName = string.Empty;
	
	public Color enragedColor = Color.red;
	/// <summary>
	/// Base reinforcement cap. ReinforcementCount can raise it by one, and three times this value
	/// is preloaded.
	/// </summary>
	public int maxReinforcementSpawns = 2;
	public int maxLungeCombo = 3;
	public GameObject slamHighlightPrefab;
	public Transform staggerRoot;
	public Transform slamEffectTarget;
	/// <summary>
	/// Activated one after another by ShowSlamEffects. OnSlamAttackDamageCallback overwrites their
	/// damage with the wall-slam attack data.
	/// </summary>
	public AttackZone[] forwardSlamAttackZones;
	public AttackZone[] backSlamAttackZones;
	/// <summary>
	/// If left empty, Start fills this from the children of a scene object named "WallJumps".
	/// </summary>
	public Transform[] wallJumpPoints;

	public ReinforcementSpawnGroup[] reinforcementSpawns;

	private SoldierState soldierState;
	/// <summary>
	/// Cached in Start from the attack names above. The code below uses these fields without null
	/// checks.
	/// </summary>
	private EnemyBrain.AttackActionData shortLungeData;
	private EnemyBrain.AttackActionData longLungeData;
	private EnemyBrain.AttackActionData longLungeData2;
	private EnemyBrain.AttackActionData wallSlamActionData;
	private EnemyBrain.AttackActionData counterAttackAction;
	private EnemyBrain.AttackActionData kickAttackAction;

	/// <summary>
	/// Counts down while Resting. It is set from the random rest range, from the travel time of a
	/// dodge, or from the stagger animation length.
	/// </summary>
	private float restTime;
	/// <summary>
	/// Time spent in Traveling since the last re-path. A value of 100 forces an immediate decision.
	/// </summary>
	private float travelUpdateTime;
	private float travelOffsetDist;
	private float circleTime;
	private float jumpDodgeTime;

	/// <summary>
	/// These timers count up in Update and gate reinforcements, flashes, lunge combos, wall jumps
	/// and dodges.
	/// </summary>
	private float spawnReinforcementsTime;
	private float counterTime;
	private float enragedFlashTime;
	private float lungeComboTime;
	private float wallJumpTime;
	private float dodgeTime;

	/// <summary>
	/// Vitals of reinforcements currently alive. Update prunes it every frame, and its size is
	/// checked against ReinforcementCount.
	/// </summary>
	private List<Vitals> spawned = new List<Vitals>();

	/// <summary>
	/// Prompt id destroyed through PromptManager on grappling, knockdown, death and reinforcement
	/// spawning, then reset to empty.
	/// </summary>
	private string promptId = string.Empty;
	/// <summary>
	/// When true, Update breaks out of a grapple once grappleTime reaches grappleBreakDelay.
	/// </summary>
	private bool breakingGrapple;

	/// <summary>
	/// Hidden child transform created in Start. It is moved around to anchor each shockwave effect.
	/// </summary>
	private Transform tempEffectTarget;

	/// <summary>
	/// Computed by the "walljumpstage2" event and used by "walljumpstage3" as the tween
	/// destination.
	/// </summary>
	private Vector3 wallJumpTarget = Vector3.zero;
	private Transform currentWallJumpPoint;
	/// <summary>
	/// Lunges finished in the current combo. 0 selects longLungeData and any later lunge selects
	/// longLungeData2.
	/// </summary>
	private int currentLungeCombo;
	/// <summary>
	/// True from "walljumpstage1" until the wall-jump animation ends. While set, OnDamaged ignores
	/// all damage.
	/// </summary>
	private bool isWallSlamming;

	/// <summary>
	/// The boss can be grappled standing up, but not on the ground and not with a weapon push.
	/// </summary>
	public override bool CanGrapple()
	{
		return true;
	}

	public override bool CanGroundGrapple()
	{
		return false;
	}

	public override bool CanWeaponPush()
	{
		return false;
	}

	/// <summary>
	/// Returns false on every path. If the boss is not staggering, wall jumping or spawning, and no
	/// attack animation is playing, it cancels its actions, faces the grappler and queues the
	/// grapple-break attack instead.
	/// </summary>
	public override bool PreGrapple(HeroBrain grappler)
	{
		EnemyBrain.AttackActionData grappleBreak = FindAttackActionData(grappleBreakAttackName);
		if(soldierState != SoldierState.Staggering && soldierState != SoldierState.WallApproaching && soldierState != SoldierState.WallJumping && soldierState != SoldierState.Spawning)
		{
			if(currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName))
			{
				if(grappleBreak != null)
				{
					InterruptAll();
					FaceTarget();
					currentActions.Add(new SingleAttackAction(this, grappleBreak, true));
					soldierState = SoldierState.GrappleBreaking;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// The first lunge of a combo uses the first long-lunge data and every follow-up uses the
	/// second.
	/// </summary>
	public EnemyBrain.AttackActionData LungeActionData
	{
		get 
		{ 
			return currentLungeCombo == 0 ? longLungeData : longLungeData2;
		}
	}
	
	/// <summary>
	/// Example with maxReinforcementSpawns = 2: single player or no LevelController gives 2. Two
	/// players with lives left gives 3. Two players where either is out of lives gives 2.
	/// </summary>
	public int ReinforcementCount
	{
		get
		{
			if(LevelController.Instance == null || LevelController.Instance.PlayerCount <= 1)
			{
				return maxReinforcementSpawns;
			}
			if(LevelController.Instance.players[0].Vitals.Lives > 0 && LevelController.Instance.players[1].Vitals.Lives > 0)
			{
				return maxReinforcementSpawns + 1;
			}
			return maxReinforcementSpawns;
		}
	}
	
	protected override void Start()
	{
		// The random starting values stagger behaviour, so a fresh boss does not spawn, lunge and
		// wall jump all on its first rest.
		restTime = Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = Random.Range(0.5f, 1f);
		// A large reaction time at spawn.
		attackReactionTime = 100f;
		
		spawnReinforcementsTime = Random.Range(0, spawnReinforcementsCooldown);
		lungeComboTime = Random.Range(0, lungeCooldown);
		wallJumpTime = Random.Range(0, wallJumpCooldown);
		
		// Three lives drive the phases. Lives - 1 indexes reinforcementSpawns, lunge combos
		// continue only at 2 lives or fewer, and wall jumps and enraged stats need exactly 1.
		vitals.Lives = 3;
		
		// With two or more players, health is raised by half and refilled, for example 400 becomes
		// 600.
		if(LevelController.Instance.PlayerCount >= 2)
		{
			vitals.maxHealth *= 1.5f;
			vitals.Health = vitals.maxHealth;
		}
		
		canDoubleBounce = false;
		canImpale = false;
		
		// Anchor for shockwave effects. It is hidden from the hierarchy, parented to the boss and
		// destroyed in OnDestroy.
		GameObject tempTargetObj = new GameObject("TempEffectTarget");
		tempTargetObj.hideFlags = HideFlags.HideInHierarchy;
		tempEffectTarget = tempTargetObj.transform;
		tempEffectTarget.parent = transform;
		
		for(int i = 0; i < forwardSlamAttackZones.Length; i++)
		{
			// Removing the handler before adding it keeps a single subscription even if Start runs
			// again on the same zones.
			forwardSlamAttackZones[i].OnAttackSuccess -= OnSlamAttackSuccess;
			forwardSlamAttackZones[i].OnAttackSuccess += OnSlamAttackSuccess;
			forwardSlamAttackZones[i].AttackDamageCallback = OnSlamAttackDamageCallback;
		}
		
		for(int i = 0; i < backSlamAttackZones.Length; i++)
		{
			backSlamAttackZones[i].OnAttackSuccess -= OnSlamAttackSuccess;
			backSlamAttackZones[i].OnAttackSuccess += OnSlamAttackSuccess;
			backSlamAttackZones[i].AttackDamageCallback = OnSlamAttackDamageCallback;
		}

		base.Start();
		
		// The short lunge and the follow-up lunge are found by adding suffixes to lungeAttackName.
		shortLungeData = FindAttackActionData(lungeAttackName + "_short");
		longLungeData = FindAttackActionData(lungeAttackName);
		longLungeData2 = FindAttackActionData(lungeAttackName + "2");
		wallSlamActionData = FindAttackActionData(wallJumpAttackName);
		counterAttackAction = FindAttackActionData(counterAttackName);
		kickAttackAction = FindAttackActionData(kickAttackName);

		// Fallback when no points are assigned: every child of "WallJumps", in child order. If
		// that object is missing, the array stays empty and wall jumps never trigger.
		if(wallJumpPoints == null || wallJumpPoints.Length == 0)
		{
			GameObject obj = GameObject.Find("WallJumps");
			if(obj != null)
			{
				wallJumpPoints = new Transform[obj.transform.childCount];
				for(int i = 0; i < obj.transform.childCount; i++)
				{
					wallJumpPoints[i] = obj.transform.GetChild(i);
				}
			}
		}
	}

	protected override void OnDestroy()
	{
		// Removes the hidden effect anchor made in Start.
		if(tempEffectTarget != null)
		{
			Destroy(tempEffectTarget.gameObject);
		}

		base.OnDestroy();
	}

	protected override void Update()
	{
		// Removes destroyed or dead reinforcements in place. The index advances only when an entry
		// is kept, so no entry is skipped after a removal.
		int i = 0;
		while(i < spawned.Count)
		{
			if(spawned[i] == null || spawned[i].Health <= 0)
			{
				spawned.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}

		int reinforcementCount = ReinforcementCount;
		// While the cap is reached, the cooldown stays at 0.
		if(spawned.Count >= reinforcementCount)
		{
			spawnReinforcementsTime = 0;
		}

		// During an attack or counter, if the target is on the side already faced, turning is
		// delayed by 0.25 s.
		if(soldierState == SoldierState.Attack || soldierState == SoldierState.Countering)
		{
			if(currentAttackData != null && target != null)
			{
				int newDirection = target.position.x > transform.position.x ? 1 : -1;
				if(newDirection == Direction)
				{
					turnReactionTime = 0.25f;
				}
			}
		}
		
		if(soldierState == SoldierState.Countering)
		{
			alwaysFaceTarget = false;
			turnReactionTime = 0.1f;
		}
		
		// Refreshed every frame, so movement and turning stay locked for as long as a lunge state
		// or the spawn animation lasts.
		if(soldierState == SoldierState.Lunging || soldierState == SoldierState.ShortLunging || enemyAnimation.IsPlaying(spawnAnimName))
		{
			moveLockTime = 0.1f;
			turnReactionTime = 0.1f;
		}

		// The base update runs after the lock and turn values above are set for this frame.
		base.Update();
		
		float deltaTime = TimeUtils.GetDeltaTime(currentTimeScaleType);
		spawnReinforcementsTime += deltaTime;
		enragedFlashTime += deltaTime;
		lungeComboTime += deltaTime;
		wallJumpTime += deltaTime;
		dodgeTime += deltaTime;

		if(vitals.Lives == 1)
		{
			walkSpeed = enragedWalkSpeed;
			runSpeed = enragedRunSpeed;
			attackSpeedBonus = enragedAttackSpeed;
			// Flash interval falls with health. Example: maxHealth 600, Health 150 gives Lerp(0,
			// 5, 0.25) = 1.25 s. Flashes happen only while the colour controller is in Tint mode.
			float enragedFlashCooldown = Mathf.Lerp(0, enragedBaseFlashCooldown, vitals.Health / vitals.maxHealth);
			if(currentStatus != ActionStatus.Dead && currentStatus != ActionStatus.Dying && enragedFlashTime >= enragedFlashCooldown && colorController.EffectType == SpineColorEffectType.Tint)
			{
				colorController.Flash(enragedColor, 0.25f);
				enragedFlashTime = 0;
			}
		}
		
		// Delayed grapple break. Once grappleTime reaches grappleBreakDelay, the boss ends the
		// grapple, pushes the hero off and stuns them, then plays the break attack with no
		// reaction delay.
		if(vitals != null && !vitals.IsDead && breakingGrapple && currentStatus == ActionStatus.Grappling && !string.IsNullOrEmpty(grappleBreakAttackName))
		{
			grappleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
			if(grappleTime >= grappleBreakDelay)
			{
				EnemyBrain.AttackActionData grappleBreak = FindAttackActionData(grappleBreakAttackName);
				if(grappleBreak != null)
				{
					NotifyEndGrappling();
					
					HeroBrain heroBrain = GetGrapplingPlayer();
					if(heroBrain != null)
					{
						heroBrain.NotifyGrappleBroken(0.75f);
						heroBrain.characterInput.ResetMovement();
						Spine.Animation grappleBreakAnim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(grappleBreak.animName);
						if(grappleBreakAnim == null)
						{
							heroBrain.characterInput.Stun(0.4f);
						}
						else
						{
							// The stun lasts as long as the break animation, scaled by
							// AnimSpeedFactor. If that animation is not found, a fixed 0.4 s is
							// used.
							heroBrain.characterInput.Stun(grappleBreakAnim.Duration * enemyAnimation.AnimSpeedFactor);
						}
					}
					
					FaceTarget();
					currentActions.Add(new SingleAttackAction(this, grappleBreak, true));
					soldierState = SoldierState.Attack;
					attackReactionTime = 0;
				}
			}
		}
		
		// On final death with reinforcements still alive, a hidden object tagged "Player" acts as
		// the damage source, so each reinforcement takes it as a player hit. The hit deals 10000
		// damage, ignores block, knocks down, and pushes away from the boss with force 3. Clearing
		// the list afterwards makes this run once.
		if(vitals.IsDead && vitals.Lives <= 0 && spawned.Count > 0)
		{
			GameObject obj = new GameObject("StaticDamageSource");
			obj.hideFlags = HideFlags.HideInHierarchy;
			obj.tag = "Player";
			obj.transform.parent = transform;
			
			DamageData damageData = new DamageData();
			damageData.baseDamage = 10000;
			damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
			damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
			damageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
			damageData.knockup = 1.8f;
			
			for(int j = 0; j < spawned.Count; j++)
			{
				EnemyBrain brain = spawned[j].GetComponent<EnemyBrain>();
				if(brain != null && !brain.Vitals.IsDead)
				{
					if(brain.transform.position.x < transform.position.x)
					{
						damageData.force = -Vector3.right * 3;
					}
					else
					{
						damageData.force = Vector3.right * 3;	
					}
					
					brain.OnDamaged(obj, damageData);
				}
			}
			
			spawned.Clear();
		}

		// Attacking and travelling always use run speed.
		if(soldierState == SoldierState.Attack || soldierState == SoldierState.Traveling)
		{
			isRunning = true;
		}

		// Debug text showing state, status, first action and timers, updated only while the label
		// is visible.
		if(stateLabel != null && stateLabelParent.activeSelf)
		{
			stateLabel.text = soldierState.ToString() + " - " + currentStatus + " " + (currentActions.Count > 0 ? "Action: " + currentActions[0].GetName() : string.Empty)
				+ "\nRunning: " + isRunning + " Rest t: " + restTime.ToString("N1") + " Attack t: " + attackTime.ToString("N1") + " Speed boost: " + speedBoost.ToString("N2")
					+ " Pause t: " + pauseTime.ToString("N1") + " Stun t: " + stunTime.ToString("N1") + " Turn t: " + turnReactionTime.ToString("N1") + " Move speed: " + moveSpeed.ToString("N2");
		}
	}

	/// <summary>
	/// Decides the next step from soldierState, but only while the boss can move and is alive.
	/// </summary>
	protected override void SelectActions()
	{
		if(canMove && !vitals.IsDead)
		{
			Vector3 position = CachedTransform.position;
			// Distances are 0 when there is no target, so range checks below pass in that case.
			float targetDistanceX = target == null ? 0 : Mathf.Abs(target.position.x - position.x);
			float targetDistanceZ = target == null ? 0 : Mathf.Abs(target.position.z - position.z);
			jumpDodgeTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
			HeroBrain heroBrain = CachedTargetHeroBrain;
			// If the target hero is knocked down and the boss is not committed to a counter,
			// lunge, wall jump or spawn, it backs off. It stops, resumes animation at normal speed
			// and rests for 0.25 s.
			if(heroBrain != null && soldierState != SoldierState.Countering && soldierState != SoldierState.Lunging && soldierState != SoldierState.WallApproaching && soldierState != SoldierState.WallJumping && soldierState != SoldierState.Spawning && heroBrain.IsKnockedDown)
			{
				if(heroBrain.IsFloored)
				{
					FaceTarget();
				}
				StopMoving(0.25f);
				enemyAnimation.enabled = true;
				enemyAnimation.TimeScale = 1;
				soldierState = SoldierState.Resting;
				restTime = 0.25f;
			}
			else if(soldierState == SoldierState.Idle)
			{
				if(target != null)
				{
					Destination = target.position;
					soldierState = SoldierState.Traveling;
				}
				
				if(currentActions.Count == 0)
				{
					currentAttackData = null;
				}
			}
			else if(soldierState == SoldierState.Traveling)
			{
				if(currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				alwaysFaceTarget = false;
				// Once travel has run past 0.5 s inside the camera bounds (margin 3), the boss
				// rests. Otherwise it re-paths every 3 s. Coming from Idle with travelUpdateTime =
				// 100, an off-screen boss re-paths at once and resets the timer.
				if(travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(position, 3f))
				{
					StopMoving(0.25f);
					soldierState = SoldierState.Resting;
				}
				else
				{
					travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if(travelUpdateTime > 3)
					{
						travelUpdateTime = 0;
						MoveToward();
					}
				}
			}
			else if(soldierState == SoldierState.Resting)
			{
				if(currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				
				alwaysFaceTarget = true;
				isRunning = false;
				
				// Off-screen for more than a second of idleTime sends the boss back to Idle.
				// travelUpdateTime = 100 makes the next Traveling frame act immediately.
				if(!CameraSystem.Instance.InsideCameraBounds(position, 1))
				{
					idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if(idleTime > 1)
					{
						travelUpdateTime = 100;
						soldierState = SoldierState.Idle;
					}
				}
				else
				{
					restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					// When rest ends, options are tried in priority order: reinforcements, lunge
					// combo, wall jump (last life only), attack chain, dodge. If none applies,
					// restTime stays at or below 0 and the choice is retried next frame.
					if(target != null && restTime <= 0)
					{
						if(spawnReinforcementsTime >= spawnReinforcementsCooldown && spawned.Count < ReinforcementCount && !string.IsNullOrEmpty(spawnAnimName)) 
						{
							spawnReinforcementsTime = 0;
							// Only the animation starts here. The actual spawning happens on its
							// "roar" event.
							enemyAnimation.PlayOnce(spawnAnimName, 0, 1, 0, 0.0f);
							if(!string.IsNullOrEmpty(promptId))
							{
								SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
							}
							soldierState = SoldierState.Spawning;
						}
						else if(lungeComboTime >= lungeCooldown)
						{
							// A new combo starts from 0, so the first lunge uses longLungeData.
							currentLungeCombo = 0;
							lungeComboTime = 0;
							showDangerPrompt = true;
							currentActions.Add(new PraefectusLungeAction(this, true, true, 5));
							soldierState = SoldierState.Lunging;
						}
						else if(vitals.Lives == 1 && wallJumpTime >= wallJumpCooldown && wallJumpPoints != null && wallJumpPoints.Length > 0)
						{
							wallJumpTime = 0;
							currentWallJumpPoint = null;
							float dist = float.MaxValue;
							// Chooses the wall-jump point nearest to the boss.
							for(int i = 0; i < wallJumpPoints.Length; i++)
							{
								float testDist = Vector3.Distance(wallJumpPoints[i].position, position);
								if(currentWallJumpPoint == null || testDist < dist)
								{
									currentWallJumpPoint = wallJumpPoints[i];
									dist = testDist;
								}
							}
							if(currentWallJumpPoint != null)
							{
								isRunning = true;
								alwaysFaceTarget = false;
								moveLockTime = 0;
								SetWaypoint(currentWallJumpPoint.position);
								soldierState = SoldierState.WallApproaching;
							}
						}
						else if(attackTime >= AttackCooldown)
						{
							attackTime = 0;
							turnReactionTime = 0;
							currentActions.Add(new RandomAttackChainAction(this, attackComboNames, 5, true, true));
							soldierState = SoldierState.Attack;
						}
						else if(targetDistanceZ <= maxAttackDistanceZ * 1.5f && targetDistanceX <= 5 && dodgeTime >= 1)
						{
							if(DodgeTarget())
							{
								isRunning = true;
								dodgeTime = 0;
								float dist = Vector3.Distance(position, Destination);
								restTime = (dist / runSpeed) + Random.Range(0.1f, 0.25f);
								soldierState = SoldierState.Resting;
							}
						}
					}
				}
			}
			else if(soldierState == SoldierState.Attack)
			{
				alwaysFaceTarget = false;
				moveLockTime = 0;
				isRunning = true;
				
				if(currentActions.Count == 0)
				{
					attackTime = 0;
					turnReactionTime = 0;
					
					// After an attack chain ends, there is a 75% chance of a short lunge when the
					// boss is in depth range and either on screen or within the short lunge's
					// reach. Reach is maxAttackDistanceX plus half of maxLungeDistance.
					if(Random.value <= 0.75f && targetDistanceZ <= maxAttackDistanceZ * 1.5f
						&& (CameraSystem.Instance.InsideCameraBounds(position, 1) || targetDistanceX <= shortLungeData.maxAttackDistanceX + (shortLungeData.maxLungeDistance * 0.5f)))
					{
						FaceTarget();
						turnReactionTime = 1;
						// OnAttackSuccess adds each source the lunge hits to this list. Clearing
						// it lets earlier victims be hit by the new lunge.
						shortLungeData.attackZone.excludedSources.Clear();
						currentActions.Add(new SingleAttackAction(this, shortLungeData, false));
						soldierState = SoldierState.ShortLunging;
					}
					else if(targetDistanceX <= 5 && targetDistanceZ <= 2 && dodgeTime >= 1 && DodgeTarget())
					{
						isRunning = true;
						dodgeTime = 0;
						float dist = Vector3.Distance(position, Destination);
						restTime = (dist / runSpeed) + Random.Range(0.1f, 0.25f);
						soldierState = SoldierState.Resting;
					}
					else
					{
						soldierState = SoldierState.Resting;
						restTime = Random.Range(restMinCountdown, restMaxCountdown);
					}
				}
			}
			else if(soldierState == SoldierState.ShortLunging)
			{
				alwaysFaceTarget = false;
				moveLockTime = 0;
				isRunning = true;
				
				if(currentActions.Count == 0)
				{
					soldierState = SoldierState.Resting;
					restTime = Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			else if(soldierState == SoldierState.Spawning)
			{
				alwaysFaceTarget = false;
				isRunning = false;
				moveLockTime = 0.1f;
				if(!enemyAnimation.IsPlaying(spawnAnimName))
				{
					soldierState = SoldierState.Resting;
					restTime = Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			else if(soldierState == SoldierState.Countering)
			{
				alwaysFaceTarget = false;
				if(currentActions.Count == 0)
				{
					soldierState = SoldierState.Resting;
					restTime = Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			else if(soldierState == SoldierState.Staggering)
			{
				alwaysFaceTarget = false;
				moveLockTime = 0.1f;
				// Waits for the stagger animation to end. If the last stagger was more than a
				// second ago, knockdown recovery may start a counter or a dodge.
				if(!enemyAnimation.IsPlaying(staggerAnimName))
				{
					moveLockTime = 0;
					soldierState = SoldierState.Resting;
					restTime = Random.Range(restMinCountdown, restMaxCountdown);
					if(Time.time - lastStaggerTime > 1)
					{
						NotifyKnockdownRecover();
					}
				}
			}
			else if(soldierState == SoldierState.Lunging)
			{
				alwaysFaceTarget = false;
				isRunning = true;
				moveLockTime = 0;
				
				if(currentActions.Count == 0)
				{
					// The combo continues only at 2 lives or fewer. Example with maxLungeCombo 3:
					// after lunges one and two the count is 1 and 2, so it goes on; after the
					// third it is 3, so it stops. Three lunges in total.
					currentLungeCombo++;
					
					HeroBrain heroBrainToCheck = CachedTargetHeroBrain;
					if(vitals.Lives > 2 || currentLungeCombo >= maxLungeCombo || target == null || heroBrainToCheck == null || heroBrainToCheck.IsFloored)
					{
						soldierState = SoldierState.Resting;
						restTime = Random.Range(restMinCountdown, restMaxCountdown);
					}
					else
					{
						showDangerPrompt = true;
						currentActions.Add(new PraefectusLungeAction(this, true, false, 5));
						soldierState = SoldierState.Lunging;
					}
				}
			}
			else if(soldierState == SoldierState.WallApproaching)
			{
				alwaysFaceTarget = false;
				isRunning = true;
				
				// On reaching the point (within 0.1), the boss faces along the point's right axis
				// and starts the wall-jump animation. The events of that animation drive the jump.
				if(Vector3.Distance(Destination, position) <= 0.1f)
				{
					StopMoving(0.25f);
					
					if(currentWallJumpPoint.right.x > 0)
					{
						ForceDirection(1);
					}
					else
					{
						ForceDirection(-1);
					}
					
					enemyAnimation.PlayOnce(wallJumpAttackAnimName, 0);
					soldierState = SoldierState.WallJumping;
				}
			}
			else if(soldierState == SoldierState.WallJumping)
			{
				// The end of the wall-jump animation also ends the damage immunity.
				if(!enemyAnimation.IsPlaying(wallJumpAttackAnimName))
				{
					isWallSlamming = false;
					turnReactionTime = 0;
					soldierState = SoldierState.Resting;
					restTime = Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			else if(soldierState == SoldierState.GrappleBreaking)
			{
				alwaysFaceTarget = false;
				moveLockTime = 0;
				isRunning = true;
				
				if(currentActions.Count == 0)
				{
					attackTime = 0;
					turnReactionTime = 0;
					
					// After the grapple-break attack, the boss counters if the target is in the
					// counter's range, otherwise it rests.
					if(targetDistanceX <= counterAttackAction.maxAttackDistanceX && targetDistanceZ <= maxAttackDistanceZ)
					{
						FaceTarget();
						currentActions.Add(new SingleAttackAction(this, counterAttackAction, false));
						soldierState = SoldierState.Countering;
					}
					else
					{
						soldierState = SoldierState.Resting;
						restTime = Random.Range(restMinCountdown, restMaxCountdown);
					}
				}
			}
		}
	}
	
	public override int GetPreloadReinforcementCount()
	{
		// Three times the base cap are preloaded.
		return maxReinforcementSpawns * 3;
	}
	
	public override void PreloadReinforcement(int index, Vector3 spawnPos)
	{
		// Each call adds one inactive instance to every group's pool at spawnPos.
		for(int i = 0; i < reinforcementSpawns.Length; i++)
		{
			GameObject obj = SpawnChance.Instantiate(reinforcementSpawns[i].spawns, spawnPos, Quaternion.identity);
			obj.SetActive(false);
			reinforcementSpawns[i].spawnPool.Add(obj);
		}
	}
	
	public override void NotifyDodgeTarget()
	{
	}
	
	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{	
		// Dispatches on the event argument. The base handler always runs afterwards.
		if(arg == "roar")
		{
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * 0.3f, 12f, 0.6f, 0, ShakeEffect.ShakeTarget.Position);
			if(!string.IsNullOrEmpty(roarVoiceName))
			{
				MasterAudio.PlaySound3DAndForget(roarVoiceName, transform);
			}
			// Fills only the free slots. Example: a cap of 3 with 1 alive spawns 2.
			int reinforcementCount = ReinforcementCount;
			StartCoroutine(DelayedSpawnReinforcements(0.01f, reinforcementCount - spawned.Count));	
		}
		else if(arg == "reset_root_position")
		{
			// Moves x to staggerRoot's x, keeping y and z. This happens once the stagger animation
			// has finished.
			if(staggerRoot != null)
			{
				Vector3 pos = transform.position;
				pos.x = staggerRoot.position.x;
				StartCoroutine(DelayedResetRootPosition(pos));
			}
		}
		else if(arg == "stagger")
		{
			// Pushes the boss opposite to the way it faces.
			float direction = Direction >= 0 ? -1 : 1;
			lungeVelocity = direction * staggerLungeSpeed;
			lungeTime = staggerLungeTime;
		}
		else if(arg == "walljumpstage1")
		{
			// Starts the slam immunity and the start effects of the Attack1 custom action.
			isWallSlamming = true;
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Attack1, ActionEffectData.TriggerTime.Start, transform, new Vector3());
		}
		else if(arg == "walljumpstage2")
		{
			if(target != null)
			{
				// The landing point is snapped to the nav mesh within 0.5, or the raw target
				// position is used. x is then clamped. Example: boss x 10, target x 25,
				// maxSlamRange 8 gives a landing x of 18.
				if(!NavUtils.GetNearestPosition(target.position, 0.5f, int.MaxValue, out wallJumpTarget))
				{
					wallJumpTarget = target.position;
				}
				if(Mathf.Abs(wallJumpTarget.x - transform.position.x) > maxSlamRange)
				{
					if(wallJumpTarget.x < transform.position.x)
					{
						wallJumpTarget.x = transform.position.x - maxSlamRange;
					}
					else
					{
						wallJumpTarget.x = transform.position.x + maxSlamRange;	
					}
				}
			}
			else
			{
				wallJumpTarget = transform.position;
			}
		}
		else if(arg == "walljumpstage3")
		{
			if(!string.IsNullOrEmpty(wallJumpSoundName))
			{
				MasterAudio.PlaySound3DAndForget(wallJumpSoundName, transform);
			}
			// Moves the boss to the landing point over wallJumpTweenDuration seconds. The slam and
			// land events cancel the tween.
			LeanTween.move(gameObject, wallJumpTarget, wallJumpTweenDuration);
		}
		else if(arg == "walljumpslam")
		{
			LeanTween.cancel(gameObject);
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.up * 0.35f, 
				12f, 0.75f, 0, ShakeEffect.ShakeTarget.Position).SetVibrationMask(VibrationMask.ON);
			ShakeEffect.Shake(HUDController.Instance.shakeTarget, Vector3.up * 3.5f, 12f, 0.75f, 0, ShakeEffect.ShakeTarget.Position).SetVibrationMask(VibrationMask.ON);
			if(!string.IsNullOrEmpty(slamEffectName))
			{
				NamedActionData.CreateAllActionEffects(gameObject, slamEffectName, ActionEffectData.TriggerTime.Start, animatedObject, false);
			}
			// Three waves of shockwaves, 2.5 units apart, 0.15 s between waves.
			StartCoroutine(ShowSlamEffects(2.5f, 0.15f));
			for(int i = 0; i < wallSlamSoundNames.Length; i++)
			{
				MasterAudio.PlaySound3DAndForget(wallSlamSoundNames[i], transform);
			}
			turnReactionTime = 1;
		}
		else if(arg == "walljumpland")
		{
			LeanTween.cancel(gameObject);
			MasterAudio.PlaySound3DAndForget("Ground_Fall", transform);
			turnReactionTime = 1;
		}
		else if(arg == "chargeup" && currentAttackData == longLungeData)
		{
			if(!string.IsNullOrEmpty(lungeAttackChargeSoundName))
			{
				MasterAudio.PlaySound3DAndForget(lungeAttackChargeSoundName, transform);
			}
			NamedActionData.CreateAllActionEffects(gameObject, "lunge_charge", ActionEffectData.TriggerTime.Start, animatedObject, false);
		}
		else if(arg == "lunge")
		{
			NamedActionData.CreateAllActionEffects(gameObject, "lunge", ActionEffectData.TriggerTime.Start, animatedObject, false);
		}
		base.OnAnimationEvent(name, arg, intArg, floatArg);
	}
	
	/// <summary>
	/// Waits for the stagger animation to stop, then two more frames before moving the boss.
	/// </summary>
	private IEnumerator DelayedResetRootPosition(Vector3 pos)
	{
		while(enemyAnimation.IsPlaying(staggerAnimName))
		{
			Debug.Log("Still playing stagger animation");
			yield return null;
		}
		//Yield an extra frame because sometimes animations get trimmed
		yield return null;
		yield return null;
		transform.position = pos;
	}

	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		base.OnAttackSuccess(attackZone, damageZone, source);
		
		// During any lunge-named attack, each hit source is excluded from later hits by the same
		// zone.
		if(currentAttackData != null && currentAttackData.name.Contains(lungeAttackName) && currentAttackData.attackZone != null)
		{
			currentAttackData.attackZone.excludedSources.Add(source);
		}
	}
	
	private void OnSlamAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		
	}
	
	/// <summary>
	/// Replaces the zone's own damage with the wall-slam attack data. The zone's force is
	/// multiplied by the knockback value.
	/// </summary>
	private void OnSlamAttackDamageCallback(AttackZone attackZone, GameObject target, DamageData damageData)
	{
		damageData.baseDamage = wallSlamActionData.damage;
		damageData.force *= wallSlamActionData.knockback;
		damageData.stunTime = wallSlamActionData.stun;
		damageData.knockup = wallSlamActionData.knockup;
		damageData.shake = wallSlamActionData.shake;
		damageData.useKnockupDelay = true;
		damageData.hitStopDuration = wallSlamActionData.hitStopDuration;
		damageData.knockdownSpeed = 1;
		damageData.forceGore = false;
		damageData.weapon = GetWeaponType();
		damageData.enemyType = enemyType;
		damageData.SetDamageEffectFlags(wallSlamActionData.damageEffectFlags);
	}
	
	/// <summary>
	/// Damage is handled in three tiers: absorb without reacting, a blocking stagger, or the base
	/// damage path with an enforced knockback.
	/// </summary>
	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		if(isWallSlamming)
		{
			return;
		}
		
		int newDirection = source.transform.position.x > transform.position.x ? 1 : -1;
		// A source on the side the boss is not facing counts as hitting from behind.
		bool fromBehind = newDirection != Direction;
		
		// Staggering is not allowed during the "Lunge Attack" animation unless the hit is a
		// knockdown from behind. It is also not allowed during a charged attack whose chargeTime
		// is 0 or more.
		bool canStagger = true;
		if(currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			if(currentAttackData.animName == "Lunge Attack")
			{
				if(!damageData.Knockdown || !fromBehind)
				{
					canStagger = false;
				}
			}
			if(canStagger && currentAttackData.charged && currentAttackData.chargeTime >= 0)
			{
				canStagger = false;
			}
		}

		// Tier one applies to non-lethal player hits while the status is None. If the boss cannot
		// stagger or is committed to a special state, health drops and it flashes, but it keeps
		// going.
		if(source != gameObject && source.CompareTag("Player") && vitals.Health - damageData.baseDamage > 0 && currentStatus == ActionStatus.None)
		{
			if(!canStagger || soldierState == SoldierState.WallApproaching || soldierState == SoldierState.WallJumping || soldierState == SoldierState.Spawning || 
				soldierState == SoldierState.Countering || soldierState == SoldierState.Staggering)
			{
				for(int i = 0; i < currentActions.Count; i++)
				{
					currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);
				}

				vitals.Health -= damageData.baseDamage;
				counterAttackDamage += damageData.baseDamage;
				colorController.Flash(damageFlashColor, 0.1f);
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);

				if(currentAttackData == null || !currentAttackData.name.Contains(lungeAttackName) || soldierState != SoldierState.WallJumping)
				{
					ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 15f, 0.25f, 0, ShakeEffect.ShakeTarget.Position);
					if(soldierState != SoldierState.Staggering && soldierState != SoldierState.WallApproaching)
					{
						// Short slide along the hit. Example: force.x 2 gives a velocity of 10 for
						// 0.1 s.
						lungeVelocity = damageData.force.x * 5;
						lungeTime = 0.1f;
					}
				}
				
				// Once absorbed damage reaches the threshold, the boss counters. This does not
				// happen in committed states or while an attack chain is active. The tally resets
				// only when a counter starts.
				if(canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold && 
				   soldierState != SoldierState.WallApproaching && soldierState != SoldierState.WallJumping && soldierState != SoldierState.Spawning && soldierState != SoldierState.Countering
				   && !(soldierState == SoldierState.Attack && currentAttackData != null))
				{
					if(currentAttackData == null || (!currentAttackData.name.Contains(lungeAttackName) && !enemyAnimation.IsPlaying(currentAttackData.animName)))
					{
						NotifyCounterAttack();
						counterAttackDamage = 0;
					}
				}
				
				return;
			}
		}
		
		// Tier two applies to non-lethal knockdown hits. They become a stagger, unless they come
		// from behind while idle or during a lunge.
		if(source != gameObject && source.CompareTag("Player") && currentStatus == ActionStatus.None && vitals.Health - damageData.baseDamage > 0 && damageData.Knockdown)
		{
			bool canBlock = true;
			if(fromBehind && currentAttackData == null)
			{
				canBlock = false;
			}
			if(fromBehind && currentAttackData != null && currentAttackData.name.Contains(lungeAttackName))
			{
				canBlock = false;
			}
			
			if(canBlock)
			{
				vitals.Health -= damageData.baseDamage;
				counterAttackDamage += damageData.baseDamage;
				colorController.Flash(damageFlashColor, 0.1f);
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
				InterruptAll();
				StopMoving(0.25f);
				if(source.transform.position.x >= transform.position.x)
				{
					ForceDirection(1);
				}
				else
				{
					ForceDirection(-1);
				}
				
				string attackName = staggerAnimName;
				Spine.Animation blockAnim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(attackName);
				enemyAnimation.enabled = true;
				enemyAnimation.TimeScale = 1;
				enemyAnimation.PlayOnce(attackName, 0, 1.5f, 0, 0.0f);
				
				soldierState = SoldierState.Staggering;
				// Rest and move lock cover the stagger animation played at 1.5× speed, plus 0.1 s.
				// Example: a 1.2 s animation with factor 1 gives 0.9 s.
				restTime = blockAnim.Duration / enemyAnimation.AnimSpeedFactor / 1.5f + 0.1f;
				moveLockTime = restTime;
				if(currentAttackData != null && currentAttackData.attackZone != null)
				{
					// Disables the interrupted attack's zone so it cannot still land a hit.
					currentAttackData.attackZone.gameObject.SetActive(false);
				}
				currentAttackData = null;
				pauseTime = 0;
				
				return;
			}
		}
		
		bool wasAlive = !vitals.IsDead;
		if(wasAlive)
		{
			// Tier three applies to lethal or knockdown hits. Knockup is at least 1.8 and
			// horizontal force is at least 2.5. Example: force.x -1 becomes -2.5. With no
			// horizontal force, the boss is pushed 2.5 away from the source.
			if(vitals.Health - damageData.baseDamage <= 0 || damageData.Knockdown)
			{	
				damageData.knockup = Mathf.Max(damageData.knockup, 1.8f);
				if(Mathf.Abs(damageData.force.x) > 0)
				{
					if(Mathf.Abs(damageData.force.x) < 2.5f)
					{
						damageData.force.x = Mathf.Sign(damageData.force.x) * 2.5f;
					}
				}
				else
				{
					Vector3 newDir = source.transform.position.x > transform.position.x ? -Vector3.right : Vector3.right;
					damageData.force = newDir * 2.5f;
				}
			}
		}
		
		base.OnDamaged(source, damageData);
		if(source != gameObject && !source.CompareTag("Enemy"))
		{
			if(vitals.IsDead || damageData.Knockdown)
			{
				enemyAnimation.grappling = false;
				soldierState = SoldierState.Resting;
				if(!string.IsNullOrEmpty(promptId))
				{
					SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
					promptId = string.Empty;
				}
				// On final death, the weapon slot is dismembered with velocity (force + up ×
				// knockup) × 4, and the vertical part is at least 2.
				if(wasAlive && vitals.IsDead && vitals.Lives <= 0)
				{
					Vector3 vel = (damageData.force + Vector3.up * damageData.knockup) * 4;
					if(vel.y < 2f)
					{
						vel.y = 2f;
					}
					DismemberSlot slot = SelectDismemberSlot(int.MaxValue, "weapon", false);
					Dismember(slot, vel, true);
				}
			}
			else if(soldierState == SoldierState.WallApproaching)
			{
				Debug.Log("Was wall approaching");
				// Restarting the coroutine by name keeps a single instance, which resumes the
				// approach after the hit animation.
				StopCoroutine("DelayedContinueWallApproach");
				StartCoroutine("DelayedContinueWallApproach");
			}
		}
	}
	
	public override bool NotifyStagger(GameObject source, Vector3 dir)
	{
		// A stagger adds half a second to the random rest.
		restTime = Random.Range(restMinCountdown, restMaxCountdown) + 0.5f;
		soldierState = SoldierState.Resting;
		return base.NotifyStagger(source, dir);
	}
	
	public override void NotifyGrappling(bool onGround = false)
	{
		base.NotifyGrappling(onGround);
		soldierState = SoldierState.Resting;
		if(!string.IsNullOrEmpty(promptId))
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
			promptId = string.Empty;
		}
	}
	
	/// <summary>
	/// After getting up, there is a 50% chance of a charged counter if the target is within the
	/// counter's x range plus 1. Otherwise the boss dodges if the dodge cooldown allows.
	/// </summary>
	protected override void NotifyKnockdownRecover()
	{
		InterruptAll();
		if(target != null)
		{
			float testDistanceX = Mathf.Abs(target.position.x - transform.position.x);
			float testDistanceZ = Mathf.Abs(target.position.z - transform.position.z);
			if(testDistanceX <= counterAttackAction.maxAttackDistanceX + 1 &&
			   testDistanceZ <= maxAttackDistanceZ && Random.value < 0.5f)
			{
				FaceTarget();
				counterAttackAction.charged = true;
				currentActions.Add(new SingleAttackAction(this, counterAttackAction, false));
				soldierState = SoldierState.Countering;
			}
			else if(dodgeTime >= 1)
			{
				if(DodgeTarget())
				{
					dodgeTime = 0;
					isRunning = true;
					float dist = Vector3.Distance(transform.position, Destination);
					restTime = (dist / runSpeed) + Random.Range(0.1f, 0.25f);
					soldierState = SoldierState.Resting;
				}
			}
		}
	}
	
	protected override void NotifyCounterAttack()
	{
		// Runs only when the boss is not lunging, countering or spawning, and more than a second
		// has passed since the last stagger.
		if(!vitals.IsDead && (currentAttackData == null || !currentAttackData.name.Contains(lungeAttackName)) && soldierState != SoldierState.Countering && soldierState != SoldierState.Spawning)
		{
			if(Time.time - lastStaggerTime > 1)
			{
				InterruptAll();
				StopMoving(0.25f);
				float testDistanceX = Mathf.Abs(target.position.x - transform.position.x);
				float testDistanceZ = Mathf.Abs(target.position.z - transform.position.z);
			
				// The kick is played while facing away from the target, with chance
				// kickAttackChance. Failing that, the boss tries a charged counter and then a
				// dodge. Depth checks allow 1.25× the normal range.
				if(testDistanceX <= kickAttackAction.maxAttackDistanceX + 1 &&
				   testDistanceZ <= maxAttackDistanceZ * 1.25f && Random.value < kickAttackChance)
				{
					alwaysFaceTarget = false;
					FaceAwayTarget();
					currentActions.Add(new SingleAttackAction(this, kickAttackAction, false));
					soldierState = SoldierState.Countering;
				}
				else if(testDistanceX <= counterAttackAction.maxAttackDistanceX + 1 &&
				   testDistanceZ <= maxAttackDistanceZ * 1.25f)
				{
					FaceTarget();
					counterAttackAction.charged = true;
					currentActions.Add(new SingleAttackAction(this, counterAttackAction, false));
					soldierState = SoldierState.Countering;
				}
				else if(dodgeTime >= 1)
				{
					if(DodgeTarget())
					{
						dodgeTime = 0;
						isRunning = true;
						float dist = Vector3.Distance(transform.position, Destination);
						restTime = (dist / runSpeed) + Random.Range(0.1f, 0.25f);
						soldierState = SoldierState.Resting;
					}
				}
			}
		}
	}
	
	protected override void NotifyChangeDirection(int oldDirection, int newDirection)
	{
		if(target != null)
		{
			if((currentAttackData == null || !currentAttackData.name.Contains(lungeAttackName)) && 
			soldierState != SoldierState.Countering && soldierState != SoldierState.Attack)
			{
				float testDistanceX = Mathf.Abs(target.position.x - transform.position.x);
				float testDistanceZ = Mathf.Abs(target.position.z - transform.position.z);
				int targetDirection = target.position.x > transform.position.x ? 1 : -1;
				// Turning away from a nearby target can trigger the backward kick. This is skipped
				// during lunges, counters and attacks.
				if(targetDirection != newDirection && testDistanceX <= kickAttackAction.maxAttackDistanceX + 1 &&
				   testDistanceZ <= maxAttackDistanceZ && Random.value < kickAttackChance)
				{
					alwaysFaceTarget = false;
					FaceAwayTarget();
					currentActions.Add(new SingleAttackAction(this, kickAttackAction, false));
					soldierState = SoldierState.Attack;
				}
			}
		}
	}

	protected void MoveToward()
	{
		if(target != null)
		{
			Vector3 testDestination = target.position;
			Vector3 foundPos = Vector3.zero;
			// Aims at the target with a random depth offset of up to 3 either way and snaps to the
			// nav mesh within 3. If the snap fails, Destination stays unchanged, but the state
			// still becomes Traveling.
			testDestination.z += Random.Range(-3f, 3f);
			if(NavUtils.GetNearestPosition(testDestination, 3, int.MaxValue, out foundPos))
			{
				Destination = foundPos;
			}
			soldierState = SoldierState.Traveling;
		}
	}

	private IEnumerator DelayedSpawnReinforcements(float delay, int spawnCount)
	{
		yield return new WaitForSeconds(delay);
	
		// The two values from GetCameraBounds are used as the left and right x positions for spawn
		// probes.
		Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-3f);
		List<Vector3> spawnPoints = new List<Vector3>();
		NavMeshPath testPath = new NavMeshPath();
		Vector3 playerNavPos = Vector3.zero;
		if(!NavUtils.Cast(transform.position + Vector3.up, transform.position - Vector3.up * 5, int.MaxValue, 1f, out playerNavPos))
		{
			playerNavPos = transform.position;
		}
		// Scans depths from 5 below to just above the boss's z in 0.25 steps. That gives 22 rows,
		// with up to two candidates each, one at each edge. Only points with a complete nav path
		// to the boss's nav position are kept.
		for(float z = transform.position.z - 5; z < transform.position.z + 0.5f; z += 0.25f)
		{
			Vector3 spawnPoint = Vector3.zero;
			if(NavUtils.Cast(new Vector3(bounds.x, transform.position.y + 5, z), new Vector3(bounds.x, transform.position.y - 5, z), int.MaxValue, 1f, out spawnPoint))
			{
				testPath.ClearCorners();
				if(NavMesh.CalculatePath(spawnPoint, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
				{
					spawnPoints.Add(spawnPoint);
				}
			}
			if(NavUtils.Cast(new Vector3(bounds.y, transform.position.y + 5, z), new Vector3(bounds.y, transform.position.y - 5, z), int.MaxValue, 1f, out spawnPoint))
			{
				testPath.ClearCorners();
				if(NavMesh.CalculatePath(spawnPoint, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
				{
					spawnPoints.Add(spawnPoint);
				}
			}
		}

		// With no valid point nothing spawns, and that call's spawn count is dropped. Points are
		// drawn at random, so two reinforcements can share one point.
		if(spawnPoints.Count > 0)
		{
			for(int i = 0; i < spawnCount; i++)
			{
				Vector3 spawnPos = spawnPoints[Random.Range(0, spawnPoints.Count)];
				SpawnChance[] spawnChances = reinforcementSpawns[Vitals.Lives - 1].spawns;
				List<GameObject> objPool = reinforcementSpawns[Vitals.Lives - 1].spawnPool;
				GameObject obj = null;
				if(objPool.Count > 0)
				{
					obj = objPool[objPool.Count - 1];
					objPool.RemoveAt(objPool.Count - 1);
					obj.transform.position = spawnPos;
					obj.SetActive(true);
				}
				else
				{
					obj = SpawnChance.Instantiate(spawnChances, spawnPos, Quaternion.identity);
				}
				
				EnemyBrain brain = obj.GetComponent<EnemyBrain>();
				brain.canMove = true;
				Vitals vitals = obj.GetComponent<Vitals>();
				spawned.Add(vitals);
			}
			if(currentStatus == ActionStatus.None)
			{
				if(utteranceCoroutine != null)
				{
					StopCoroutine(utteranceCoroutine);
				}
				utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Misc, "Spawn", 0.5f, false));
			}
		}
	}
	
	/// <summary>
	/// Waits a frame, then waits until the hit animations finish. If the status is back to None and
	/// a point is still set, the approach resumes; otherwise the boss rests.
	/// </summary>
	private IEnumerator DelayedContinueWallApproach()
	{
		yield return null;
		while(enemyAnimation.IsPlaying(damagedBackAnimName) || enemyAnimation.IsPlaying(damagedFrontAnimName))
		{
			yield return null;
		}
		
		if(currentStatus == ActionStatus.None && currentWallJumpPoint != null)
		{
			SetWaypoint(currentWallJumpPoint.position);
			soldierState = SoldierState.WallApproaching;
		}
		else
		{
			soldierState = SoldierState.Resting;
			restTime = Random.Range(restMinCountdown, restMaxCountdown);
		}
	}
	
	private IEnumerator ShowSlamEffects(float dist, float delay)
	{
		for(int i = 0; i < 3; i++)
		{
			// Shockwave waves go out at distances 0, dist and 2 × dist on each side, for example
			// 0, 2.5 and 5. The back side is rotated 180 degrees.
			Vector3 testPos = animatedObject.position + (Vector3.right * dist) * i;
			Vector3 foundPos = Vector3.zero;
			if(NavUtils.GetNearestPosition(testPos, 0.5f, int.MaxValue, out foundPos))
			{
				tempEffectTarget.position = foundPos;
				tempEffectTarget.rotation = Quaternion.identity;
				NamedActionData.CreateAllActionEffects(gameObject, shockwaveEffectName, ActionEffectData.TriggerTime.Start,
					tempEffectTarget, false);
				
				// Each wave turns off the previous zone and turns on the current one, so each side
				// has one live zone at a time.
				if(i > 0 && i < forwardSlamAttackZones.Length)
				{
					forwardSlamAttackZones[i - 1].gameObject.SetActive(false);
				}
				if(i < forwardSlamAttackZones.Length)
				{
					forwardSlamAttackZones[i].Source = transform;
					forwardSlamAttackZones[i].gameObject.SetActive(true);
				}
				if(!string.IsNullOrEmpty(groundBurstSoundName))
				{
					MasterAudio.PlaySound3DAndForget(groundBurstSoundName, transform);
				}
			}
			
			testPos = animatedObject.position - (Vector3.right * dist) * i;
			foundPos = Vector3.zero;
			if(NavUtils.GetNearestPosition(testPos, 0.5f, int.MaxValue, out foundPos))
			{
				tempEffectTarget.position = foundPos;
				tempEffectTarget.rotation = Quaternion.Euler(0, 180, 0);
				NamedActionData.CreateAllActionEffects(gameObject, shockwaveEffectName, ActionEffectData.TriggerTime.Start,
					tempEffectTarget, false);
				
				if(i > 0 && i <= backSlamAttackZones.Length)
				{
					backSlamAttackZones[i - 1].gameObject.SetActive(false);
				}
				if(i < backSlamAttackZones.Length)
				{
					backSlamAttackZones[i].Source = transform;
					backSlamAttackZones[i].gameObject.SetActive(true);
				}
				
				if(!string.IsNullOrEmpty(groundBurstSoundName))
				{
					MasterAudio.PlaySound3DAndForget(groundBurstSoundName, transform);
				}
			}
			yield return new WaitForSeconds(delay);
		}
		
		//Extra wait to give time for ground explosion effects
		yield return null;
		
		// After the waves and one extra frame, every slam zone is switched off.
		for(int i = 0; i < forwardSlamAttackZones.Length; i++)
		{
			forwardSlamAttackZones[i].gameObject.SetActive(false);
		}
		for(int i = 0; i < backSlamAttackZones.Length; i++)
		{
			backSlamAttackZones[i].gameObject.SetActive(false);
		}
	}
	
	protected override void OnDrawGizmosSelected()
	{
		// Draws the slam range on both sides of the boss.
		Gizmos.color = Color.white;
		Gizmos.DrawLine(transform.position, transform.position - Vector3.right * maxSlamRange);
		Gizmos.DrawLine(transform.position, transform.position + Vector3.right * maxSlamRange);
		
		base.OnDrawGizmosSelected();
	}
}
