/*
 * Drives an enemy's rush attack as a queued combat action, advanced once per Tick by a state
 * machine. While Moving it walks to a point beside the target and clamped to the camera bounds.
 * Once the z gap is within zDist and the x gap is at least 2, it picks a straight-line rush point,
 * optionally passing through Taunting and Charging, where the Spine time scale is held at 0 until
 * the charge time runs out. Rushing steps the brain straight toward that point, then StartAttack
 * plays the attack and Attacking applies an optional lunge until the animation ends. The chargeup
 * animation event arms the taunt's charge-up, and only the Moving state accepts interruption.
 */
using UnityEngine;

public class RushAttackAction : QueuedAction
{
	/// <summary>
	/// Tick goes from Moving through optional Taunting and Charging to Rushing, Attacking and
	/// Finished; the declaration order is not the run order.
	/// </summary>
	protected enum RushState
	{
		Moving,
		Rushing,
		Attacking,
		Finished,
		Charging,
        Taunting
	}

	public const string Name = "RushAttack";
	public const float MaxTime = 3.0f;			// 3 seconds max in movement phase
	/// <summary>
	/// Range for the random reactionTime; MaxReactionTime is also the duration passed to every
	/// brain.StopMoving call here.
	/// </summary>
	public const float MinReactionTime = 0.05f; 
	public const float MaxReactionTime = 0.25f;

	protected RushState rushState = RushState.Moving;
	protected EnemyBrain brain = null;
	protected bool complete = false;
	protected bool lunge = false;
    protected bool doRushChargeUp = false;
    protected bool hasShownPrompt = false;
	protected float approachTime = 0.0f;
	protected float reactionTime = 0.0f; 
	protected float chargeDuration = 0.0f;
	/// <summary>
	/// Largest z gap to the target at which the rush may begin, and at which Rushing counts the
	/// target as in range.
	/// </summary>
	protected float zDist = 0;
	protected float rushRunSpeed = 5.0f;
    protected float tauntAnimSpeed = 1;
	protected string animName = string.Empty;
    protected string rushAnimName = string.Empty;
    protected string tauntAnimName = string.Empty;
    /// <summary>
    /// Rush endpoint chosen in Moving; Rushing attacks once the brain is within 0.1 of it.
    /// </summary>
    protected Vector3 targetRushDest = Vector3.zero;

	protected EnemyBrain.AttackActionData attackData = null;
	/// <summary>
	/// Spine track playing the attack animation, found in StartAttack; Attacking reads its Time to
	/// time the lunge.
	/// </summary>
	private Spine.TrackEntry attackTrack = null;
	private float currentTime = 0.0f;
	/// <summary>
	/// Seconds spent charging up; reset to 0 when the rush point is chosen and compared against
	/// chargeDuration in both Taunting and Charging.
	/// </summary>
	private float chargeTime = 0.0f;

	// Constructor
	public RushAttackAction(EnemyBrain parent, EnemyBrain.AttackActionData attack, float rushSpeed, string rushAnim, string tauntAnim = "", float chargeTime = 0, float maxAttackDistanceZ = 0.5f, float tauntSpeed = 1)
	{
		this.actionType = QueuedActionType.Combat;
		this.brain = parent;
		this.approachTime = 0;
		// Drawn again in StartAttack for each attack.
		this.reactionTime = Random.Range(MinReactionTime, MaxReactionTime);
		this.attackData = attack;
		this.rushRunSpeed = rushSpeed;
        this.rushAnimName = rushAnim;
        this.tauntAnimName = tauntAnim;
        this.chargeDuration = chargeTime;
		this.zDist = maxAttackDistanceZ;
        this.tauntAnimSpeed = tauntSpeed;
	}
	
	public override string GetName()
	{
		return Name;
	}
	
	public override bool IsComplete()
	{
		return complete;
	}

	public override bool OverrideChargingObject()
	{
		return rushState == RushState.Charging;
	}

