/*
 * Drives a spear-wielding enemy through a SoldierState state machine layered on EnemyBrain. Update
 * advances the ability timers, applies or reverts enraged speeds, pins the soldier in Resting
 * while the charge-end animation plays, then defers to base.Update and refreshes a debug label.
 * SelectActions reads the current state and the target hero's condition and queues AttackAction,
 * SpearmanChargeAction or SpearmanGroundStabAction, or picks travel, retreat, dodge and circling
 * destinations. The override hooks for damage, grapple, slide, knockdown recovery, animation
 * events and charge completion feed back into soldierState, restTime and isEnraged. A completed
 * charge can start a coroutine that enrages the soldier for a chained attack.
 */
using UnityEngine;
using System.Collections;

using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class SpearmanBrain : EnemyBrain
{
	/// <summary>
	/// Bounds for every random rest duration picked with Random.Range: at Start, after attacks,
	/// retreats, grapples, slides, ground stabs and charges without an end animation.
	/// </summary>
	public float restMinCountdown, restMaxCountdown;
	/// <summary>
	/// Compared with Random.value using &lt;=, so 0.5 sends roughly half of the post-attack and
	/// post-rest decisions into MoveAway.
	/// </summary>
	public float retreatChance = 0.5f;
	/// <summary>
	/// Largest x gap to the target at which a charge may start; the z gap must also be within
	/// maxAttackDistanceZ.
	/// </summary>
	public float chargeMaxDistance = 8f;
	public float chargeMinDistance = 3f;
	public float chargeSpeed = 5f;
	/// <summary>
	/// Seconds chargeTime must reach before another charge; SelectActions holds chargeTime at 0
	/// while Charging, so the wait counts from the charge's end.
	/// </summary>
	public float chargeCooldown = 10f;
	/// <summary>
	/// Seconds groundStabTime must reach; it is held at 0 for as long as the state is
	/// GroundStabbing.
	/// </summary>
	public float groundStabCooldown = 10f;
	/// <summary>
	/// Passed unchanged to SpearmanGroundStabAction.
	/// </summary>
	public float groundStabStandOffset = 1.5f;
	/// <summary>
	/// The three enraged values replace walkSpeed, runSpeed and attackSpeedBonus on every Update
	/// while isEnraged is set.
	/// </summary>
	public float enragedWalkSpeed = 5f;
	public float enragedRunSpeed = 8f;
	public float enragedAttackSpeed = 2f;
	/// <summary>
	/// Minimum seconds between enraged tint flashes.
	/// </summary>
	public float enragedFlashCooldown = 5f;
	/// <summary>
	/// Above 1, OnChargeComplete may chain an enraged attack (50% chance); NotifyCounterAttack also
	/// checks it.
	/// </summary>
	public int level = 1;
	public string chargeStartAnimName = string.Empty;
	/// <summary>
	/// When empty, the charge-end handling in Update, OnChargeComplete and DelayedAttackAfterCharge
	/// is skipped.
	/// </summary>
	public string chargeEndAnimName = string.Empty;
	public string chargeRunAnimName = string.Empty;
	public string chargeSoundName = string.Empty;
	/// <summary>
	/// Looked up in Start; if no data matches, groundStabActionData stays null and the ground stab
	/// branch never fires.
	/// </summary>
	public string groundStabAttackName = string.Empty;
	public Color enragedColor = Color.red;

	/// <summary>
	/// Handed straight to the target's DamageZone on the ground stab "attack" event; nothing in
	/// this class fills it in.
	/// </summary>
	private DamageData groundStabDamageData = new DamageData();
	
	private SoldierState soldierState;
	/// <summary>
	/// Rest countdown in Resting; dodge and circle branches set it to an estimated walking time so
	/// the soldier rests while moving.
	/// </summary>
	private float restTime;
	/// <summary>
	/// Grows while Traveling: past 0.5 inside camera bounds the soldier rests, past 3 it re-paths
	/// through MoveToward.
	/// </summary>
	private float travelUpdateTime;
	private float travelOffsetDist;
	/// <summary>
	/// Time.time of the last successful MoveAway; further retreats are refused for 3 seconds.
	/// </summary>
	private float lastRetreatTime;
	private float circleTime;
	private float chargeStoppedTime;
	/// <summary>
	/// Grows every Update; Start seeds it in [0, chargeCooldown) so the first charge comes after a
	/// varying delay.
	/// </summary>
	private float chargeTime;
	/// <summary>
	/// Inspector speeds captured in Start and restored whenever the soldier is not enraged.
	/// </summary>
	private float origWalkSpeed;
	private float origRunSpeed;
	private float enragedFlashTime;
	/// <summary>
	/// Gates the dodge-or-circle attempt in Resting to once per second.
	/// </summary>
	private float dodgeTime;
	/// <summary>
	/// Gates the scan for other on-screen enemies to once per second.
	/// </summary>
	private float forceAttackCheckTime;
	private float groundStabTime;
	/// <summary>
	/// Found by the literal name "charge"; compared by reference with currentAttackData to
	/// recognise the charge in event and hit callbacks.
	/// </summary>
	private AttackActionData chargeActionData;
	/// <summary>
	/// Set only by DelayedAttackAfterCharge; cleared in every Resting pass, when an attack ends
	/// without chaining, and on the unarmored damage path.
	/// </summary>
	private bool isEnraged;

	private AttackActionData groundStabActionData;

    /// <summary>
    /// Refuses grapples while charging, and during any attack except a charged one still building
    /// up. Example: a charged attack with chargeTime 0.4 and chargeDuration 1 falls through to the
    /// base check; a non-charged attack returns false.
    /// </summary>
    public override bool CanGrapple()
    {
        if(soldierState == SoldierState.Charging)
        {
            return false;
        }
        else if(currentAttackData != null && (!currentAttackData.charged || currentAttackData.chargeTime >= currentAttackData.chargeDuration))
        {
            return false;
        }
        return base.CanGrapple();
    }

    /// <summary>
    /// Null until Start has run FindAttackActionData.
    /// </summary>
    public AttackActionData ChargeActionData
    {
		get { return chargeActionData; }
	}

	/// <summary>
	/// Seeds the rest and ability timers and looks up the charge and ground stab data before
	/// base.Start. Multiplayer health scaling comes after base.Start, so it builds on whatever
	/// maxHealth is set by then: 100 becomes 125 and Health is refilled to 125.
	/// </summary>
	protected override void Start()
	{
		restTime = Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = Random.Range(0.5f, 1f);
		attackReactionTime = 100f; //no reaction time
		origWalkSpeed = walkSpeed;
		origRunSpeed = runSpeed;

		// Random offset for abilities
		chargeTime = Random.Range(0f, chargeCooldown);
		groundStabTime = Random.Range(0f, groundStabCooldown);
		chargeActionData = FindAttackActionData("charge");
		groundStabActionData = FindAttackActionData(groundStabAttackName);

		base.Start();

		//Extra health for another player
		if( LevelController.Instance.PlayerCount >= 2 )
		{
			vitals.maxHealth *= 1.25f;
			vitals.Health = vitals.maxHealth;
		}
	}

	protected override void Update()
    {
		// Sets isRunning for the moving and attacking states; nothing here turns it off again.
		if(!isRunning)
		{
            if(soldierState == SoldierState.Traveling || soldierState == SoldierState.Attack || soldierState == SoldierState.Charging)
            {
                isRunning = true;
            }
		}
		
		// These timers use currentTimeScaleType, while SelectActions counts rest, idle and travel
		// time with TimeScaleType.Enemy.
		chargeTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		enragedFlashTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		dodgeTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		forceAttackCheckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		groundStabTime += TimeUtils.GetDeltaTime(currentTimeScaleType);

		// Written every frame, so runtime edits to walkSpeed or runSpeed are replaced by the
		// enraged values or by the values captured in Start.
		if (isEnraged) {
			walkSpeed = enragedWalkSpeed;
			runSpeed = enragedRunSpeed;
			attackSpeedBonus = enragedAttackSpeed;
			// Flashes at most once per enragedFlashCooldown, only while the tint effect is active
			// and the soldier is neither dead nor dying.
			if (currentStatus != ActionStatus.Dead && currentStatus != ActionStatus.Dying && enragedFlashTime >= enragedFlashCooldown && colorController.EffectType == SpineColorEffectType.Tint) {
				colorController.Flash (enragedColor, 0.25f);
				enragedFlashTime = 0f;
			}
		} else {
			walkSpeed = origWalkSpeed;
			runSpeed = origRunSpeed;
			attackSpeedBonus = 1f;
		}

		// Free player after charge
		if (!string.IsNullOrEmpty(chargeEndAnimName) && enemyAnimation.IsPlaying(chargeEndAnimName)) {
			moveLockTime = 0.1f;
			restTime = 0.1f;
			soldierState = SoldierState.Resting;
		}

        base.Update();
		
		// Debug label: charge progress for a charged attack, otherwise the state name and
		// counterAttackDamage.
		if(stateLabel != null && stateLabelParent.activeSelf)
		{
			if(soldierState == SoldierState.Attack && currentAttackData != null && currentAttackData.charged)
			{
				stateLabel.text = "Charging - " + currentAttackData.chargeTime;
			}
			else
			{
				stateLabel.text = soldierState.ToString() + " - " + counterAttackDamage.ToString("N0");
			}
		}


	}
	
	/// <summary>
	/// One pass of the state machine: handles the current state's branch, except that a downed
	/// target or an airborne hero can cut the pass short with an early return. Action priority in
	/// Resting is retreat roll first, then charge, ground stab, normal attack, and dodge or circle.
	/// </summary>
	protected override void SelectActions()
    {
        //default speeds
        walkSpeed = origWalkSpeed;
		// runSpeed is left as is while Charging, so the current run speed is not reset mid-charge.
		if (soldierState != SoldierState.Charging) {
			runSpeed = origRunSpeed;
		}

        if ( target != null && canMove )
        {
			float xOffset = target == null ? 0f : Mathf.Abs(target.position.x - transform.position.x);
			float zOffset = target == null ? 0f : Mathf.Abs(target.position.z - transform.position.z);

			HeroBrain heroBrain = CachedTargetHeroBrain;
			
			//stand back up
			if(heroBrain != null)
			{
				// Once the hero is down or has been up for under 0.25 s, an Attack whose animation
				// isn't playing is cancelled into a 0.1 s rest; a swing already animating is
				// allowed to finish.
				if(heroBrain.IsKnockedDown || heroBrain.TimeSinceStandUp < 0.25f)
				{
					if(soldierState == SoldierState.Attack)
					{
						if(currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName))
						{
							if(heroBrain.IsFloored)
							{
								FaceTarget();
							}
							
							InterruptAll();
							StopMoving(0.25f);
							
							soldierState = SoldierState.Resting;
							restTime = 0.1f;
							
							return;
						}
					}
				}
			}
			
			//dodge target if they're jumping
			if(heroBrain != null && 
				heroBrain.CurrentState == HeroBrain.ControlState.Normal &&
				soldierState != SoldierState.Traveling &&
				soldierState != SoldierState.Attack &&
				soldierState != SoldierState.Charging &&
				soldierState != SoldierState.Retreating &&
				(heroBrain.characterController.State == CharacterState.AIRBORNE ||
					heroBrain.characterController.State == CharacterState.JUMPING))
			{
				if(DodgeTarget())
				{
					// Time to walk to the dodge point, e.g. 3 units at walkSpeed 2 gives 1.5 s.
					float moveTime = Vector3.Distance(transform.position, Destination) / walkSpeed;
					restTime = moveTime;
					
					soldierState = SoldierState.Retreating;
				}
				return;				
			}

            // Idle heads straight for the target's current position; attack data is cleared only
            // when no action is queued.
            if ( soldierState == SoldierState.Idle )
            {
                Destination = target.position;
                soldierState = SoldierState.Traveling;
				
				if(currentActions.Count == 0)
				{
					currentAttackData = null;
				}
            }
            else if ( soldierState == SoldierState.Traveling )
            {
				if(currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				
				alwaysFaceTarget = false;
				
            	//encroach on other players
                if ( xOffset <= MaxAttackDistanceX &&
                    zOffset <= maxAttackDistanceZ &&
                    Random.value < encroachReactionChance &&
                    attackReactionTime >= attackReactionCooldown )
                {
                    //trigger encroach attack
                    currentActions.Add(new AttackAction(this, true, true));
                    soldierState = SoldierState.Attack;
                    
                    attackReactionTime = 0f;
                }
				
				// Travel ends once the soldier is within camera bounds (margin 3) and 0.5 s have
				// passed; otherwise the path is recomputed every 3 s.
				if(travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(transform, 3f))
				{
					StopMoving(0.25f);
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
            else if ( soldierState == SoldierState.Resting )
            {
				if(currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				
                alwaysFaceTarget = false;
				// Enrage lasts only until the next Resting pass.
				isEnraged = false;


				// Off-screen resting accumulates idleTime; after 1 s the soldier goes Idle and
				// walks back toward the target.
				if(!CameraSystem.Instance.InsideCameraBounds(transform, 1f))
				{
					idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if(idleTime > 1f)
					{
						// 100 passes both the 0.5 and 3 thresholds, so the first Traveling pass
						// either rests on-screen or calls MoveToward at once.
						travelUpdateTime = 100f;
						soldierState = SoldierState.Idle;
					}
				}
				else
				{

					restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
	                if ( restTime > 0f )
	                {
	                    // While resting the soldier can still react to an encroaching target.
	                    if(xOffset <= MaxAttackDistanceX &&
	                        zOffset <= maxAttackDistanceZ &&
	                        Random.value < encroachReactionChance &&
	                        attackReactionTime >= attackReactionCooldown)
	                    {
	                        //trigger encroach attack
	                        currentActions.Add(new AttackAction(this, true, true));
	                        soldierState = SoldierState.Attack;                        
	                        attackReactionTime = 0f;
	                    }
	                }
	                else if(forceAttackCheckTime > 1f && attackTime >= AttackCooldown)
	                {
						//See if enemy is trying to attack and force it
						forceAttackCheckTime = 0f;
						
						bool foundAttackingEnemy = false;
						
						if(CameraSystem.Instance != null)
						{
							// Treated as min x in .x and max x in .y; any other active enemy whose
							// x lies inside triggers the forced attack.
							Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
							for(int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
							{
								if(AIBlackboard.Instance.Enemies[i] != this && AIBlackboard.Instance.Enemies[i].gameObject.activeInHierarchy)
								{
									if(AIBlackboard.Instance.Enemies[i].transform.position.x >= cameraBounds.x &&
										AIBlackboard.Instance.Enemies[i].transform.position.x <= cameraBounds.y)
									{
										foundAttackingEnemy = true;
										break;
									}
								}
							}
						}
	                	
	                	//FORCE ATTACK!
	                	if(foundAttackingEnemy) {
		                	 attackTime = 0f;
		                	currentActions.Add(new AttackAction(this, true, true));
						   soldierState = SoldierState.Attack; 
						}
	                }
	                else if ( restTime <= 0f )
					{					
	                    float dice = Random.value;
	
						//retreat
						if(dice <= retreatChance )
	                    {
	                        MoveAway(true);
	                    }
	                    else
	                    {

							//charge
							if ( restTime <= 0f && 
									xOffset <= chargeMaxDistance && 
									zOffset <= maxAttackDistanceZ && 
									chargeTime >= chargeCooldown && 
									heroBrain != null && 
									heroBrain.CurrentState != HeroBrain.ControlState.Tweening &&
									heroBrain.CurrentState != HeroBrain.ControlState.Floored)
							{
								// Resets per-charge data; OnAttackSuccess adds every source hit
								// during a charge to excludedSources, so clearing it lets those
								// targets be hit by the new charge.
								chargeActionData.chargeTime = -1f;
								if(chargeActionData.attackZone != null)
								{
									chargeActionData.attackZone.excludedSources.Clear();
								}
								currentActions.Add(new SpearmanChargeAction(this, 5f));
								soldierState = SoldierState.Charging;
								isRunning = true;
								chargeTime = 0f;
								chargeStoppedTime = 0f;
							}
							else if ( restTime <= 0f && 
									groundStabTime >= groundStabCooldown && 
									heroBrain != null &&
									groundStabActionData != null && (
									heroBrain.CurrentState == HeroBrain.ControlState.Floored ||
									heroBrain.CurrentState == HeroBrain.ControlState.Tweening ||
									heroBrain.CurrentState == HeroBrain.ControlState.Tweening2))
							{
								// Ground stab is queued with the looked-up data and stand offset;
								// moveLockTime is cleared as it starts.
								currentActions.Add(new SpearmanGroundStabAction(this, groundStabActionData, groundStabStandOffset, 5f));
								soldierState = SoldierState.GroundStabbing;
								isRunning = true;
								moveLockTime = 0f;
							}

							else if (restTime <= 0f && attackTime >= AttackCooldown)
	                        {
	                            attackTime = 0f;
								currentActions.Add(new AttackAction(this, true, true));
								soldierState = SoldierState.Attack;							
	                        }
	                        else if ( restTime <= 0f && dodgeTime >= 1f && otherAttackingEnemy != null )
	                        {
	                            //try to dodge or circle
								dodgeTime = 0f;
	                            if(Random.value < 0.5f && DodgeTarget())
	                            {
	                                float moveTime = Vector3.Distance(transform.position, Destination) / walkSpeed + Random.Range(0.1f, 0.25f);
	                                restTime = moveTime;                            
	                                soldierState = SoldierState.Resting;
	                            }							
								else if(Random.value < 0.5f && SpreadOut(1.5f))
								{
									alwaysFaceTarget = false;
                                	float moveTime = Vector3.Distance(transform.position, Destination) / walkSpeed + Random.Range(0.1f, 0.25f);
									restTime = moveTime;
									soldierState = SoldierState.Resting;
								}
	                        }
						}
	                }
				}
            }
            else if ( soldierState == SoldierState.Attack )
            {
                // attackTime is held at 0 throughout, so the attack cooldown counts from the
                // attack's end. When the queue empties, an enraged soldier has a 50% chance to
                // chain another attack.
                alwaysFaceTarget = false;
                attackTime = 0f;
                
                if ( currentActions.Count == 0 )
                {
					if(isEnraged && Random.value < 0.5f)
					{
	                   currentActions.Add(new AttackAction(this, true, true));
                       soldierState = SoldierState.Attack;                        
                       attackReactionTime = 0f;
					}
					else
                    {
						isEnraged = false;

                        if ( Random.value <= retreatChance )
                        {
                            // If MoveAway fails, the state stays Attack with an empty queue and
                            // this choice is rolled again next pass.
                            MoveAway(true);
                        }
                        else
                        {
                            soldierState = SoldierState.Resting;
                            restTime = Random.Range(restMinCountdown, restMaxCountdown);
                        }
                    }
                }
            }
            else if ( soldierState == SoldierState.Retreating )
            {
                alwaysFaceTarget = false;
				
				// A retreating soldier may still strike an encroaching target; otherwise it rests
				// on reaching within 0.5 of its destination or when it stops moving.
				if ( xOffset <= MaxAttackDistanceX &&
                        zOffset <= maxAttackDistanceZ &&
                        Random.value < encroachReactionChance &&
                        attackReactionTime >= attackReactionCooldown )
                {                    
                    //trigger encroach attack
                    currentActions.Add(new AttackAction(this, true, true));
                    soldierState = SoldierState.Attack;
                    
                    attackReactionTime = 0f;
                }
            	else if ( Vector3.Distance(Destination, transform.position) <= 0.5f || moveSpeed <= 0f )
                {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
	        else if ( soldierState == SoldierState.Charging )
	        {
				// Timers are held at 0 for the whole charge; restTime is not set here, as
				// OnChargeComplete supplies it.
				isRunning = true;
				alwaysFaceTarget = false;
				attackTime = 0f;
				chargeTime = 0f;
				
				if ( currentActions.Count == 0 )
				{
	               soldierState = SoldierState.Resting;     
				}				
			}
			else if ( soldierState == SoldierState.GroundStabbing )
			{
				// groundStabTime is held at 0 so the cooldown counts from the stab's end.
				isRunning = true;
				alwaysFaceTarget = false;
				groundStabTime = 0f;
				
				if ( currentActions.Count == 0 )
				{
					currentAttackData = null;
					soldierState = SoldierState.Resting;
					restTime = Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
        }
    }
    /// <summary>
    /// External dodge request, ignored while an attack animation plays; on success the soldier
    /// rests for the walk time plus 0.25–0.5 s.
    /// </summary>
    public virtual void NotifyDodgeTarget()
    {
        if(currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
        {
            return;
        }
        
        if(DodgeTarget())
        {
            float moveTime = Vector3.Distance(transform.position, Destination) / walkSpeed + Random.Range(0.25f, 0.5f);
            restTime = moveTime;
            
            soldierState = SoldierState.Resting;
        }
    }
	
	/// <summary>
	/// "chargeup" during the charge plays the charge sound and effects. "attack" during the ground
	/// stab damages the target's DamageZone directly, passing no AttackZone. The base handler runs
	/// for every event.
	/// </summary>
	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		if(arg == "chargeup" && currentAttackData == chargeActionData)
		{
			if(!string.IsNullOrEmpty(chargeSoundName))
			{				
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(chargeSoundName, transform);
			}
			
			NamedActionData.CreateAllActionEffects(gameObject, "chargeup", ActionEffectData.TriggerTime.Start, animatedObject);
		}
		else if(arg == "attack" && groundStabActionData != null && currentAttackData == groundStabActionData && target != null)
		{
			// Damage lands only on an enabled zone that has a source set.
			DamageZone damageZone = target.GetComponentInChildren<DamageZone>();
			if ( damageZone != null && damageZone.source != null && damageZone.enabled )
			{
	            OnAttackDamageCallback(null, target.gameObject, groundStabDamageData);
	            damageZone.NotifyDamage(gameObject, groundStabDamageData, false);
	
				OnAttackSuccess(null, damageZone, target.gameObject);			
			}
		}
		
		base.OnAnimationEvent(name, arg, intArg, floatArg);
	}
	
	/// <summary>
	/// After base handling, each source hit during a charge joins the charge zone's exclusion list
	/// until the next charge clears it.
	/// </summary>
	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		base.OnAttackSuccess(attackZone, damageZone, source);
		
		if(currentAttackData != null && currentAttackData == chargeActionData && currentAttackData.attackZone != null)
		{
			currentAttackData.attackZone.excludedSources.Add(source);
		}
	}
    /// <summary>
    /// Ignores self and Enemy-tagged sources. Full reaction comes on knockdown, lethal damage or
    /// when unarmored; armor covers charging, enrage, and ground stabbing with attack data.
    /// Example: Health 100, hit 10 while charging gives Health 90 plus flash and shake with no
    /// state change; Health 30, hit 40 takes the base path. Armored hits outside
    /// ActionStatus.Normal are ignored.
    /// </summary>
    public override void OnDamaged(GameObject source, DamageData damageData)
    {
        if ( source != gameObject && !source.CompareTag("Enemy") )
        {
			if(damageData.Knockdown || vitals.Health - damageData.baseDamage <= 0f || 
					(soldierState != SoldierState.Charging && !isEnraged &&
						(soldierState != SoldierState.GroundStabbing || currentAttackData == null)))
			{
				base.OnDamaged(source, damageData);

				isEnraged = false;
				enemyAnimation.TimeScale = 1f;
				soldierState = SoldierState.Resting;
			}
			else if(currentStatus == ActionStatus.Normal) //Armored while charging
			{
				vitals.Health -= damageData.baseDamage; //still gets damage and shows health bar
				colorController.Flash(damageFlashColor, 0.1f);
				
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
				ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
			}
        }
    }

	/// <summary>
	/// Any activity other than resting is cancelled into a fresh random rest.
	/// </summary>
	public override void NotifyGrappling(bool onGround = false)
    {
        base.NotifyGrappling(onGround);
		
		if (soldierState != SoldierState.Resting)
		{
			InterruptAll();
			enemyAnimation.TimeScale = 1f;			
			soldierState = SoldierState.Resting;
			restTime = Random.Range(restMinCountdown, restMaxCountdown);
		}
    }

    /// <summary>
    /// Rest equals the charge-end animation length divided by AnimSpeedFactor, e.g. 1.2 s at factor
    /// 2 gives 0.6 s; a random rest is used when the animation is absent. On level above 1, a 50%
    /// roll retargets and restarts the follow-up coroutine, stopping any running copy first.
    /// </summary>
    public void OnChargeComplete()
    {
		Debug.Log("Ending charge");

        soldierState = SoldierState.Resting;

        if(string.IsNullOrEmpty(chargeEndAnimName))
        {
            restTime = Random.Range(restMinCountdown, restMaxCountdown);
        }
        else
        {
            Spine.Animation chargeEnd = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(chargeEndAnimName);
            if(chargeEnd == null)
            {
                restTime = Random.Range(restMinCountdown, restMaxCountdown);
            }
            else
            {
                restTime = chargeEnd.Duration / enemyAnimation.AnimSpeedFactor;
            }
        }

        if (currentStatus == ActionStatus.Normal && level > 1 && Random.value < 0.5f) {
			SelectTarget(targetingType);
			StopCoroutine ("DelayedAttackAfterCharge");
			StartCoroutine ("DelayedAttackAfterCharge");
		}
    }

    /// <summary>
    /// A slide during a charge cancels it into a random rest.
    /// </summary>
    public override void Slide(float speed, float time)
    {
        base.Slide(speed, time);
        
        if(soldierState == SoldierState.Charging)
        {
            InterruptAll();

            restTime = Random.Range(restMinCountdown, restMaxCountdown);
            soldierState = SoldierState.Resting;
        }
    }

    /// <summary>
    /// On getting up, a 25% roll attacks if the target is within 1.5 times the x range. Otherwise
    /// the soldier sidesteps 1.5 units in z, or (50%) 2 units in x away from the target, trying the
    /// mirrored offset if the first has no valid path; if both fail Destination is unchanged. Then
    /// it rests 2 s.
    /// </summary>
    protected override void NotifyKnockdownRecover()
    {
        InterruptAll();
        float xOffset = target == null ? 0f : Mathf.Abs(target.position.x - transform.position.x);
        float zOffset = target == null ? 0f : Mathf.Abs(target.position.z - transform.position.z);

        //Attack right after a knockdown
        
        if (canMove && Random.value < 0.25f && target != null && xOffset <= MaxAttackDistanceX * 1.5f &&
               zOffset <= maxAttackDistanceZ)
        {
            currentActions.Add(new AttackAction(this, true, true));
            soldierState = SoldierState.Attack;
        }
        //Circle target
        else if (target != null)
        {
            Vector3 alternatePos = (Random.value < 0.5f ? -Vector3.forward : Vector3.forward) * 1.5f;
            Vector3 newPos = Vector3.zero;
            if(Random.value < 0.5f)
            {
                alternatePos = (transform.position.x > target.position.x ? Vector3.right : -Vector3.right) * 2f;
            }            
            
            for (int i = 0; i < 2; i++)
            {
                if (NavUtils.FindValidPathPosition(transform.position, transform.position + alternatePos, int.MaxValue, 5f, out newPos))
                {
                    Destination = newPos;
                    break;
                }
                
                alternatePos = -alternatePos;
            }

            soldierState = SoldierState.Resting;
            attackReactionTime = 0f;
            travelUpdateTime = 0f;
            restTime = 2f;
        }
    }
    
    /// <summary>
    /// Only logs; no counter move is started here.
    /// </summary>
    protected override void NotifyCounterAttack()
    {
		if (!vitals.IsDead && soldierState != SoldierState.Charging && level > 1) {
			Debug.Log("COUNTER ATTACK!");
		}
    }
	
	/// <summary>
	/// Aims at the target with z jittered by up to 3 either way and snaps it to a nav position
	/// within 3. If none is found, Destination keeps its old value but the state still becomes
	/// Traveling.
	/// </summary>
	protected void MoveToward()
    {
        if(target != null)
        {
			Vector3 offsetTargetPos = target.position;
			Vector3 newPos = Vector3.zero;
			offsetTargetPos.z += Random.Range(-3f, 3f);
            
			if(NavUtils.GetNearestPosition(offsetTargetPos, 3f, int.MaxValue, out newPos))
            {
				Destination = newPos;
            }
            
            soldierState = SoldierState.Traveling;
        }
    }
    
    /// <summary>
    /// Retreats 2 units in x away from the target, with z picked inside the lane bounds trimmed at
    /// each end by 75% of their span, capped at 1. Example: bounds 0 and 4 give span 4, trim capped
    /// at 1, so z in 1..3. State changes only when a valid path point exists.
    /// </summary>
    protected void MoveAway(bool restrictToCamera)
    {
        if(target != null && (lastRetreatTime + 3f <= Time.time))
        {
            Vector3 targetPos = target.position;
            Vector3 newPos = Vector3.zero;
            Vector2 zBounds = GetZBounds(transform.position);
            
            //constrict
            float zRange = Mathf.Abs(zBounds.x - zBounds.y) * 0.75f;
            if(zRange > 1f)
            {
                zRange = 1f;
            }
            zBounds.x += zRange;
            zBounds.y -= zRange;
            
            targetPos.z = Random.Range(zBounds.x, zBounds.y);
            
            if(target.position.x < transform.position.x)
            {
                targetPos.x = transform.position.x + 2f;
            }
            else
            {
                targetPos.x = transform.position.x - 2f;
            }
            
            if(restrictToCamera && CameraSystem.Instance != null)
            {
                Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
                if(targetPos.x < cameraBounds.x)
                {
                    targetPos.x = cameraBounds.x;
                }
                else if(targetPos.x > cameraBounds.y)
                {
                    targetPos.x = cameraBounds.y;
                }
            }
            
            if (NavUtils.FindValidPathPosition(transform.position, targetPos, int.MaxValue, 5f, out newPos))
            {
                Destination = newPos;
				travelUpdateTime = -10f; //don't snap back near to player while retreating
                lastRetreatTime = Time.time;
                soldierState = SoldierState.Retreating;
            }
        }
    }
    
    /// <summary>
    /// Polls one frame at a time until the charge-end animation stops, then, if the soldier is
    /// still normal, alive and targeting, enrages it and queues an attack with a flash.
    /// </summary>
    protected IEnumerator DelayedAttackAfterCharge()
    {
		if(!string.IsNullOrEmpty(chargeEndAnimName))
		{
            //Wait for end of charge
            while(enemyAnimation.IsPlaying(chargeEndAnimName))
            {
                yield return null;
            }
        }

        if (currentStatus == ActionStatus.Normal && !vitals.IsDead && target != null)
        {
            isEnraged = true;
            currentActions.Add(new AttackAction(this, true, true));
            soldierState = SoldierState.Attack;
            attackReactionTime = 0f;
			colorController.Flash (enragedColor, 0.25f);
			enragedFlashTime = 0f;
        }
    }

	/// <summary>
	/// States handled by SelectActions; Avoiding has no branch of its own there.
	/// </summary>
	public enum SoldierState
    {
        Idle,
        Traveling,
        Resting,
        Attack,
        Retreating,
		Avoiding,
		Charging,
		GroundStabbing
	}
}
