/*
 * Runs a legionnaire's charge attack as a three-phase state machine that advances once per Tick.
 * In the Moving phase it walks toward the target until it is within attack range. In the Starting
 * phase it plays the wind-up animation. In the Charging phase it moves in a straight line along x
 * to a point chosen by Charge. The action ends when the target is lost, when no charge path
 * exists, on arrival, or when maxWaitTime runs out. While charging it sets brain.CurrentAttackData
 * from ChargeActionData, switches on that attack zone, and clears both when the charge ends.
 */
using System;
using UnityEngine;

public class RomanChargeAction : QueuedAction
{
	public const string Name = "RomanCharge";
	
	private RomanLegionnaireBrain brain;
	
	/// <summary>
	/// Once set, this stays true; the queue reads it through IsComplete.
	/// </summary>
	private bool complete;
	
    private bool started;
    
    private bool hasShownPrompt;
    
	private float maxWaitTime;
	
	/// <summary>
	/// This timer only advances during Moving; the charge has its own timer in chargingTime.
	/// </summary>
	private float currentTime;
	
	/// <summary>
	/// Charge fills this on leaving Moving, and Charging then steers toward it.
	/// </summary>
	private Vector3 chargeDest = Vector3.zero;
	
    private float chargingTime;
    
    private Spine.TrackEntry startTrack;
    
    /// <summary>
    /// This starts at Moving, the first enum value, so a new action begins by approaching.
    /// </summary>
    private State currentState;
    
    private enum State
    {
        Moving,
        Starting,
        Charging,
    }
	
	/// <summary>
	/// maxTime limits the Moving phase, and the charge itself once it has begun; the wind-up runs
	/// until its animation ends.
	/// </summary>
	public RomanChargeAction(RomanLegionnaireBrain parent, float maxTime = 5)
	{
		this.actionType = QueuedActionType.Combat;
		this.brain = parent;
		this.maxWaitTime = maxTime;
	}
	
	public override string GetName()
	{
		return Name;
	}
	
	public override bool IsComplete()
	{
		return this.complete;
	}
	
    public override bool CanInterrupt(QueuedActionType actionType, string actionName)
    {
        return !started;
    }
    
    public override void Interrupt()
    {
        // Making the current position the destination halts navigation in place.
        brain.Destination = brain.transform.position;
        complete = true;
    }
    
    public override bool OverrideChargingObject()
    {
        return true;
    }
    
