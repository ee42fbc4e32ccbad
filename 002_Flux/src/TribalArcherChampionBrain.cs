/*
 * Runs a ranged boss enemy as a state machine over SoldierState, layered on the EnemyBrain base.
 * Update advances the cooldown timers, tracks and culls spawned reinforcements, and drives the
 * jump-dodge teleport and landing. SelectActions reads those timers and target distances to pick
 * the next state or queue actions, and animation events then apply dodge lunges and fire arrows
 * through ShootAfterChargeUp. OnDamaged decides whether a hit only removes health (armour),
 * staggers, or falls through to the base reaction. A jump dodge is spread over several calls in
 * order: JumpDodge, then Update while DodgeJumping, then a tween that calls Slam, then
 * SelectActions in the landing and recovering states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class TribalArcherChampionBrain : EnemyBrain
{
	/// <summary>
	/// States that SelectActions branches on each frame; Update also acts directly on DodgeJumping
	/// and DodgeJumpLanding to place the body at the landing spot.
	/// </summary>
	public enum SoldierState
	{
		Idle,
		Traveling,
		Resting,
		Attack,
		Dodging,
		Staggering,
		Circling,
		DodgeJumping,
		DodgeJumpLanding,
		DodgeJumpRecovering,
		HopThenShoot,
		Taunting,
		Countering
	}

	/// <summary>
	/// Lower bound of the random rest countdown; restTime is reduced by enemy-scaled delta time, so
	/// these are enemy-time seconds.
	/// </summary>
	public float restMinCountdown;

	public float restMaxCountdown;

	/// <summary>
	/// Dodge speed times dodgeLungeTime gives the dodge distance used in several range checks; with
	/// the defaults, 10 × 0.4 = 4 units.
	/// </summary>
	public float dodgeLungeSpeed = 10f;

	public float dodgeLungeTime = 0.4f;

	/// <summary>
	/// Replaces the dodge speed and time when the "dodge" animation event fires during the hop
	/// animation.
	/// </summary>
	public float hopLungeSpeed = 10f;

	public float hopLungeTime = 0.4f;

	/// <summary>
	/// Passed as the last PlayOnce argument when the airborne pose starts in the jump dodge.
	/// </summary>
	public float jumpAirbornPoseTime;

	/// <summary>
	/// Compared with spawnReinforcementsTime, which Update holds at zero while the reinforcement
	/// count is full, so the cooldown counts from when a slot frees up.
	/// </summary>
	public float spawnReinforcementsCooldown = 15f;

	/// <summary>
	/// Used here only for the yellow gizmo lines.
	/// </summary>
	public float avoidanceDistance = 5f;

	/// <summary>
	/// Speed and duration of the roll lunge that DodgeAway applies; the sign comes from facing and
	/// roll direction.
	/// </summary>
	public float rollLungeSpeed = 10f;

	public float rollLungeTime = 0.2f;

	/// <summary>
	/// Each special-shot cooldown is compared against a timer that Update raises every frame; the
	/// shot becomes available once timer &gt;= cooldown.
	/// </summary>
	public float powerShotCooldown = 5f;

	public float barrageShotCooldown = 8f;

	public float multiShotCooldown = 10f;

	public float jumpDodgeCooldown = 10f;

	/// <summary>
	/// Launch speed for normal arrows, and the top speed of the multishot fan.
	/// </summary>
	public float arrowSpeed = 25f;

	public float powerArrowSpeed = 25f;

	/// <summary>
	/// slamDistanceX is the OverlapSphere radius and slamDistanceZ an extra depth filter, so the
	/// slam hits a band along x rather than a full sphere.
	/// </summary>
	public float slamDistanceX = 3.5f;

	public float slamDistanceZ = 2f;

	/// <summary>
	/// Copied into slamDamageData once in Start, so changes after Start have no effect;
	/// slamKnockback scales the per-hit horizontal push.
	/// </summary>
	public float slamDamage = 10f;

	public float slamKnockback = 4.5f;

	/// <summary>
	/// The name fields below are matched against animation names and sound or effect groups;
	/// several users skip their work when the name is empty.
	/// </summary>
	public string spawnAnimName = string.Empty;

	public string dodgeForwardAnimName = string.Empty;

	public string dodgeBackAnimName = string.Empty;

	public string hopAnimName = string.Empty;

	public string specialShotChargeEffectName = string.Empty;

	public string specialShotChargeSoundName = string.Empty;

	public string powerShotSoundName = string.Empty;

	public string powerShotVoiceName = string.Empty;

	public string jumpLandAnimName = string.Empty;

	public string jumpAirbornPoseName = string.Empty;

	public string jumpLandRecoverAnimName = string.Empty;

	public string jumpDodgeSoundName = string.Empty;

	public string rollForwardAnimName = string.Empty;

	public string rollBackAnimName = string.Empty;

	public string tauntAnimName = string.Empty;

	/// <summary>
	/// Looked up once in Start through FindAttackActionData; the cached results are compared by
	/// reference throughout the class.
	/// </summary>
	public string powerShotAttackName = string.Empty;

	public string barrageShotAttackName = string.Empty;

	public string multiShotAttackName = string.Empty;

	public string stabAttackName = string.Empty;

	public string jumpKickAttackName = string.Empty;

	/// <summary>
	/// Base number of live reinforcements; ReinforcementCount can add one, and the preload pool is
	/// five times this value.
	/// </summary>
	public int maxReinforcementSpawns = 2;

	public GameObject arrowPrefab;

	public GameObject multiShotArrowPrefab;

	public GameObject powerArrowPrefab;

	public GameObject barrageSpawnerPrefab;

	public GameObject slamHighlightPrefab;

	/// <summary>
	/// Position and rotation source for every arrow; ShootAfterChargeUp fires nothing when it is
	/// null.
	/// </summary>
	public Transform arrowShootRoot;

	/// <summary>
	/// Each entry is played on slam impact; Length is read, so the array must be assigned.
	/// </summary>
	public string[] slamSoundNames;

	/// <summary>
	/// Passed to SpawnChance.Instantiate for both preloading and live spawning.
	/// </summary>
	public SpawnChance[] reinforcementSpawns;

	private SoldierState soldierState;

	/// <summary>
	/// Countdown in the Resting state; the next decision is made when it reaches zero or below.
	/// </summary>
	private float restTime;

	/// <summary>
	/// Grows while Traveling; setting it to 100 makes the Traveling branch call MoveToward on its
	/// next frame instead of waiting 3 seconds.
	/// </summary>
	private float travelUpdateTime;

	private float travelOffsetDist;

	private float circleTime;

	/// <summary>
	/// Counts up toward jumpDodgeCooldown; it is zeroed on a jump, held at zero through landing and
	/// recovery, and reset by a stagger.
	/// </summary>
	private float jumpDodgeTime;

	/// <summary>
	/// Time since the last reinforcement spawn, held at zero while the reinforcement slots are
	/// full.
	/// </summary>
	private float spawnReinforcementsTime;

	/// <summary>
	/// When non-empty, it is destroyed through PromptManager on staggers, grabs and jump dodges.
	/// </summary>
	private string promptId = string.Empty;

	private float counterTime;

	private float canGrappleTime;

	/// <summary>
	/// Count-up timers for the three special shots; ShootAfterChargeUp and SelectActions zero them
	/// when a shot is chosen or fired.
	/// </summary>
	private float powerShotTime;

	private float barrageShotTime;

	private float multiShotTime;

	/// <summary>
	/// Limits the reaction to an airborne target to at most once per second.
	/// </summary>
	private float airbornCheckTime;

	private float avoidingUpdateTime;

	private float avoidingTargetCloseTime;

	private float avoidingTotalTime;

	/// <summary>
	/// Time.time of the last DodgeAway; it gates repeat dodges (3.5 s and 0.35 s) and feeds the
	/// debug label.
	/// </summary>
	private float lastDodgeTime;

	/// <summary>
	/// Limits the resting sidestep to once every 2 seconds.
	/// </summary>
	private float restShimmyTime;

	private float dodgeTime;

	private float lastJumpDodgeTime;

	/// <summary>
	/// Real-time stamp that limits boast utterances to one per 15 seconds.
	/// </summary>
	private float lastBoastCheckTime;

	/// <summary>
	/// When set, the "dodge_stop" event chains a second DodgeAway if the target is still within 4
	/// units.
	/// </summary>
	private bool doubleJuke;

	/// <summary>
	/// When set, the "dodge_stop" event turns the end of a dodge into a fast shot.
	/// </summary>
	private bool attackAfterDodge;

	/// <summary>
	/// Set when a barrage attack connects; the next barrage spawner gets the short 0.25 s delay,
	/// and the flag is then cleared.
	/// </summary>
	private bool barrageAttackHit;

	/// <summary>
	/// Previous frame's "power shot animation playing" state, used to stop the power-shot voice
	/// once that animation ends early.
	/// </summary>
	private bool wasPlayingPowerShot;

	/// <summary>
	/// Inactive preloaded reinforcements; DelayedSpawnReinforcements takes them from the end before
	/// it instantiates new ones.
	/// </summary>
	private List<GameObject> spawnPool = new List<GameObject>();

	/// <summary>
	/// Parallel to spawnedOffscreenTimes: index i in both lists refers to the same reinforcement,
	/// so the lists are always added to, removed from and cleared together.
	/// </summary>
	private List<Vitals> spawned = new List<Vitals>();

	private List<float> spawnedOffscreenTimes = new List<float>();

	/// <summary>
	/// Landing point picked when the jump dodge leaves the ground; the landing state pins the body
	/// here every frame.
	/// </summary>
	private Vector3 jumpDodgeLandPos = Vector3.zero;

	private AttackActionData powerShotAction;

	private AttackActionData barrageShotAction;

	private AttackActionData multiShotAction;

	private AttackActionData stabAction;

	private AttackActionData jumpKickAction;

	/// <summary>
	/// Most recent non-null attack; an extra 0.5 s of rest follows the end of an attack chain that
	/// ended on "shoot".
	/// </summary>
	private AttackActionData lastAttackAction;

	/// <summary>
	/// Hidden child object created in Start and destroyed explicitly in OnDestroy.
	/// </summary>
	private Transform tempEffectTarget;

	/// <summary>
	/// Unparented object that Update moves onto the target every frame; barrage spawners aim at it
	/// as an explicit target.
	/// </summary>
	private Transform arrowTarget;

	/// <summary>
	/// Most recently created barrage spawner; OnAttackSuccess shortens its delay when a barrage hit
	/// lands.
	/// </summary>
	private ProjectileSpawner arrowSpawner;

	/// <summary>
	/// Number of follow-up actions chained in the Attack state; a follow-up fast shot is only
	/// allowed while it is below 2.
	/// </summary>
	private int attackActionCount;

	/// <summary>
	/// Built once in Start; Slam only rewrites force for each zone it hits.
	/// </summary>
	private DamageData slamDamageData = new DamageData();

	/// <summary>
	/// Grabs never apply to this enemy, on the ground or otherwise.
	/// </summary>
	public override bool CanGrapple()
	{
		return false;
	}

	public override bool CanGroundGrapple()
	{
		return false;
	}

	/// <summary>
	/// Refuses weapon stuns while dodging, during the power or barrage shot, and during any hop or
	/// dodge animation; in all other cases the base class decides.
	/// </summary>
	public override bool CanWeaponStun()
	{
		if (soldierState == SoldierState.Dodging || currentAttackData == powerShotAction || currentAttackData == barrageShotAction || enemyAnimation.IsPlaying(hopAnimName) || enemyAnimation.IsPlaying(dodgeForwardAnimName) || enemyAnimation.IsPlaying(dodgeBackAnimName))
		{
			return false;
		}
		return base.CanWeaponStun();
	}

	/// <summary>
	/// Same gate as CanWeaponStun, except that the barrage shot can still be pushed.
	/// </summary>
	public override bool CanWeaponPush()
	{
		if (soldierState == SoldierState.Dodging || currentAttackData == powerShotAction || enemyAnimation.IsPlaying(hopAnimName) || enemyAnimation.IsPlaying(dodgeForwardAnimName) || enemyAnimation.IsPlaying(dodgeBackAnimName))
		{
			return false;
		}
		return base.CanWeaponPush();
	}

	/// <summary>
	/// Example with maxReinforcementSpawns = 2: with no LevelController or a single player this
	/// gives 2; with two players who both have lives left it gives 3; once one player has no lives
	/// it drops back to 2.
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

	/// <summary>
	/// Caches attack data, randomises timers so the special shots don't all come ready at once,
	/// scales health for co-op and builds the slam damage. Barrage starts at cooldown minus the
	/// power-shot roll: a roll of 2 gives barrageShotTime = 6, so the power shot is ready in 3 s
	/// and the barrage in 2 s.
	/// </summary>
	protected override void Start()
	{
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
		attackReactionTime = 100f;
		powerShotAction = FindAttackActionData(powerShotAttackName);
		barrageShotAction = FindAttackActionData(barrageShotAttackName);
		multiShotAction = FindAttackActionData(multiShotAttackName);
		stabAction = FindAttackActionData(stabAttackName);
		jumpKickAction = FindAttackActionData(jumpKickAttackName);
		powerShotTime = UnityEngine.Random.Range(0f, powerShotCooldown);
		barrageShotTime = Mathf.Max(0f, barrageShotCooldown - powerShotTime);
		multiShotTime = UnityEngine.Random.Range(0f, multiShotCooldown);
		jumpDodgeTime = UnityEngine.Random.Range(0f, jumpDodgeCooldown);
		// Two lives: reinforcements are only called while Lives == 1, and Update kills every
		// reinforcement once the enemy is dead with no lives left.
		vitals.Lives = 2;
		// With two or more players health is raised by half, so 200 becomes 300, and the enemy
		// starts full.
		if (LevelController.Instance.PlayerCount >= 2)
		{
			vitals.maxHealth *= 1.5f;
			vitals.Health = vitals.maxHealth;
		}
		canDoubleBounce = false;
		canImpale = false;
		// Hidden from the hierarchy and parented to this enemy; created before base.Start runs.
		GameObject targetObject = new GameObject("TempEffectTarget");
		targetObject.hideFlags = HideFlags.HideInHierarchy;
		tempEffectTarget = targetObject.transform;
		tempEffectTarget.parent = base.transform;
		base.Start();
		// Not parented, so the barrage target point does not move with the archer; OnDestroy
		// removes it explicitly.
		targetObject = new GameObject("ProjectileTarget");
		arrowTarget = targetObject.transform;
		// Slam hits ignore perfect blocks, break and knock back blocks, and knock down even
		// floored targets, with a quarter-second stun and hit stop.
		slamDamageData.baseDamage = slamDamage;
		slamDamageData.stunTime = 0.25f;
		slamDamageData.knockup = 2f;
		slamDamageData.shake = false;
		slamDamageData.shakeDelay = 0f;
		slamDamageData.shakeDuration = 0f;
		slamDamageData.shakeStrength = 0f;
		slamDamageData.goreSlotMask = 0;
		slamDamageData.useKnockupDelay = true;
		slamDamageData.hitStopDuration = 0.25f;
		slamDamageData.knockdownSpeed = 1f;
		slamDamageData.forceGore = false;
		slamDamageData.weapon = WeaponType.Default;
		slamDamageData.enemyType = EnemyType.LastEnemyType;
		slamDamageData.SetDamageEffectFlag(DamageEffectFlags.IgnorePerfectBlocks, true);
		slamDamageData.SetDamageEffectFlag(DamageEffectFlags.BreakBlock, true);
		slamDamageData.SetDamageEffectFlag(DamageEffectFlags.KnockbackBlock, true);
		slamDamageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
		slamDamageData.SetDamageEffectFlag(DamageEffectFlags.StrongKnockdown, true);
		slamDamageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
	}

	/// <summary>
	/// Removes both helper objects before the base teardown.
	/// </summary>
	protected override void OnDestroy()
	{
		if (arrowTarget != null)
		{
			UnityEngine.Object.Destroy(arrowTarget.gameObject);
		}
		if (tempEffectTarget != null)
		{
			UnityEngine.Object.Destroy(tempEffectTarget.gameObject);
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Advances timers, maintains the reinforcement lists, runs base.Update, then applies per-state
	/// overrides, the jump-dodge teleport, and the death cleanup of reinforcements.
	/// </summary>
	protected override void Update()
	{
		// All AI timers advance with the enemy time scale, so they slow or freeze along with enemy
		// time.
		float deltaTime = TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
		canGrappleTime -= deltaTime;
		powerShotTime += deltaTime;
		barrageShotTime += deltaTime;
		multiShotTime += deltaTime;
		airbornCheckTime += deltaTime;
		avoidingUpdateTime -= deltaTime;
		spawnReinforcementsTime += deltaTime;
		jumpDodgeTime += deltaTime;
		restShimmyTime += deltaTime;
		dodgeTime += deltaTime;
		// The x and y of the bounds are used as the left and right x limits of the view, here with
		// a -1 margin.
		Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-1f);
		// The index only advances when nothing is removed, because RemoveAt shifts the next entry
		// into slot i.
		int i = 0;
		while (i < spawned.Count)
		{
			if (spawned[i] != null)
			{
				if (spawned[i].transform.position.x < cameraBounds.x || spawned[i].transform.position.x > cameraBounds.y)
				{
					// Offscreen time uses the World time scale, unlike the AI timers.
					spawnedOffscreenTimes[i] += TimeUtils.GetDeltaTime(TimeScaleType.World);
				}
				else
				{
					spawnedOffscreenTimes[i] = 0f;
				}
			}
			// An entry is dropped when destroyed, dead, or offscreen for more than 5 s; the
			// GameObject itself is destroyed only in the still-offscreen case.
			if (spawned[i] == null || spawned[i].Health <= 0f || spawnedOffscreenTimes[i] > 5f)
			{
				if (spawned[i] != null && (spawned[i].transform.position.x < cameraBounds.x || spawned[i].transform.position.x > cameraBounds.y) && spawnedOffscreenTimes[i] > 5f)
				{
					UnityEngine.Debug.Log("Enemy \"" + spawned[i].name + "\" offscreen for too long; despawning");
					UnityEngine.Object.Destroy(spawned[i].gameObject);
				}
				spawned.RemoveAt(i);
				spawnedOffscreenTimes.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
		// Keeps the cooldown from running while every slot is taken. With a 15 s cooldown, a
		// reinforcement that dies at time t allows a new spawn at t + 15 at the earliest.
		if (spawned.Count >= ReinforcementCount)
		{
			spawnReinforcementsTime = 0f;
		}
		if (currentAttackData != null && currentAttackData != lastAttackAction)
		{
			lastAttackAction = currentAttackData;
		}
		base.Update();
		// Applied after base.Update so these flags take effect for this frame's state.
		if (soldierState == SoldierState.Circling || soldierState == SoldierState.Attack)
		{
			isRunning = true;
			alwaysFaceTarget = false;
		}
		if (soldierState == SoldierState.Circling || soldierState == SoldierState.DodgeJumping || soldierState == SoldierState.DodgeJumpLanding || soldierState == SoldierState.DodgeJumpRecovering)
		{
			alwaysFaceTarget = false;
		}
		if (soldierState == SoldierState.Attack && currentAttackData != null && target != null)
		{
			int targetSide = (target.position.x > base.transform.position.x) ? 1 : (-1);
			if (targetSide == Direction)
			{
				turnReactionTime = 1f;
			}
		}
		// The barrage aim point follows the target continuously.
		if (arrowTarget != null && target != null)
		{
			arrowTarget.position = target.position;
		}
		// Stops the power-shot voice once the power-shot animation is interrupted or its attack
		// data is cleared.
		if (wasPlayingPowerShot && (currentAttackData == null || !enemyAnimation.IsPlaying(powerShotAction.animName)) && !string.IsNullOrEmpty(powerShotVoiceName))
		{
			DarkTonic.MasterAudio.MasterAudio.StopSoundGroupOfTransform(base.transform, powerShotVoiceName);
		}
		// Waits until both the hop and the airborne pose have stopped, then picks a landing point
		// and teleports the root there. The animated body, raised 15 units by JumpDodge, drops
		// back down after a delay.
		if (soldierState == SoldierState.DodgeJumping)
		{
			if (!enemyAnimation.IsPlaying(hopAnimName) && !enemyAnimation.IsPlaying(jumpAirbornPoseName))
			{
				InterruptAll();
				currentAttackData = null;
				Vector3 position = CameraSystem.Instance.obliqueCamera.transform.position;
				Vector3 right = Vector3.right;
				Vector2 cameraBounds2 = CameraSystem.Instance.GetCameraBounds(3f);
				// Jumps toward the camera's centre x. Example: at x = 10 with the camera at x = 5
				// and a roll of 8, the target is x = 2, which is then clamped to the camera bounds
				// with a 3-unit margin.
				if (base.transform.position.x > position.x)
				{
					right = -Vector3.right;
				}
				jumpDodgeLandPos = base.transform.position + right * UnityEngine.Random.Range(6f, 12f);
				if (jumpDodgeLandPos.x < cameraBounds2.x)
				{
					jumpDodgeLandPos.x = cameraBounds2.x;
				}
				else if (jumpDodgeLandPos.x > cameraBounds2.y)
				{
					jumpDodgeLandPos.x = cameraBounds2.y;
				}
				// Half the time it also shifts up to 2 units in depth.
				if (UnityEngine.Random.value < 0.5f)
				{
					jumpDodgeLandPos += Vector3.forward * UnityEngine.Random.Range(-2f, 2f);
				}
				Vector3 result = Vector3.zero;
				// Snaps to the navmesh within 0.5 units; if nothing is found it lands where it
				// took off.
				if (NavUtils.GetNearestPosition(jumpDodgeLandPos, 0.5f, int.MaxValue, out result))
				{
					jumpDodgeLandPos = result;
				}
				else
				{
					jumpDodgeLandPos = base.transform.position;
				}
				// Ground marker showing where the slam will hit; it is removed after 0.7 s.
				if (slamHighlightPrefab != null)
				{
					GameObject highlight = UnityEngine.Object.Instantiate(slamHighlightPrefab, jumpDodgeLandPos, Quaternion.identity);
					TimedDestroy timedDestroy = highlight.AddComponent<TimedDestroy>();
					timedDestroy.delay = 0.7f;
				}
				// The nav agent is stopped, warped and disabled so it cannot pull the body away
				// during landing; the DodgeJumpRecovering branch enables it again.
				if (navAgent == null || !navAgent.enabled)
				{
					base.transform.position = jumpDodgeLandPos;
				}
				else
				{
					navAgent.Stop();
					navAgent.Warp(jumpDodgeLandPos);
					navAgent.enabled = false;
				}
				StopMoving(0.25f);
				FaceTarget();
				alwaysFaceTarget = false;
				lungeTime = lungeVelocity = 0f;
				LeanTween.cancel(base.gameObject);
				LeanTween.cancel(animatedObject.gameObject);
				enemyAnimation.PlayOnce(jumpAirbornPoseName, 0f, 0.1f, 0f, jumpAirbornPoseTime);
				// Brings the raised body back to its local origin after 0.75 s over 0.1 s. On
				// completion the landing animation, camera and HUD bounce, effects, sounds and
				// Slam fire together at the moment of impact.
				LeanTween.moveLocal(animatedObject.gameObject, Vector3.zero, 0.1f).setDelay(0.75f).setEase(LeanTweenType.easeInQuad)
					.setOnComplete(() =>
					{
						enemyAnimation.PlayOnce(jumpLandAnimName, 0f, 1f, 0f, 0f);
						Vector3 bounce = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 180f)) * animatedObject.right * 0.75f;
						ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounce, 0.25f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(VibrationMask.ON);
						ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounce * 10f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(VibrationMask.ON);
						ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.5f, 12f, 0.3f, 0f, ShakeEffect.ShakeTarget.Position);
						NamedActionData.CreateAllActionEffects(base.gameObject, "slam", ActionEffectData.TriggerTime.Start, animatedObject, false);
						for (int soundIndex = 0; soundIndex < slamSoundNames.Length; soundIndex++)
						{
							DarkTonic.MasterAudio.MasterAudio.PlaySound(slamSoundNames[soundIndex]);
						}
						Slam();
						moveLockTime = 0.1f;
					});
				// JumpDodge cleared canMove, which makes SelectActions return early; restoring it
				// here lets the landing states run.
				canMove = true;
				moveLockTime = 0.75f;
				// Leaving DodgeJumping makes this teleport block run exactly once per jump.
				soldierState = SoldierState.DodgeJumpLanding;
			}
		}
		else if (soldierState == SoldierState.DodgeJumpLanding)
		{
			moveLockTime = 0.1f;
			if (navAgent == null || !navAgent.enabled)
			{
				base.transform.position = jumpDodgeLandPos;
			}
			else
			{
				navAgent.Stop();
				navAgent.Warp(jumpDodgeLandPos);
				navAgent.enabled = false;
			}
		}
		// When the last life is gone, every living reinforcement is hit for 10000 through a
		// temporary object tagged "Player", pushed 3 units away from the boss along x. The lists
		// are cleared so this happens only once, and the temporary object is destroyed after 0.25
		// s.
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
			for (int j = 0; j < spawned.Count; j++)
			{
				EnemyBrain enemyBrain = spawned[j].GetComponent<EnemyBrain>();
				if (enemyBrain != null && !enemyBrain.Vitals.IsDead)
				{
					if (enemyBrain.transform.position.x < base.transform.position.x)
					{
						damageData.force = -Vector3.right * 3f;
					}
					else
					{
						damageData.force = Vector3.right * 3f;
					}
					enemyBrain.OnDamaged(damageSource, damageData);
				}
			}
			spawned.Clear();
			spawnedOffscreenTimes.Clear();
			UnityEngine.Object.Destroy(damageSource, 0.25f);
		}
		// Recorded after everything else so the next frame can detect when the power shot stops.
		wasPlayingPowerShot = (currentAttackData != null && currentAttackData == powerShotAction && enemyAnimation.IsPlaying(powerShotAction.animName));
		// Debug readout of the state and timers, shown only while the label's parent is active.
		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			Text text = stateLabel;
			text.text = string.Concat(new object[]
			{
				soldierState.ToString(),
				" - ",
				currentStatus,
				(currentActions.Count > 0) ? (" Action0: " + currentActions[0].GetName()) : " No actions",
				" Rest t: ",
				restTime.ToString("N1"),
				" Attack t: ",
				attackTime.ToString("N1"),
				" Pause t: ",
				pauseTime.ToString("N1"),
				" Stun t: ",
				stunTime.ToString("N1"),
				" Turn t: ",
				turnReactionTime.ToString("N1"),
				" Avoiding Target t: ",
				avoidingTargetCloseTime.ToString("N1"),
				" Dodge t: ",
				(Time.time - lastDodgeTime).ToString("N2"),
				" Reinforcement t: ",
				spawnReinforcementsTime.ToString("N1")
			});
		}
	}

	/// <summary>
	/// Does nothing while movement is locked out (for example mid jump dodge) or while dead. Checks
	/// boasting and the floored-target hold first, then an airborne-target reaction, and otherwise
	/// runs the branch for the current state.
	/// </summary>
	protected override void SelectActions()
	{
		if (!canMove || vitals.IsDead)
		{
			return;
		}
		Vector3 position = CachedTransform.position;
		float distanceX = (target == null) ? 0f : Mathf.Abs(target.position.x - position.x);
		float distanceZ = (target == null) ? 0f : Mathf.Abs(target.position.z - position.z);
		HeroBrain cachedTargetHeroBrain = CachedTargetHeroBrain;
		// Boasts at most once per 15 real seconds while the target is floored, restarting any
		// pending utterance.
		if (cachedTargetHeroBrain != null && cachedTargetHeroBrain.IsFloored && playUtterances && Time.realtimeSinceStartup - lastBoastCheckTime > 15f)
		{
			if (utteranceCoroutine != null)
			{
				StopCoroutine(utteranceCoroutine);
			}
			utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Boast, string.Empty, 0.25f));
			lastBoastCheckTime = Time.realtimeSinceStartup;
		}
		// While the target stays floored this resets restTime to 0.1 every frame, so at normal
		// frame rates the Resting countdown never reaches zero and no attack is picked until the
		// target gets up.
		if (cachedTargetHeroBrain != null && cachedTargetHeroBrain.IsFloored && soldierState != SoldierState.DodgeJumping && soldierState != SoldierState.DodgeJumpLanding && soldierState != SoldierState.DodgeJumpRecovering && soldierState != SoldierState.Dodging && soldierState != SoldierState.Attack)
		{
			soldierState = SoldierState.Resting;
			restTime = 0.1f;
		}
		// Reacts at most once per second to a target that is jumping or airborne, unless the
		// archer is already busy moving, attacking, dodging or staggering.
		if (cachedTargetHeroBrain != null && cachedTargetHeroBrain.CurrentState == HeroBrain.ControlState.Normal && soldierState != SoldierState.Traveling && soldierState != SoldierState.DodgeJumping && soldierState != SoldierState.DodgeJumpLanding && soldierState != SoldierState.DodgeJumpRecovering && soldierState != SoldierState.Attack && soldierState != SoldierState.Dodging && soldierState != SoldierState.Staggering && !enemyAnimation.IsPlaying(hopAnimName) && !enemyAnimation.IsPlaying(dodgeForwardAnimName) && !enemyAnimation.IsPlaying(dodgeBackAnimName) && airbornCheckTime >= 1f && (cachedTargetHeroBrain.characterController.State == CharacterState.AIRBORNE || cachedTargetHeroBrain.characterController.State == CharacterState.JUMPING))
		{
			airbornCheckTime = 0f;
			// 25% chance of a roll away when within twice the attack x-range and 1.5 times the
			// z-range, and at least 3.5 s after the last dodge.
			if (distanceX <= MaxAttackDistanceX * 2f && distanceZ <= maxAttackDistanceZ * 1.5f && UnityEngine.Random.value < 0.25f && Time.time - lastDodgeTime >= 3.5f)
			{
				doubleJuke = false;
				DodgeAway(true);
			}
			else if (UnityEngine.Random.value < 0.5f && distanceZ <= maxAttackDistanceZ && DodgeTarget())
			{
				isRunning = true;
				float travelDistance = Vector3.Distance(position, Destination);
				restTime = travelDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
				soldierState = SoldierState.Resting;
			}
		}
		else if (soldierState == SoldierState.Idle)
		{
			// Traveling starts with the destination set to the current position; travelUpdateTime
			// decides when the first real path is chosen.
			if (target != null)
			{
				Destination = position;
				soldierState = SoldierState.Traveling;
			}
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
			alwaysFaceTarget = false;
			isRunning = true;
			// Stops and rests once inside the camera bounds (3-unit margin) after at least 0.5 s
			// of travel; otherwise it re-paths toward the target every 3 s.
			if (travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(CachedTransform, 3f))
			{
				StopMoving();
				soldierState = SoldierState.Resting;
			}
			else
			{
				travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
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
			alwaysFaceTarget = true;
			// Offscreen for over a second of idle time, it returns to Idle with travelUpdateTime
			// at 100 so the Traveling branch heads for the target at once.
			if (!CameraSystem.Instance.InsideCameraBounds(CachedTransform, 1f))
			{
				idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				if (idleTime > 1f)
				{
					travelUpdateTime = 100f;
					soldierState = SoldierState.Idle;
				}
			}
			else
			{
				restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				// Decision order when the rest ends: reinforcements (second life only), power
				// shot, barrage, regular attack, sidestep, and otherwise a fresh rest.
				if (target != null && restTime <= 0f)
				{
					if (vitals.Lives == 1 && spawnReinforcementsTime >= spawnReinforcementsCooldown && spawned.Count < ReinforcementCount)
					{
						spawnReinforcementsTime = 0f;
						// Asks only for the free slots. Example: ReinforcementCount 3 with 1 alive
						// spawns 2.
						StartCoroutine(DelayedSpawnReinforcements(0.01f, ReinforcementCount - spawned.Count));
					}
					else if (powerShotTime >= powerShotCooldown)
					{
						// The power shot raises the danger prompt before firing.
						showDangerPrompt = true;
						alwaysFaceTarget = false;
						powerShotTime = 0f;
						currentActions.Add(new ShootAction(this, 3.5f, 0.25f, false, "powershot"));
						soldierState = SoldierState.Attack;
					}
					else if (barrageShotTime >= barrageShotCooldown)
					{
						barrageShotTime = 0f;
						barrageAttackHit = false;
						alwaysFaceTarget = false;
						StopMoving();
						FaceTarget();
						currentActions.Add(new SingleAttackAction(this, barrageShotAction));
						soldierState = SoldierState.Attack;
					}
					else if (attackTime >= AttackCooldown)
					{
						// Assumes a "shoot" attack exists. From beyond its x-range the archer
						// shoots; closer in and within z-range, it has a 50% chance to hop away
						// and then shoot; otherwise it runs a combo.
						AttackActionData shootAction = FindAttackActionData("shoot");
						soldierState = SoldierState.Attack;
						if (distanceX >= shootAction.maxAttackDistanceX)
						{
							alwaysFaceTarget = false;
							currentActions.Add(new ShootAction(this, 4.5f));
						}
						else if (distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < 0.5f)
						{
							StopMoving();
							FaceTarget();
							enemyAnimation.PlayOnce(hopAnimName);
							soldierState = SoldierState.HopThenShoot;
							alwaysFaceTarget = false;
							turnReactionTime = 1f;
						}
						else
						{
							alwaysFaceTarget = false;
							currentActions.Add(new ForceComboAction(this));
						}
						attackTime = 0f;
						attackActionCount = 0;
					}
					else if (distanceX <= 4.5f && distanceZ <= maxAttackDistanceZ * 1.1f && restShimmyTime >= 2f && DodgeTarget())
					{
						restShimmyTime = 0f;
						isRunning = true;
						float shimmyDistance = Vector3.Distance(position, Destination);
						restTime = shimmyDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
						soldierState = SoldierState.Resting;
					}
					else
					{
						restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
					}
				}
				else if (restTime <= 0f)
				{
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
		}
		else if (soldierState == SoldierState.Attack)
		{
			// attackTime is zeroed every frame while attacking, so AttackCooldown counts from the
			// end of the whole attack chain.
			moveLockTime = 0f;
			attackTime = 0f;
			isRunning = true;
			if (currentActions.Count == 0)
			{
				// Each time the action queue empties, the chain count rises. A 50% fast-shot
				// follow-up is possible only on the first emptying (count 1); after that, or when
				// the target is down or in the air, the archer goes back to resting.
				attackActionCount++;
				turnReactionTime = 0f;
				if (target != null && !cachedTargetHeroBrain.IsFloored && cachedTargetHeroBrain.characterController.State != CharacterState.AIRBORNE && cachedTargetHeroBrain.characterController.State != CharacterState.FALLING)
				{
					if (distanceZ <= maxAttackDistanceZ && attackActionCount < 2 && UnityEngine.Random.value < 0.5f)
					{
						attackTime = 0f;
						currentActions.Add(new ShootFastAction(this));
						soldierState = SoldierState.Attack;
					}
					else
					{
						attackActionCount = 0;
						soldierState = SoldierState.Resting;
						restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
						// A little extra rest after an attack chain that ended on "shoot".
						if (lastAttackAction != null && lastAttackAction.name == "shoot")
						{
							restTime += 0.5f;
						}
					}
				}
				else
				{
					attackActionCount = 0;
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
		}
		else if (soldierState == SoldierState.Dodging)
		{
			// Leaves the dodge only after all four dodge and roll animations have finished.
			if (!enemyAnimation.IsPlaying(dodgeForwardAnimName) && !enemyAnimation.IsPlaying(dodgeBackAnimName) && !enemyAnimation.IsPlaying(rollBackAnimName) && !enemyAnimation.IsPlaying(rollForwardAnimName))
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				doubleJuke = false;
			}
		}
		else if (soldierState == SoldierState.Staggering)
		{
			// Entered from OnDamaged by a frontal knockdown that plays the dodge-back animation;
			// it waits for that animation, then defaults to resting unless a follow-up below is
			// chosen.
			if (enemyAnimation.IsPlaying(dodgeForwardAnimName) || enemyAnimation.IsPlaying(dodgeBackAnimName))
			{
				return;
			}
			soldierState = SoldierState.Resting;
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			// Escapes with a jump dodge when the target is within 5 by 3 units and the jump is off
			// cooldown.
			if (distanceX <= 5f && distanceZ <= 3f && jumpDodgeTime >= jumpDodgeCooldown)
			{
				JumpDodge();
				return;
			}
			// 50% chance within z-range: a fast shot from beyond shooting range, or a stab within
			// one unit past stab range.
			if (distanceZ <= maxAttackDistanceZ * 1.5f && UnityEngine.Random.value < 0.5f)
			{
				AttackActionData shootData = FindAttackActionData("shoot");
				if (distanceX >= shootData.maxAttackDistanceX)
				{
					attackTime = 0f;
					currentActions.Add(new ShootFastAction(this));
					soldierState = SoldierState.Attack;
				}
				else if (distanceX <= stabAction.maxAttackDistanceX + 1f)
				{
					attackTime = 0f;
					StopMoving();
					FaceTarget();
					currentActions.Add(new SingleAttackAction(this, stabAction));
					soldierState = SoldierState.Attack;
				}
			}
			else if (distanceX >= stabAction.maxAttackDistanceX && distanceX < dodgeLungeSpeed * dodgeLungeTime + stabAction.maxAttackDistanceX * 0.5f && distanceZ <= maxAttackDistanceZ * 1.5f && attackTime >= AttackCooldown)
			{
				attackTime = 0f;
				currentActions.Add(new TribalArcherChampionLungeAttackAction(this, stabAction, dodgeLungeTime * dodgeLungeSpeed * 0.5f));
				soldierState = SoldierState.Attack;
			}
		}
		else if (soldierState == SoldierState.Circling)
		{
			alwaysFaceTarget = false;
			isRunning = true;
			circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
			// Circling ends after 5 s or once within destinationFudgeDistance of the destination.
			if (circleTime >= 5f || Vector3.Distance(base.transform.position, Destination) <= destinationFudgeDistance)
			{
				StopMoving();
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			}
		}
		else if (soldierState == SoldierState.DodgeJumping)
		{
		}
		else if (soldierState == SoldierState.DodgeJumpLanding)
		{
			// Holds movement lock and the jump cooldown at zero, so the cooldown counts from
			// recovery; recovers once both the landing animation and the airborne pose have
			// finished.
			moveLockTime = 0.1f;
			jumpDodgeTime = 0f;
			if (!enemyAnimation.IsPlaying(jumpLandAnimName) && !enemyAnimation.IsPlaying(jumpAirbornPoseName))
			{
				InterruptAll();
				currentAttackData = null;
				StopMoving();
				if (!string.IsNullOrEmpty(jumpLandRecoverAnimName))
				{
					enemyAnimation.PlayOnce(jumpLandRecoverAnimName);
				}
				soldierState = SoldierState.DodgeJumpRecovering;
			}
		}
		else if (soldierState == SoldierState.DodgeJumpRecovering)
		{
			moveLockTime = 0.1f;
			jumpDodgeTime = 0f;
			// Waits for the optional recovery animation, then turns the nav agent back on
			// (disabled at landing) before choosing a follow-up.
			if (!string.IsNullOrEmpty(jumpLandRecoverAnimName) && enemyAnimation.IsPlaying(jumpLandRecoverAnimName))
			{
				return;
			}
			InterruptAll();
			currentAttackData = null;
			if (navAgent != null)
			{
				navAgent.enabled = true;
			}
			// Follow-ups in order: go back to Idle if offscreen; 50% stab in melee range; 50%
			// lunge stab at half to full dodge distance (2–4 units with defaults); a shot from 3+
			// units out; 50% roll away; otherwise rest.
			if (!CameraSystem.Instance.InsideCameraBounds(position, 1f))
			{
				soldierState = SoldierState.Idle;
				travelUpdateTime = 100f;
			}
			else if (distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < 0.5f)
			{
				attackTime = 0f;
				StopMoving();
				FaceTarget();
				currentActions.Add(new SingleAttackAction(this, stabAction, true));
				soldierState = SoldierState.Attack;
			}
			else if (distanceX <= dodgeLungeSpeed * dodgeLungeTime && distanceX >= dodgeLungeTime * dodgeLungeSpeed * 0.5f && distanceZ <= maxAttackDistanceZ * 2f && UnityEngine.Random.value < 0.5f)
			{
				attackTime = 0f;
				currentActions.Add(new TribalArcherChampionLungeAttackAction(this, stabAction, dodgeLungeTime * dodgeLungeSpeed * 0.5f));
				soldierState = SoldierState.Attack;
			}
			else if (distanceZ <= maxAttackDistanceZ * 1.5f && distanceX >= 3f)
			{
				attackTime = 0f;
				currentActions.Add(new ShootAction(this, 4.5f, 0.15f));
				soldierState = SoldierState.Attack;
			}
			else if (UnityEngine.Random.value < 0.5f)
			{
				doubleJuke = false;
				attackAfterDodge = false;
				DodgeAway(true);
			}
			else
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				moveLockTime = 0f;
			}
		}
		else if (soldierState == SoldierState.HopThenShoot)
		{
			// The hop itself moved the archer away (see the "dodge" event); once it ends a fast
			// shot follows.
			if (!enemyAnimation.IsPlaying(hopAnimName))
			{
				attackTime = 0f;
				currentActions.Add(new ShootFastAction(this));
				soldierState = SoldierState.Attack;
			}
		}
		else if (soldierState == SoldierState.Taunting)
		{
			moveLockTime = 0.1f;
			// When the taunt animation finishes, a forced combo starts.
			if (!enemyAnimation.IsPlaying(tauntAnimName))
			{
				attackTime = 0f;
				currentActions.Add(new ForceComboAction(this));
				soldierState = SoldierState.Attack;
			}
		}
		else if (soldierState == SoldierState.Countering)
		{
			// Like the Attack state, except that an empty action queue always returns to rest with
			// no follow-up.
			moveLockTime = 0f;
			attackTime = 0f;
			isRunning = true;
			if (currentActions.Count == 0)
			{
				turnReactionTime = 0f;
				attackActionCount = 0;
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			}
		}
	}

	/// <summary>
	/// Example: maxReinforcementSpawns 2 preloads 10 instances for the pool.
	/// </summary>
	public override int GetPreloadReinforcementCount()
	{
		return maxReinforcementSpawns * 5;
	}

	/// <summary>
	/// The index is ignored; each preloaded reinforcement is deactivated and pushed onto the pool
	/// for DelayedSpawnReinforcements.
	/// </summary>
	public override void PreloadReinforcement(int index, Vector3 spawnPos)
	{
		GameObject reinforcement = SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity);
		reinforcement.SetActive(false);
		spawnPool.Add(reinforcement);
	}

	public override void NotifyDodgeTarget()
	{
	}

	/// <summary>
	/// A barrage hit shortens the active spawner's delay and flags the next barrage to start with
	/// the same short delay.
	/// </summary>
	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		base.OnAttackSuccess(attackZone, damageZone, source);
		if (currentAttackData == barrageShotAction)
		{
			barrageAttackHit = true;
			if (arrowSpawner != null)
			{
				arrowSpawner.delay = 0.25f;
			}
		}
	}

	/// <summary>
	/// Dispatches on arg; the base handler runs afterward for every event, including the ones
	/// handled here.
	/// </summary>
	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		if (arg == "roar")
		{
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * 0.3f, 12f, 0.6f, 0f, ShakeEffect.ShakeTarget.Position);
		}
		else if (arg == "attackvoice")
		{
			if (currentAttackData == powerShotAction && !string.IsNullOrEmpty(powerShotVoiceName))
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(powerShotVoiceName, base.transform);
			}
		}
		else if (arg == "shoot")
		{
			// Firing waits for any charge to finish inside the coroutine rather than firing on the
			// frame of the event.
			StartCoroutine(ShootAfterChargeUp());
		}
		else if (arg == "dodge")
		{
			// Lunge direction: facing for a forward dodge, opposite for a back dodge, +1 if
			// neither is playing.
			int direction = 1;
			if (enemyAnimation.IsPlaying(dodgeForwardAnimName))
			{
				direction = Direction;
			}
			else if (enemyAnimation.IsPlaying(dodgeBackAnimName))
			{
				direction = -Direction;
			}
			float speed = dodgeLungeSpeed;
			float duration = dodgeLungeTime;
			// A hop uses the hop speed and lunges along facing, reversed in HopThenShoot so the
			// archer hops away before shooting.
			if (enemyAnimation.IsPlaying(hopAnimName))
			{
				speed = hopLungeSpeed;
				duration = hopLungeTime;
				direction = Direction;
				if (soldierState == SoldierState.HopThenShoot)
				{
					direction = -direction;
				}
			}
			// During the lunge attack the speed is capped so the lunge stops 2 units short.
			// Example: speed 10, duration 0.4, target 3.5 away gives max(2, 3.5) − 2 = 1.5, so the
			// speed is min(10, 3.75) = 3.75.
			if (soldierState == SoldierState.Attack && HasAction("ArcherChampionLungeAttack") && target != null)
			{
				float lungeDistance = Mathf.Max(speed * duration * 0.5f, Mathf.Abs(target.position.x - base.transform.position.x));
				lungeDistance -= 2f;
				speed = Mathf.Min(speed, lungeDistance / duration);
			}
			lungeVelocity = direction * speed;
			lungeTime = duration;
		}
		else if (arg == "chargeup")
		{
			// The charge effect and sound play only for the power shot.
			if (currentAttackData == powerShotAction)
			{
				if (!string.IsNullOrEmpty(specialShotChargeEffectName))
				{
					NamedActionData.CreateAllActionEffects(base.gameObject, specialShotChargeEffectName, ActionEffectData.TriggerTime.Start, arrowShootRoot, false, new Vector3(), new Vector3());
				}
				if (!string.IsNullOrEmpty(specialShotChargeSoundName))
				{
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(specialShotChargeSoundName, base.transform);
				}
			}
		}
		else if (arg == "dodge_stop")
		{
			if (soldierState == SoldierState.Dodging)
			{
				// Re-targets at the end of a dodge, then either chains a second dodge when still
				// within 4 units or, if requested and on screen, clears every lockout timer and
				// fires a fast shot.
				SelectTarget(targetingType);
				if (target != null)
				{
					Vector3 position = target.position;
					float distanceX = Mathf.Abs(position.x - base.transform.position.x);
					if (doubleJuke && distanceX <= 4f)
					{
						DodgeAway();
						doubleJuke = false;
					}
					else if (attackAfterDodge && CameraSystem.Instance.InsideCameraBounds(base.transform, -1f))
					{
						attackTime = (pauseTime = (moveLockTime = (stunTime = 0f)));
						enemyAnimation.enabled = true;
						FaceTarget();
						currentActions.Add(new ShootFastAction(this, 0.0333f));
						soldierState = SoldierState.Attack;
					}
				}
			}
		}
		else if (arg == "followthrough1" && currentAttackData != null && currentAttackData.name == "attack3")
		{
			UnityEngine.Debug.Log("Switching to 2nd phase of attack 3");
			currentAttackData = FindAttackActionData("attack3_2");
			if (currentAttackData != null)
			{
				for (int i = 0; i < currentActions.Count; i++)
				{
					if (currentActions[i] is AttackAction)
					{
						(currentActions[i] as AttackAction).ForceResetLunge(currentAttackData);
					}
				}
			}
		}
		base.OnAnimationEvent(name, arg, intArg, floatArg);
	}

	/// <summary>
	/// Decides in layers whether a hit is ignored, absorbed as armour, turned into a stagger, or
	/// passed to the base reaction, and adjusts the knockdown force before that last case.
	/// </summary>
	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// While in a tweening status a living enemy only flashes; a hit on a dead one continues
		// below.
		if (currentStatus == ActionStatus.Tweening2 || currentStatus == ActionStatus.Tweening)
		{
			if (!vitals.IsDead)
			{
				colorController.Flash(damageFlashColor, 0.1f);
				return;
			}
		}
		// Fully immune while in the air during a jump dodge.
		if (soldierState == SoldierState.DodgeJumping)
		{
			return;
		}
		int sourceSide = (source.transform.position.x > base.transform.position.x) ? 1 : (-1);
		bool hitFromBehind = sourceSide != Direction;
		// While floored or kneeling, hits that can reach the floor only remove health and slide it
		// briefly (4 × force.x for 0.1 s), unless the hit would be lethal.
		if ((currentStatus == ActionStatus.Floored || currentStatus == ActionStatus.Kneeling) && (damageData.CanHitFloored || damageData.CanKnockdownFloored) && vitals.Health - damageData.baseDamage > 0f)
		{
			vitals.Health -= damageData.baseDamage;
			counterAttackDamage += damageData.baseDamage;
			colorController.Flash(damageFlashColor, 0.1f);
			SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
			lungeVelocity = damageData.force.x * 4f;
			lungeTime = 0.1f;
			ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
			return;
		}
		// A hit can interrupt a playing attack only as a knockdown from behind. The power shot can
		// never be interrupted, and the barrage ignores anything that is not a knockdown. With no
		// playing attack this stays true.
		bool interruptible = true;
		if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			if (currentAttackData == powerShotAction)
			{
				interruptible = false;
			}
			if (currentAttackData == barrageShotAction && !damageData.Knockdown)
			{
				interruptible = false;
			}
			if (interruptible && (!hitFromBehind || !damageData.Knockdown))
			{
				interruptible = false;
			}
		}
		// Armour path for non-lethal player hits while Idle: uninterruptible attacks and the
		// listed busy states take the damage without the base reaction, and can trigger a
		// counterattack once accumulated damage reaches the threshold.
		if (source != base.gameObject && source.CompareTag("Player") && vitals.Health - damageData.baseDamage > 0f && currentStatus == ActionStatus.Idle && !damageData.IgnoreInvincible && (!interruptible || enemyAnimation.IsPlaying(hopAnimName) || soldierState == SoldierState.DodgeJumpLanding || soldierState == SoldierState.DodgeJumpRecovering || soldierState == SoldierState.Countering || soldierState == SoldierState.Dodging || soldierState == SoldierState.HopThenShoot || soldierState == SoldierState.Taunting))
		{
			for (int i = 0; i < currentActions.Count; i++)
			{
				currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);
			}
			vitals.Health -= damageData.baseDamage;
			counterAttackDamage += damageData.baseDamage;
			colorController.Flash(damageFlashColor, 0.1f);
			SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
			if (!enemyAnimation.IsPlaying(hopAnimName))
			{
				ShakeEffect.Shake(animatedObject.gameObject, ((damageData.force.x > 0f) ? Vector3.right : (-Vector3.right)) * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
			}
			// A knockdown hit still slides the body a little unless it is taunting, hopping,
			// grabbed or dodging.
			if (damageData.Knockdown && !enemyAnimation.IsPlaying(tauntAnimName) && !enemyAnimation.IsPlaying(hopAnimName) && currentStatus != ActionStatus.Grappling && soldierState != SoldierState.Dodging && soldierState != SoldierState.DodgeJumping && soldierState != SoldierState.HopThenShoot)
			{
				lungeVelocity = damageData.force.x * 4f;
				lungeTime = 0.1f;
			}
			if (canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold && currentAttackData != powerShotAction && currentAttackData != barrageShotAction && soldierState != SoldierState.Dodging && soldierState != SoldierState.HopThenShoot && soldierState != SoldierState.Taunting && (currentAttackData == null || currentAttackData.name != "shoot"))
			{
				NotifyCounterAttack();
				counterAttackDamage = 0f;
			}
			return;
		}
		// A non-lethal knockdown from the front turns the archer to face the source and plays the
		// dodge-back animation at 1.25 as a stagger; if that animation is already playing, only
		// health is taken.
		if (source != base.gameObject && source.CompareTag("Player") && currentStatus == ActionStatus.Idle && vitals.Health - damageData.baseDamage > 0f && !damageData.IgnoreInvincible && damageData.Knockdown && !hitFromBehind)
		{
			vitals.Health -= damageData.baseDamage;
			colorController.Flash(damageFlashColor, 0.1f);
			if (!enemyAnimation.IsPlaying(dodgeBackAnimName))
			{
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
				}
				if (!string.IsNullOrEmpty(knockdownVoiceName))
				{
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(knockdownVoiceName, base.transform);
				}
				if (!string.IsNullOrEmpty(powerShotVoiceName))
				{
					DarkTonic.MasterAudio.MasterAudio.StopSoundGroupOfTransform(base.transform, powerShotVoiceName);
				}
				float scale = 1.25f;
				enemyAnimation.PlayOnce(dodgeBackAnimName, 0f, scale, 0f, 0f);
				soldierState = SoldierState.Staggering;
				attackAfterDodge = false;
				doubleJuke = false;
				attackActionCount = 0;
			}
			return;
		}
		// Lethal player hits and any knockdown that gets this far get knockup of at least 1.8 and
		// a horizontal force of at least 2.5. Example: force.x −1 becomes −2.5; zero force with
		// the source on the right becomes −2.5.
		if ((source != base.gameObject && source.CompareTag("Player") && vitals.Health - damageData.baseDamage <= 0f) || damageData.Knockdown)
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
				Vector3 vector = (source.transform.position.x > base.transform.position.x) ? (-Vector3.right) : Vector3.right;
				damageData.force = vector * 2.5f;
			}
		}
		base.OnDamaged(source, damageData);
		// If the base reaction left it in a tweening status from a non-enemy source, it resets to
		// rest with a zero countdown, clears any prompt and drops the grappling flag.
		if (source != base.gameObject && !source.CompareTag("Enemy"))
		{
			if (currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2)
			{
				soldierState = SoldierState.Resting;
				restTime = 0f;
				attackActionCount = 0;
				if (!string.IsNullOrEmpty(promptId))
				{
					SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
				}
				enemyAnimation.grappling = false;
			}
		}
	}

	/// <summary>
	/// Staggers never land mid jump dodge. A successful stagger lengthens the next rest by 1 s,
	/// locks movement and stun for 1 s, resets the attack and jump cooldowns, and drops any shield
	/// block.
	/// </summary>
	public override bool NotifyStagger(GameObject source, Vector3 dir)
	{
		if (soldierState == SoldierState.DodgeJumping)
		{
			return false;
		}
		bool staggered = base.NotifyStagger(source, dir);
		if (staggered)
		{
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + 1f;
			soldierState = SoldierState.Resting;
			moveLockTime = 1f;
			stunTime = 1f;
			attackTime = 0f;
			jumpDodgeTime = 0f;
			if (shieldBlock != null)
			{
				shieldBlock.isBlocking = false;
				shieldBlock.blockTime = -1f;
			}
		}
		return staggered;
	}

	/// <summary>
	/// On getting up: a jump dodge if the target is within 5 by 3 units and the jump is ready,
	/// otherwise a roll away when in attack range and at least 0.35 s after the last dodge.
	/// </summary>
	protected override void NotifyKnockdownRecover()
	{
		if (target == null)
		{
			return;
		}
		float distanceX = Mathf.Abs(target.position.x - base.transform.position.x);
		float distanceZ = Mathf.Abs(target.position.z - base.transform.position.z);
		if (distanceX <= 5f && distanceZ <= 3f && jumpDodgeTime >= jumpDodgeCooldown)
		{
			JumpDodge();
		}
		else if (distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && Time.time - lastDodgeTime >= 0.35f)
		{
			doubleJuke = false;
			attackAfterDodge = false;
			DodgeAway(true);
		}
	}

	protected override void NotifyCounterAttack()
	{
		// Runs only with a target, alive, over 1 s after a stagger, not already countering or
		// jumping, and with no attack animation playing. Actions are interrupted and the damage
		// counter resets even when no counter is chosen.
		if (target != null && !vitals.IsDead && Time.time - lastStaggerTime > 1f && soldierState != SoldierState.Countering && soldierState != SoldierState.DodgeJumping && (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)))
		{
			InterruptAll();
			float distanceX = Mathf.Abs(target.position.x - base.transform.position.x);
			float distanceZ = Mathf.Abs(target.position.z - base.transform.position.z);
			// 50% jump dodge when it is off cooldown; otherwise 50% jump kick within kick range
			// plus its lunge; otherwise a stab within stab range plus its lunge.
			if (jumpDodgeTime >= jumpDodgeCooldown && UnityEngine.Random.value < 0.5f)
			{
				JumpDodge();
			}
			else if (distanceX <= jumpKickAction.maxAttackDistanceX + jumpKickAction.maxLungeDistance && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < 0.5f)
			{
				attackTime = 0f;
				StopMoving();
				FaceTarget();
				currentActions.Add(new SingleAttackAction(this, jumpKickAction));
				soldierState = SoldierState.Countering;
			}
			else if (distanceX <= stabAction.maxAttackDistanceX + stabAction.maxLungeDistance && distanceZ <= maxAttackDistanceZ)
			{
				attackTime = 0f;
				StopMoving();
				FaceTarget();
				currentActions.Add(new SingleAttackAction(this, stabAction));
				soldierState = SoldierState.Countering;
			}
			counterAttackDamage = 0f;
		}
	}

	/// <summary>
	/// Hits every damage-trigger zone of another source within slamDistanceX and within
	/// slamDistanceZ in depth. The push is purely along x: a zone 2 units to the right gets force
	/// (4.5, 0, 0). A zone at the same x gets a zero vector from Normalize and so no push.
	/// </summary>
	protected void Slam()
	{
		int mask = 1 << LayerMask.NameToLayer("DamageTrigger");
		Collider[] hits = Physics.OverlapSphere(base.transform.position, slamDistanceX, mask);
		for (int i = 0; i < hits.Length; i++)
		{
			if (Mathf.Abs(hits[i].transform.position.z - base.transform.position.z) <= slamDistanceZ)
			{
				DamageZone damageZone = hits[i].GetComponent<DamageZone>();
				if (damageZone != null && damageZone.source != null && damageZone.source != base.transform)
				{
					Vector3 direction = (hits[i].transform.position - base.transform.position).normalized;
					direction.y = 0f;
					direction.z = 0f;
					direction.Normalize();
					slamDamageData.force = direction * slamKnockback;
					damageZone.NotifyDamage(base.gameObject, slamDamageData, false);
				}
			}
		}
	}

	/// <summary>
	/// Aims at the target with up to 3 units of random depth offset, snapped to the navmesh within
	/// 3; if snapping fails the previous Destination is kept.
	/// </summary>
	protected void MoveToward()
	{
		if (target == null)
		{
			return;
		}
		Vector3 pos = target.position;
		Vector3 result = Vector3.zero;
		pos.z += UnityEngine.Random.Range(-3f, 3f);
		if (NavUtils.GetNearestPosition(pos, 3f, int.MaxValue, out result))
		{
			Destination = result;
		}
		soldierState = SoldierState.Traveling;
	}

	/// <summary>
	/// Picks the roll that moves away from the target: backward when facing it, forward when facing
	/// away. With checkDistances, a straight-path probe of dodge distance that is blocked before
	/// half that distance swaps to the other roll.
	/// </summary>
	protected void DodgeAway(bool checkDistances = false)
	{
		string dodgeAnim = rollBackAnimName;
		int targetSide = (target == null) ? 1 : ((target.transform.position.x > base.transform.position.x) ? 1 : (-1));
		if (targetSide != Direction)
		{
			dodgeAnim = rollForwardAnimName;
		}
		if (checkDistances)
		{
			Vector3 dodgeDir = Vector3.zero;
			dodgeDir.x = ((dodgeAnim == rollBackAnimName) ? (-Direction) : Direction);
			Vector3 pos = base.transform.position + dodgeDir * dodgeLungeSpeed * dodgeLungeTime;
			Vector3 result = Vector3.zero;
			if (NavUtils.FindStraightPathPosition(base.transform.position, pos, int.MaxValue, 0.25f, out result) && Vector3.Distance(base.transform.position, result) < dodgeLungeSpeed * dodgeLungeTime * 0.5f)
			{
				dodgeAnim = ((dodgeAnim != rollBackAnimName) ? rollBackAnimName : rollForwardAnimName);
			}
		}
		// The velocity follows facing and is negated for the back roll. Example: facing +1 with
		// rollLungeSpeed 10 and a back roll gives −10 for rollLungeTime.
		lungeVelocity = ((Direction >= 0) ? rollLungeSpeed : (-rollLungeSpeed));
		lungeTime = rollLungeTime;
		if (dodgeAnim == rollBackAnimName)
		{
			lungeVelocity = -lungeVelocity;
		}
		StopMoving();
		enemyAnimation.enabled = true;
		enemyAnimation.TimeScale = 1f;
		enemyAnimation.PlayOnce(dodgeAnim, 0f, 1.5f, 0f, 0f);
		soldierState = SoldierState.Dodging;
		lastDodgeTime = Time.time;
	}

	protected void DodgeToward()
	{
		string animName = dodgeForwardAnimName;
		if (target != null)
		{
			if (target.position.x >= base.transform.position.x)
			{
				ForceDirection(1);
			}
			else
			{
				ForceDirection(-1);
			}
		}
		StopMoving();
		enemyAnimation.PlayOnce(animName);
		soldierState = SoldierState.Dodging;
	}

	/// <summary>
	/// After the delay, scans depth rows from 5 units behind to just past the archer's z in 0.25
	/// steps (22 rows) at both camera edges (−3 margin). A ground point is kept only if a complete
	/// navmesh path leads from it to the ground below the archer.
	/// </summary>
	protected IEnumerator DelayedSpawnReinforcements(float delay, int spawnCount)
	{
		yield return new WaitForSeconds(delay);
		Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-3f);
		List<Vector3> spawnPoints = new List<Vector3>();
		NavMeshPath testPath = new NavMeshPath();
		Vector3 playerNavPos = Vector3.zero;
		// Falls back to the raw transform position if no navmesh is found below.
		if (!NavUtils.Cast(base.transform.position + Vector3.up, base.transform.position - Vector3.up * 5f, int.MaxValue, 1f, out playerNavPos))
		{
			playerNavPos = base.transform.position;
		}
		for (float z = base.transform.position.z - 5f; z < base.transform.position.z + 0.5f; z += 0.25f)
		{
			Vector3 from = Vector3.zero;
			if (NavUtils.Cast(new Vector3(bounds.x, base.transform.position.y + 5f, z), new Vector3(bounds.x, base.transform.position.y - 5f, z), int.MaxValue, 1f, out from))
			{
				testPath.ClearCorners();
				if (NavMesh.CalculatePath(from, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
				{
					spawnPoints.Add(from);
				}
			}
			if (!NavUtils.Cast(new Vector3(bounds.y, base.transform.position.y + 5f, z), new Vector3(bounds.y, base.transform.position.y - 5f, z), int.MaxValue, 1f, out from))
			{
				continue;
			}
			testPath.ClearCorners();
			if (NavMesh.CalculatePath(from, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
			{
				spawnPoints.Add(from);
			}
		}
		// Spawn points are drawn at random and may repeat; pooled instances are reused from the
		// end before new ones are instantiated. If no point qualifies nothing spawns, and the
		// cooldown, already reset by the caller, starts again.
		if (spawnPoints.Count > 0)
		{
			for (int i = 0; i < spawnCount; i++)
			{
				Vector3 spawnPos = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];
				GameObject spawnedObject = null;
				if (spawnPool.Count > 0)
				{
					spawnedObject = spawnPool[spawnPool.Count - 1];
					spawnPool.RemoveAt(spawnPool.Count - 1);
					spawnedObject.transform.position = spawnPos;
					spawnedObject.SetActive(true);
				}
				else
				{
					spawnedObject = SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity);
				}
				EnemyBrain enemyBrain = spawnedObject.GetComponent<EnemyBrain>();
				enemyBrain.canMove = true;
				Vitals spawnedVitals = spawnedObject.GetComponent<Vitals>();
				spawned.Add(spawnedVitals);
				spawnedOffscreenTimes.Add(0f);
			}
		}
	}

	/// <summary>
	/// Launches the jump: locks movement and clears canMove so SelectActions pauses, cancels lunges
	/// and tweens, then raises the animated body 15 units over 0.3 s after a 0.2 s delay. The body
	/// stays up until Update's DodgeJumping branch lands it. The method returns true in every case.
	/// </summary>
	protected bool JumpDodge()
	{
		StopMoving();
		moveLockTime = 0.75f;
		canMove = false;
		enemyAnimation.PlayOnce(hopAnimName);
		lungeTime = lungeVelocity = 0f;
		LeanTween.cancel(base.gameObject);
		LeanTween.cancel(animatedObject.gameObject);
		LeanTween.move(animatedObject.gameObject, animatedObject.position + Vector3.up * 15f, 0.3f).setDelay(0.2f);
		NamedActionData.CreateAllActionEffects(base.gameObject, "dodge_jump", ActionEffectData.TriggerTime.Start, animatedObject, false);
		if (!string.IsNullOrEmpty(jumpDodgeSoundName))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(jumpDodgeSoundName, base.transform);
		}
		if (!string.IsNullOrEmpty(promptId))
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
			promptId = string.Empty;
		}
		soldierState = SoldierState.DodgeJumping;
		jumpDodgeTime = 0f;
		lastJumpDodgeTime = Time.time;
		return true;
	}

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
	/// Red marks show the slam radius and yellow marks the avoidance distance, on both sides along
	/// x.
	/// </summary>
	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		Gizmos.color = Color.red;
		Gizmos.DrawLine(base.transform.position, base.transform.position + Vector3.right * slamDistanceX);
		Gizmos.DrawCube(base.transform.position + Vector3.right * slamDistanceX, Vector3.one * 0.25f);
		Gizmos.DrawLine(base.transform.position, base.transform.position - Vector3.right * slamDistanceX);
		Gizmos.DrawCube(base.transform.position - Vector3.right * slamDistanceX, Vector3.one * 0.25f);
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(base.transform.position + Vector3.up * 0.1f, base.transform.position + Vector3.right * avoidanceDistance + Vector3.up * 0.1f);
		Gizmos.DrawCube(base.transform.position + Vector3.right * avoidanceDistance, Vector3.one * 0.25f);
		Gizmos.DrawLine(base.transform.position + Vector3.up * 0.1f, base.transform.position - Vector3.right * avoidanceDistance + Vector3.up * 0.1f);
		Gizmos.DrawCube(base.transform.position - Vector3.right * avoidanceDistance, Vector3.one * 0.25f);
	}

	/// <summary>
	/// Waits while the current attack is charging, and gives up if the status leaves Idle (hit,
	/// grabbed and so on). Then fires according to the current attack: power arrow, barrage
	/// spawner, multishot fan, or a single normal arrow.
	/// </summary>
	private IEnumerator ShootAfterChargeUp()
	{
		while (currentStatus == ActionStatus.Idle && currentAttackData != null && currentAttackData.charged && currentAttackData.chargeTime < currentAttackData.chargeDuration)
		{
			yield return null;
		}
		if (currentStatus != ActionStatus.Idle)
		{
			yield break;
		}
		if (arrowPrefab != null && arrowShootRoot != null)
		{
			GameObject prefab = arrowPrefab;
			GameObject arrow = null;
			Projectile projectile = null;
			float speed = arrowSpeed;
			// The power shot swaps in its own prefab and speed and restarts its cooldown when
			// fired.
			if (currentAttackData == powerShotAction)
			{
				prefab = powerArrowPrefab;
				speed = powerArrowSpeed;
				powerShotTime = 0f;
				if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
				{
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, base.transform);
				}
				if (!string.IsNullOrEmpty(powerShotSoundName))
				{
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(powerShotSoundName, base.transform);
				}
			}
			else
			{
				// The barrage fires no arrow directly. A spawner placed 15 units above aims at
				// arrowTarget, moved onto the target here and then by Update each frame, and gets
				// the short delay if the last barrage hit.
				if (currentAttackData == barrageShotAction)
				{
					NamedActionData.CreateAllActionEffects(base.gameObject, "barrage", ActionEffectData.TriggerTime.Start, arrowShootRoot, false, new Vector3(), new Vector3());
					if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
					{
						DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, base.transform);
					}
					barrageShotTime = 0f;
					GameObject spawnerObject = UnityEngine.Object.Instantiate(barrageSpawnerPrefab, base.transform.position + Vector3.up * 15f, Quaternion.identity);
					arrowSpawner = spawnerObject.GetComponent<ProjectileSpawner>();
					arrowTarget.position = target.position;
					arrowSpawner.targetType = ProjectileSpawner.TargetType.Explicit;
					arrowSpawner.target = arrowTarget.gameObject;
					arrowSpawner.overrideSource = base.gameObject;
					if (barrageAttackHit)
					{
						arrowSpawner.delay = 0.25f;
					}
					barrageAttackHit = false;
					yield break;
				}
				// Five arrows fan from forward toward up, blending 0.1 up to about 0.72, while
				// speed falls with i/5. With arrowSpeed 25 the first arrow leaves at 25 and the
				// fifth at 14, each with −30 gravity.
				if (currentAttackData == multiShotAction)
				{
					prefab = multiShotArrowPrefab;
					Vector3 right = arrowShootRoot.right;
					Vector3 up = Vector3.up;
					for (int i = 0; i < 5; i++)
					{
						arrow = UnityEngine.Object.Instantiate(prefab, arrowShootRoot.position - Vector3.forward * 0.05f, arrowShootRoot.rotation);
						projectile = arrow.GetComponent<Projectile>();
						if (projectile != null)
						{
							projectile.DamageTag = "Player";
							projectile.source = base.gameObject;
							projectile.timeScaleType = TimeScaleType.Enemy;
							projectile.gravity.y = -30f;
							projectile.Toss(Vector3.Lerp(right, up, 0.1f + i / 6.5f) * Mathf.Lerp(arrowSpeed, arrowSpeed * 0.45f, i / 5f));
						}
					}
					if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
					{
						DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, base.transform);
					}
					multiShotTime = 0f;
					yield break;
				}
				// A normal shot restarts the attack cooldown; the arrow flies along its own right
				// axis.
				attackTime = 0f;
			}
			arrow = UnityEngine.Object.Instantiate(prefab, arrowShootRoot.position - Vector3.forward * 0.05f, arrowShootRoot.rotation);
			projectile = arrow.GetComponent<Projectile>();
			if (projectile != null)
			{
				projectile.DamageTag = "Player";
				projectile.source = base.gameObject;
				projectile.timeScaleType = TimeScaleType.Enemy;
				projectile.Toss(arrow.transform.right * speed);
			}
			if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, base.transform);
			}
			// The voice line plays with the attack's configured chance.
			if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.voiceEffectGroupName) && UnityEngine.Random.value <= currentAttackData.voiceEffectPlayChance)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(currentAttackData.voiceEffectGroupName, base.transform);
			}
		}
	}
}
