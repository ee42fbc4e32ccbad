using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class TribalHammerChampionBrain : EnemyBrain {
	public enum SoldierState {
		Idle,
		Traveling,
		Resting,
		Attack,
		HammerSlamming,
		HammerStuck,
		HammerFree,
		Spawning,
		Countering,
		Limbo
	}
	
	public float restMinCountdown;
    public float restMaxCountdown;
	public float staffSlamCooldown = 8.0f;
	public float hammerSlamCooldown = 10.0f;
	public float hammerStuckDuration = 5.0f;
	public float hammerStuckTimePerHit = 0.25f;
	public float hammerSlamDamage = 10.0f;
	public float hammerMinDistance = 3.0f;
	public float spawnReinforcementsCooldown = 15.0f;
	public float enragedWalkSpeed = 5;
	public float enragedRunSpeed = 8;
	public float enragedAttackSpeed = 2;
	public float enragedBaseFlashCooldown = 5;
	public float breakGrappleChance = 0.5f;
	public float staggerLungeSpeed = 10.0f;
	public float staggerLungeTime = 0.4f;
	
	public String staffSlamAnimName = String.Empty;
	public String staffSlamEffectName = String.Empty;
	public String hammerSlamEffectName = String.Empty;
	public String hammerShockwaveEffectName = String.Empty;
	public String hammerStuckAnimName = String.Empty;
	public String hammerPullAnimName = String.Empty;
	public String hammerStuckDamagedAnimName = String.Empty;
	public String spawnAnimName = String.Empty;
    public String roarSoundName = String.Empty;
	public String roarSpitEffectName = String.Empty;
	public String grappleBreakAttackName = String.Empty;
	public String uppercutAttackName = String.Empty;
	public String groundBurstSoundName = String.Empty;
	public String hammerSlamChargeEffectName = String.Empty;
	public String hammerSlamChargeSoundName = String.Empty;
	public String staggerAnimName = String.Empty;
	public String staggerSoundName = String.Empty;
    public String hammerSlamVoiceName = String.Empty;
	public string[] hammerSlamSoundNames;
	public string[] staffSlamSoundNames;
	public float spawnAnimSpeed = 1;
	public Transform staffSlamEffectTarget;
	public Transform hammerSlamEffectTarget;
	public Transform roarSpitRoot;
	public Color enragedColor = Color.red;
	public int maxReinforcementSpawns = 2;
	public AttackZone[] slamAttackZones;
	
	public SpawnChance[] reinforcementSpawns;
	private List<GameObject> spawnPool = new List<GameObject>();
	private List<Vitals> spawned = new List<Vitals>();
	private List<float> spawnedOffscreenTimes = new List<float>();
	
	private SoldierState soldierState;
	private float restTime;
	private float travelUpdateTime;
	private float travelOffsetDist;
	private float circleTime;
	private float jumpDodgeTime;
	private float hammerSlamTime;
	private float staffSlamTime;
	private float hammerStuckTime;
	private float spawnReinforcementsTime;
	private float counterTime;
	private float canGrappleTime;
	private float enragedFlashTime;
	private string promptId= String.Empty;
	private bool pounceAttackSlammed;
	private bool breakingGrapple;
	private bool hammerSlamHit;
	private EnemyBrain.AttackActionData staffSlamAttackAction;
	private EnemyBrain.AttackActionData hammerSlamAttackAction;
	private EnemyBrain.AttackActionData uppercutAttackAction;
	private Transform tempEffectTarget;
	private EnemyBrain.AttackActionData lastAttackAction;

    public int ReinforcementCount {
        get {
            if (LevelController.Instance == null || LevelController.Instance.PlayerCount <= 1) {
                return maxReinforcementSpawns;
            }
			
			if (LevelController.Instance.players[0].Vitals.Lives > 0 && LevelController.Instance.players[1].Vitals.Lives > 0) {
				return maxReinforcementSpawns + 1;
			}
			
            return maxReinforcementSpawns;
        }
    }
    
    public override bool CanGrapple() {
        return true;
    }

    public override bool CanGroundGrapple() {
        return true;
    }

    public override bool CanWeaponStun() {
        if (soldierState == SoldierState.Spawning || 
			soldierState == SoldierState.HammerSlamming || 
			soldierState == SoldierState.HammerStuck || 
			soldierState == SoldierState.HammerFree || 
			soldierState == SoldierState.Countering) return false;
		
		if (currentAttackData != null && currentAttackData.name == "attack3" && enemyAnimation.IsPlaying(currentAttackData.animName)) {
			return false;
		}
		
        return base.CanWeaponStun();
    }
	
	public override bool CanWeaponPush () {
		if (soldierState == SoldierState.HammerSlamming || soldierState == SoldierState.HammerFree || 
			soldierState == SoldierState.HammerStuck || enemyAnimation.IsPlaying(hammerPullAnimName)) return false;
		
		return base.CanWeaponPush();
	}

    public override bool PreGrapple(HeroBrain grappler) {
        AttackActionData breakGrappleAttackData = FindAttackActionData(grappleBreakAttackName);

        if (soldierState != SoldierState.HammerSlamming && soldierState != SoldierState.HammerStuck && 
            soldierState != SoldierState.HammerFree && soldierState != SoldierState.Spawning && soldierState != SoldierState.Countering &&
			!enemyAnimation.IsPlaying(hammerStuckAnimName) && !enemyAnimation.IsPlaying(hammerPullAnimName) &&
			!enemyAnimation.IsPlaying(hammerStuckDamagedAnimName)) {
            if (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)) {
                if (breakGrappleAttackData != null) {
                    InterruptAll();
                    FaceTarget();
                    currentActions.Add(new SingleAttackAction(this, breakGrappleAttackData, false));
                    soldierState = SoldierState.Attack;
                }
            }
        }

        return false;
    }

    protected override void Start() {
        restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
        travelOffsetDist = UnityEngine.Random.Range(0.5f, 1.0f);
        attackReactionTime = 100.0f;
		staffSlamAttackAction = FindAttackActionData("staffslam");
		hammerSlamAttackAction = FindAttackActionData("hammerslam");
		uppercutAttackAction = FindAttackActionData(uppercutAttackName);
        hammerSlamTime = UnityEngine.Random.Range(0.0f, hammerSlamCooldown);
		staffSlamTime = UnityEngine.Random.Range(0.0f, staffSlamCooldown);
        spawnReinforcementsTime = UnityEngine.Random.Range(0.0f, spawnReinforcementsCooldown);
		vitals.Lives = 2;
		
		if (LevelController.Instance.PlayerCount >= 2) {
			vitals.maxHealth = vitals.maxHealth * 1.75f;
			vitals.Health = vitals.maxHealth;
		}

        canDoubleBounce = false;
        canImpale = false;
		
		for (int i = 0; i < slamAttackZones.Length; i++) {
			slamAttackZones[i].OnAttackSuccess -= OnSlamAttackSuccess;
			slamAttackZones[i].OnAttackSuccess += OnSlamAttackSuccess;
			slamAttackZones[i].AttackDamageCallback = OnSlamAttackDamageCallback;
		}
		
		GameObject tempEffectTargetGameObj = new GameObject("TempEffectTarget");
		tempEffectTargetGameObj.hideFlags = HideFlags.HideInHierarchy;
		tempEffectTarget = tempEffectTargetGameObj.transform;
		tempEffectTarget.parent = transform;

        base.Start();
    }

    protected override void OnDestroy() {
        if (tempEffectTarget != null) {
            Destroy(tempEffectTarget.gameObject);
        }
        
        base.OnDestroy();
    }

    protected override void Update() {
        Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-1f);

        for (int i = 0; i < spawned.Count; ) {
            if (spawned[i] != null) {
                if (spawned[i].transform.position.x < bounds.x || spawned[i].transform.position.x > bounds.y) {
                    spawnedOffscreenTimes[i] += TimeUtils.GetDeltaTime(TimeScaleType.World);
                } else {
                    spawnedOffscreenTimes[i] = 0;
                }
            }

            if (spawned[i] == null || spawned[i].Health <= 0 || spawnedOffscreenTimes[i] > 5.0f) {
                if (spawned[i] != null && (spawned[i].transform.position.x < bounds.x || spawned[i].transform.position.x > bounds.y)) {
                    if (spawnedOffscreenTimes[i] > 5.0f) {
                        Debug.Log("Enemy \"" + spawned[i].name + "\" offscreen for too long; despawning");
                        Destroy(spawned[i].gameObject);
                    }
                }
                spawned.RemoveAt(i);
                spawnedOffscreenTimes.RemoveAt(i);
            } else {
                i++;
            }
        }

        if (spawned.Count >= ReinforcementCount) {
            spawnReinforcementsTime = 0;
        }

        canGrappleTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

        if (soldierState == SoldierState.Attack && currentAttackData != null && target != null) {
            int targetDirection = target.position.x > transform.position.x ? 1 : -1;
            if (targetDirection == Direction) {
                turnReactionTime = 0.35f;
            }
        }
        
        if (currentAttackData != null && currentAttackData != lastAttackAction) {
            lastAttackAction = currentAttackData;
        }
        
        base.Update();

        hammerSlamTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
		staffSlamTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
        spawnReinforcementsTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
		enragedFlashTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
		
		if (vitals.Lives == 1) {
			walkSpeed = enragedWalkSpeed;
			runSpeed = enragedRunSpeed;
			attackSpeedBonus = enragedAttackSpeed;
			float flashDelay = Mathf.Lerp(0, enragedBaseFlashCooldown, vitals.Health / vitals.maxHealth);
			
			if (currentStatus != ActionStatus.Dead && currentStatus != ActionStatus.Dying) {
				if (enragedFlashTime >= flashDelay && colorController.EffectType == SpineColorEffectType.Tint) {
					colorController.Flash(enragedColor, 0.25f);
					enragedFlashTime = 0f;
				}
			}
		}

        if (vitals != null && !vitals.IsDead && breakingGrapple && currentStatus == ActionStatus.Grappling && !String.IsNullOrEmpty(grappleBreakAttackName)) {
            grappleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
            if (grappleTime >= grappleBreakDelay) {
                AttackActionData breakGrappleAttackData = FindAttackActionData(grappleBreakAttackName);
                if (breakGrappleAttackData != null) {
                    NotifyEndGrappling();
                    HeroBrain hb = GetGrapplingPlayer();
                    if (hb != null) {
                        hb.NotifyGrappleBroken(0.75f);
                        hb.characterInput.ResetMovement();
                        Spine.Animation breakGrappleAnim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(breakGrappleAttackData.animName);
                        if (breakGrappleAnim == null) {
                            hb.characterInput.Stun(0.4f);                            
                        } else {
                            hb.characterInput.Stun(breakGrappleAnim.Duration * enemyAnimation.AnimSpeedFactor);                            
                        }
                    }
                    FaceTarget();
                    currentActions.Add(new SingleAttackAction(this, breakGrappleAttackData, true));
                    soldierState = SoldierState.Attack;
                    attackReactionTime = 0.0f;
                }
            }
        }

        if (vitals.IsDead && vitals.Lives <= 0 && spawned.Count > 0) {
            GameObject fakeObject = new GameObject("StaticDamageSource");
            fakeObject.hideFlags = HideFlags.HideInHierarchy;
            fakeObject.tag = "Player";
            fakeObject.transform.parent = transform;

            DamageData dd = new DamageData();
            dd.baseDamage = 10000;
            dd.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
            dd.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
            dd.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
            dd.knockup = 1.8f;

            for (int i = 0; i < spawned.Count; i++) {
                EnemyBrain spawnedEnemy = spawned[i].GetComponent<EnemyBrain>();
                if (spawnedEnemy != null && !spawnedEnemy.Vitals.IsDead) {
                    if (spawnedEnemy.transform.position.x < transform.position.x) {
                        dd.force = -Vector3.right * 3;
                    } else {
                        dd.force = Vector3.right * 3;
                    }
                    spawnedEnemy.OnDamaged(fakeObject, dd);
                }
            }

            spawned.Clear();
            spawnedOffscreenTimes.Clear();
            
            Destroy(fakeObject, 0.25f);
        }

		if (soldierState == SoldierState.HammerSlamming || soldierState == SoldierState.HammerStuck || soldierState == SoldierState.HammerFree ||
			(soldierState == SoldierState.Attack && currentAttackData != null && currentAttackData.name == "attack3")) {
			moveLockTime = 0.1f;
			turnReactionTime = 0.1f;
		}
		
		if (stateLabel != null && stateLabelParent.activeSelf) {
			stateLabel.text = soldierState.ToString() + " - " + currentStatus.ToString() + " - " + counterAttackDamage.ToString("N0");
		}
    }

    protected override void SelectActions() {
		if (!String.IsNullOrEmpty(hammerPullAnimName) && enemyAnimation.IsPlaying(hammerPullAnimName)) {
			moveLockTime = 0.1f;
			return;
		}
		
        if (canMove && !vitals.IsDead) {
            float xDist = target == null ? 0.0f : Mathf.Abs(target.position.x - transform.position.x);
            float zDist = target == null ? 0.0f : Mathf.Abs(target.position.z - transform.position.z);

            jumpDodgeTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

            switch(soldierState) {
                case SoldierState.Idle:
                    if (target != null) {
                        Destination = target.position;
                        soldierState = SoldierState.Traveling;
                    }

                    if (currentActions.Count == 0) {
                        currentAttackData = null;
                    }
                    break;
                case SoldierState.Traveling:
                    if (currentActions.Count == 0) {
                        currentAttackData = null;
                    }
                    alwaysFaceTarget = false;
                    if (travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(transform, 3.0f)) {
                        StopMoving(0.25f);
                        soldierState = SoldierState.Resting;
                    } else {
                        travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
                        if (travelUpdateTime > 3.0f) {
                            travelUpdateTime = 0;
                            MoveToward();
                        }
                    }
                    break;
                case SoldierState.Resting:
                    if (currentActions.Count == 0) {
                        currentAttackData = null;
                    }
                    alwaysFaceTarget = true;
                    isRunning = false;
                    if (!CameraSystem.Instance.InsideCameraBounds(transform, 1)) {
                        idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
                        if (idleTime > 1.0f) {
                            travelUpdateTime = 100.0f;
                            soldierState = SoldierState.Idle;
                        }
                    } else {
                        restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
                        
                        if (target != null && restTime <= 0) {
                            HeroBrain hb = target.GetComponent<HeroBrain>();
                            
                            if (hb != null && (hb.IsKnockedDown || hb.Vitals.IsDead)) {
                                restTime = 0.25f;
                                break;
                            }
                        
                            if (xDist <= MaxAttackDistanceX * 1.5f && zDist <= maxAttackDistanceZ && 
                                staffSlamTime >= staffSlamCooldown && AIBlackboard.Instance.Players.Count > 1 &&
                                Mathf.Abs(AIBlackboard.Instance.Players[0].transform.position.x - transform.position.x) <= MaxAttackDistanceX * 1.5f && 
                                Mathf.Abs(AIBlackboard.Instance.Players[1].transform.position.x - transform.position.x) <= MaxAttackDistanceX * 1.5f && 
                                Mathf.Abs(AIBlackboard.Instance.Players[0].transform.position.z - transform.position.z) <= maxAttackDistanceZ && 
                                Mathf.Abs(AIBlackboard.Instance.Players[1].transform.position.z - transform.position.z) <= maxAttackDistanceZ) {
                                
                                if (!AIBlackboard.Instance.Players[0].GetComponent<HeroBrain>().IsRage) {
                                    target = AIBlackboard.Instance.Players[0].transform;
                                } else if (!AIBlackboard.Instance.Players[1].GetComponent<HeroBrain>().IsRage) {
                                    target = AIBlackboard.Instance.Players[1].transform;
                                }
                                
                                staffSlamTime = 0f;
                            
                                StopMoving(0.25f);
                                FaceTarget();
                                currentActions.Add(new SingleAttackAction(this, staffSlamAttackAction, false));
                                soldierState = SoldierState.Countering;
                            } else if (hammerSlamTime >= hammerSlamCooldown) {
                                bool canSlam = false;
                                float slamDir = (Direction == 1 ? 1.0f : -1.0f);
                                Vector3 newPos = Vector3.zero;
                                if (NavUtils.FindStraightPathPosition(transform.position, transform.position + Vector3.right * slamDir * (hammerMinDistance + 0.5f), int.MaxValue, 0.1f, out newPos)) {				
                                    Debug.Log("Sampled slam path to " + Vector3.Distance(newPos, transform.position));
                                    if (Vector3.Distance(newPos, transform.position) >= hammerMinDistance) {
                                        canSlam = true;
                                    }
                                }
                            
                                hammerSlamTime = 0;
                                
                                if (canSlam) {
                                    if (centerOfMass == null) {
                                        SingletonResource<PromptManager>.Instance.CreateDangerPrompt(transform.position + Vector3.up * 1.5f, target, 2, true);
                                    } else {
                                        SingletonResource<PromptManager>.Instance.CreateDangerPrompt(centerOfMass.transform.position, target, 2, true);
                                    }
                                    
                                    hammerSlamHit = false;
                                    pounceAttackSlammed = false;
                                    FaceTarget();
                                    currentActions.Add(new SingleAttackAction(this, hammerSlamAttackAction, true));
                                    soldierState = SoldierState.HammerSlamming;
                                    if (!String.IsNullOrEmpty(hammerSlamVoiceName)) {
                                        MasterAudio.PlaySound3DAndForget(hammerSlamVoiceName, transform);
                                    }
                                } else {
                                    Debug.Log("Not enough room to slam!");
                                    restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
                                    soldierState = SoldierState.Resting;
                                }
                            } else if (spawnReinforcementsTime >= spawnReinforcementsCooldown && spawned.Count < ReinforcementCount && !String.IsNullOrEmpty(spawnAnimName)) {
                                spawnReinforcementsTime = 0;
                                enemyAnimation.PlayOnce(spawnAnimName, 0, spawnAnimSpeed, 0.0f, 0.0f);
                                
                                if (!String.IsNullOrEmpty(promptId)) {
                                    SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                                    promptId = String.Empty;
                                }

                                soldierState = SoldierState.Spawning;
                            } else {
                                pounceAttackSlammed = false;
                                currentActions.Add(new ForceComboAction(this, true, true));
                                soldierState = SoldierState.Attack;
                            }
                        }
                    }
                    break;
                case SoldierState.Attack:
                    moveLockTime = 0;
                    isRunning = true;
                    if (currentActions.Count == 0) {
                        if (pounceAttackSlammed) {
                            turnReactionTime = 0.1f;
                            enemyAnimation.PlayOnce(hammerPullAnimName, 0, 1.0f, 0.0f, 0.0f);
                            soldierState = SoldierState.HammerFree;
                        } else if (lastAttackAction != uppercutAttackAction && xDist <= uppercutAttackAction.maxAttackDistanceX && zDist <= maxAttackDistanceZ) {
							StopMoving(0.25f);
							FaceTarget();
                            pounceAttackSlammed = false;
							currentActions.Add(new SingleAttackAction(this, uppercutAttackAction, false));
							soldierState = SoldierState.Attack;
							lastAttackAction = uppercutAttackAction;
						} else {
                            soldierState = SoldierState.Resting;
                            restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
                        }
                    }
                    break;
                case SoldierState.HammerSlamming:
                    alwaysFaceTarget = false;
                    canGrappleTime = 0.25f;
                    if (!enemyAnimation.IsPlaying(hammerSlamAttackAction.animName)) {
						if (lastAttackAction == hammerSlamAttackAction) {
							hammerStuckTime = 0;
							enemyAnimation.PlayOnce(hammerStuckAnimName, 0, 1.0f, 0.0f, 0.0f);
							soldierState = SoldierState.HammerStuck;
						} else {
						    soldierState = SoldierState.Resting;
						    restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
						}
                    }
                    break;
                case SoldierState.HammerStuck:
                    alwaysFaceTarget = false;
                    canGrappleTime = 0.25f;
					moveLockTime = 0.1f;
					hammerStuckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
                    if (!enemyAnimation.IsPlaying(hammerStuckAnimName) && !enemyAnimation.IsPlaying(hammerStuckDamagedAnimName)) {
                        if (hammerStuckTime >= (GlobalVariables.Difficulty == GameOption.Low ? hammerStuckDuration * 2.0f : hammerStuckDuration)) {
							enemyAnimation.PlayOnce(hammerPullAnimName, 0, 1.0f, 0.0f, 0.0f);
							soldierState = SoldierState.HammerFree;
							hammerSlamTime = 0.0f;
							spawnReinforcementsTime = Mathf.Min(spawnReinforcementsTime, spawnReinforcementsCooldown - 3);
                        } else {
							enemyAnimation.PlayOnce(hammerStuckAnimName, 0, 1.0f, 0.0f, 0.0f);
						}
                    }
                    break;
                case SoldierState.HammerFree:
                    alwaysFaceTarget = false;
                    pounceAttackSlammed = false;
                    canGrappleTime = 0.25f;
					moveLockTime = 0.1f;
                    if (!enemyAnimation.IsPlaying(hammerPullAnimName)) {
                        if (staffSlamTime >= staffSlamCooldown && xDist <= MaxAttackDistanceX * 2.0f && zDist <= maxAttackDistanceZ) {
                            FaceTarget();
                            currentActions.Add(new SingleAttackAction(this, staffSlamAttackAction, true));
                            currentAttackData = staffSlamAttackAction;
                            soldierState = SoldierState.Attack;
                            staffSlamTime = 0.0f;
                        } else {
                            soldierState = SoldierState.Resting;
                            restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
                        }
                    }
                    break;
                case SoldierState.Spawning:
                    alwaysFaceTarget = true;
                    isRunning = true;
					moveLockTime = 0.1f;
                    if (!enemyAnimation.IsPlaying(spawnAnimName)) {
                        StartCoroutine(DelayedSpawnReinforcements(0.01f, ReinforcementCount - spawned.Count));
                        soldierState = SoldierState.Resting;
                        restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
                    }
                    break;
                case SoldierState.Countering:
                    alwaysFaceTarget = false;
                    if (currentActions.Count == 0) {
                        soldierState = SoldierState.Resting;
                        restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
                    }
                    break;
            }
        }
    }

    public override int GetPreloadReinforcementCount() {
        return maxReinforcementSpawns * 5;
    }

    public override void PreloadReinforcement(int index, Vector3 spawnPos) {
        GameObject pooledSpawn = SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity);
        pooledSpawn.SetActive(false);
        spawnPool.Add(pooledSpawn);
    }
    
    public override void NotifyDodgeTarget() {
    }
    
    public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg) {
        if (arg == "hammerslam") {
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.up * 0.35f, 12, 0.75f).SetVibrationMask(VibrationMask.ON);
			ShakeEffect.Shake(HUDController.Instance.shakeTarget, Vector3.up * 3.5f, 12, 0.75f).SetVibrationMask(VibrationMask.ON);
			
			if (!String.IsNullOrEmpty(hammerSlamEffectName)) {
				NamedActionData.CreateAllActionEffects(gameObject, hammerSlamEffectName, ActionEffectData.TriggerTime.Start, 
							hammerSlamEffectTarget, false, default(Vector3), default(Vector3), true);				
				StartCoroutine(SpawnSlamExplosions(animatedObject.right, 2.5f, 0.15f));
			}
			
			for (int i = 0; i < hammerSlamSoundNames.Length; i++) {
				MasterAudio.PlaySound3DAndForget(hammerSlamSoundNames[i], transform);
			}
			
			turnReactionTime = 1.0f;
		} else if (arg == "staffslam") {
			Vector3 shakeVector = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 180)) * Vector3.right * 0.5f;
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, shakeVector, 0.25f);
			ShakeEffect.Bounce(HUDController.Instance.shakeTarget, shakeVector * 10.0f, 0.25f);
			
			for (int i = 0; i < staffSlamSoundNames.Length; i++) {
				MasterAudio.PlaySound3DAndForget(staffSlamSoundNames[i], transform);
			}
			
			if (!String.IsNullOrEmpty(staffSlamEffectName)) {
				NamedActionData.CreateAllActionEffects(gameObject, staffSlamEffectName, ActionEffectData.TriggerTime.Start, 
							staffSlamEffectTarget, false, default(Vector3), default(Vector3), true);
			}
        } else if (arg == "roar") {
            ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * 0.3f, 12, 0.6f).SetVibrationMask(VibrationMask.ON);
			
			if (!String.IsNullOrEmpty(roarSpitEffectName)) {
				NamedActionData.CreateAllActionEffects(gameObject, roarSpitEffectName, ActionEffectData.TriggerTime.Start, 
							roarSpitRoot, false, default(Vector3), default(Vector3), true);
			}
        } else if (arg == "roar_sound") {
            if (!String.IsNullOrEmpty(roarSoundName)) {
                MasterAudio.PlaySound3DAndForget(roarSoundName, transform);
            }
		} else if (arg == "attack" && currentAttackData != null && currentAttackData.name == "attack3") {
			Vector3 shakeVector = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 180)) * Vector3.right * 0.5f;
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, shakeVector, 0.25f);
			pounceAttackSlammed = true;
			
			if (!String.IsNullOrEmpty(hammerSlamEffectName)) {
				NamedActionData.CreateAllActionEffects(gameObject, hammerSlamEffectName, ActionEffectData.TriggerTime.Start, 
							hammerSlamEffectTarget, false, default(Vector3), default(Vector3), true);
			}
			
			for (int i = 0; i < staffSlamSoundNames.Length; i++) {
				MasterAudio.PlaySound3DAndForget(staffSlamSoundNames[i], transform);
			}
		} else if (arg == "chargeup" && soldierState == SoldierState.HammerSlamming) {
			if (!String.IsNullOrEmpty(hammerSlamChargeEffectName)) {
				NamedActionData.CreateAllActionEffects(gameObject, hammerSlamChargeEffectName, ActionEffectData.TriggerTime.Start, 
							animatedObject, false, default(Vector3), default(Vector3), true);
			}
			
			if (!String.IsNullOrEmpty(hammerSlamChargeSoundName)) {
				MasterAudio.PlaySound3DAndForget(hammerSlamChargeSoundName, transform);
			}
        }

        base.OnAnimationEvent(name, arg, intArg, floatArg);
    }

    public override void OnDamaged(GameObject source, DamageData damageData) {
        if (source != gameObject && source.CompareTag("Player")) {
            if (currentStatus == ActionStatus.Floored || currentStatus == ActionStatus.Kneeling) {
                if (damageData.CanHitFloored || damageData.CanKnockdownFloored) {
                    if (vitals.Health - damageData.baseDamage > 0) {
                        vitals.Health -= damageData.baseDamage;
                        counterAttackDamage += damageData.baseDamage;
#if !OT_LONG_RANGE
                        colorController.Flash(damageFlashColor, 0.1f);
#endif
                        SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
                        lungeVelocity = damageData.force.x * 4;
                        lungeTime = 0.1f;
						ShakeEffect.Shake(animatedObject.gameObject,  Vector3.up * 0.35f, 15, 0.25f);

                        return;
                    }
                }
            }
        }

        if (source != gameObject && source.CompareTag("Player")) {
            if ((currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2) && vitals.Health - damageData.baseDamage > 0) {
                vitals.Health -= damageData.baseDamage;
                counterAttackDamage += damageData.baseDamage;
#if !OT_LONG_RANGE
                colorController.Flash(damageFlashColor, 0.1f);
#endif
                SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
                pauseTime = Mathf.Max(damageData.hitStopDuration, 0.066666f);
                soldierState = SoldierState.Resting;
                return;
            }
        }

        if (source != gameObject && source.CompareTag("Player") && vitals.Health - damageData.baseDamage > 0 &&
                currentStatus == ActionStatus.Navigating && damageData.IgnoreInvincible == false &&
				((hammerSlamAttackAction != null && currentAttackData == hammerSlamAttackAction) ||
				(staffSlamAttackAction != null && currentAttackData == staffSlamAttackAction) ||
				(currentAttackData != null && currentAttackData.name == "attack3" && currentAttackData.chargeTime >= 0) ||
				(currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName) && !damageData.Knockdown) ||
				soldierState == SoldierState.HammerSlamming || soldierState == SoldierState.HammerStuck ||
				soldierState == SoldierState.HammerFree || soldierState == SoldierState.Spawning ||
				soldierState == SoldierState.Countering)) {
            for (int i = 0; i < currentActions.Count; i++) {
                currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);
            }

            vitals.Health -= damageData.baseDamage;
            counterAttackDamage += damageData.baseDamage;