	/// <summary>
	/// The requesting action's type and name are ignored: only the Moving phase yields, so a
	/// committed rush cannot be cut short.
	/// </summary>
	public override bool CanInterrupt(QueuedActionType actionType, string actionName)
	{
		return rushState == RushState.Moving;
	}

	public override void Interrupt()
	{
		if (rushState == RushState.Moving)
		{
			// Don't let us instantly do this action again!
			brain.StopMoving(MaxReactionTime);
			complete = true;
		}
	}

	public override void Tick(float deltaTime)
	{
		// Absolute x and z gaps to the target, 0 when there is no target; every state check below
		// uses these per-axis gaps rather than a 3D distance.
		float zPos = (brain.Target == null ? 0.0f : Mathf.Abs(brain.transform.position.z - brain.Target.position.z));
		float xDist = (brain.Target == null ? 0.0f : Mathf.Abs(brain.transform.position.x - brain.Target.position.x));

		if (rushState == RushState.Moving)
		{
			// Move in for the attack
			currentTime += deltaTime;

			if (brain.Target == null || currentTime >= MaxTime)
			{
				// Close enough or taking too long, stop.
				brain.StopMoving(MaxReactionTime);
				complete = true;
				return;
			}
			else
			{
				brain.alwaysFaceTarget = false;
			}

			// Time to rush?
			if (zPos <= zDist && xDist >= 2.0f)
			{
				Vector3 direction = (brain.Target.position - brain.transform.position).normalized;
				// Aim half the attack's x reach short of the target along the line toward it; with
				// maxAttackDistanceX 2 the point sits 1 unit before the target.
				Vector3 destination = brain.Target.position - direction * attackData.maxAttackDistanceX * 0.5f;

				if (CameraSystem.Instance != null)
				{
					// bounds.x is the lower x limit and bounds.y the upper, so the rush point is
					// clamped into that range.
					Vector2 bounds = CameraSystem.Instance.GetCameraBounds(2.0f);

					if (destination.x < bounds.x)
						destination.x = bounds.x;
					else if (destination.x > bounds.y)
						destination.x = bounds.y;
				}

				// The enemy's own z is kept, so the rush runs along x; this is why it only starts
				// once the z gap is within zDist.
				destination.z = brain.transform.position.z;
                Vector3 hitPos = Vector3.zero;

				// The returned hitPos, not destination, becomes the rush endpoint; if no straight
				// path is found the action ends without attacking.
				if (NavUtils.FindStraightPathPosition(brain.transform.position, destination, 0x7fffffff, 0.5f, out hitPos))
				{
					targetRushDest = hitPos;
					brain.StopMoving(MaxReactionTime);
					brain.FaceTarget();
					chargeTime = 0.0f;
					
					// A taunt animation takes precedence over charging; with neither, the next
					// tick starts Rushing.
					if (!string.IsNullOrEmpty(tauntAnimName))
                    {
						brain.enemyAnimation.PlayOnce(tauntAnimName, 0.0f, tauntAnimSpeed);
						rushState = RushState.Taunting;
                    }
                    else if (chargeDuration > 0)
					{
                        float baseRunMult = brain.enemyAnimation.runSpeedMultiplier;
                        // The rush animation rate scales with rushRunSpeed over the brain's
                        // runSpeed; rushing at 10 with runSpeed 5 plays it at twice the base run
                        // multiplier.
                        float newRunMult = rushRunSpeed / brain.runSpeed;
						brain.enemyAnimation.PlayOnce(rushAnimName, 0.0f, baseRunMult * newRunMult);
						rushState = RushState.Charging;
					}
					else
					{
						rushState = RushState.Rushing;
					}
				}
				else
				{
					Debug.Log("Can't rush straight at target :(");
					complete = true;
					return;
				}
			}
			else
			{
				// Get closer
				Vector3 tempDest = Vector3.zero;
				
				// Approach to 2.5 attack reaches from the target on the side the enemy is already
				// on; with reach 2 that is 5 units left or right of it.
				if (brain.transform.position.x < brain.Target.position.x)
				{
					tempDest = brain.Target.position - Vector3.right * attackData.maxAttackDistanceX * 2.5f;
				}
				else
				{
					tempDest = brain.Target.position + Vector3.right * attackData.maxAttackDistanceX * 2.5f;
				}
				
				if (CameraSystem.Instance != null)
				{
					Vector2 bounds = CameraSystem.Instance.GetCameraBounds(1.0f);
					
					if (tempDest.x < bounds.x)
						tempDest.x = bounds.x;
					else if (tempDest.x > bounds.y)
						tempDest.x = bounds.y;
				}

				// Check for a path
				Vector3 hitPos = Vector3.zero;

				// If a valid position is found the brain walks toward it; otherwise it stops and
				// waits.
				if (NavUtils.FindValidPathPosition(brain.transform.position, tempDest, 0x7fffffff, 5.0f, out hitPos))
				{
					brain.SetWaypoint(hitPos);
				}
				else
				{
					// Oh well, give up and stay still
					brain.StopMoving(MaxReactionTime);
				}
			}
		}
        else if (rushState == RushState.Taunting)
        {
            // Renewed every tick so the lock lasts as long as this state; it is cleared with 0
            // only when the rush begins.
            brain.SetMoveLock(0.1f);
            brain.enemyAnimation.TimeScale = 1;
            // If the taunt ends, the rush animation starts and Charging takes over, keeping
            // whatever chargeTime has already built up.
            if (!brain.enemyAnimation.IsPlaying(tauntAnimName))
            {
                float baseRunMult = brain.enemyAnimation.runSpeedMultiplier;
                float newRunMult = rushRunSpeed / brain.runSpeed;
                brain.enemyAnimation.PlayOnce(rushAnimName, 0.0f, baseRunMult * newRunMult);
                rushState = RushState.Charging;
            }
            else
            {
                // doRushChargeUp is set only by a chargeup animation event during the taunt;
                // before that the taunt just plays.
                if (doRushChargeUp)
                {

                    chargeTime += deltaTime;
                    // A time scale of 0 holds the pose; it is set back to 1 once chargeTime
                    // reaches chargeDuration or the enemy dies.
                    if (brain.enemyAnimation.spineAnimation.state.TimeScale == 0)
                    {
                        // We are frozen in time, check for super freeze cancel!
                        if (chargeTime >= chargeDuration || brain.Vitals.IsDead)
                        {
                            brain.enemyAnimation.spineAnimation.state.TimeScale = 1;

                        }
                    }
                    else if (brain.enemyAnimation.spineAnimation.state.TimeScale > 0)
                    {
                        // While charge time remains, freeze the animation and show the charge-up
                        // prompt once.
                        if (chargeDuration >= 0 && chargeTime < chargeDuration)
                        {
							brain.enemyAnimation.spineAnimation.state.TimeScale = 0;
                            if (!hasShownPrompt)
                            {
								brain.ShowChargeUpPrompt();
                                hasShownPrompt = true;
                            }
                        }
                    }

                    // With chargeDuration 0.5 and 0.02 s ticks, this passes after about 25 ticks
                    // once the chargeup event has arrived, and the rush begins.
                    if (chargeTime >= chargeDuration)
                    {
						brain.SetMoveLock(0.0f);
                        rushState = RushState.Rushing;
                    }
                }
            }
        }
		else if(rushState == RushState.Charging)
		{
			// Same freeze-and-release charge-up as Taunting, but the timer here runs from the
			// first tick, without waiting for an event.
			brain.SetMoveLock(0.1f);
            if (brain.enemyAnimation.spineAnimation.state.TimeScale == 0)
            {
				// We are frozen in time, check for super freeze cancel!
                if (chargeTime >= chargeDuration || brain.Vitals.IsDead)
                {
                    brain.enemyAnimation.spineAnimation.state.TimeScale = 1;
					
                }
            }
			else if(brain.enemyAnimation.spineAnimation.state.TimeScale > 0)
			{
                if (chargeDuration >= 0 && chargeTime < chargeDuration)
                {
					brain.enemyAnimation.spineAnimation.state.TimeScale = 0;
                    if (!hasShownPrompt)
                    {
						brain.ShowChargeUpPrompt();
                    }
                }
            }

            // With chargeDuration 0, one tick still passes here before Rushing.
            chargeTime += deltaTime;
            if (chargeTime >= chargeDuration)
            {
				brain.SetMoveLock(0.0f);
				rushState = RushState.Rushing;
            }
		}
		else if(rushState == RushState.Rushing)
		{
			// Renewed each tick while rushing and cleared with 0 just before the attack starts.
			brain.SetMoveLock(0.033f);

			// && binds tighter than ||, so either being in attack range on both axes or reaching
			// the rush point is enough to attack.
			if(zPos <= zDist && xDist <= attackData.maxAttackDistanceX || Vector3.Distance(brain.transform.position, targetRushDest) <= 0.1f)
			{
                brain.SetMoveLock(0.0f);
                StartAttack();
				
				// StartAttack does nothing without attackData, so the action resets the round
				// timer and ends here.
				if(attackData == null)
				{
					brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
					brain.StopMoving(MaxReactionTime);
					brain.enemyAnimation.ForceLooped();
					complete = true;
					return;
				}
				
				rushState = RushState.Attacking;
			}
			else
			{
                // Move toward position until we get there
                float distMove = rushRunSpeed * deltaTime;
                Vector3 startPos = brain.transform.position;
                float distToMove = Vector3.Distance( brain.transform.position, targetRushDest );

                // If this tick's step would reach or pass the rush point, snap onto it (Warp for a
                // NavMeshAgent) instead of overshooting.
                if (distMove >= distToMove)
                {
                    if (brain.NavAgent != null)
                    {
                        brain.NavAgent.Warp(targetRushDest);
                    }
                    else
                    {
                        brain.transform.position = targetRushDest;
                    }
                }
                else
                {
                    Vector3 direction = (targetRushDest - brain.transform.position).normalized;

                    if (brain.NavAgent != null)
                    {
                        brain.NavAgent.enabled = true;
                        // The agent is enabled before Move so the step goes through the nav mesh
                        // agent.
                        brain.NavAgent.Move(direction * distMove);
                    }
                    else
                    {
                        brain.transform.position += direction * distMove;
                    }
                }

				// Speed is the larger of the x or z distance actually covered, divided by
				// deltaTime; 0.2 on x over 0.02 s gives 10, and a zero deltaTime gives 0.
				brain.Speed = deltaTime > 0.0f ? Mathf.Max(Mathf.Abs(brain.transform.position.x - startPos.x), Mathf.Abs(brain.transform.position.z - startPos.z)) / deltaTime : 0;
				brain.SendMessage("SetRushSpeed", brain.Speed, SendMessageOptions.DontRequireReceiver);

                // The rush animation is restarted only when it has stopped, so it is not reset
                // every tick.
                if (brain.Speed > 0.0f && !string.IsNullOrEmpty(brain.enemyAnimation.runAnimName))
                {
                    float baseRunMult = brain.enemyAnimation.runSpeedMultiplier;
                    float newRunMult = rushRunSpeed / brain.runSpeed;
                    if(!brain.enemyAnimation.IsPlaying(rushAnimName))
                    {
                        brain.enemyAnimation.PlayOnce(rushAnimName, 0.0f, baseRunMult * newRunMult);
                    }
                }
			}
		}
		else if(rushState == RushState.Attacking)
		{
			// The lunge fires once, when the attack track's time passes lungeDelay; lunge is
			// cleared first so it cannot repeat.
			if(attackData != null && lunge && attackTrack != null && attackTrack.Time >= attackData.lungeDelay)
			{
				lunge = false;

				if(xDist > brain.MaxAttackDistanceX * 0.5f || attackData.forceFullLunge)
				{
					// Lunge strength grows with how far past half reach the target is: reach 2 and
					// xDist 1.5 give (1.5 - 1) / 1 = 0.5 of maxLungeDistance, and forceFullLunge
					// uses all of it.
					float targetDistMult = Mathf.Clamp01((xDist - attackData.maxAttackDistanceX * 0.5f) / (attackData.maxAttackDistanceX * 0.5f));
					
					if(attackData.forceFullLunge)
					{
						targetDistMult = 1;
					}
					
					// Lunge time shrinks with attack speed: lungeDuration 0.4 at attackSpeed 2
					// gives 0.2 s, and the speed is flipped when Direction is negative.
					float lungeTime = attackData.lungeDuration / (attackData.attackSpeed > 0 ? attackData.attackSpeed : 1);
					float lungeSpeed = (attackData.maxLungeDistance * targetDistMult) / lungeTime;
					
					if(brain.Direction < 0)
						lungeSpeed = -lungeSpeed;
					
					brain.ForcePush(lungeSpeed, lungeTime);
				}
			}
			
			// When the attack animation stops, its attack zone is switched off and the action
			// completes on the following tick.
			if(!brain.enemyAnimation.IsPlaying(attackData.animName))
			{
				// Animation finished!
				brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);

				if(attackData.attackZone != null)
					attackData.attackZone.gameObject.SetActive(false);

				rushState = RushState.Finished;
			}
		}
		else if(rushState == RushState.Finished)
		{
            // The nav agent is enabled again before the action reports completion.
            if (brain.NavAgent != null)
            {
                brain.NavAgent.enabled = true;
            }
			complete = true;
		}
	}

	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
	}
	
	public override void OnAttackSuccess(GameObject target)
	{
		// Happens when the attack hits, not when actual hit is delivered like OnHit
	}

	/// <summary>
	/// Only a chargeup event that arrives while taunting arms the charge-up; other events are
	/// ignored.
	/// </summary>
	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		if (arg == "chargeup" && rushState == RushState.Taunting)
		{
			doRushChargeUp = true;
		}
	}
	
	/// <summary>
	/// Plays the attack at attackSpeed (1 if not positive) times the brain's AttackSpeedBonus, from
	/// animStartTime, after setting the Spine time scale back to 1 in case charging froze it.
	/// </summary>
	protected virtual void StartAttack()
	{
		if(attackData == null)
		{
			return;
		}
		
		if(attackData.attackZone != null)
			attackData.attackZone.gameObject.SetActive(false);
		
		animName = attackData.animName;
		brain.CurrentAttackData = attackData;

		brain.StopMoving(MaxReactionTime);
		brain.enemyAnimation.spineAnimation.state.TimeScale = 1;
		brain.enemyAnimation.PlayOnce(animName, 0.0f, (attackData.attackSpeed > 0 ? attackData.attackSpeed : 1) * brain.AttackSpeedBonus, 0.0f, attackData.animStartTime);
		
		brain.PlaySwipe(attackData);

		reactionTime = Random.Range(MinReactionTime, MaxReactionTime);

		// When a lunge is configured, arm it and scan Spine tracks upward from index 0 for the one
		// playing this attack, so Attacking can read its time.
		if(attackData != null && attackData.maxLungeDistance > 0)
		{
			lunge = true;
			int i = 0;
			
			while(attackTrack == null)
			{
				Spine.TrackEntry entry = brain.enemyAnimation.spineAnimation.state.GetCurrent(i);
				
				if (entry.Animation.Name == attackData.animName)
					attackTrack = entry;
				
				i++;
			}
		}
	}
}
