/*
 * Drives a heavy melee enemy through a state machine stored in soldierState. SelectActions moves
 * it between traveling, resting, attacking, summoning reinforcements, circling, countering,
 * staggering, stunned and taunting, and Update advances the timers those choices read. OnDamaged
 * decides per hit whether the enemy absorbs it, staggers, or hands it to the base brain, and sets
 * flags such as tauntOnRecover and dazeAfterStagger that later states consume. Cooldowns are kept
 * both per instance and on the shared AIBlackboard, so other enemies using the same cooldown types
 * affect when reinforcements, specials and circling can start. Animation events place and briefly
 * enable the slam zones, and reinforcements come from a pool filled by PreloadReinforcement and
 * are tracked in spawned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DarkTonic.MasterAudio;

public class TribalChampionBrain : EnemyBrain
{
	/// <summary>
	/// Each value selects one branch of SelectActions. Resting is the hub: every other state except
	/// Idle and Traveling returns to it, most of them with a fresh random rest countdown.
	/// </summary>
	public enum SoldierState
	{
		Idle,
		Traveling,
		Resting,
		Attack,
		Spawning,
		Countering,
		Circling,
		Staggering,
		Stunned,
		Taunting
	}

	/// <summary>
	/// Seconds between summons, measured by this instance's timer and also checked against the
	/// blackboard's shared Reinforcements cooldown.
	/// </summary>
	public float spawnReinforcementsCooldown = 15f;
	/// <summary>
	/// The enraged values replace walk, run and attack speed every frame while the enemy is on its
	/// last life.
	/// </summary>
	public float enragedWalkSpeed = 5f;
	public float enragedRunSpeed = 8f;
	public float enragedAttackSpeed = 2f;
	/// <summary>
	/// Seconds between tint flashes while enraged. For example, 5 gives a 0.25 s flash of
	/// enragedColor every 5 s.
	/// </summary>
	public float enragedBaseFlashCooldown = 5f;
	/// <summary>
	/// The stagger lunge lasts staggerLungeTime divided by the stagger animation speed. For
	/// example, 0.4 / 1.25 = 0.32 s for a damage stagger, and 0.4 / 1.5 ≈ 0.27 s for NotifyStagger.
	/// </summary>
	public float staggerLungeSpeed = 10f;
	public float staggerLungeTime = 0.4f;
	/// <summary>
	/// Probability of trying to circle on an update where the rest has run out. The attempt is also
	/// gated to once per second by circleCheckTime.
	/// </summary>
	public float circleChance = 0.5f;
	/// <summary>
	/// Start sets the slam timer to a random point in this range, so the first slam can come sooner
	/// than a full cooldown.
	/// </summary>
	public float groundSlamCooldown = 10f;
	/// <summary>
	/// Minimum time between slam or uppercut counters chosen from the stagger branch and from
	/// NotifyCounterAttack.
	/// </summary>
	public float counterAttackCooldown = 5f;
	/// <summary>
	/// Every rest countdown is drawn uniformly between these two values.
	/// </summary>
	public float restMinCountdown;
	public float restMaxCountdown;
	/// <summary>
	/// An empty spawn or taunt animation name disables summoning or taunting, because both are
	/// checked with IsNullOrEmpty before use.
	/// </summary>
	public string spawnAnimName = string.Empty;
	public string tauntAnimName = string.Empty;
	public string tauntVoiceName = string.Empty;
	public string stunAnimName = string.Empty;
	public string grappleBreakAttackName = string.Empty;
	public string staggerAnimName = string.Empty;
	public string counterAttackName = string.Empty;
	public string slamAttackName = string.Empty;
	public string groundSlamChargeEffectName = string.Empty;
	public string groundSlamChargeSoundName = string.Empty;
	public string uppercutChargeSoundName = string.Empty;
	public float spawnAnimSpeed = 1f;
	public float tauntAnimSpeed = 1f;
	public Color enragedColor = Color.red;
	/// <summary>
	/// Length of the Stunned state in enemy-scaled seconds. It is doubled on Low difficulty.
	/// </summary>
	public float dazeDuration;
	public string[] groundSlamSounds;
	public GameObject dazedEffect;
	/// <summary>
	/// Used for the uppercut hit effect. Its local position is mirrored on x when the victim is
	/// behind the facing direction.
	/// </summary>
	public Transform uppercutForwardEffectTarget;
	/// <summary>
	/// Indexed in step with slamAttackEffectTargets, so that array needs at least as many entries
	/// as this one.
	/// </summary>
	public AttackZone[] slamAttackZones;
	public Transform[] slamAttackEffectTargets;
	/// <summary>
	/// Cap on live reinforcements. The preload pool holds three times this many.
	/// </summary>
	public int maxReinforcementSpawns = 2;
	public SpawnChance[] reinforcementSpawns;
	/// <summary>
	/// Defaults to Idle, which only leaves for Traveling once a target exists.
	/// </summary>
	private SoldierState soldierState;
	/// <summary>
	/// Counts down only in Resting. When it reaches zero, the next action is chosen.
	/// </summary>
	private float restTime;
	/// <summary>
	/// Inactive preloaded reinforcements. They are taken from the end of the list, so the last one
	/// added is used first.
	/// </summary>
	private List<GameObject> spawnPool = new List<GameObject>();
	/// <summary>
	/// Vitals of live reinforcements. Dead or destroyed entries are pruned at the start of every
	/// Update.
	/// </summary>
	private List<Vitals> spawned = new List<Vitals>();
	private string promptId = string.Empty;
	/// <summary>
	/// Accumulates while Traveling. Setting it to 100 makes the next Traveling update re-path at
	/// once if the enemy is off camera.
	/// </summary>
	private float travelUpdateTime;
	private float travelOffsetDist;
	private float circleTime;
	private float jumpDodgeTime;
	/// <summary>
	/// These timers count up in Update and are reset to zero when their ability is used. Each
	/// ability compares its timer with its cooldown.
	/// </summary>
	private float groundSlamTime;
	private float spawnReinforcementsTime;
	private float counterTime;
	private float canGrappleTime;
	private float enragedFlashTime;
	private float dazeTime;
	private float counterAttackTime;
	private float circleCheckTime;
	private bool breakingGrapple;
	/// <summary>
	/// Looked up by name in Start. currentAttackData is compared against these by reference to
	/// recognise the slam and the uppercut.
	/// </summary>
	private EnemyBrain.AttackActionData counterAttackAction;
	private EnemyBrain.AttackActionData slamAttackAction;
	/// <summary>
	/// A hidden child created in Start and destroyed in OnDestroy, so it moves with the enemy.
	/// </summary>
	private Transform tempEffectTarget;
	/// <summary>
	/// Set when a hit costs a life. It is consumed by NotifyKnockdownRecover or by the next expired
	/// rest, which then taunt instead of attacking.
	/// </summary>
	private bool tauntOnRecover;
	/// <summary>
	/// Set by NotifyStagger so that the end of the stagger animation leads into Stunned rather than
	/// a counter or a dodge.
	/// </summary>
	private bool dazeAfterStagger;
	/// <summary>
	/// Number of forced combos in the current attack chain. It starts at 1, and extra chains are
	/// only allowed on the last life.
	/// </summary>
	private int comboCount;
	
	public override bool CanGrapple()
	{
		return true;
	}
	
	public override bool CanGroundGrapple()
	{
		return false;
	}
	
	/// <summary>
	/// Returns false on every path. If the enemy is not spawning, no attack animation is playing,
	/// and the break attack exists, it cancels current actions and queues the grapple-break attack
	/// toward the target.
	/// </summary>
	public override bool PreGrapple(HeroBrain grappler)
	{
		EnemyBrain.AttackActionData breakAttackData = this.FindAttackActionData(this.grappleBreakAttackName);
		// The animation check keeps the break attack from cutting into an attack that is already
		// playing.
		if (this.soldierState != TribalChampionBrain.SoldierState.Spawning && (this.currentAttackData == null || !this.enemyAnimation.IsPlaying(this.currentAttackData.animName)) && breakAttackData != null)
		{
			this.InterruptAll();
			this.FaceTarget();
			this.currentActions.Add(new SingleAttackAction(this, breakAttackData, true));
			this.soldierState = TribalChampionBrain.SoldierState.Attack;
		}
		return false;
	}
	
	/// <summary>
	/// The enemy cannot be weapon-stunned while spawning, stunned or countering, or while the slam
	/// or uppercut animation plays. Otherwise the base rule decides.
	/// </summary>
	public override bool CanWeaponStun()
	{
		if (this.soldierState == SoldierState.Spawning || this.soldierState == SoldierState.Stunned || this.soldierState == SoldierState.Countering || ((this.currentAttackData == this.counterAttackAction || this.currentAttackData == this.slamAttackAction) && this.enemyAnimation.IsPlaying(this.currentAttackData.animName)))
		{
			return false;
		}
		return base.CanWeaponStun();
	}
	
	protected override void Start()
	{
		// Start randomises the rest, reinforcement and slam timers before base.Start runs.
		this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
		this.travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
		this.attackReactionTime = 100f;
		// A random head start shortens the first wait. For example, with a cooldown of 15 and a
		// start value of 12, a summon is allowed after 3 s.
		this.spawnReinforcementsTime = UnityEngine.Random.Range(0f, this.spawnReinforcementsCooldown);
		this.groundSlamTime = UnityEngine.Random.Range(0f, this.groundSlamCooldown);
		// These lookups can return null if the names match no attack data. Later code only
		// compares them by reference or uses their fields.
		this.counterAttackAction = this.FindAttackActionData(this.counterAttackName);
		this.slamAttackAction = this.FindAttackActionData(this.slamAttackName);
		// With two or more players, maximum health rises by a quarter and is refilled. For
		// example, 400 becomes 500.
		if (AIBlackboard.Instance.Players.Count >= 2)
		{
			this.vitals.maxHealth *= 1.25f;
			this.vitals.Health = this.vitals.maxHealth;
		}
		this.canDoubleBounce = false;
		this.canImpale = false;
		for (int i = 0; i < this.slamAttackZones.Length; i++)
		{
			// Removing the handler before adding it keeps exactly one subscription per zone.
			this.slamAttackZones[i].OnAttackSuccess -= this.OnSlamAttackSuccess;
			this.slamAttackZones[i].OnAttackSuccess += this.OnSlamAttackSuccess;
			this.slamAttackZones[i].AttackDamageCallback = this.OnSlamAttackDamageCallback;
		}
		// The object is hidden from the hierarchy and parented to this transform so it follows the
		// enemy.
		GameObject effectTargetObject = new GameObject("TempEffectTarget");
		effectTargetObject.hideFlags = HideFlags.HideInHierarchy;
		this.tempEffectTarget = effectTargetObject.transform;
		this.tempEffectTarget.parent = base.transform;
		base.Start();
	}
	
	protected override void OnDestroy()
	{
		if (this.tempEffectTarget != null)
		{
			UnityEngine.Object.Destroy(this.tempEffectTarget.gameObject);
		}
		base.OnDestroy();
	}
	
	protected override void Update()
	{
		// The index only advances when an entry is kept, so removing an entry does not skip the
		// one after it.
		for (int i = 0; i < this.spawned.Count;)
		{
			if (this.spawned[i] == null || this.spawned[i].Health <= 0f)
			{
				this.spawned.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
		// While at the cap, the summon timer is held at zero. The full cooldown therefore starts
		// only once a reinforcement dies. With a cooldown of 15, the next summon comes at least 15
		// s after the count drops.
		if (this.spawned.Count >= this.maxReinforcementSpawns)
		{
			this.spawnReinforcementsTime = 0f;
		}
		float deltaTime = TimeUtils.GetDeltaTime(this.currentTimeScaleType);
		this.canGrappleTime -= deltaTime;
		base.Update();
		this.spawnReinforcementsTime += deltaTime;
		this.enragedFlashTime += deltaTime;
		this.groundSlamTime += deltaTime;
		this.dazeTime += deltaTime;
		this.counterAttackTime += deltaTime;
		this.circleCheckTime += deltaTime;
		// The dazed effect is hidden whenever the state is anything other than Stunned, even if it
		// was never cleared on leaving.
		if (this.soldierState != TribalChampionBrain.SoldierState.Stunned && this.dazedEffect != null && this.dazedEffect.activeSelf)
		{
			this.dazedEffect.SetActive(false);
		}
		// On the last life, enraged speeds are applied every frame. The red flash only fires while
		// the enemy is alive, not dying, and the color controller uses the tint effect.
		if (this.vitals.Lives == 1)
		{
			this.walkSpeed = this.enragedWalkSpeed;
			this.runSpeed = this.enragedRunSpeed;
			this.attackSpeedBonus = this.enragedAttackSpeed;
			if (this.currentStatus != EnemyBrain.ActionStatus.Dead && this.currentStatus != EnemyBrain.ActionStatus.Dying && this.enragedFlashTime >= this.enragedBaseFlashCooldown && this.colorController.EffectType == SpineColorEffectType.Tint)
			{
				this.colorController.Flash(this.enragedColor, 0.25f);
				this.enragedFlashTime = 0f;
			}
		}
		if (this.soldierState == TribalChampionBrain.SoldierState.Attack && this.currentAttackData != null && this.target != null)
		{
			// A target at exactly the same x counts as being on the left.
			int targetSide = (this.target.position.x <= base.transform.position.x) ? -1 : 1;
			if (targetSide == this.Direction)
			{
				// During an attack, a target on the facing side sets turnReactionTime to 1.
				this.turnReactionTime = 1f;
			}
		}
		if (this.vitals != null && !this.vitals.IsDead)
		{
			// While grappled with breakingGrapple set, grappleTime accumulates in enemy time. Once
			// it reaches grappleBreakDelay, the grapple ends and the break attack is queued.
			if (this.breakingGrapple && this.currentStatus == EnemyBrain.ActionStatus.Grappling && !string.IsNullOrEmpty(this.grappleBreakAttackName))
			{
				this.grappleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				if (this.grappleTime >= this.grappleBreakDelay)
				{
					EnemyBrain.AttackActionData attackActionData = this.FindAttackActionData(this.grappleBreakAttackName);
					if (attackActionData != null)
					{
						this.NotifyEndGrappling();
						HeroBrain grapplingPlayer = this.GetGrapplingPlayer();
						if (grapplingPlayer != null)
						{
							grapplingPlayer.NotifyGrappleBroken(0.75f);
							grapplingPlayer.characterInput.ResetMovement();
							// The grappler is stunned for the break animation's length scaled by
							// AnimSpeedFactor, or 0.4 s if the animation is not found. For
							// example, a 1.2 s animation with factor 1 gives a 1.2 s stun.
							Spine.Animation animation = this.enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(attackActionData.animName);
							if (animation == null)
							{
								grapplingPlayer.characterInput.Stun(0.4f);
							}
							else
							{
								grapplingPlayer.characterInput.Stun(animation.Duration * this.enemyAnimation.AnimSpeedFactor);
							}
						}
						this.FaceTarget();
						this.currentActions.Add(new SingleAttackAction(this, attackActionData, true));
						this.soldierState = TribalChampionBrain.SoldierState.Attack;
						this.attackReactionTime = 0f;
					}
				}
			}
		}
		// When the enemy is dead with no lives left, every live reinforcement takes a
		// 10000-damage, block-ignoring knockdown. The damage comes from a hidden object tagged
		// Player rather than Enemy. Clearing spawned afterwards means this runs only once.
		if (this.vitals.IsDead && this.vitals.Lives <= 0 && this.spawned.Count > 0)
		{
			GameObject damageSource = new GameObject("StaticDamageSource");
			damageSource.hideFlags = HideFlags.HideInHierarchy;
			damageSource.tag = "Player";
			damageSource.transform.parent = base.transform;
			DamageData damageData = new DamageData();
			damageData.baseDamage = 10000f;
			damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
			damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
			damageData.knockup = 1.8f;
			for (int i = 0; i < this.spawned.Count; i++)
			{
				EnemyBrain reinforcement = this.spawned[i].GetComponent<EnemyBrain>();
				if (reinforcement != null && !reinforcement.Vitals.IsDead)
				{
					// Each reinforcement is pushed away from the enemy along x with force 3.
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
			}
			this.spawned.Clear();
		}
		// moveLockTime is refreshed every frame while the taunt or spawn animation plays, so the
		// lock never lapses mid-animation.
		if (this.enemyAnimation.IsPlaying(this.tauntAnimName) || this.enemyAnimation.IsPlaying(this.spawnAnimName))
		{
			this.moveLockTime = 0.1f;
		}
		// The debug label is only rebuilt while its parent is active. "N2" prints two decimals.
		if (this.stateLabel != null && this.stateLabelParent.activeSelf)
		{
			this.stateLabel.text = string.Concat(new object[]
			{
				this.soldierState.ToString(),
				" - ",
				this.currentStatus,
				" Target: ",
				(!(this.target == null)) ? this.target.name : "null",
				(this.currentAttackData == null) ? string.Empty : string.Concat(new string[]
				{
					"\nAttack: ",
					this.currentAttackData.name,
					" charged: ",
					this.currentAttackData.charged.ToString(),
					"(",
					this.currentAttackData.chargeTime.ToString("N2"),
					"/",
					this.currentAttackData.chargeDuration.ToString("N2"),
					") Timescale: ",
					this.enemyAnimation.spineAnimation.state.TimeScale.ToString("N2")
				}),
				"\nPause time: ",
				this.pauseTime.ToString("N2"),
				" Animation Timescale: ",
				this.enemyAnimation.TimeScale.ToString("N2"),
				"\nRest cooldown: ",
				this.restTime,
				(!this.canCounterAttack) ? string.Empty : (" Counter attack damage: " + this.counterAttackDamage.ToString("N0"))
			});
		}
	}
	
	protected override void SelectActions()
	{
		// No decisions are made while the enemy cannot move or is dead. Without a target, both
		// distances are zero.
		if (this.canMove && !this.vitals.IsDead)
		{
			float distanceX = (this.target != null) ? Mathf.Abs(this.target.position.x - base.transform.position.x) : 0f;
			float distanceZ = (this.target != null) ? Mathf.Abs(this.target.position.z - base.transform.position.z) : 0f;
			this.jumpDodgeTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
			if (this.soldierState == TribalChampionBrain.SoldierState.Idle)
			{
				if (this.target != null)
				{
					this.Destination = this.target.position;
					this.soldierState = TribalChampionBrain.SoldierState.Traveling;
				}
				if (this.currentActions.Count == 0)
				{
					this.currentAttackData = null;
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Traveling)
			{
				if (this.currentActions.Count == 0)
				{
					this.currentAttackData = null;
				}
				this.alwaysFaceTarget = false;
				// After more than 0.5 s of travel, once the enemy is inside the camera bounds with
				// margin 3, it stops and rests. Otherwise it re-paths every 3 s through
				// MoveToward.
				if (this.travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(base.transform, 3f))
				{
					this.StopMoving(0.25f);
					this.soldierState = TribalChampionBrain.SoldierState.Resting;
				}
				else
				{
					this.travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if (this.travelUpdateTime > 3f)
					{
						this.travelUpdateTime = 0f;
						this.MoveToward();
					}
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Resting)
			{
				if (this.currentActions.Count == 0)
				{
					this.currentAttackData = null;
				}
				this.alwaysFaceTarget = true;
				this.isRunning = false;
				// If the enemy rests off camera (margin 1) with more than 1 s of idleTime, it goes
				// back to Idle to re-path, with travelUpdateTime forced high.
				if (!CameraSystem.Instance.InsideCameraBounds(base.transform, 1f))
				{
					this.idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if (this.idleTime > 1f)
					{
						this.travelUpdateTime = 100f;
						this.soldierState = TribalChampionBrain.SoldierState.Idle;
					}
				}
				else
				{
					// When the rest expires, only the first branch whose conditions hold runs, in
					// this order: taunt, summon, slam, circle attempt, combo, dodge. If none runs,
					// restTime stays at or below zero and the same checks repeat on the next
					// update.
					this.restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if (this.target != null && this.restTime <= 0f)
					{
						// The flag is cleared even when there is no taunt animation, so a missing
						// animation just skips the taunt.
						if (this.tauntOnRecover)
						{
							if (!string.IsNullOrEmpty(this.tauntAnimName))
							{
								this.StopMoving(0.25f);
								this.enemyAnimation.PlayOnce(this.tauntAnimName, 0f, this.tauntAnimSpeed, 0f, 0f);
								this.soldierState = TribalChampionBrain.SoldierState.Taunting;
							}
							this.tauntOnRecover = false;
						}
						else if (this.spawnReinforcementsTime >= this.spawnReinforcementsCooldown && this.spawned.Count < this.maxReinforcementSpawns && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Reinforcements) >= this.spawnReinforcementsCooldown && !string.IsNullOrEmpty(this.spawnAnimName))
						{
							// A summon needs this instance's timer, room below the cap, the shared
							// Reinforcements cooldown and a spawn animation. The reinforcements
							// actually appear when the Spawning state sees the animation end.
							this.spawnReinforcementsTime = 0f;
							AIBlackboard.Instance.UpdateCooldown(AICooldownType.Reinforcements);
							this.enemyAnimation.PlayOnce(this.spawnAnimName, 0f, this.spawnAnimSpeed, 0f, 0f);
							this.soldierState = TribalChampionBrain.SoldierState.Spawning;
						}
						else if (this.groundSlamTime >= this.groundSlamCooldown && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Special) >= ((GlobalVariables.Difficulty != GameOption.Low) ? 10f : 20f))
						{
							// A slam needs the enemy's own slam timer and the shared Special
							// cooldown: 10 s, or 20 s on Low. It restarts both cooldowns.
							this.FaceTarget();
							this.currentActions.Add(new PowerAttackAction(this, this.slamAttackName, 1f));
							this.groundSlamTime = 0f;
							this.soldierState = TribalChampionBrain.SoldierState.Attack;
							AIBlackboard.Instance.UpdateCooldown(AICooldownType.Special);
						}
						else if (UnityEngine.Random.value <= this.circleChance && this.circleCheckTime >= 1f && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Circle) >= 5f)
						{
							// This branch is entered whenever the roll and both cooldowns pass,
							// even if no circling follows, so the combo branch is skipped for that
							// update. Circling starts only if another visible champion stands
							// within the camera's x range and MoveAround(true) succeeds.
							this.circleCheckTime = 0f;
							bool otherChampionOnScreen = false;
							if (CameraSystem.Instance != null)
							{
								Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
								for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
								{
									// cameraBounds.x and cameraBounds.y are used as the left and
									// right x limits.
									if (AIBlackboard.Instance.Enemies[i] != this && AIBlackboard.Instance.Enemies[i] is TribalChampionBrain && AIBlackboard.Instance.Enemies[i].visibleToOtherEnemies && AIBlackboard.Instance.Enemies[i].transform.position.x >= cameraBounds.x && AIBlackboard.Instance.Enemies[i].transform.position.x <= cameraBounds.y)
									{
										otherChampionOnScreen = true;
										break;
									}
								}
							}
							if (otherChampionOnScreen && this.MoveAround(true))
							{
								this.travelUpdateTime = -10f;
								this.circleTime = 0f;
								AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
								this.soldierState = TribalChampionBrain.SoldierState.Circling;
							}
						}
						else if (this.attackTime >= this.attackCooldown)
						{
							// On Low difficulty, if another champion is already attacking, the
							// rest is re-rolled instead of starting a combo.
							bool otherChampionAttacking = false;
							if (GlobalVariables.Difficulty == GameOption.Low)
							{
								for (int j = 0; j < AIBlackboard.Instance.Enemies.Count; j++)
								{
									if (AIBlackboard.Instance.Enemies[j] != this && AIBlackboard.Instance.Enemies[j] is TribalChampionBrain && AIBlackboard.Instance.Enemies[j].IsAttacking)
									{
										otherChampionAttacking = true;
										break;
									}
								}
							}
							if (otherChampionAttacking)
							{
								this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
							}
							else
							{
								this.attackTime = 0f;
								this.currentActions.Add(new ForceComboAction(this, true, true));
								this.soldierState = TribalChampionBrain.SoldierState.Attack;
								this.comboCount = 1;
							}
						}
						else if (distanceZ <= this.maxAttackDistanceZ * 1.5f && distanceX <= this.MaxAttackDistanceX * 3f && this.DodgeTarget())
						{
							// The rest covers the time to walk to the dodge point. For example, 6
							// units at walk speed 3 gives 2 s plus 0.1 to 0.25 s.
							float dodgeDistance = Vector3.Distance(base.transform.position, this.Destination);
							this.restTime = dodgeDistance / this.walkSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
							this.soldierState = TribalChampionBrain.SoldierState.Resting;
						}
					}
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Attack)
			{
				// attackTime is held at zero for the whole attack, so the attack cooldown counts
				// from the moment the combo chain ends.
				this.moveLockTime = 0f;
				this.attackTime = 0f;
				this.isRunning = true;
				if (this.currentActions.Count == 0)
				{
					// On the last life it chains up to two combos while the target stays close.
					if (this.vitals.Lives == 1 && this.comboCount < 2 && distanceX < this.MaxAttackDistanceX + 2f && distanceZ <= this.maxAttackDistanceZ * 1.5f)
					{
						this.attackTime = 0f;
						this.currentActions.Add(new ForceComboAction(this, true, true));
						this.soldierState = TribalChampionBrain.SoldierState.Attack;
						this.comboCount++;
					}
					else
					{
						// Ending the chain resets comboCount and turnReactionTime before the
						// random rest.
						this.turnReactionTime = 0f;
						this.comboCount = 0;
						this.soldierState = TribalChampionBrain.SoldierState.Resting;
						this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
					}
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Spawning)
			{
				// The enemy stays locked and facing the target until the spawn animation finishes.
				this.alwaysFaceTarget = true;
				this.isRunning = false;
				this.moveLockTime = 0.1f;
				if (!this.enemyAnimation.IsPlaying(this.spawnAnimName))
				{
					// Only the missing count is summoned. For example, with a cap of 2 and one
					// alive, one reinforcement spawns.
					base.StartCoroutine(this.DelayedSpawnReinforcements(0.01f, this.maxReinforcementSpawns - this.spawned.Count));
					this.soldierState = TribalChampionBrain.SoldierState.Resting;
					this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Countering)
			{
				// Countering lasts until the queued counter action finishes, then a random rest
				// follows.
				this.alwaysFaceTarget = false;
				if (this.currentActions.Count == 0)
				{
					this.soldierState = TribalChampionBrain.SoldierState.Resting;
					this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Circling)
			{
				this.alwaysFaceTarget = false;
				this.isRunning = true;
				// Circling ends after 5 s, or on reaching the destination once more than 0.5 s has
				// passed. Until then, a destination outside the camera is clamped to the nearer x
				// edge on each update.
				this.circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				if (this.circleTime >= 5f || (Vector3.Distance(base.transform.position, this.Destination) <= this.destinationFudgeDistance && this.circleTime > 0.5f))
				{
					this.circleTime = 0f;
					this.soldierState = TribalChampionBrain.SoldierState.Resting;
					this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
				}
				else if (CameraSystem.Instance != null && !CameraSystem.Instance.InsideCameraBounds(this.Destination, 1f))
				{
					Vector3 destination = this.Destination;
					Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
					if (destination.x < cameraBounds.x)
					{
						destination.x = cameraBounds.x;
					}
					else if (destination.x > cameraBounds.y)
					{
						destination.x = cameraBounds.y;
					}
					this.Destination = destination;
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Staggering)
			{
				if (!this.enemyAnimation.IsPlaying(this.staggerAnimName))
				{
					// restTime is zeroed first. In the case where neither counter attack is
					// chosen, this keeps the enemy ready to decide again at once.
					this.restTime = 0f;
					if (this.dazeAfterStagger)
					{
						// A stagger from NotifyStagger becomes a daze. dazeTime restarts here, and
						// Stunned reads it.
						this.dazeAfterStagger = false;
						this.dazeTime = 0f;
						this.alwaysFaceTarget = false;
						this.turnReactionTime = 0.5f;
						this.soldierState = TribalChampionBrain.SoldierState.Stunned;
					}
					else if (distanceX <= this.MaxAttackDistanceX * 2f && distanceZ <= this.maxAttackDistanceZ && this.counterAttackTime >= this.counterAttackCooldown && UnityEngine.Random.value < 0.75f)
					{
						this.InterruptAll();
						this.StopMoving(0.25f);
						this.FaceTarget();
						// A slam or uppercut is only chosen when the shared special cooldown has
						// passed, and restarts it. Otherwise "attack4" is used
						// when in range. If neither is chosen, the state stays Staggering with a
						// rest of 0 and this branch runs again next update.
						if (AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Special) >= 10f)
						{
							if (UnityEngine.Random.value < 0.5f)
							{
								this.currentActions.Add(new SingleAttackAction(this, this.slamAttackAction, false));
							}
							else
							{
								this.currentActions.Add(new SingleAttackAction(this, this.counterAttackAction, false));
							}
							this.counterAttackTime = 0f;
							AIBlackboard.Instance.UpdateCooldown(AICooldownType.Special);
							this.soldierState = TribalChampionBrain.SoldierState.Countering;
						}
						else
						{
							EnemyBrain.AttackActionData attackActionData = this.FindAttackActionData("attack4");
							if (attackActionData != null && distanceX <= attackActionData.maxAttackDistanceX + 1f && distanceZ <= this.maxAttackDistanceZ)
							{
								this.currentActions.Add(new SingleAttackAction(this, attackActionData, false));
								this.soldierState = TribalChampionBrain.SoldierState.Attack;
							}
						}
					}
					else if (UnityEngine.Random.value < 0.75f && this.DodgeTarget())
					{
						// The rest matches the travel time at the current speed, using the run
						// speed if the enemy is running.
						float dodgeDistance = Vector3.Distance(base.transform.position, this.Destination);
						this.restTime = dodgeDistance / ((!this.isRunning) ? this.walkSpeed : this.runSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
						this.soldierState = TribalChampionBrain.SoldierState.Resting;
					}
					else
					{
						this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
						this.soldierState = TribalChampionBrain.SoldierState.Resting;
					}
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Stunned)
			{
				this.alwaysFaceTarget = false;
				if (this.dazedEffect != null && !this.dazedEffect.activeSelf)
				{
					this.dazedEffect.SetActive(true);
					ParticleUtils.SetParticlesActive(this.dazedEffect, true, 2f);
				}
				// The daze lasts dazeDuration, doubled on Low. For example, 3 s becomes 6 s. The
				// stun animation is replayed whenever it stops, and movement stays locked until
				// the daze ends.
				if (this.dazeTime >= ((GlobalVariables.Difficulty != GameOption.Low) ? this.dazeDuration : (this.dazeDuration * 2f)))
				{
					this.moveLockTime = 0f;
					this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
					this.soldierState = TribalChampionBrain.SoldierState.Resting;
					// ForceLooped is called on leaving the daze, after the stun animation was
					// played with PlayOnce.
					this.enemyAnimation.ForceLooped();
					if (this.dazedEffect != null)
					{
						this.dazedEffect.SetActive(false);
					}
				}
				else
				{
					if (!this.enemyAnimation.IsPlaying(this.stunAnimName))
					{
						this.enemyAnimation.PlayOnce(this.stunAnimName, 0f, 1f, 0f, 0f);
					}
					this.turnReactionTime = 0.1f;
					this.moveLockTime = 0.1f;
				}
			}
			else if (this.soldierState == TribalChampionBrain.SoldierState.Taunting)
			{
				this.moveLockTime = 0.1f;
				// The taunt holds the enemy in place until its animation ends, then a random rest
				// follows.
				if (!this.enemyAnimation.IsPlaying(this.tauntAnimName))
				{
					this.soldierState = TribalChampionBrain.SoldierState.Resting;
					this.restTime = UnityEngine.Random.Range(this.restMinCountdown, this.restMaxCountdown);
				}
			}
		}
	}
	
	public override int GetPreloadReinforcementCount()
	{
		// For example, a cap of 2 preloads 6 reinforcements.
		return this.maxReinforcementSpawns * 3;
	}
	
	public override void PreloadReinforcement(int index, Vector3 spawnPos)
	{
		// Each preloaded reinforcement is created inactive and pooled. index is not used.
		GameObject reinforcement = SpawnChance.Instantiate(this.reinforcementSpawns, spawnPos, Quaternion.identity);
		reinforcement.SetActive(false);
		this.spawnPool.Add(reinforcement);
	}
	
	public override void NotifyDodgeTarget()
	{
	}
	
	private IEnumerator DelayedSpawnReinforcements(float delay, int spawnCount)
	{
		// The summon waits delay seconds first.
		yield return new WaitForSeconds(delay);
		Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-3f);
		List<Vector3> spawnPoints = new List<Vector3>();
		UnityEngine.AI.NavMeshPath testPath = new UnityEngine.AI.NavMeshPath();
		Vector3 playerNavPos = Vector3.zero;
		// This is the enemy's own ground point, found by a downward navmesh cast. If the cast
		// misses, its transform position is used instead.
		if (!NavUtils.Cast(base.transform.position + Vector3.up, base.transform.position - Vector3.up * 5f, int.MaxValue, 1f, out playerNavPos))
		{
			playerNavPos = base.transform.position;
		}
		// The scan covers rows from 5 units in front of the enemy's z to just past it, in 0.25
		// steps (about 22 rows). Each row is cast at both camera edges (computed with margin -3).
		// A point is kept only if a complete navmesh path leads from it to the enemy's ground
		// point.
		for (float z = base.transform.position.z - 5f; z < base.transform.position.z + 0.5f; z += 0.25f)
		{
			Vector3 navPos = Vector3.zero;
			if (NavUtils.Cast(new Vector3(bounds.x, base.transform.position.y + 5f, z), new Vector3(bounds.x, base.transform.position.y - 5f, z), int.MaxValue, 1f, out navPos))
			{
				testPath.ClearCorners();
				if (UnityEngine.AI.NavMesh.CalculatePath(navPos, playerNavPos, int.MaxValue, testPath) && testPath.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
				{
					spawnPoints.Add(navPos);
				}
			}
			if (NavUtils.Cast(new Vector3(bounds.y, base.transform.position.y + 5f, z), new Vector3(bounds.y, base.transform.position.y - 5f, z), int.MaxValue, 1f, out navPos))
			{
				testPath.ClearCorners();
				if (UnityEngine.AI.NavMesh.CalculatePath(navPos, playerNavPos, int.MaxValue, testPath) && testPath.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
				{
					spawnPoints.Add(navPos);
				}
			}
		}
		// With no valid points, nothing spawns. The summon timer has already been reset, so the
		// next attempt waits a full cooldown.
		if (spawnPoints.Count > 0)
		{
			for (int i = 0; i < spawnCount; i++)
			{
				// Points are drawn at random with repetition, so two reinforcements can share a
				// point.
				Vector3 position = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];
				GameObject reinforcement = null;
				// Pooled objects are reused before new ones are instantiated. Either way, the
				// reinforcement is allowed to move and tracked through its Vitals.
				if (this.spawnPool.Count > 0)
				{
					reinforcement = this.spawnPool[this.spawnPool.Count - 1];
					this.spawnPool.RemoveAt(this.spawnPool.Count - 1);
					reinforcement.transform.position = position;
					reinforcement.SetActive(true);
				}
				else
				{
					reinforcement = SpawnChance.Instantiate(this.reinforcementSpawns, position, Quaternion.identity);
				}
				EnemyBrain reinforcementBrain = reinforcement.GetComponent<EnemyBrain>();
				reinforcementBrain.canMove = true;
				Vitals reinforcementVitals = reinforcement.GetComponent<Vitals>();
				this.spawned.Add(reinforcementVitals);
			}
		}
		yield break;
	}
	
	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		// "roar" shakes the camera sideways and plays the taunt voice.
		if (arg == "roar")
		{
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * 0.3f, 12f, 0.6f, 0f, ShakeEffect.ShakeTarget.Position);
			if (!string.IsNullOrEmpty(this.tauntVoiceName))
			{
				MasterAudio.PlaySound3DAndForget(this.tauntVoiceName, base.transform, false, 1f, null, 0f, null);
			}
		}
		else if (arg == "slam")
		{
			// "slam" extends hit-stop to at least the slam's duration, shakes the camera and HUD,
			// plays every slam sound, and then arms the zones.
			this.pauseTime = Mathf.Max(this.pauseTime, this.slamAttackAction.hitStopDuration);
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.up * 0.35f, 12f, 0.75f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(VibrationMask.ON);
			ShakeEffect.Shake(HUDController.Instance.shakeTarget, Vector3.up * 3.5f, 12f, 0.75f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(VibrationMask.ON);
			NamedActionData.CreateAllActionEffects(base.gameObject, "slam", ActionEffectData.TriggerTime.Start, base.transform, false, default(Vector3), default(Vector3), true);
			for (int i = 0; i < this.groundSlamSounds.Length; i++)
			{
				MasterAudio.PlaySound3DAndForget(this.groundSlamSounds[i], base.transform, false, 1f, null, 0f, null);
			}
			this.groundSlamTime = 0f;
			this.turnReactionTime = 1f;
			for (int j = 0; j < this.slamAttackZones.Length; j++)
			{
				// Each zone's point is flattened to the enemy's height, shifted by the zone
				// offset, and snapped to the navmesh within 0.5. Zones with no nearby navmesh
				// point stay inactive.
				Vector3 zonePosition = this.slamAttackZones[j].transform.position;
				Vector3 navPosition = Vector3.zero;
				zonePosition.y = base.transform.position.y;
				zonePosition.x += this.slamAttackZones[j].offset.x;
				zonePosition.z += this.slamAttackZones[j].offset.z;
				if (NavUtils.GetNearestPosition(zonePosition, 0.5f, int.MaxValue, out navPosition))
				{
					this.slamAttackEffectTargets[j].position = navPosition;
					if (j < this.slamAttackZones.Length)
					{
						this.slamAttackZones[j].Source = base.transform;
						this.slamAttackZones[j].gameObject.SetActive(true);
					}
				}
			}
			// Every zone is disabled again after 0.1 s, so a slam can hit only during that window.
			base.StartCoroutine(this.DelayedDisableSlamZones());
		}
		else if (arg == "chargeup")
		{
			// "chargeup" plays the slam's charge effect and sound, or the uppercut's charge sound,
			// depending on which attack is current.
			if (this.currentAttackData == this.slamAttackAction)
			{
				if (!string.IsNullOrEmpty(this.groundSlamChargeEffectName))
				{
					NamedActionData.CreateAllActionEffects(base.gameObject, this.groundSlamChargeEffectName, ActionEffectData.TriggerTime.Start, this.animatedObject, false, default(Vector3), default(Vector3), true);
				}
				if (!string.IsNullOrEmpty(this.groundSlamChargeSoundName))
				{
					MasterAudio.PlaySound3DAndForget(this.groundSlamChargeSoundName, base.transform, false, 1f, null, 0f, null);
				}
			}
			else if (this.currentAttackData == this.counterAttackAction && !string.IsNullOrEmpty(this.uppercutChargeSoundName))
			{
				MasterAudio.PlaySound3DAndForget(this.uppercutChargeSoundName, base.transform, false, 1f, null, 0f, null);
			}
		}
		// The base handler runs after every event, whether or not it was handled above.
		base.OnAnimationEvent(name, arg, intArg, floatArg);
	}
	
	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		if (source != base.gameObject && !source.CompareTag("Enemy"))
		{
			// A non-lethal hit that can reach a floored or kneeling enemy lowers health directly.
			// It adds a short slide of force.x * 4 for 0.1 s and returns before any base handling.
			// For example, force.x 2 gives a lunge of 8.
			if ((this.currentStatus == EnemyBrain.ActionStatus.Floored || this.currentStatus == EnemyBrain.ActionStatus.Kneeling) && (damageData.CanHitFloored || damageData.CanKnockdownFloored) && this.vitals.Health - damageData.baseDamage > 0f)
			{
				this.vitals.Health -= damageData.baseDamage;
				this.counterAttackDamage += damageData.baseDamage;
				this.colorController.Flash(this.damageFlashColor, 0.1f);
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, this.hudPrefab);
				this.lungeVelocity = damageData.force.x * 4f;
				this.lungeTime = 0.1f;
				ShakeEffect.Shake(this.animatedObject.gameObject, Vector3.up * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
				return;
			}
		}
		// While tweening and alive, the hit only flashes. Health is not changed here.
		if ((this.currentStatus == EnemyBrain.ActionStatus.Tweening2 || this.currentStatus == EnemyBrain.ActionStatus.Tweening) && !this.vitals.IsDead)
		{
			this.colorController.Flash(this.damageFlashColor, 0.1f);
		}
		else
		{
			int sourceSide = (source.transform.position.x <= base.transform.position.x) ? -1 : 1;
			bool hitFromBehind = sourceSide != this.Direction;
			bool interruptible = true;
			// When an attack animation is playing, only a knockdown from behind can interrupt it.
			// A slam or uppercut with chargeTime of 0 or more cannot be interrupted at all. With
			// no attack playing, every hit counts as interruptible.
			if (this.currentAttackData != null && this.enemyAnimation.IsPlaying(this.currentAttackData.animName))
			{
				if ((this.currentAttackData == this.slamAttackAction || this.currentAttackData == this.counterAttackAction) && this.currentAttackData.chargeTime >= 0f)
				{
					interruptible = false;
				}
				if (interruptible && (!hitFromBehind || !damageData.Knockdown))
				{
					interruptible = false;
				}
			}
			// Absorbed hits: a non-lethal hit from outside, with no status, on an uninterruptible
			// attack or while taunting, countering or spawning. Damage is taken without a reaction
			// and forwarded to current actions. It also builds counter damage. For example, with a
			// threshold of 50, hits of 20, 20 and 15 trigger a counter on the third.
			if (source != base.gameObject && !source.CompareTag("Enemy") && this.vitals.Health - damageData.baseDamage > 0f && this.currentStatus == EnemyBrain.ActionStatus.None && (!interruptible || this.soldierState == TribalChampionBrain.SoldierState.Taunting || this.soldierState == TribalChampionBrain.SoldierState.Countering || this.soldierState == TribalChampionBrain.SoldierState.Spawning))
			{
				for (int i = 0; i < this.currentActions.Count; i++)
				{
					this.currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);
				}
				this.vitals.Health -= damageData.baseDamage;
				this.counterAttackDamage += damageData.baseDamage;
				this.colorController.Flash(this.damageFlashColor, 0.1f);
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, this.hudPrefab);
				ShakeEffect.Shake(this.animatedObject.gameObject, ((damageData.force.x <= 0f) ? (-Vector3.right) : Vector3.right) * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
				if (this.canCounterAttack && this.counterAttackDamage >= this.counterAttackDamageThreshold && this.soldierState != TribalChampionBrain.SoldierState.Spawning && this.soldierState != TribalChampionBrain.SoldierState.Taunting)
				{
					this.NotifyCounterAttack();
					this.counterAttackDamage = 0f;
				}
			}
			else if (source != base.gameObject && !source.CompareTag("Enemy") && this.currentStatus == EnemyBrain.ActionStatus.None && this.vitals.Health - damageData.baseDamage > 0f && (damageData.Knockdown || this.enemyAnimation.IsPlaying(this.staggerAnimName)) && sourceSide == this.Direction)
			{
				// The stagger branch handles a non-lethal knockdown, or any hit during a stagger,
				// that comes from the side the enemy faces. If the stagger is already playing,
				// only health and the flash change.
				this.vitals.Health -= damageData.baseDamage;
				this.colorController.Flash(this.damageFlashColor, 0.1f);
				if (!this.enemyAnimation.IsPlaying(this.staggerAnimName))
				{
					this.InterruptAll();
					this.StopMoving(0.25f);
					if (source.transform.position.x >= base.transform.position.x)
					{
						this.ForceDirection(1);
					}
					else
					{
						this.ForceDirection(-1);
					}
					if (!string.IsNullOrEmpty(this.promptId) && this.soldierState == TribalChampionBrain.SoldierState.Spawning)
					{
						SingletonResource<PromptManager>.Instance.DestroyPrompt(this.promptId);
					}
					float staggerAnimSpeed = 1.25f;
					this.enemyAnimation.PlayOnce(this.staggerAnimName, 0f, staggerAnimSpeed, 0f, 0f);
					if (!string.IsNullOrEmpty(this.knockdownVoiceName))
					{
						MasterAudio.PlaySound3DAndForget(this.knockdownVoiceName, base.transform, false, 1f, null, 0f, null);
					}
					// The lunge follows the sign of force.x. If |force.x| is 0.1 or less, it goes
					// away from the source instead.
					float lungeDirection = (Mathf.Abs(damageData.force.x) <= 0.1f) ? ((source.transform.position.x <= base.transform.position.x) ? 1f : -1f) : Mathf.Sign(damageData.force.x);
					this.lungeVelocity = lungeDirection * this.staggerLungeSpeed;
					this.lungeTime = this.staggerLungeTime / staggerAnimSpeed;
					this.soldierState = TribalChampionBrain.SoldierState.Staggering;
				}
			}
			else
			{
				// Any knockdown hit, and any lethal hit from a source that is neither this object
				// nor Enemy-tagged, gets knockup of at least 1.8 and |force.x| of at least 2.5.
				// For example, 1.0 becomes 2.5 and -0.5 becomes -2.5. A zero force is replaced by
				// 2.5 pointing away from the source.
				if (source != base.gameObject && !source.CompareTag("Enemy") && this.vitals.Health - damageData.baseDamage <= 0f || damageData.Knockdown)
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
						Vector3 pushDirection = (source.transform.position.x <= base.transform.position.x) ? Vector3.right : (-Vector3.right);
						damageData.force = pushDirection * 2.5f;
					}
				}
				// Lives are read before base handling, so a life lost inside base.OnDamaged sets
				// tauntOnRecover.
				int lives = this.vitals.Lives;
				base.OnDamaged(source, damageData);
				// If the base handling left the enemy tweening after a hit from outside, it resets
				// to Resting with no rest, clears the grappling flag and hides the daze effect.
				if (source != base.gameObject && !source.CompareTag("Enemy") && (this.currentStatus == EnemyBrain.ActionStatus.Tweening || this.currentStatus == EnemyBrain.ActionStatus.Tweening2))
				{
					this.soldierState = TribalChampionBrain.SoldierState.Resting;
					this.restTime = 0f;
					if (!string.IsNullOrEmpty(this.promptId))
					{
						SingletonResource<PromptManager>.Instance.DestroyPrompt(this.promptId);
					}
					this.enemyAnimation.grappling = false;
					if (this.dazedEffect != null)
					{
						this.dazedEffect.SetActive(false);
					}
				}
				if (lives != this.vitals.Lives)
				{
					this.tauntOnRecover = true;
				}
			}
		}
	}
	
	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		// The base handling runs first. The extra effects below apply only to victims that are
		// neither this object nor Enemy-tagged.
		base.OnAttackSuccess(attackZone, damageZone, source);
		if (source != base.gameObject && !source.CompareTag("Enemy"))
		{
			if (this.currentAttackData == this.slamAttackAction && this.enemyAnimation.IsPlaying(this.currentAttackData.animName))
			{
				HeroBrain heroBrain = source.GetComponent<HeroBrain>();
				if (heroBrain == null || heroBrain.Vitals.canDamage)
				{
					ShieldBlock sourceShield = source.GetComponent<ShieldBlock>();
					if (sourceShield != null && sourceShield.isBlocking && sourceShield.IsFacing(base.transform))
					{
						return;
					}
				}
			}
			// A landed uppercut that is not blocked by a shield facing the enemy spawns the
			// Custom2 effects at the forward target. The target is mirrored on x and turned 180°
			// about y when the victim is behind the facing direction. A victim without HeroBrain
			// counts as damageable.
			if (this.currentAttackData == this.counterAttackAction)
			{
				HeroBrain heroBrain = source.GetComponent<HeroBrain>();
				if (heroBrain == null || heroBrain.Vitals.canDamage)
				{
					ShieldBlock sourceShield = source.GetComponent<ShieldBlock>();
					if (sourceShield != null && sourceShield.isBlocking && sourceShield.IsFacing(base.transform))
					{
						return;
					}
					int sourceSide = 1;
					if (source.transform.position.x < base.transform.position.x)
					{
						sourceSide = -1;
					}
					Vector3 effectPosition = this.uppercutForwardEffectTarget.localPosition;
					if (sourceSide != this.Direction)
					{
						effectPosition.x = -effectPosition.x;
					}
					effectPosition = this.uppercutForwardEffectTarget.TransformPoint(effectPosition);
					this.effectTarget.position = effectPosition;
					if (sourceSide != this.Direction)
					{
						this.effectTarget.rotation = Quaternion.Euler(0f, 180f, 0f) * this.uppercutForwardEffectTarget.rotation;
					}
					else
					{
						this.effectTarget.rotation = this.uppercutForwardEffectTarget.rotation;
					}
					CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.Custom2, ActionEffectData.TriggerTime.Start, this.effectTarget, default(Vector3), default(Vector3), true);
				}
				else if (!heroBrain.Vitals.canDamage)
				{
					Debug.Log("Player is invincible!");
				}
			}
		}
	}
	
	private void OnSlamAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
	}
	
	private void OnSlamAttackDamageCallback(AttackZone attackZone, GameObject target, DamageData damageData)
	{
		// Every slam zone hit is filled from the slam attack data. The incoming force is scaled by
		// knockback. For example, force (1,0,0) with knockback 4 becomes (4,0,0).
		damageData.baseDamage = this.slamAttackAction.damage;
		damageData.force *= this.slamAttackAction.knockback;
		damageData.stunTime = this.slamAttackAction.stun;
		damageData.knockup = this.slamAttackAction.knockup;
		damageData.shake = this.slamAttackAction.shake;
		damageData.useKnockupDelay = true;
		damageData.hitStopDuration = this.slamAttackAction.hitStopDuration;
		damageData.knockdownSpeed = 1f;
		damageData.forceGore = false;
		damageData.weapon = this.GetWeaponType();
		damageData.enemyType = this.enemyType;
		damageData.SetDamageEffectFlags(this.slamAttackAction.damageEffectFlags);
	}
	
	public override void NotifyGrappling(bool onGround = false)
	{
		// Being grappled puts the state machine back to Resting and clears breakingGrapple after
		// the base handling.
		base.NotifyGrappling(onGround);
		this.soldierState = TribalChampionBrain.SoldierState.Resting;
		if (!string.IsNullOrEmpty(this.promptId) && this.soldierState == TribalChampionBrain.SoldierState.Spawning)
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(this.promptId);
		}
		this.breakingGrapple = false;
	}
	
	protected override void NotifyKnockdownRecover()
	{
		// On getting up, the order is: taunt if a life was lost, otherwise an uppercut if the
		// shared Special cooldown is over 10 s, otherwise a running dodge when within Z reach. If
		// none applies, the state is left unchanged.
		this.InterruptAll();
		this.StopMoving(0.25f);
		if (this.tauntOnRecover)
		{
			if (!string.IsNullOrEmpty(this.tauntAnimName))
			{
				this.StopMoving(0.25f);
				this.enemyAnimation.PlayOnce(this.tauntAnimName, 0f, this.tauntAnimSpeed, 0f, 0f);
				this.soldierState = TribalChampionBrain.SoldierState.Taunting;
			}
			this.tauntOnRecover = false;
		}
		else if (this.target != null)
		{
			float distanceZ = Mathf.Abs(this.target.position.z - base.transform.position.z);
			if (AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Special) > 10f)
			{
				this.FaceTarget();
				this.currentActions.Add(new SingleAttackAction(this, this.counterAttackAction, false));
				this.soldierState = TribalChampionBrain.SoldierState.Countering;
				AIBlackboard.Instance.UpdateCooldown(AICooldownType.Special);
			}
			else if (distanceZ <= this.maxAttackDistanceZ && this.DodgeTarget())
			{
				this.isRunning = true;
				float dodgeDistance = Vector3.Distance(base.transform.position, this.Destination);
				// The rest covers the run to the dodge point plus 0.1 to 0.2 s.
				this.restTime = dodgeDistance / this.runSpeed + UnityEngine.Random.Range(0.1f, 0.2f);
				this.soldierState = TribalChampionBrain.SoldierState.Resting;
			}
		}
	}
	
	protected override void NotifyCounterAttack()
	{
		// A counter is refused without a target, during any status, when dead, while already
		// countering or spawning, or within 1 s of the last stagger.
		if (this.target != null && this.currentStatus == EnemyBrain.ActionStatus.None && !this.vitals.IsDead && this.soldierState != TribalChampionBrain.SoldierState.Countering && this.soldierState != TribalChampionBrain.SoldierState.Spawning && Time.time - this.lastStaggerTime > 1f)
		{
			this.InterruptAll();
			// Hit-stop is cancelled and the animation is restored to normal speed, so the counter
			// starts at once.
			this.pauseTime = 0f;
			this.enemyAnimation.enabled = true;
			this.enemyAnimation.TimeScale = 1f;
			// A slam or uppercut, chosen 50/50, needs both the counter cooldown and more than 10 s
			// on the shared Special cooldown. Otherwise a forced combo is used. Either way the
			// state becomes Countering and the stored counter damage is cleared.
			if (this.counterAttackTime >= this.counterAttackCooldown && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Special) > 10f)
			{
				this.StopMoving(0.25f);
				this.FaceTarget();
				if (UnityEngine.Random.value < 0.5f)
				{
					this.currentActions.Add(new SingleAttackAction(this, this.slamAttackAction, false));
				}
				else
				{
					this.currentActions.Add(new SingleAttackAction(this, this.counterAttackAction, false));
				}
				AIBlackboard.Instance.UpdateCooldown(AICooldownType.Special);
				this.soldierState = TribalChampionBrain.SoldierState.Countering;
			}
			else
			{
				this.attackTime = 0f;
				this.FaceTarget();
				this.currentActions.Add(new ForceComboAction(this, false, false));
				this.soldierState = TribalChampionBrain.SoldierState.Countering;
			}
			this.counterAttackDamage = 0f;
		}
	}
	
	public override bool NotifyStagger(GameObject source, Vector3 dir)
	{
		// Works like the damage stagger, but plays at speed 1.5 and lunges along the sign of dir.x
		// (Mathf.Sign gives 1 for zero). It sets dazeAfterStagger and stamps lastStaggerTime,
		// which blocks NotifyCounterAttack for 1 s. It returns false on every call.
		this.InterruptAll();
		this.StopMoving(0.25f);
		if (source.transform.position.x >= base.transform.position.x)
		{
			this.ForceDirection(1);
		}
		else
		{
			this.ForceDirection(-1);
		}
		if (!string.IsNullOrEmpty(this.promptId) && this.soldierState == TribalChampionBrain.SoldierState.Spawning)
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(this.promptId);
		}
		float staggerAnimSpeed = 1.5f;
		this.enemyAnimation.PlayOnce(this.staggerAnimName, 0f, staggerAnimSpeed, 0f, 0f);
		float lungeDirection = Mathf.Sign(dir.x);
		this.lungeVelocity = lungeDirection * this.staggerLungeSpeed;
		this.lungeTime = this.staggerLungeTime / staggerAnimSpeed;
		this.soldierState = TribalChampionBrain.SoldierState.Staggering;
		this.dazeAfterStagger = true;
		this.counterAttackDamage = 0f;
		this.attackTime = 0f;
		this.lastStaggerTime = Time.time;
		return false;
	}
	
	protected void MoveToward()
	{
		if (this.target != null)
		{
			// The destination is the target's position with z shifted randomly by up to 3, snapped
			// to the navmesh within 3. If no navmesh point is found, the old Destination is kept
			// but the state is still set to Traveling.
			Vector3 point = this.target.position;
			Vector3 navPosition = Vector3.zero;
			point.z += UnityEngine.Random.Range(-3f, 3f);
			if (NavUtils.GetNearestPosition(point, 3f, int.MaxValue, out navPosition))
			{
				this.Destination = navPosition;
			}
			this.soldierState = TribalChampionBrain.SoldierState.Traveling;
		}
	}
	
	private IEnumerator DelayedDisableSlamZones()
	{
		// WaitForSeconds uses scaled time, so the slam's hit window shrinks or stretches with the
		// time scale.
		yield return new WaitForSeconds(0.1f);
		for (int i = 0; i < this.slamAttackZones.Length; i++)
		{
			this.slamAttackZones[i].gameObject.SetActive(false);
		}
		yield break;
	}
	
	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}
}
