/*
 * Runs one boss enemy's AI on top of the shared EnemyBrain: a SoldierState machine decides what
 * the boss does next, while the inherited ActionStatus says what its body is doing. Update tracks
 * the spawned reinforcements, applies per-state movement and turning locks, and turns the boss
 * enraged at one life; SelectActions then steps the state machine. OnDamaged chooses between
 * soaking a hit, staggering, blocking with the shield, or passing the hit to the base with changed
 * force. Animation events drive the ground slam and the stuck-sword phase, and coroutines run
 * delayed reactions, reinforcement spawning from pools filled by PreloadReinforcement, and the
 * ally sequence. Shared timers such as restTime, blockTime, slamTime and kickTime tie these paths
 * together.
 */
using DarkTonic.MasterAudio;
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using WellFired;

/// <summary>
/// Lives start at 3 in Start. Losing lives switches attacks to their "_long" variants below 3
/// lives, and enrages the boss at exactly 1 life.
/// </summary>
public class PrimusPilusBrain : EnemyBrain
{
	/// <summary>
	/// Behaviour layer that sits on top of the base ActionStatus. SelectActions, OnDamaged, the
	/// animation events and the coroutines all write it; SelectActions only reads it while the
	/// status is Idle.
	/// </summary>
	public enum SoldierState
	{
		Idle,
		Traveling,
		Resting,
		Attack,
		Countering,
		Staggering,
		SwordStuck,
		SwordFreeing,
		GrappleBreaking,
		Blocking
	}

	/// <summary>
	/// Seconds between slams, measured by slamTime. Start seeds slamTime randomly in [0,
	/// slamCooldown), so the first slam comes at a random point within one cooldown.
	/// </summary>
	public float slamCooldown = 8f;

	public float kickCooldown = 3f;

	/// <summary>
	/// Probability in [0, 1], compared against UnityEngine.Random.value whenever a kick is
	/// considered.
	/// </summary>
	public float kickChance = 0.5f;

	public float blockingDuration = 2f;

	public float blockingChance = 0.5f;

	/// <summary>
	/// Copied into turnReactionTime each frame while Blocking and the target is on the side the
	/// boss faces.
	/// </summary>
	public float blockingTurnReactionTime = 0.5f;

	/// <summary>
	/// Seconds between reinforcement waves. spawnReinforcementsTime starts at a random value below
	/// it, so the first wave's timing varies.
	/// </summary>
	public float reinforcementCooldown = 15f;

	/// <summary>
	/// restMinCountdown and restMaxCountdown bound every random rest period drawn into restTime.
	/// </summary>
	public float restMinCountdown;

	public float restMaxCountdown;

	/// <summary>
	/// The enraged values replace walkSpeed, runSpeed and attackSpeedBonus each frame while the
	/// boss has exactly one life.
	/// </summary>
	public float enragedWalkSpeed = 5f;

	public float enragedRunSpeed = 8f;

	public float enragedAttackSpeed = 2f;

	/// <summary>
	/// Longest gap between enraged flashes; the real gap shrinks with health, as traced in Update.
	/// </summary>
	public float enragedBaseFlashCooldown = 5f;

	/// <summary>
	/// Seconds the sword stays stuck after a slam; doubled when GlobalVariables.Difficulty is 0.
	/// </summary>
	public float swordStuckDuration = 3f;

	/// <summary>
	/// Extra seconds added to the rest after the shield breaks.
	/// </summary>
	public float brokenBlockFatigueTime = 0.25f;

	public float staggerLungeSpeed = 10f;

	public float staggerLungeTime = 0.1f;

	/// <summary>
	/// Minimum seconds, measured with Time.time, between waves that begin with a prefab from the
	/// centurion pool.
	/// </summary>
	public float centurionSpawnCooldown = 60f;

	/// <summary>
	/// Start resolves this name and the other attack names into cached action data through
	/// FindAttackActionData. An empty sound or effect name further down makes its playback step
	/// skip.
	/// </summary>
	public string pounceAttackName = string.Empty;

	public string counterAttackName = string.Empty;

	public string grappleBreakAttackName = string.Empty;

	public string chargeUpSoundName = string.Empty;

	public string chargeUpEffectName = string.Empty;

	public string slamAttackName = string.Empty;

	public string slamSoundName = string.Empty;

	public string slamStuckAnimName = string.Empty;

	public string slamFreeAnimName = string.Empty;

	public string kickAttackName = string.Empty;

	public string blockBrokenEffectName = string.Empty;

	public string brokenBlockSoundName = string.Empty;

	public string roarVoiceName = string.Empty;

	public WellFired.USSequencer allySequence;

	public Color enragedColor = Color.red;

	public GameObject centurionPrefab;

	/// <summary>
	/// Weighted prefab choices passed to SpawnChance.Instantiate for ordinary reinforcements.
	/// </summary>
	public SpawnChance[] reinforcementSpawns;

	/// <summary>
	/// Base reinforcement cap, raised by one in co-op. Five times this value is also the preload
	/// count.
	/// </summary>
	public int maxReinforcementSpawns = 2;

	/// <summary>
	/// Current behaviour state; it starts at Idle, the enum's default value.
	/// </summary>
	private SoldierState soldierState;

	/// <summary>
	/// Countdown before the next decision while Resting, and the stagger length while Staggering.
	/// </summary>
	private float restTime;

	/// <summary>
	/// Time since the last re-path while Traveling. Setting it to 100 forces an immediate decision
	/// on the next Traveling tick.
	/// </summary>
	private float travelUpdateTime;

	private float travelOffsetDist;

	private float circleTime;

	private float jumpDodgeTime;

	private float counterTime;

	/// <summary>
	/// Time since the last enraged tint flash.
	/// </summary>
	private float enragedFlashTime;

	/// <summary>
	/// slamTime, kickTime and blockTime count up by enemy-scaled delta time in Update and are reset
	/// when the matching action starts.
	/// </summary>
	private float slamTime;

	/// <summary>
	/// Time spent in SwordStuck, reset by the slam_stuck animation event.
	/// </summary>
	private float swordStuckTime;

	private float kickTime;

	private float blockTime;

	/// <summary>
	/// Time.time of the last anti-air block check in SelectActions, used to allow only one block
	/// roll per airborne episode.
	/// </summary>
	private float lastBlockCheckTime;

	private float spawnReinforcementsTime;

	/// <summary>
	/// Time.time of the last wave that drew from the centurion pool. It starts at 0, so the first
	/// centurion wave needs centurionSpawnCooldown seconds of play time.
	/// </summary>
	private float lastCenturionSpawnTime;

	private int lastLives;

	private bool isPlayingSequence;

	/// <summary>
	/// Set only when RunAllySequence completes, which limits the sequence to one full play.
	/// </summary>
	private bool hasPlayedAllySequence;

	/// <summary>
	/// Inactive instances created by PreloadReinforcement. Spawning takes from the end of the list
	/// and instantiates new objects once a pool is empty.
	/// </summary>
	private List<GameObject> generalSpawnPool = new List<GameObject>();

	private List<GameObject> centurionSpawnPool = new List<GameObject>();

	/// <summary>
	/// Live reinforcements, index-aligned with spawnedOffscreenTimes; both lists are always added
	/// to and removed from together.
	/// </summary>
	private List<Vitals> spawned = new List<Vitals>();

	private List<float> spawnedOffscreenTimes = new List<float>();

	/// <summary>
	/// Cached at Start and compared by reference with currentAttackData to tell which special
	/// attack is running.
	/// </summary>
	private EnemyBrain.AttackActionData pounceAttackAction;

	private EnemyBrain.AttackActionData counterAttackAction;

	private EnemyBrain.AttackActionData slamAttackAction;

	private EnemyBrain.AttackActionData kickAttackAction;

	/// <summary>
	/// Most recent attack seen in Attack state, read when an attack ends to decide on a follow-up
	/// pounce.
	/// </summary>
	private EnemyBrain.AttackActionData lastActionData;