#if !OT_LONG_RANGE
            colorController.Flash(damageFlashColor, 0.1f);
#endif
            SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
			
			if (soldierState == SoldierState.HammerStuck) {
				hammerStuckTime += hammerStuckTimePerHit;
			} else if (currentAttackData == null || (currentAttackData.name != "attack3" && currentAttackData != hammerSlamAttackAction && !enemyAnimation.IsPlaying(hammerPullAnimName))) {
				ShakeEffect.Shake(animatedObject.gameObject, (damageData.force.x > 0.0f ? Vector3.right : -Vector3.right) * 0.35f, 15, 0.25f);
			}

            if (canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold &&
                    soldierState != SoldierState.HammerStuck && soldierState != SoldierState.HammerFree && soldierState != SoldierState.Spawning) {
                NotifyCounterAttack();
                counterAttackDamage = 0;
            }

            return;
        }

        if (source != gameObject && source.CompareTag("Player") && currentStatus == ActionStatus.Navigating &&
                vitals.Health - damageData.baseDamage > 0 && !damageData.IgnoreInvincible && (damageData.Knockdown || enemyAnimation.IsPlaying(staggerAnimName))) {
            vitals.Health -= damageData.baseDamage;
#if !OT_LONG_RANGE
            colorController.Flash(damageFlashColor, 0.1f);
#endif

            if (!enemyAnimation.IsPlaying(staggerAnimName)) {
                InterruptAll();
                StopMoving(0.25f);

                if (source.transform.position.x >= transform.position.x) {
                    ForceDirection(1);
                } else {
                    ForceDirection(-1);
                }

                if (!String.IsNullOrEmpty(promptId) && soldierState == SoldierState.Spawning) {
                    SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                }

                if (!String.IsNullOrEmpty(staggerSoundName)) {
                    MasterAudio.PlaySound3DAndForget(staggerSoundName, transform);
                }

                Spine.Animation staggerAnim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(staggerAnimName);
                enemyAnimation.PlayOnce(staggerAnimName, 0, 1.0f, 0.0f, 0.0f);

                float xMult = Mathf.Abs(damageData.force.x) > 0.1f ? Mathf.Sign(damageData.force.x) : (source.transform.position.x > transform.position.x ? -1.0f : 1.0f);
                lungeVelocity = xMult * staggerLungeSpeed;
                lungeTime = staggerLungeTime;

                float staggerTime = staggerAnim.Duration / enemyAnimation.AnimSpeedFactor;
                soldierState = SoldierState.Resting;
                restTime = staggerTime + 0.5f;
				moveLockTime = restTime;
                pounceAttackSlammed = false;
                StopCoroutine("DelayedAttackReaction");
                StartCoroutine("DelayedAttackReaction", staggerTime);
            }
            return;
        }

        if ((source != gameObject && source.CompareTag("Player") && vitals.Health - damageData.baseDamage <= 0) || damageData.Knockdown) {
            damageData.knockup = Mathf.Max(damageData.knockup, 1.8f);

            if (Mathf.Abs(damageData.force.x) > 0) {
                if (Mathf.Abs(damageData.force.x) < 2.5f) {
                    damageData.force.x = Mathf.Sign(damageData.force.x) * 2.5f;
                }
            } else {
                Vector3 hitDir = source.transform.position.x > transform.position.x ? -Vector3.right : Vector3.right;
                damageData.force = hitDir * 2.5f;
            }
        }

        bool wasAlive = !vitals.IsDead;
        bool wasNavigating = currentStatus == ActionStatus.Navigating;
        base.OnDamaged(source, damageData);

        if (source != gameObject && !source.CompareTag("Enemy")) {
            if (vitals.IsDead || damageData.Knockdown) {
                pounceAttackSlammed = false;
                enemyAnimation.grappling = false;
                soldierState = SoldierState.Resting;
                if (!String.IsNullOrEmpty(promptId) && soldierState == SoldierState.Spawning) {
                    SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                }

                if (wasNavigating && (currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2)) {
                    if (!String.IsNullOrEmpty(staggerSoundName)) {
                        MasterAudio.PlaySound3DAndForget(staggerSoundName, transform);
                    }
                }

                if (wasAlive && vitals.IsDead && vitals.Lives <= 0) {
                    Vector3 dismemberForce = (damageData.force + Vector3.up * damageData.knockup) * 4;
                    if (dismemberForce.y < 3.0f) {
                        dismemberForce.y = 3.0f;
                    }

					DismemberSlot deathSlot = SelectDismemberSlot(int.MaxValue, "weapon");
                    Dismember(deathSlot, dismemberForce, true);
                }
            } else if (!vitals.IsDead && currentStatus == ActionStatus.Grappling && !breakingGrapple) {
                breakingGrapple = UnityEngine.Random.value < breakGrappleChance;
            }
        }
    }
    
    public override bool NotifyStagger(GameObject source, Vector3 dir) {
        restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + 0.5f;
        soldierState = SoldierState.Resting;
        return base.NotifyStagger(source, dir);
    }
    
    public override void NotifyGrappling(bool onGround = false) {
        base.NotifyGrappling(onGround);
        soldierState = SoldierState.Resting;
        if (!String.IsNullOrEmpty(promptId) && soldierState == SoldierState.Spawning) {
            SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
        }

        breakingGrapple = false;

        if (!onGround) {
            breakingGrapple = UnityEngine.Random.value < breakGrappleChance;
            Debug.Log("Breaking grapple: " + breakingGrapple);
        }
    }
	
	protected override void NotifyKnockdownRecover() {		
		InterruptAll();
		if (target != null) {
			staffSlamTime = 0;
			pounceAttackSlammed = false;
			FaceTarget();
			currentActions.Add(new SingleAttackAction(this, staffSlamAttackAction, false));
			soldierState = SoldierState.Countering;
		}
	}

    protected override void NotifyCounterAttack() {
		if (currentAttackData != null) {
			if (currentAttackData.name == "attack3" || 
					currentAttackData == staffSlamAttackAction || 
					currentAttackData == uppercutAttackAction) return;
		}
		
        if (!vitals.IsDead && soldierState != SoldierState.Countering && 
                soldierState != SoldierState.HammerSlamming && soldierState != SoldierState.HammerStuck && 
				currentAttackData != staffSlamAttackAction && Time.time - lastStaggerTime > 1.0f) {
            staffSlamTime = 0;
            
            InterruptAll();
            StopMoving(0.25f);
            FaceTarget();
            pounceAttackSlammed = false;
			currentActions.Add(new SingleAttackAction(this, staffSlamAttackAction, false));
            soldierState = SoldierState.Countering;
        }
    }

    public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source) {
        base.OnAttackSuccess(attackZone, damageZone, source);

        if (source != gameObject && source.CompareTag("Player")) {
            if (currentAttackData == hammerSlamAttackAction && enemyAnimation.IsPlaying(currentAttackData.animName)) {
                hammerSlamHit = true;
            }
        }
    }

    private void OnSlamAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source) {
        if (source != gameObject && source.CompareTag("Player")) {
            hammerSlamHit = true;
        }
    }
	
	private void OnSlamAttackDamageCallback(AttackZone attackZone, GameObject target, DamageData damageData) {
        damageData.baseDamage = hammerSlamAttackAction.damage;
        damageData.force *= hammerSlamAttackAction.knockback;
        damageData.stunTime = hammerSlamAttackAction.stun;
        damageData.knockup = hammerSlamAttackAction.knockup;
        damageData.shake = hammerSlamAttackAction.shake;
        damageData.useKnockupDelay = true;
        damageData.hitStopDuration = hammerSlamAttackAction.hitStopDuration;
        damageData.knockdownSpeed = 1.0f;
		damageData.forceGore = false;
        damageData.weapon = GetWeaponType();
        damageData.enemyType = enemyType;
        damageData.SetDamageEffectFlags(hammerSlamAttackAction.damageEffectFlags);
	}

    protected void MoveToward() {
        if (target != null) {
            Vector3 targetPos = target.position;
			Vector3 foundPos = Vector3.zero;
			targetPos.z += UnityEngine.Random.Range(-3.0f, 3.0f);

			if (NavUtils.GetNearestPosition(targetPos, 3, int.MaxValue, out foundPos)) {
				Destination = foundPos;
			}

            soldierState = SoldierState.Traveling;
        }
    }

    private IEnumerator DelayedSpawnReinforcements(float delay, int spawnCount) {
        yield return new WaitForSeconds(delay);

        Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-3);
        List<Vector3> spawnPoints = new List<Vector3>();

        UnityEngine.AI.NavMeshPath testPath = new UnityEngine.AI.NavMeshPath();
        Vector3 playerNavPos = Vector3.zero;

        if (!NavUtils.Cast(transform.position + Vector3.up, transform.position - Vector3.up * 5, int.MaxValue, 1, out playerNavPos)) {
            playerNavPos = transform.position;
        }

        for (float i = transform.position.z - 5; i < transform.position.z + 0.5f; i += 0.25f) {
            Vector3 spawnPos = Vector3.zero;
            if (NavUtils.Cast(new Vector3(bounds.x, transform.position.y + 5, i), new Vector3(bounds.x, transform.position.y - 5, i), int.MaxValue, 1, out spawnPos)) {
                testPath.ClearCorners();
                if (UnityEngine.AI.NavMesh.CalculatePath(spawnPos, playerNavPos, int.MaxValue, testPath) && testPath.status == UnityEngine.AI.NavMeshPathStatus.PathComplete) {
                    spawnPoints.Add(spawnPos);
                }
            }

            if (NavUtils.Cast(new Vector3(bounds.y, transform.position.y + 5, i), new Vector3(bounds.y, transform.position.y - 5, i), int.MaxValue, 1, out spawnPos)) {
                testPath.ClearCorners();
                if (UnityEngine.AI.NavMesh.CalculatePath(spawnPos, playerNavPos, int.MaxValue, testPath) && testPath.status == UnityEngine.AI.NavMeshPathStatus.PathComplete) {
                    spawnPoints.Add(spawnPos);
                }
            }
        }

        if (spawnPoints.Count > 0) {
            for (int i = 0; i < spawnCount; i++) {
                Vector3 spawnPos = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];

                GameObject spawnObject = null;
                if (spawnPool.Count > 0) {
                    spawnObject = spawnPool[spawnPool.Count - 1];
                    spawnPool.RemoveAt(spawnPool.Count - 1);

                    spawnObject.transform.position = spawnPos;
                    spawnObject.SetActive(true);
                } else {
                    spawnObject = SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity);
                }

                EnemyBrain enemyBrain = spawnObject.GetComponent<EnemyBrain>();
                enemyBrain.canMove = true;

                Vitals spawnVitals = spawnObject.GetComponent<Vitals>();
                spawned.Add(spawnVitals);
                spawnedOffscreenTimes.Add(0);
            }
        }
    }

    private IEnumerator DelayedStaffSlam() {
        while (enemyAnimation.IsPlaying(hammerPullAnimName)) {
            yield return null;
        }

        if (!vitals.IsDead && currentStatus == ActionStatus.Navigating && currentAttackData == null &&
                soldierState != SoldierState.HammerSlamming && soldierState != SoldierState.HammerStuck &&
				soldierState != SoldierState.Spawning) {
            float xDist = Mathf.Abs(target.position.x - transform.position.x);
            float zDist = Mathf.Abs(target.position.z - transform.position.z);

            if (staffSlamTime >= staffSlamCooldown && !String.IsNullOrEmpty(staffSlamAnimName) && 
					xDist <= MaxAttackDistanceX * 1.5f && zDist <= maxAttackDistanceZ) {
                FaceTarget();
                currentActions.Add(new SingleAttackAction(this, staffSlamAttackAction, true));
                soldierState = SoldierState.Attack;
                staffSlamTime = 0.0f;
            }
        }
    }
    
    private IEnumerator SpawnSlamExplosions(Vector3 dir, float dist, float delay) {
		Vector3 lastPos = hammerSlamEffectTarget.position;
		for (int i = 0; i < 4; i++) {
			Vector3 testPos = hammerSlamEffectTarget.position + dir * dist * i;
			Vector3 foundPos = Vector3.zero;
			
			if (NavUtils.GetNearestPosition(testPos, 0.5f, int.MaxValue, out foundPos)) {
                tempEffectTarget.position = foundPos;
				tempEffectTarget.rotation = animatedObject.rotation;
				NamedActionData.CreateAllActionEffects(gameObject, hammerShockwaveEffectName, ActionEffectData.TriggerTime.Start, 
							tempEffectTarget, false, default(Vector3), default(Vector3), true);
				
				if (i > 0 && i < slamAttackZones.Length) {
					slamAttackZones[i-1].gameObject.SetActive(false);
				}
				
				if (i < slamAttackZones.Length) {
                    slamAttackZones[i].Source = transform;
					slamAttackZones[i].gameObject.SetActive(true);
				}
				
				if (!String.IsNullOrEmpty(groundBurstSoundName)) {
					MasterAudio.PlaySound3DAndForget(groundBurstSoundName, transform);
				}
				
				yield return new WaitForSeconds(delay);
			} else {
				break;
			}
		}
		
		yield return null;
		
		for (int i = 0; i < slamAttackZones.Length; i++) {
			slamAttackZones[i].gameObject.SetActive(false);
		}
	}

    protected IEnumerator DelayedAttackReaction(float delay) {
        yield return new WaitForSeconds(delay);

        if (!vitals.IsDead && target != null && currentStatus == ActionStatus.Navigating && 
				soldierState != SoldierState.Countering && soldierState != SoldierState.Attack && 
				soldierState != SoldierState.HammerFree && soldierState != SoldierState.HammerSlamming && 
                soldierState != SoldierState.HammerStuck && Time.time - lastStaggerTime > 1.0f) {
            float xDist = Mathf.Abs(target.position.x - transform.position.x);
            float zDist = Mathf.Abs(target.position.z - transform.position.z);

            if (UnityEngine.Random.value < 0.5f && attackTime >= AttackCooldown && xDist <= MaxAttackDistanceX * 2.0f && zDist <= maxAttackDistanceZ * 1.5f) {
                AttackActionData hammerSlamData = FindAttackActionData("attack3");
                if (hammerSlamData != null) {
                    pounceAttackSlammed = false;
                    currentActions.Add(new SingleAttackAction(this, hammerSlamData, false));
                    soldierState = SoldierState.Attack;
                }
            } else if (UnityEngine.Random.value < 0.5f && DodgeTarget()) {
                isRunning = true;
                stunTime = pauseTime = moveLockTime = 0;
                float dist = Vector3.Distance(transform.position, Destination);
                restTime = dist / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
                soldierState = SoldierState.Resting;
            }
        }
    }
	
	protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
        
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position + animatedObject.rotation * Vector3.right * hammerMinDistance + Vector3.up, 0.5f);
        Gizmos.DrawLine(transform.position + animatedObject.rotation * Vector3.right * hammerMinDistance + Vector3.up, transform.position + Vector3.up);
    }
}