	public override void Tick(float deltaTime)
	{
        if (brain != null)
        {
            // The hasShownPrompt flag shows the prompt only once, on the first tick in Starting.
            if (currentState == State.Starting && !hasShownPrompt)
            {
                brain.ShowChargeUpPrompt();
                hasShownPrompt = true;
            }
        }
        
        if (currentState == State.Moving)
        {
            // A lost target (the hero is down and no other is there) ends the approach.
            if (brain.Target == null)
            {
                complete = true;
                return;
            }

            // The distance is checked separately on z and x, not as a straight-line distance,
            // because each axis has its own limit.
            float dz = Mathf.Abs(brain.transform.position.z - this.brain.Target.position.z);

            float dx = Mathf.Abs(brain.transform.position.x - this.brain.Target.position.x);

            // The timeout is checked before the range test, so it wins even when the target is in
            // range.
            currentTime += deltaTime;
            if (currentTime >= maxWaitTime)
            {
                complete = true;
                return;
            }

            if (dz <= this.brain.maxAttackDistanceZ && dx <= this.brain.ChargeActionData.maxAttackDistanceX)
            {
                // If no charge path is found, the action ends instead of trying again from another
                // position.
                if (Charge(brain.chargeMaxDistance, brain.chargeMinDistance, out chargeDest))
                {
                    brain.StopMoving();
                    brain.FaceTarget();
                    // Turning this off keeps the facing set here for the wind-up and the charge.
                    brain.alwaysFaceTarget = false;
                    brain.enemyAnimation.PlayOnce(brain.chargeStartAnimName, speedFactor: brain.chargeStartAnimSpeed);
                    currentState = State.Starting;
                }
                else
                {
                    complete = true;
                }
            }
            // close the distance
            else
            {
                // Force brain to moving
                Vector3 dest = Vector3.zero;
                // The approach point sits 1.5 × chargeMinDistance from the target, on the brain's
                // own side. For example, with chargeMinDistance 2, the target at x 10 and the
                // brain at x 4, the point is at x 7.
                if (brain.transform.position.x < this.brain.Target.position.x)
                {
                    dest = brain.Target.position - (Vector3.right * brain.chargeMinDistance * 1.5f);
                }
                else
                {
                    dest = brain.Target.position + (Vector3.right * brain.chargeMinDistance * 1.5f);
                }
                if (CameraSystem.Instance != null)
                {
                    Vector2 bounds = CameraSystem.Instance.GetCameraBounds();
                    // The camera bounds give the minimum x in bounds.x and the maximum x in
                    // bounds.y, so the approach point stays on screen.
                    if (dest.x < bounds.x)
                    {
                        dest.x = bounds.x;
                    }
                    else if (dest.x > bounds.y)
                    {
                        dest.x = bounds.y;
                    }
                }
                Vector3 destination = Vector3.zero;
                
                if (NavUtils.FindValidPathPosition(brain.transform.position, dest, Int32.MaxValue, 5, out destination))
                {
                    brain.Destination = destination;
                }
                else
                {
                    brain.StopMoving();
                }
                
                // Lower shield if we're running
                if (brain.ShieldBlock != null)
                {
                    brain.ShieldBlock.isBlocking = false;
                }
            }
        }

        // Start charge up
		else if (currentState == State.Starting)
		{
            // This short lock is renewed every tick, so the brain holds still for the whole
            // wind-up.
            brain.SetMoveLock(0.1f);

            // Keep shield down during charge up
            if (brain.ShieldBlock != null)
            {
                brain.ShieldBlock.isBlocking = false;
            }

            // A positive chargeStartAnimEndTime lets the charge begin before the wind-up clip
            // finishes.
            if (!brain.enemyAnimation.IsPlaying(brain.chargeStartAnimName)
                || (brain.chargeStartAnimEndTime > 0 && brain.enemyAnimation.CurrentAnimationTime >= brain.chargeStartAnimEndTime))
            {
                currentState = State.Charging;

                if (brain.NavAgent != null) 
                {
                    // With the agent on, the movement below goes through NavAgent.Move or Warp
                    // instead of setting the transform directly.
                    brain.NavAgent.enabled = true;
                }
            }
		}
		
		// Do the charge, navigate normally until we hit the destination
		// Or until the destination is reached
		else if (currentState == State.Charging)
		{
            // The 0.1 tolerance allows for float drift. The step below snaps exactly onto
            // chargeDest when it would overshoot. A charge still short of it after maxWaitTime
            // ends too.
            if (Vector3.Distance(brain.transform.position, chargeDest) <= 0.1f || chargingTime >= maxWaitTime)
            {
                if (brain.CurrentAttackData != null)
                {
                    // The attack zone is switched off and cleared, so the charge can no longer hit
                    // anything once it ends.
                    brain.CurrentAttackData.attackZone.gameObject.SetActive(false);
                    brain.CurrentAttackData = null;
                }
                
                brain.enemyAnimation.ForceLooped();
                // DontRequireReceiver avoids an error when no component handles ResetRoundTimer.
                brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
    
                brain.StopMoving();
                complete = true;
            }
            else
            {
                chargingTime += deltaTime;
                
                if (brain.ShieldBlock != null)
                {
                    brain.ShieldBlock.isBlocking = true;
                    brain.ShieldBlock.blockingDirection = brain.Direction;
                }
        
                // Move the brain towards the charge dest
                Vector3 oldPosition = brain.transform.position;
                float distance = brain.chargeSpeed * deltaTime;
                float nextDistance = Vector3.Distance(brain.transform.position, chargeDest);
                // When this step would overshoot, the brain snaps onto chargeDest. For example,
                // with chargeSpeed 10 and deltaTime 0.05 the step is 0.5; with 0.3 left, the brain
                // snaps onto the point and the next tick ends the charge.
                if (distance >= nextDistance)
                {
                    if (brain.NavAgent != null && brain.NavAgent.enabled)
                    {
                        brain.NavAgent.Warp(chargeDest);
                    }
                    else
                    {
                        brain.transform.position = chargeDest;
                    }
                }
                else
                {
                    Vector3 dir = (chargeDest - brain.transform.position).normalized;
                    if (brain.NavAgent != null && brain.NavAgent.enabled)
                    {
                        brain.NavAgent.Move(dir * distance);
                    }
                    else
                    {
                        brain.transform.position += dir * distance;
                    }
                }
        
                // Update speed
                brain.Speed = deltaTime > 0 ? Mathf.Max(Mathf.Abs(brain.transform.position.x - oldPosition.x), Mathf.Abs(brain.transform.position.z - oldPosition.z)) / deltaTime : 0;
                
                // Update animation
                if (brain.Speed > 0 && !String.IsNullOrEmpty(brain.chargeAnimName))
                {
                    float animSpeed = brain.enemyAnimation.runSpeedMultiplier;
                    // The clip is scaled by how much faster the charge is than a run.
                    float animTimeScale = brain.chargeSpeed / brain.runSpeed;

                    if (!brain.enemyAnimation.IsPlaying(brain.chargeAnimName))
                    {
                        brain.enemyAnimation.PlayOnce(brain.chargeAnimName, speedFactor: animSpeed * animTimeScale);
                    }
                }
                
				// The zone switches on once, after 0.1 s of actual movement.
				if (brain.Speed > 0 && brain.CurrentAttackData != null && !(brain.CurrentAttackData.attackZone.gameObject.activeSelf) && chargingTime >= 0.1f)
				{
					brain.CurrentAttackData.attackZone.gameObject.SetActive(true);
				}
            }
		}
	}
	
	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
        
	}

	public override void OnAttackSuccess(GameObject target)
	{
	}
	
	/// <summary>
	/// This tries a straight path of maxDistance first, then falls back to minDistance. The
	/// direction depends only on which side of the target the brain is on along x. On success it
	/// sets CurrentAttackData and faces the target; on failure it returns false with dest set to
	/// zero.
	/// </summary>
	private bool Charge(float maxDistance, float minDistance, out Vector3 dest)
	{
		// Same level, charge at the target
		if (this.brain.Target != null && this.brain.ChargeActionData != null)
		{
			Vector3 charge = Vector3.zero;
            // When the target is at exactly the same x, the charge goes right.
            Vector3 attackDir = brain.Target.position.x < brain.transform.position.x ? -Vector3.right : Vector3.right;
            Vector3 potentialChargeDest = brain.transform.position + (attackDir * maxDistance);
            bool destSet = NavUtils.FindStraightPathPosition(brain.transform.position, potentialChargeDest, Int32.MaxValue, 0.5f, out charge);
            if (!destSet)
            {
                potentialChargeDest = brain.transform.position + (attackDir * minDistance);
                destSet = NavUtils.FindStraightPathPosition(brain.transform.position, potentialChargeDest, Int32.MaxValue, 0.5f, out charge);
            }
			if (destSet)
			{
				Debug.Log("Charging for " + Vector3.Distance(brain.transform.position, charge));
				dest = charge;
				brain.CurrentAttackData = brain.ChargeActionData;
				brain.FaceTarget();
				return true;
			}
		}
		
		dest = Vector3.zero;
		return false;
	}
}