	/// <summary>
	/// Id of an active prompt, destroyed on stagger or at the ally sequence.
	/// </summary>
	private string promptId = string.Empty;

	/// <summary>
	/// Damage reused for every floored hero hit by the ground slam.
	/// </summary>
	private DamageData groundSlamDamageData = new DamageData();

	/// <summary>
	/// Heroes already hit by the current slam, so a hero with several damage zones is damaged only
	/// once.
	/// </summary>
	private List<GameObject> groundSlamHits = new List<GameObject>();

	/// <summary>
	/// Hidden child object created in Start and destroyed in OnDestroy.
	/// </summary>
	private Transform tempEffectTarget;

	/// <summary>
	/// Cap on live reinforcements. With maxReinforcementSpawns 2, a single player gives 2, while
	/// two players who both have lives left give 3.
	/// </summary>
	public int ReinforcementCount
	{
		get
		{
			if (LevelController.Instance == null || LevelController.Instance.PlayerCount <= 1)
			{
				return maxReinforcementSpawns;
			}
			if (LevelController.Instance.players[0].Vitals.Lives > 0 && LevelController.Instance.players[1].Vitals.Lives > 0)
			{
				return maxReinforcementSpawns + 1;
			}
			return maxReinforcementSpawns;
		}
	}

	public override bool CanGrapple()
	{
		return true;
	}

	public override bool CanGroundGrapple()
	{
		return false;
	}

	/// <summary>
	/// Refuses weapon stun while countering, while the attack3 animation plays, and for the whole
	/// pounce or slam; in every other case the base decides.
	/// </summary>
	public override bool CanWeaponStun()
	{
		if (soldierState == SoldierState.Countering || (currentAttackData != null && currentAttackData.name == "attack3" && enemyAnimation.IsPlaying(currentAttackData.animName)) || (currentAttackData != null && (object)currentAttackData == pounceAttackAction) || (currentAttackData != null && (object)currentAttackData == slamAttackAction))
		{
			return false;
		}
		return base.CanWeaponStun();
	}

	/// <summary>
	/// Below 3 lives, any name starting with "attack" resolves to its "_long" variant; for example
	/// "attack3" becomes "attack3_long". Other names are passed through unchanged.
	/// </summary>
	public override EnemyBrain.AttackActionData FindAttackActionData(string name)
	{
		if (vitals.Lives < 3 && name.StartsWith("attack"))
		{
			return base.FindAttackActionData(name + "_long");
		}
		return base.FindAttackActionData(name);
	}

	/// <summary>
	/// Answers a grab by queuing the grapple-break attack, unless the boss is countering, already
	/// breaking, has a stuck or freeing sword, or is mid-animation. It returns false in every case.
	/// </summary>
	public override bool PreGrapple(HeroBrain grappler)
	{
		EnemyBrain.AttackActionData attackActionData = FindAttackActionData(grappleBreakAttackName);
		if (soldierState != SoldierState.Countering && soldierState != SoldierState.GrappleBreaking && soldierState != SoldierState.SwordStuck && soldierState != SoldierState.SwordFreeing && (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)) && attackActionData != null)
		{
			InterruptAll();
			FaceTarget();
			currentActions.Add(new SingleAttackAction(this, attackActionData));
			soldierState = SoldierState.GrappleBreaking;
		}
		return false;
	}

	/// <summary>
	/// Everything is set up before base.Start runs. attackReactionTime is set to 100, and in co-op
	/// maxHealth is scaled by 1.5 before health is refilled, so 200 becomes 300.
	/// </summary>
	protected override void Start()
	{
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
		attackReactionTime = 100f;
		counterAttackAction = FindAttackActionData(counterAttackName);
		pounceAttackAction = FindAttackActionData(pounceAttackName);
		slamAttackAction = FindAttackActionData(slamAttackName);
		kickAttackAction = FindAttackActionData(kickAttackName);
		spawnReinforcementsTime = UnityEngine.Random.Range(0f, reinforcementCooldown);
		slamTime = UnityEngine.Random.Range(0f, slamCooldown);
		vitals.Lives = 3;
		if (AIBlackboard.Instance.Players.Count >= 2)
		{
			vitals.maxHealth *= 1.5f;
			vitals.Health = vitals.maxHealth;
		}
		lastLives = vitals.Lives;
		canDoubleBounce = false;
		canImpale = false;
		// Hidden child of the boss, so it moves with the boss and is cleaned up in OnDestroy.
		GameObject gameObject = new GameObject("TempEffectTarget");
		gameObject.hideFlags = HideFlags.HideInHierarchy;
		tempEffectTarget = gameObject.transform;
		tempEffectTarget.parent = base.transform;
		base.Start();
	}

	/// <summary>
	/// Destroys the hidden child first, then lets the base clean up.
	/// </summary>
	protected override void OnDestroy()
	{
		if (tempEffectTarget != null)
		{
			UnityEngine.Object.Destroy(tempEffectTarget.gameObject);
		}
		base.OnDestroy();
	}

	protected override void Update()
	{
		Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds();
		// Iterates backward so that RemoveAt does not shift entries that are still to be visited.
		for (int i = spawned.Count - 1; i >= 0; i--)
		{
			if (spawned[i] != null)
			{
				// The camera bounds vector holds the left edge in x and the right edge in y. Any
				// reinforcement outside that span gathers offscreen time, and coming back on
				// screen resets its time to zero.
				if (spawned[i].transform.position.x < cameraBounds.x || spawned[i].transform.position.x > cameraBounds.y)
				{
					spawnedOffscreenTimes[i] += TimeUtils.GetDeltaTime(TimeScaleType.World);
				}
				else
				{
					spawnedOffscreenTimes[i] = 0f;
				}
			}
			// Destroyed, dead or long-offscreen entries leave the lists. A reinforcement is also
			// destroyed when it is still offscreen past 5 seconds, so one that has been offscreen
			// for 11 seconds is removed and destroyed.
			if (spawned[i] == null || spawned[i].Health <= 0f || spawnedOffscreenTimes[i] > 10f)
			{
				if (spawned[i] != null && (spawned[i].transform.position.x < cameraBounds.x || spawned[i].transform.position.x > cameraBounds.y))
				{
					if (spawnedOffscreenTimes[i] > 5f)
					{
						Debug.Log("Enemy \"" + spawned[i].name + "\" offscreen for too long; despawning");
						UnityEngine.Object.Destroy(spawned[i].gameObject);
					}
				}
				spawned.RemoveAt(i);
				spawnedOffscreenTimes.RemoveAt(i);
			}
		}
		if (soldierState == SoldierState.Attack && currentAttackData != null && target != null)
		{
			int targetSide = (target.position.x > base.transform.position.x ? 1 : -1);
			if (targetSide == Direction)
			{
				turnReactionTime = 0.35f;
			}
		}
		if (soldierState == SoldierState.Attack || soldierState == SoldierState.Traveling)
		{
			isRunning = true;
		}
		// While blocking, refreshing moveLockTime every frame keeps the boss in place. Being
		// grappled drops the block and returns the boss to Idle.
		if (soldierState == SoldierState.Blocking)
		{
			moveLockTime = 0.1f;
			enemyAnimation.blocking = true;
			if (target != null)
			{
				int targetSide = (target.position.x > base.transform.position.x ? 1 : -1);
				if (targetSide == Direction)
				{
					turnReactionTime = blockingTurnReactionTime;
				}
			}
			if (shieldBlock != null)
			{
				shieldBlock.blockingDirection = Direction;
			}
			if (currentStatus == ActionStatus.Grappling)
			{
				soldierState = SoldierState.Idle;
				if (shieldBlock != null)
				{
					shieldBlock.blockTime = -1f;
					shieldBlock.isBlocking = false;
				}
			}
		}
		else
		{
			enemyAnimation.blocking = false;
			shieldBlock.blockTime = -1f;
			shieldBlock.isBlocking = false;
		}
		// This runs after the blocking step, so in Attack state the turn reaction is 0.3 seconds
		// when the target is on the side the boss faces.
		if (soldierState == SoldierState.Attack && currentAttackData != null && target != null)
		{
			int targetSide = (target.position.x > base.transform.position.x ? 1 : -1);
			if (targetSide == Direction)
			{
				turnReactionTime = 0.3f;
			}
		}
		// During attack3, the pounce and the slam, movement and turning are both locked for a
		// short window that is renewed each frame.
		if ((soldierState == SoldierState.Attack && currentAttackData != null && currentAttackData.name == "attack3") || (currentAttackData != null && (object)currentAttackData == pounceAttackAction) || (currentAttackData != null && (object)currentAttackData == slamAttackAction))
		{
			moveLockTime = 0.1f;
			turnReactionTime = 0.1f;
		}
		if (soldierState == SoldierState.Attack && currentAttackData != null && (object)currentAttackData != lastActionData)
		{
			lastActionData = currentAttackData;
		}
		// Being thrown or floored cancels the current behaviour. Each such frame rerolls a rest
		// period, so the countdown only starts once the boss is free.
		if (currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2 || currentStatus == ActionStatus.Floored)
		{
			soldierState = SoldierState.Resting;
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		}
		// Within attack range, with the z range widened by a quarter, the boss keeps facing its
		// target until the next action clears the flag.
		if (currentStatus == ActionStatus.Idle && soldierState == SoldierState.Attack && target != null && !alwaysFaceTarget)
		{
			float xDist = Mathf.Abs(target.position.x - base.transform.position.x);
			float zDist = Mathf.Abs(target.position.z - base.transform.position.z);
			if (xDist <= MaxAttackDistanceX && zDist <= maxAttackDistanceZ * 1.25f)
			{
				alwaysFaceTarget = true;
			}
		}
		base.Update();
		// Timers advance after base.Update by enemy-scaled delta time.
		float deltaTime = TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
		enragedFlashTime += deltaTime;
		slamTime += deltaTime;
		kickTime += deltaTime;
		blockTime += deltaTime;
		spawnReinforcementsTime += deltaTime;
		if (vitals.Lives == 1)
		{
			walkSpeed = enragedWalkSpeed;
			runSpeed = enragedRunSpeed;
			attackSpeedBonus = enragedAttackSpeed;
			// The flash interval scales with health. With enragedBaseFlashCooldown 5, half health
			// flashes every 2.5 seconds and near-zero health flashes almost every frame; a flash
			// happens only when the color controller is in Tint mode.
			float flashCooldown = Mathf.Lerp(0f, enragedBaseFlashCooldown, vitals.Health / vitals.maxHealth);
			if (currentStatus != ActionStatus.Dead && currentStatus != ActionStatus.Dying && enragedFlashTime >= flashCooldown && colorController.EffectType == SpineColorEffectType.Tint)
			{
				colorController.Flash(enragedColor, 0.25f);
				enragedFlashTime = 0f;
			}
		}
		if (lastLives != vitals.Lives)
		{
			lastLives = vitals.Lives;
		}
		// On final death, every remaining reinforcement takes 10000 damage from a temporary object
		// tagged Player, which ignores block, knocks down, and can hit floored targets. Each is
		// pushed 3 units away from the boss on x. Clearing the lists keeps this from running again
		// on later frames.
		if (vitals.IsDead && vitals.Lives <= 0 && spawned.Count > 0)
		{
			GameObject damageSource = new GameObject("StaticDamageSource");
			damageSource.hideFlags = HideFlags.HideInHierarchy;
			damageSource.tag = "Player";
			damageSource.transform.parent = base.transform;
			DamageData damageData = new DamageData();
			damageData.baseDamage = 10000f;
			damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
			damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
			damageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
			damageData.knockup = 1.8f;
			for (int i = 0; i < spawned.Count; i++)
			{
				EnemyBrain reinforcement = spawned[i].GetComponent<EnemyBrain>();
				if (reinforcement == null || reinforcement.Vitals.IsDead)
				{
					continue;
				}
				if (reinforcement.transform.position.x < base.transform.position.x)
				{
					damageData.force = -Vector3.right * 3f;
				}
				else
				{
					damageData.force = Vector3.right * 3f;
				}
				reinforcement.OnDamaged(damageSource, damageData);
			}
			spawned.Clear();
			spawnedOffscreenTimes.Clear();
			UnityEngine.Object.Destroy(damageSource, 0.25f);
		}
		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			stateLabel.text = soldierState.ToString() + " - " + currentStatus.ToString() + " - " + counterAttackDamage.ToString("N0") + " - Reinforcements: " + spawnReinforcementsTime.ToString("N2") + "/" + reinforcementCooldown.ToString("N2") + "\n Blocking: " + shieldBlock.isBlocking + " (" + shieldBlock.Durability.ToString("N2") + "/" + shieldBlock.maxDurability.ToString("N2") + ")";
		}
	}

	/// <summary>
	/// Steps the behaviour state machine only while the boss is alive, has a target, and its
	/// ActionStatus is Idle.
	/// </summary>
	protected override void SelectActions()
	{
		if (target == null || vitals.IsDead || currentStatus != ActionStatus.Idle)
		{
			return;
		}
		float deltaTime = TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
		float xDist = (target != null ? Mathf.Abs(target.position.x - base.transform.position.x) : 0f);
		float zDist = (target != null ? Mathf.Abs(target.position.z - base.transform.position.z) : 0f);
		jumpDodgeTime -= deltaTime;
		HeroBrain cachedTargetHeroBrain = CachedTargetHeroBrain;
		// Anti-air check for a hero who is jumping or airborne in Normal control within 2.5 times
		// the x range and 2 times the z range. lastBlockCheckTime is updated on every qualifying
		// call, so the block roll happens only on the first qualifying call after a gap longer
		// than 0.5 seconds, which is about once per jump.
		if (cachedTargetHeroBrain != null && cachedTargetHeroBrain.CurrentState == HeroBrain.ControlState.Normal && xDist < MaxAttackDistanceX * 2.5f && zDist < maxAttackDistanceZ * 2f && soldierState != SoldierState.Blocking && soldierState != SoldierState.Staggering && soldierState != SoldierState.Countering && soldierState != SoldierState.SwordFreeing && soldierState != SoldierState.SwordStuck && (cachedTargetHeroBrain.characterController.State == CharacterState.AIRBORNE || cachedTargetHeroBrain.characterController.State == CharacterState.JUMPING))
		{
			float sinceLastBlockCheck = Time.time - lastBlockCheckTime;
			lastBlockCheckTime = Time.time;
			if (UnityEngine.Random.value < blockingChance && sinceLastBlockCheck > 0.5f)
			{
				enemyAnimation.blocking = true;
				blockTime = 0f;
				soldierState = SoldierState.Blocking;
				if (shieldBlock != null)
				{
					shieldBlock.ResetDurability();
					shieldBlock.blockTime = Time.time;
					shieldBlock.isBlocking = true;
					shieldBlock.blockingDirection = direction;
				}
				return;
			}
		}
		switch (soldierState)
		{
		case SoldierState.Idle:
			if (target != null)
			{
				Destination = target.position;
				soldierState = SoldierState.Traveling;
			}
			if (currentActions.Count == 0)
			{
				currentAttackData = null;
			}
			break;
		// Once the boss has travelled for more than 0.5 seconds inside the camera area with a 3
		// unit margin, it stops and rests. Otherwise it re-paths every 3 seconds, and a
		// travelUpdateTime of 100 forces that decision at once.
		case SoldierState.Traveling:
		{
			if (currentActions.Count == 0)
			{
				currentAttackData = null;
			}
			alwaysFaceTarget = false;
			if (travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(base.transform, 3f))
			{
				StopMoving();
				soldierState = SoldierState.Resting;
				break;
			}
			travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
			if (travelUpdateTime > 3f)
			{
				travelUpdateTime = 0f;
				MoveToward();
			}
			break;
		}
		// Offscreen for more than a second of idleTime, the boss goes back to Idle with a forced
		// re-path. Onscreen, restTime counts down and the next action is chosen when it reaches
		// zero.
		case SoldierState.Resting:
			if (currentActions.Count == 0)
			{
				currentAttackData = null;
			}
			alwaysFaceTarget = true;
			isRunning = false;
			if (!CameraSystem.Instance.InsideCameraBounds(base.transform, 1f))
			{
				idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				if (idleTime > 1f)
				{
					travelUpdateTime = 100f;
					soldierState = SoldierState.Idle;
				}
				break;
			}
			restTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			if (!(target != null) || !(restTime <= 0f))
			{
				break;
			}
			// Co-op opening, used when both players stand within 1.5 times the x range and within
			// the z range. The boss retargets to a player who is not in rage, prefers player 0,
			// and starts attack3 through a PounceAction as a counter.
			if (xDist <= MaxAttackDistanceX * 1.5f && zDist <= maxAttackDistanceZ && attackTime >= AttackCooldown && LevelController.Instance.PlayerCount > 1 && Mathf.Abs(AIBlackboard.Instance.Players[0].transform.position.x - base.transform.position.x) <= MaxAttackDistanceX * 1.5f && Mathf.Abs(AIBlackboard.Instance.Players[1].transform.position.x - base.transform.position.x) <= MaxAttackDistanceX * 1.5f && Mathf.Abs(AIBlackboard.Instance.Players[0].transform.position.z - base.transform.position.z) <= maxAttackDistanceZ && Mathf.Abs(AIBlackboard.Instance.Players[1].transform.position.z - base.transform.position.z) <= maxAttackDistanceZ)
			{
				if (!LevelController.Instance.players[0].IsRage)
				{
					target = LevelController.Instance.players[0].transform;
				}
				else if (!LevelController.Instance.players[1].IsRage)
				{
					target = LevelController.Instance.players[1].transform;
				}
				attackTime = 0f;
				EnemyBrain.AttackActionData attackActionData = FindAttackActionData("attack3");
				StopMoving();
				FaceTarget();
				currentActions.Add(new PounceAction(this, attackActionData, pounceDistance));
				soldierState = SoldierState.Countering;
			}
			else if (spawnReinforcementsTime >= reinforcementCooldown && spawned.Count < ReinforcementCount)
			{
				spawnReinforcementsTime = 0f;
				StartCoroutine(DelayedSpawnReinforcements(0.1f, ReinforcementCount - spawned.Count));
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			}
			else
			{
				// The slam shares the blackboard's Pounce cooldown with other enemies. On
				// difficulty 0 it needs 8 seconds since any pounce; on other difficulties any
				// elapsed time above zero is enough.
				if (slamTime >= slamCooldown && slamAttackAction != null && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) > ((GlobalVariables.Difficulty != 0) ? 0f : 8f))
				{
					AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
					slamTime = 0f;
					alwaysFaceTarget = false;
					currentActions.Add(new PounceAction(this, slamAttackAction, pounceDistance));
					soldierState = SoldierState.Attack;
				}
				else if (attackTime >= AttackCooldown)
				{
					alwaysFaceTarget = false;
					attackTime = 0f;
					currentActions.Add(new ForceComboAction(this));
					soldierState = SoldierState.Attack;
				}
				else
				{
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			break;
		// Each tick spent in Attack resets the timer for the attack in progress, so its cooldown
		// counts from when that attack ends.
		case SoldierState.Attack:
			moveLockTime = 0f;
			isRunning = true;
			if ((object)currentAttackData == slamAttackAction)
			{
				slamTime = 0f;
			}
			else if ((object)currentAttackData == kickAttackAction)
			{
				kickTime = 0f;
			}
			else
			{
				attackTime = 0f;
			}
			if (shieldBlock != null)
			{
				shieldBlock.isBlocking = false;
				shieldBlock.blockTime = -1f;
			}
			if (currentActions.Count == 0)
			{
				// Follow-up pounce after attack3 when the target is within reach. With a pounce
				// maxAttackDistanceX of 2 and pounceDistance 4, the x limit is 2 + 3 = 5.
				if (lastActionData != null && lastActionData.name == "attack3" && pounceAttackAction != null && xDist <= pounceAttackAction.maxAttackDistanceX + pounceDistance * 0.75f && zDist <= maxAttackDistanceZ * 1.25f)
				{
					StopMoving();
					FaceTarget();
					currentActions.Add(new PounceAction(this, pounceAttackAction, pounceDistance));
					soldierState = SoldierState.Attack;
				}
				else
				{
					alwaysFaceTarget = true;
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			break;
		case SoldierState.Countering:
			if (shieldBlock != null)
			{
				shieldBlock.isBlocking = false;
				shieldBlock.blockTime = -1f;
			}
			if (currentActions.Count == 0)
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			}
			break;
		// restTime here holds the stagger length set in OnDamaged. When it runs out, the looped
		// animation resumes and a reaction is scheduled 0.1 seconds later.
		case SoldierState.Staggering:
			alwaysFaceTarget = false;
			moveLockTime = 0.1f;
			restTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			if (restTime <= 0f)
			{
				enemyAnimation.ForceLooped();
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				StopCoroutine("DelayedAttackReaction");
				StartCoroutine("DelayedAttackReaction", 0.1f);
			}
			break;
		// Waits for each stuck animation to finish, then replays it until the stuck time is
		// reached. With swordStuckDuration 3, the sword frees after 3 seconds, or after 6 on
		// difficulty 0.
		case SoldierState.SwordStuck:
			{
				moveLockTime = 0.1f;
				alwaysFaceTarget = false;
				if (shieldBlock != null)
				{
					shieldBlock.isBlocking = false;
					shieldBlock.blockTime = -1f;
				}
				swordStuckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
				if (enemyAnimation.IsPlaying(slamStuckAnimName))
				{
					break;
				}
				if (swordStuckTime >= ((GlobalVariables.Difficulty != 0) ? swordStuckDuration : (swordStuckDuration * 2f)))
				{
					enemyAnimation.PlayOnce(slamFreeAnimName);
					soldierState = SoldierState.SwordFreeing;
				}
				else
				{
					enemyAnimation.PlayOnce(slamStuckAnimName);
				}
				break;
			}
		// When the free animation ends, slamTime resets so the next slam waits a full cooldown.
		case SoldierState.SwordFreeing:
			moveLockTime = 0.1f;
			alwaysFaceTarget = false;
			if (shieldBlock != null)
			{
				shieldBlock.isBlocking = false;
				shieldBlock.blockTime = -1f;
			}
			if (!enemyAnimation.IsPlaying(slamFreeAnimName))
			{
				slamTime = 0f;
				moveLockTime = 0f;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				soldierState = SoldierState.Resting;
			}
			break;
		// After the grapple-break attack finishes, the boss follows with a kick if the kick
		// cooldown has passed; otherwise it rests.
		case SoldierState.GrappleBreaking:
			moveLockTime = 0.1f;
			if (currentActions.Count == 0)
			{
				if (kickAttackAction == null || kickTime < kickCooldown)
				{
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
					soldierState = SoldierState.Resting;
				}
				else
				{
					kickTime = 0f;
					FaceTarget();
					currentActions.Add(new SingleAttackAction(this, kickAttackAction));
					soldierState = SoldierState.Attack;
				}
			}
			break;
		// The block ends after blockingDuration, counted by blockTime, or after more than a second
		// offscreen, which sends the boss back to Idle to re-path.
		case SoldierState.Blocking:
			alwaysFaceTarget = true;
			if (!CameraSystem.Instance.InsideCameraBounds(base.transform, 1f))
			{
				idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				if (idleTime > 1f)
				{
					shieldBlock.blockTime = -1f;
					shieldBlock.isBlocking = false;
					travelUpdateTime = 100f;
					soldierState = SoldierState.Idle;
					break;
				}
			}
			if (blockTime >= blockingDuration)
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				shieldBlock.isBlocking = false;
				shieldBlock.blockTime = -1f;
			}
			break;
		}
	}

	/// <summary>
	/// With maxReinforcementSpawns 2 this returns 10; each PreloadReinforcement call fills both
	/// pools by one object.
	/// </summary>
	public override int GetPreloadReinforcementCount()
	{
		return maxReinforcementSpawns * 5;
	}

	/// <summary>
	/// Creates one ordinary and one centurion reinforcement, both inactive, for later activation by
	/// DelayedSpawnReinforcements.
	/// </summary>
	public override void PreloadReinforcement(int index, Vector3 spawnPos)
	{
		GameObject gameObject = SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity);
		gameObject.SetActive(value: false);
		generalSpawnPool.Add(gameObject);
		gameObject = UnityEngine.Object.Instantiate(centurionPrefab, spawnPos, Quaternion.identity);
		gameObject.SetActive(value: false);
		centurionSpawnPool.Add(gameObject);
	}

	/// <summary>
	/// Empty override, so dodge-target notifications do nothing for this boss.
	/// </summary>
	public override void NotifyDodgeTarget()
	{
	}

	/// <summary>
	/// Dispatches on arg, and the base handler still sees every event afterward. The chargeup and
	/// attack events act only while the slam is the current attack.
	/// </summary>
	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		if (arg == "roar")
		{
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * 0.45f, 12f, 0.6f);
			if (!string.IsNullOrEmpty(roarVoiceName))
			{
				MasterAudio.PlaySound3DAndForget(roarVoiceName, base.transform);
			}
		}
		else if (arg == "chargeup" && (object)currentAttackData == slamAttackAction)
		{
			if (!string.IsNullOrEmpty(chargeUpEffectName))
			{
				NamedActionData.CreateAllActionEffects(base.gameObject, chargeUpEffectName, ActionEffectData.TriggerTime.Start, animatedObject);
			}
			if (!string.IsNullOrEmpty(chargeUpSoundName))
			{
				MasterAudio.PlaySound3DAndForget(chargeUpSoundName, base.transform);
			}
		}
		else if (arg == "attack" && (object)currentAttackData == slamAttackAction)
		{
			NamedActionData.CreateAllActionEffects(base.gameObject, currentAttackData.name, ActionEffectData.TriggerTime.Start, currentAttackData.effectTarget);
			if (!string.IsNullOrEmpty(slamSoundName))
			{
				MasterAudio.PlaySound3DAndForget(slamSoundName, base.transform);
			}
			ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.5f, 12f, 0.3f);
			// Random bounce direction made by rotating the animated object's right vector by 0 to
			// 180 degrees about z; the HUD gets the same direction scaled by 10.
			Vector3 bounceDirection = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 180f)) * animatedObject.right;
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounceDirection, 0.25f).SetVibrationMask(VibrationMask.ON);
			ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounceDirection * 10f, 0.25f).SetVibrationMask(VibrationMask.ON);
			groundSlamHits.Clear();
			// Ground-slam hit test: a 2 unit sphere at the slam effect target on the DamageTrigger
			// layer. Only zones whose source is tagged Player and whose hero is floored and alive
			// are damaged, and groundSlamHits limits each hero to one hit per slam.
			Collider[] hits = Physics.OverlapSphere(currentAttackData.effectTarget.position, 2f, 1 << LayerMask.NameToLayer("DamageTrigger"));
			for (int i = 0; i < hits.Length; i++)
			{
				DamageZone damageZone = hits[i].GetComponent<DamageZone>();
				if (damageZone == null || damageZone.source == null || !damageZone.source.CompareTag("Player") || groundSlamHits.Contains(damageZone.source.gameObject))
				{
					continue;
				}
				Debug.Log("Maybe slammed " + damageZone.source.name);
				HeroBrain cachedHeroBrain = damageZone.CachedHeroBrain;
				if (!(cachedHeroBrain != null) || !cachedHeroBrain.IsFloored || cachedHeroBrain.Vitals.IsDead)
				{
					continue;
				}
				Debug.Log("Slammed down hero " + damageZone.source.name);
				OnAttackDamageCallback(currentAttackData.attackZone, cachedHeroBrain.gameObject, groundSlamDamageData);
				damageZone.NotifyDamage(base.gameObject, groundSlamDamageData);
				OnAttackSuccess(currentAttackData.attackZone, damageZone, cachedHeroBrain.gameObject);
				groundSlamHits.Add(cachedHeroBrain.gameObject);
			}
		}
		else if (arg == "slam_stuck" && !string.IsNullOrEmpty(slamStuckAnimName))
		{
			InterruptAll();
			currentAttackData = null;
			swordStuckTime = 0f;
			enemyAnimation.PlayOnce(slamStuckAnimName);
			soldierState = SoldierState.SwordStuck;
		}
		base.OnAnimationEvent(name, arg, intArg, floatArg);
	}

	/// <summary>
	/// Several cases in order. Hits on a floored or kneeling boss only take health. Non-lethal
	/// hits while being thrown take health and then rest. Hits during protected attacks are
	/// soaked without flinching. Knockdown hits cause a stagger. Everything else goes to the base
	/// with the force adjusted.
	/// </summary>
	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// This branch and the thrown branch below never call the base, so they deal damage without
		// any knockback or status change.
		if (source != base.gameObject && source.CompareTag("Player") && (currentStatus == ActionStatus.Floored || currentStatus == ActionStatus.Kneeling) && (damageData.CanHitFloored || damageData.CanKnockdownFloored) && vitals.Health - damageData.baseDamage > 0f)
		{
			vitals.Health -= damageData.baseDamage;
			counterAttackDamage += damageData.baseDamage;
			colorController.Flash(damageFlashColor, 0.1f);
			SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
			// Small lunge of four times the hit force on x, plus a vertical shake.
			lungeVelocity = damageData.force.x * 4f;
			lungeTime = 0.1f;
			ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15f, 0.25f);
		}
		else if (source != base.gameObject && source.CompareTag("Player") && (currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2) && vitals.Health - damageData.baseDamage > 0f)
		{
			vitals.Health -= damageData.baseDamage;
			counterAttackDamage += damageData.baseDamage;
			colorController.Flash(damageFlashColor, 0.1f);
			SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
			pauseTime = Mathf.Max(damageData.hitStopDuration, 0.066666f);
			soldierState = SoldierState.Resting;
		}
		else
		{
			// A hit counts as from behind when the source is on the side opposite the facing
			// direction.
			int sourceSide = (source.transform.position.x > base.transform.position.x ? 1 : -1);
			bool hitFromBehind = sourceSide != Direction;
			Vector3 hitDirection = (base.transform.position - source.transform.position).normalized;
			bool blocked = false;
			// The shield blocks only a blockable hit while it is raised, facing the hit, and while
			// the looped animation is the block animation. A blocked hit raises blockTime to at
			// least 1.
			if (damageData.CanBlock && shieldBlock != null && shieldBlock.isBlocking && shieldBlock.IsFacing(hitDirection) && enemyAnimation.LoopedAnimName == enemyAnimation.blockAnimName)
			{
				blocked = true;
				blockTime = Mathf.Max(1f, blockTime);
			}
			// An unblockable hit, or a dead boss, drops any block and draws a fresh rest.
			if (!damageData.CanBlock || vitals.IsDead)
			{
				enemyAnimation.blocking = false;
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				if (shieldBlock != null)
				{
					shieldBlock.blockTime = -1f;
					shieldBlock.isBlocking = false;
				}
				blocked = false;
			}
			// Blocked knockback is capped to 1.5 on x, so a force.x of -4 becomes -1.5.
			if (blocked && Mathf.Abs(damageData.force.x) > 1.5f)
			{
				damageData.force.x = Mathf.Sign(damageData.force.x) * 1.5f;
			}
			// Super armor: a non-lethal hit from a non-enemy source while Idle and not ignoring
			// invincibility is absorbed during the listed heavy attacks, any playing attack that
			// is not a knockdown, or the counter and stuck-sword states. Health drops, current
			// actions are told, and the base is skipped.
			if (source != base.gameObject && !source.CompareTag("Enemy") && vitals.Health - damageData.baseDamage > 0f && currentStatus == ActionStatus.Idle && !damageData.IgnoreInvincible && ((pounceAttackAction != null && (object)currentAttackData == pounceAttackAction) || (slamAttackAction != null && (object)currentAttackData == slamAttackAction) || (currentAttackData != null && currentAttackData.name == "attack3") || (currentAttackData != null && currentAttackData.name == "pilum_attack2") || (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName) && !damageData.Knockdown) || soldierState == SoldierState.Countering || soldierState == SoldierState.SwordStuck || soldierState == SoldierState.SwordFreeing))
			{
				for (int i = 0; i < currentActions.Count; i++)
				{
					currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);
				}
				vitals.Health -= damageData.baseDamage;
				counterAttackDamage += damageData.baseDamage;
				colorController.Flash(damageFlashColor, 0.1f);
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
				// Flinch shake and lunge happen only outside the heavy attacks, and there is no
				// lunge while the sword is stuck.
				if (currentAttackData == null || (currentAttackData.name != "attack3" && currentAttackData.name != "pilum_attack2" && (object)currentAttackData != pounceAttackAction && (object)currentAttackData != slamAttackAction))
				{
					ShakeEffect.Shake(animatedObject.gameObject, ((damageData.force.x > 0f) ? Vector3.right : (-Vector3.right)) * 0.35f, 15f, 0.25f);
					if (soldierState != SoldierState.SwordStuck)
					{
						lungeVelocity = damageData.force.x * 5f;
						lungeTime = 0.1f;
					}
				}
				if ((object)currentAttackData == pounceAttackAction || (object)currentAttackData == slamAttackAction)
				{
					pauseTime = 0f;
				}
				// A hit from behind during an ordinary playing attack freezes it for at least
				// 0.066 seconds or the hit's hit-stop, whichever is longer.
				if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName) && (object)currentAttackData != pounceAttackAction && currentAttackData.name != "attack3" && hitFromBehind)
				{
					pauseTime = Mathf.Max(pauseTime, Mathf.Max(0.066f, damageData.hitStopDuration));
				}
				// Enough damage taken since the last counter triggers one, unless an attack
				// animation is playing or the sword is stuck or freeing; the tally then resets.
				if (canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold && (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)) && soldierState != SoldierState.SwordStuck && soldierState != SoldierState.SwordFreeing)
				{
					NotifyCounterAttack();
					counterAttackDamage = 0f;
				}
				return;
			}
			else if (source != base.gameObject && !source.CompareTag("Enemy") && currentStatus == ActionStatus.Idle && vitals.Health - damageData.baseDamage > 0f && !damageData.IgnoreInvincible && damageData.Knockdown && (!blocked || hitFromBehind))
			{
				vitals.Health -= damageData.baseDamage;
				colorController.Flash(damageFlashColor, 0.1f);
				InterruptAll();
				StopMoving();
				if (source.transform.position.x >= base.transform.position.x)
				{
					ForceDirection(1);
				}
				else
				{
					ForceDirection(-1);
				}
				if (!string.IsNullOrEmpty(promptId))
				{
					SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
					promptId = string.Empty;
				}
				Spine.Animation animation = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(damagedFrontAnimName);
				enemyAnimation.PlayOnce(damagedFrontAnimName);
				// The lunge follows the hit force when its x exceeds 0.1, otherwise it points away
				// from the source.
				float lungeDirection = (Mathf.Abs(damageData.force.x) > 0.1f ? Mathf.Sign(damageData.force.x) : (source.transform.position.x > base.transform.position.x ? -1f : 1f));
				lungeVelocity = lungeDirection * staggerLungeSpeed;
				lungeTime = staggerLungeTime;
				// With a 0.8 second damage animation at speed factor 1, restTime and moveLockTime
				// become 1.05, and the reaction is scheduled at 0.8 seconds.
				float staggerDuration = animation.Duration / enemyAnimation.AnimSpeedFactor;
				soldierState = SoldierState.Staggering;
				restTime = staggerDuration + 0.25f;
				moveLockTime = restTime;
				StopCoroutine("DelayedAttackReaction");
				StartCoroutine("DelayedAttackReaction", staggerDuration);
				return;
			}
			else if (source != base.gameObject && !source.CompareTag("Enemy") && vitals.Health - damageData.baseDamage <= 0f || damageData.Knockdown)
			{
				damageData.knockup = Mathf.Max(damageData.knockup, 1.8f);
				if (Mathf.Abs(damageData.force.x) > 0f)
				{
					if (Mathf.Abs(damageData.force.x) < 2.5f)
					{
						damageData.force.x = Mathf.Sign(damageData.force.x) * 2.5f;
					}
				}
				else
				{
					damageData.force = hitDirection * 2.5f;
				}
			}
			if (source != base.gameObject && !source.CompareTag("Enemy") && blocked && Mathf.Abs(damageData.force.x) > 1.5f)
			{
				damageData.force.x = Mathf.Sign(damageData.force.x) * 1.5f;
			}
			// wasAlive and lives are captured but not read after the base call.
			bool wasAlive = !vitals.IsDead;
			int lives = vitals.Lives;
			base.OnDamaged(source, damageData);
			if (!(source != base.gameObject) || source.CompareTag("Enemy"))
			{
				return;
			}
			// The base left the boss being thrown, so the grapple animation flag is cleared and
			// the boss rests with restTime 0.
			if (currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2)
			{
				enemyAnimation.grappling = false;
				restTime = 0f;
				soldierState = SoldierState.Resting;
			}
			// A blocked hit has already raised blockTime to at least 1, so this sets it to 0.25.
			// With blockingDuration 2, each hit therefore holds the guard for another 1.75
			// seconds.
			if (soldierState == SoldierState.Blocking && blockTime >= 0.5f)
			{
				blockTime = 0.25f;
			}
			bool durabilityDamaged = false;
			if (blocked)
			{
				float amount = shieldBlock.CalculateDurabilityDamage(damageData.baseDamage, damageData.BreakBlock);
				shieldBlock.DamageDurability(amount);
				durabilityDamaged = true;
			}
			if (currentStatus != ActionStatus.Idle && shieldBlock != null)
			{
				shieldBlock.isBlocking = false;
			}
			// durabilityDamaged is always true when blocked is, so this reaction never fires.
			if (blocked && !durabilityDamaged && blockTime > 0.25f && UnityEngine.Random.value <= blockTime * 0.3f && shieldBlock.Durability > 0f)
			{
				StopCoroutine("DelayedAttackReaction");
				StartCoroutine("DelayedAttackReaction", 0.05f);
			}
			// Once durability is gone, the break runs a frame later and durability is refilled for
			// the next block.
			if (blocked && shieldBlock.Durability <= 0f)
			{
				StopCoroutine("DelayedAttackReaction");
				StartCoroutine(DelayedBreakBlock(damageData.force));
				shieldBlock.ResetDurability();
			}
		}
	}

	/// <summary>
	/// Rests with restTime 0; Update rerolls the rest while the status is still Tweening.
	/// </summary>
	public override void NotifyGrappling(bool onGround = false)
	{
		base.NotifyGrappling(onGround);
		restTime = 0f;
		soldierState = SoldierState.Resting;
	}

	/// <summary>
	/// Stagger from elsewhere drops the shield and adds half a second to the rest.
	/// </summary>
	public override bool NotifyStagger(GameObject source, Vector3 dir)
	{
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + 0.5f;
		soldierState = SoldierState.Resting;
		if (shieldBlock != null)
		{
			shieldBlock.isBlocking = false;
			shieldBlock.blockTime = -1f;
		}
		return base.NotifyStagger(source, dir);
	}

	protected override void NotifyStartKnockdownRecover()
	{
		base.NotifyStartKnockdownRecover();
	}

	/// <summary>
	/// Does not call the base. Recovering at one life starts the ally sequence, unless it has
	/// already finished once.
	/// </summary>
	protected override void NotifyKnockdownRecover()
	{
		if (vitals.Lives == 1 && !hasPlayedAllySequence)
		{
			base.StartCoroutine(RunAllySequence());
		}
	}

	/// <summary>
	/// Counter priority is a block on a blockingChance roll, then a kick if it is in range, its
	/// chance roll passes and its cooldown is ready, then a pounce within reach under the shared
	/// Pounce cooldown. If none applies, nothing happens.
	/// </summary>
	protected override void NotifyCounterAttack()
	{
		if (vitals.IsDead || soldierState == SoldierState.Countering || !(target != null))
		{
			return;
		}
		StopCoroutine("DelayedAttackReaction");
		if (shieldBlock != null)
		{
			shieldBlock.blockTime = -1f;
			shieldBlock.isBlocking = false;
		}
		float xDist = Mathf.Abs(target.position.x - base.transform.position.x);
		float zDist = Mathf.Abs(target.position.z - base.transform.position.z);
		if (UnityEngine.Random.value < blockingChance)
		{
			enemyAnimation.blocking = true;
			enemyAnimation.ForceLooped();
			blockTime = 0f;
			pauseTime = 0.1f;
			soldierState = SoldierState.Blocking;
			if (shieldBlock != null)
			{
				shieldBlock.ResetDurability();
				shieldBlock.blockTime = Time.time;
				shieldBlock.isBlocking = true;
				shieldBlock.blockingDirection = direction;
			}
		}
		else if (kickAttackAction != null && xDist <= kickAttackAction.maxAttackDistanceX + 0.5f && zDist <= maxAttackDistanceZ && UnityEngine.Random.value < kickChance && kickTime >= kickCooldown)
		{
			currentActions.Add(new SingleAttackAction(this, kickAttackAction));
			soldierState = SoldierState.Attack;
			kickTime = 0f;
		}
		else if (pounceAttackAction != null && xDist <= pounceAttackAction.maxAttackDistanceX + pounceDistance * 0.75f && zDist <= maxAttackDistanceZ * 1.25f && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) > ((GlobalVariables.Difficulty != 0) ? 0f : 8f))
		{
			AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
			StopMoving();
			FaceTarget();
			currentActions.Add(new PounceAction(this, pounceAttackAction, pounceDistance));
			soldierState = SoldierState.Countering;
		}
	}

	/// <summary>
	/// Turning so that the target ends up behind the boss can trigger a back kick under the same
	/// range, chance and cooldown rules as the counter kick.
	/// </summary>
	protected override void NotifyChangeDirection(int oldDirection, int newDirection)
	{
		if (!(target != null))
		{
			return;
		}
		float xDist = Mathf.Abs(target.position.x - base.transform.position.x);
		float zDist = Mathf.Abs(target.position.z - base.transform.position.z);
		int targetSide = (target.position.x > base.transform.position.x ? 1 : -1);
		if (targetSide != newDirection && kickAttackAction != null && xDist <= kickAttackAction.maxAttackDistanceX + 0.5f && zDist <= maxAttackDistanceZ && UnityEngine.Random.value < kickChance && kickTime >= kickCooldown)
		{
			currentActions.Add(new SingleAttackAction(this, kickAttackAction));
			soldierState = SoldierState.Attack;
			kickTime = 0f;
		}
	}

	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		base.OnAttackSuccess(attackZone, damageZone, source);
		if (source != base.gameObject && source.CompareTag("Player"))
		{
		}
	}

	/// <summary>
	/// Aims at a point up to 3 units off the target in z, snapped to the nearest nav position
	/// within 3. If no position is found, the old Destination is kept.
	/// </summary>
	protected void MoveToward()
	{
		if (target != null)
		{
			Vector3 navPos = target.position;
			Vector3 bestPos = Vector3.zero;
			navPos.z += UnityEngine.Random.Range(-3f, 3f);
			if (NavUtils.GetNearestPosition(navPos, 3f, int.MaxValue, out bestPos))
			{
				Destination = bestPos;
			}
			soldierState = SoldierState.Traveling;
		}
	}

	/// <summary>
	/// Spawns a wave at the screen edges after the delay, using only points with a complete nav
	/// path to the boss.
	/// </summary>
	private IEnumerator DelayedSpawnReinforcements(float delay, int spawnCount)
	{
		yield return new WaitForSeconds(delay);
		Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-3f);
		List<Vector3> spawnPoints = new List<Vector3>();
		NavMeshPath testPath = new NavMeshPath();
		Vector3 playerNavPos = Vector3.zero;
		// playerNavPos is the boss's own position projected down onto the navmesh; the raw
		// position is used when the cast misses.
		if (!NavUtils.Cast(base.transform.position + Vector3.up, base.transform.position - Vector3.up * 5f, int.MaxValue, 1f, out playerNavPos))
		{
			playerNavPos = base.transform.position;
		}
		// Samples both camera edges in 0.25 steps of z, from 5 below the boss to 0.5 above, which
		// is 22 rows.
		for (float i = base.transform.position.z - 5f; i < base.transform.position.z + 0.5f; i += 0.25f)
		{
			Vector3 navPos = Vector3.zero;
			if (NavUtils.Cast(new Vector3(cameraBounds.x, base.transform.position.y + 5f, i), new Vector3(cameraBounds.x, base.transform.position.y - 5f, i), int.MaxValue, 1f, out navPos))
			{
				testPath.ClearCorners();
				if (NavMesh.CalculatePath(navPos, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
				{
					spawnPoints.Add(navPos);
				}
			}
			if (NavUtils.Cast(new Vector3(cameraBounds.y, base.transform.position.y + 5f, i), new Vector3(cameraBounds.y, base.transform.position.y - 5f, i), int.MaxValue, 1f, out navPos))
			{
				testPath.ClearCorners();
				if (NavMesh.CalculatePath(navPos, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
				{
					spawnPoints.Add(navPos);
				}
			}
		}
		// With no reachable edge point the wave is skipped, though the reinforcement timer was
		// already reset by the caller.
		if (spawnPoints.Count <= 0)
		{
			yield break;
		}
		// When the centurion cooldown has passed, only the first spawn of the wave comes from the
		// centurion pool; the rest come from the general pool.
		bool centuriansReady = Time.time - lastCenturionSpawnTime >= centurionSpawnCooldown;
		for (int i = 0; i < spawnCount; i++)
		{
			Vector3 spawnPos = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];
			List<GameObject> spawnPool = ((!centuriansReady) ? generalSpawnPool : centurionSpawnPool);
			GameObject spawnedObject = null;
			if (spawnPool.Count > 0)
			{
				spawnedObject = spawnPool[spawnPool.Count - 1];
				spawnPool.RemoveAt(spawnPool.Count - 1);
				spawnedObject.transform.position = spawnPos;
				spawnedObject.SetActive(value: true);
			}
			else
			{
				spawnedObject = ((!centuriansReady) ? SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity) : UnityEngine.Object.Instantiate(centurionPrefab, spawnPos, Quaternion.identity));
			}
			EnemyBrain spawnedBrain = spawnedObject.GetComponent<EnemyBrain>();
			if (spawnedBrain != null)
			{
				spawnedBrain.canMove = true;
			}
			Vitals spawnedVitals = (spawnedBrain != null ? spawnedBrain.Vitals : spawnedObject.GetComponent<Vitals>());
			spawned.Add(spawnedVitals);
			spawnedOffscreenTimes.Add(0f);
			if (centuriansReady)
			{
				lastCenturionSpawnTime = Time.time;
				centuriansReady = false;
			}
		}
	}

	/// <summary>
	/// Cutscene for the boss's last life. It locks player controls and damage on both sides, holds
	/// the boss in Resting every frame through ResetSoldierState, and freezes reinforcements. It
	/// then plays allySequence, or waits 0.75 seconds when that is unset, and restores everything
	/// in stages. Controls and damage come back only if the coroutine runs to its end.
	/// </summary>
	protected IEnumerator RunAllySequence()
	{
		GlobalVariables.canSpecial = false;
		GlobalVariables.canRage = false;
		GlobalVariables.canJump = false;
		GlobalVariables.canMove = false;
		isPlayingSequence = true;
		Coroutine subRoutine = StartCoroutine(ResetSoldierState());
		spawnReinforcementsTime = 0f;
		vitals.canDamage = false;
		enemyAnimation.enabled = true;
		yield return null;
		for (int i = 0; i < LevelController.Instance.players.Length; i++)
		{
			if (LevelController.Instance.players[i] != null)
			{
				LevelController.Instance.players[i].Vitals.canDamage = false;
			}
		}
		HUDController.Instance.SetBlackBars(active: true);
		canMove = false;
		for (int j = 0; j < spawned.Count; j++)
		{
			EnemyBrain spawnedBrain = spawned[j].GetComponent<EnemyBrain>();
			if (spawnedBrain != null)
			{
				spawnedBrain.canMove = false;
				spawnedBrain.Stun(0.5f);
			}
		}
		yield return new WaitForSeconds(0.1f);
		if (allySequence != null)
		{
			if (!string.IsNullOrEmpty(promptId))
			{
				SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
				promptId = string.Empty;
			}
			allySequence.Play();
			yield return new WaitForSeconds(allySequence.Duration + 0.25f);
		}
		else
		{
			yield return new WaitForSeconds(0.75f);
		}
		enemyAnimation.enabled = true;
		enemyAnimation.TimeScale = 1f;
		vitals.canDamage = true;
		canMove = true;
		for (int k = 0; k < spawned.Count; k++)
		{
			EnemyBrain spawnedBrain = spawned[k].GetComponent<EnemyBrain>();
			if (spawnedBrain != null)
			{
				spawnedBrain.canMove = true;
				spawnedBrain.Stun(0.5f);
			}
		}
		HUDController.Instance.SetBlackBars(active: false);
		// Every camera follow is reset to track only the players, then its tightness is animated.
		for (int l = 0; l < CameraSystem.Instance.CameraFollows.Length; l++)
		{
			CameraSystem.Instance.CameraFollows[l].ClearFollowObjects();
			for (int m = 0; m < LevelController.Instance.players.Length; m++)
			{
				if (LevelController.Instance.players[m] != null)
				{
					CameraSystem.Instance.CameraFollows[l].AddFollowObject(LevelController.Instance.players[m].transform);
				}
			}
			CameraSystem.Instance.CameraFollows[l].AnimateTightness(1f);
		}
		yield return new WaitForSeconds(1.25f);
		GlobalVariables.canSpecial = true;
		GlobalVariables.canRage = true;
		GlobalVariables.canJump = true;
		GlobalVariables.canMove = true;
		for (int i = 0; i < LevelController.Instance.players.Length; i++)
		{
			if (LevelController.Instance.players[i] != null)
			{
				LevelController.Instance.players[i].Vitals.canDamage = true;
				LevelController.Instance.players[i].restrictToCamera = HeroBrain.CameraRestriction.Both;
			}
		}
		yield return new WaitForSeconds(0.5f);
		allySequence = null;
		StopCoroutine(subRoutine);
		subRoutine = null;
		isPlayingSequence = false;
		hasPlayedAllySequence = true;
	}

	/// <summary>
	/// Started by name, so StopCoroutine("DelayedAttackReaction") can cancel a pending reaction.
	/// After the delay it waits for damage animations to finish, then reacts only if the boss is
	/// Idle, not attacking, countering or staggering, and no attack animation is playing.
	/// </summary>
	protected IEnumerator DelayedAttackReaction(float delay)
	{
		yield return new WaitForSeconds(delay);
		while (enemyAnimation.IsPlaying(damagedFrontAnimName) || enemyAnimation.IsPlaying(damagedBackAnimName))
		{
			yield return null;
		}
		if (!vitals.IsDead && target != null && currentStatus == ActionStatus.Idle && soldierState != SoldierState.Countering && soldierState != SoldierState.Attack && soldierState != SoldierState.Staggering)
		{
			if (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName))
			{
				Debug.Log("REACT!");
				float xDist2 = Mathf.Abs(target.position.x - base.transform.position.x);
				float zDist2 = Mathf.Abs(target.position.z - base.transform.position.z);
				// A counter-attack is chosen 75 percent of the time when the target is in range.
				// Otherwise the boss blocks, always if already blocking and else on the
				// blockingChance roll, or tries a dodge half the time.
				if (UnityEngine.Random.value < 0.75f && counterAttackAction != null && xDist2 < counterAttackAction.maxAttackDistanceX + 1f && zDist2 <= maxAttackDistanceZ)
				{
					if (shieldBlock != null)
					{
						shieldBlock.blockTime = -1f;
						shieldBlock.isBlocking = false;
					}
					StopMoving();
					FaceTarget();
					currentActions.Add(new SingleAttackAction(this, counterAttackAction));
					soldierState = SoldierState.Countering;
				}
				else if (soldierState == SoldierState.Blocking || UnityEngine.Random.value < blockingChance)
				{
					enemyAnimation.blocking = true;
					enemyAnimation.ForceLooped();
					blockTime = 0f;
					pauseTime = 0.1f;
					soldierState = SoldierState.Blocking;
					if (shieldBlock != null)
					{
						shieldBlock.blockTime = Time.time;
						shieldBlock.isBlocking = true;
						shieldBlock.blockingDirection = direction;
					}
				}
				else if (UnityEngine.Random.value < 0.5f && DodgeTarget())
				{
					if (shieldBlock != null)
					{
						shieldBlock.blockTime = -1f;
						shieldBlock.isBlocking = false;
					}
					isRunning = true;
					stunTime = (pauseTime = (moveLockTime = 0f));
					// The rest lasts as long as the run to the dodge destination. For 6 units at
					// runSpeed 8 that is 0.75 seconds plus 0.1 to 0.25.
					float time = Vector3.Distance(base.transform.position, Destination);
					restTime = time / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
					soldierState = SoldierState.Resting;
				}
				else
				{
					Debug.Log("NO REACT!!!!!");
				}
			}
		}
	}

	/// <summary>
	/// Waits until the end of the frame before setting the root position.
	/// </summary>
	protected IEnumerator DelayedResetRootPosition(Vector3 pos)
	{
		yield return new WaitForEndOfFrame();
		base.transform.position = pos;
	}

	/// <summary>
	/// Never ends by itself; RunAllySequence stops it by handle once the sequence is over.
	/// </summary>
	protected IEnumerator ResetSoldierState()
	{
		while (true)
		{
			soldierState = SoldierState.Resting;
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			yield return null;
		}
	}

	/// <summary>
	/// Waits one frame before putting the broken-block reaction into effect. The lunge is five
	/// times the hit force, so a capped force.x of 1.5 gives 7.5.
	/// </summary>
	private IEnumerator DelayedBreakBlock(Vector3 force)
	{
		yield return null;
		enemyAnimation.blocking = false;
		soldierState = SoldierState.Resting;
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + brokenBlockFatigueTime;
		colorController.Flash(damageFlashColor, 0.15f);
		if (!string.IsNullOrEmpty(brokenBlockSoundName))
		{
			MasterAudio.PlaySound3DAndForget(brokenBlockSoundName, base.transform);
		}
		if (shieldBlock != null)
		{
			shieldBlock.blockTime = -1f;
			shieldBlock.isBlocking = false;
		}
		if (!string.IsNullOrEmpty(blockBrokenEffectName))
		{
			NamedActionData.CreateAllActionEffects(base.gameObject, blockBrokenEffectName, ActionEffectData.TriggerTime.Start, animatedObject);
		}
		enemyAnimation.PlayOnce(damagedFrontAnimName, 0f, 0.5f);
		lungeVelocity = force.x * 5f;
		lungeTime = 0.15f;
	}
}
