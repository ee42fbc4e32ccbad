/*
 * Runs an enemy power attack as a queued combat action that neither interrupts nor damage can
 * cancel. Each tick first ends it on a lost target, grappling or knockdown. It then applies a
 * one-time lunge push once the attack's Spine track passes its lunge delay. Before starting, it
 * moves the brain toward a point near the target, and once in range it waits out a random reaction
 * time before StartAttack plays the animation; an approach lasting MaxTime seconds gives up. After
 * starting, it ends when the animation stops, resetting the round timer and hiding the attack
 * zone.
 */
using System;

using UnityEngine;

using Spine;

public class PowerAttackAction : QueuedAction
{
    public const string Name = "PowerAttack";
    /// <summary>
    /// Seconds of approach allowed before an unstarted attack gives up. approachTime keeps counting
    /// after the attack starts but is then ignored.
    /// </summary>
    public const float MaxTime = 3.0f;

    public const float MinReactionTime = 0.05f;
    public const float MaxReactionTime = 0.25f;
    /// <summary>
    /// Delay drawn between the two bounds above. It must run down while the target is in range
    /// before the attack starts.
    /// </summary>
    protected float reactionTime;

    protected EnemyBrain brain;
    protected bool complete;
    protected bool started;
    /// <summary>
    /// Set by StartAttack when the attack has a lunge distance, and cleared once the push is
    /// decided, so the push is applied at most once.
    /// </summary>
    protected bool lunge;
    protected float approachTime;

    protected string animName = string.Empty;
    
    protected float attackDistanceFudgeFactor;

    protected EnemyBrain.AttackActionData attackData = null;
    /// <summary>
    /// Spine track found playing the attack animation, read each tick to time the lunge against
    /// lungeDelay.
    /// </summary>
    TrackEntry attackTrack = null;

    public PowerAttackAction(EnemyBrain parent, string attackName, float distanceFudge)
    {
        actionType = QueuedActionType.Combat;
        brain = parent;
        approachTime = 0.0f;
        reactionTime = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);
        // Looks the attack up by name on the brain; a null result makes StartAttack return without
        // attacking.
        attackData = brain.FindAttackActionData(attackName);
        attackDistanceFudgeFactor = distanceFudge;
    }
    public PowerAttackAction(EnemyBrain parent, EnemyBrain.AttackActionData attack, float distanceFudge)
    {
        actionType = QueuedActionType.Combat;
        brain = parent;
        approachTime = 0.0f;
        reactionTime = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);
        attackData = attack;
        attackDistanceFudgeFactor = distanceFudge;
    }

	public override string GetName()
	{
        return Name;
	}

	public override bool IsComplete()
	{
        return complete;
	}

    public override bool CanInterrupt(QueuedActionType actionType, string actionName)
    {
        return false; //do not allow me to be interrupted
    }

    public override void Interrupt()
    {
    }

	public override void Tick(float deltaTime)
	{
        //No more target! just die
        if (brain.Target == null || brain.IsGrappling || brain.IsKnockedDown)
        {
            complete = true;
            if (attackData != null && attackData.attackZone != null)
            {
                attackData.attackZone.gameObject.SetActive(false);
            }
            return;
        }

        if (attackData != null && lunge)
        {
            TrackEntry track = attackTrack;
            if (track != null)
            {
                if (track.Time >= attackData.lungeDelay)
                {
                    // A charged attack lunges only after its charge finishes, unless its
                    // chargeTime is negative.
                    if (!attackData.charged || attackData.chargeTime < 0.0f || attackData.chargeTime >= attackData.chargeDuration)
                    {
                        //set lunge
                        lunge = false;
                        float xDist = Mathf.Abs(brain.CachedTransform.position.x - brain.Target.position.x);
                        // Targets within half the attack's X range get no push unless
                        // forceFullLunge is set.
                        if (xDist > attackData.maxAttackDistanceX * 0.5f || attackData.forceFullLunge)
                        {
                            // The push scales with how far past half range the target is. Example:
                            // maxAttackDistanceX 4 and xDist 3 give (3 - 2) / 2 = 0.5 of
                            // maxLungeDistance.
                            float percent = Mathf.Clamp01((xDist - (attackData.maxAttackDistanceX * 0.5f)) / (attackData.maxAttackDistanceX * 0.5f));
                            if (attackData.forceFullLunge)
                            {
                                percent = 1.0f;
                            }
                            // Push time is the lunge duration (0.2 if unset) divided by attack
                            // speed. With 0.3 and 1.5 that is 0.2, so a maxLungeDistance of 2 at
                            // 0.5 gives a force of 5 for 0.2 seconds, negated when brain.Direction
                            // is negative.
                            float forceTime = (attackData.lungeDuration > 0.0f ? attackData.lungeDuration : 0.2f) / (attackData.attackSpeed > 0f ? attackData.attackSpeed : 1f);
                            float force = attackData.maxLungeDistance * percent / forceTime;
                            if (brain.Direction < 0)
                            {
                                force = -force;
                            }
                            brain.ForcePush(force, forceTime);
                        }
                    }
                }
            }
        }

        approachTime += deltaTime;
        // Only an unstarted attack times out; a started one is left to finish its animation.
        if (approachTime >= MaxTime && !started)
        {
            complete = true;
            brain.CurrentAttackData = null;
        }
		else
		{
            if (started)
            {
                //Continue doing the attack
                if (!brain.enemyAnimation.IsPlaying(animName))
                {
                    brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                    if (attackData.attackZone != null)
                    {
                        attackData.attackZone.gameObject.SetActive(false);
                    }
                    complete = true;
                }
            }
            else
            {
                float zDist = Mathf.Abs(brain.CachedTransform.position.z - brain.Target.position.z);
                float xDist = Mathf.Abs(brain.CachedTransform.position.x - brain.Target.position.x);
                if ((zDist <= brain.maxAttackDistanceZ)
                    && (xDist <= attackData.maxAttackDistanceX + attackDistanceFudgeFactor))
                {
                    //We have some reaction time
                    reactionTime -= TimeUtils.deltaTime;
                    if (reactionTime <= 0.0f && brain.pauseTime <= 0.0f)
                    {
                        StartAttack();
                    }
                }
                else
                {
                    Vector3 dest = Vector3.zero;
                    // The approach point sits three quarters of the brain's X attack distance from
                    // the target, on the enemy's current side. A new waypoint is set only when
                    // this point is more than 0.1 units from the current destination.
                    if (brain.CachedTransform.position.x < brain.Target.position.x)
                    {
                        dest = brain.Target.position - (Vector3.right * brain.MaxAttackDistanceX) * 0.75f;
                    }
                    else
                    {
                        dest = brain.Target.position + (Vector3.right * brain.MaxAttackDistanceX) * 0.75f;
                    }
                    if (Vector3.Distance(dest, brain.Destination) > 0.1f)
                    {
                        // If the near-side waypoint is rejected, the mirrored point on the far
                        // side of the target is tried instead.
                        if (!brain.SetWaypoint(dest))
                        {
                            if (brain.CachedTransform.position.x < brain.Target.position.x)
                            {
                                dest = brain.Target.position + (Vector3.right * brain.MaxAttackDistanceX) * 0.75f;
                            }
                            else
                            {
                                dest = brain.Target.position - (Vector3.right * brain.MaxAttackDistanceX) * 0.75f;
                            }
                            brain.SetWaypoint(dest);
                        }
                    }
                }
            }
        }
    }

	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
        //Do not allow a power attack to be interrupted
	}

	public override void OnAttackSuccess(GameObject target)
	{
  
	}

	protected virtual void StartAttack()
	{
        if (attackData == null) { return; }
        if (attackData.attackZone != null)
        {
            attackData.attackZone.gameObject.SetActive(false);
        }
        // Cancels any iTween or LeanTween tweens running on the enemy's GameObject before the
        // attack begins.
        iTween.Stop(brain.gameObject);
        LeanTween.cancel(brain.gameObject);

        animName = attackData.animName;
        brain.CurrentAttackData = attackData;
        brain.StopMoving(PowerAttackAction.MaxReactionTime);
        brain.FaceTarget();

        brain.enemyAnimation.spineAnimation.state.TimeScale = 1f;
        // Playback speed is the attack speed (1 when it is not positive) times the brain's attack
        // speed bonus.
        brain.enemyAnimation.PlayOnce(animName, 0f, (attackData.attackSpeed > 0f ? attackData.attackSpeed : 1f) * brain.AttackSpeedBonus, 0f, attackData.animStartTime);
        brain.PlaySwipe(attackData);
        started = true;

        //reset the reaction times
        reactionTime = UnityEngine.Random.Range(MinReactionTime, MaxReactionTime);

        float xDist = Mathf.Abs(brain.CachedTransform.position.x - brain.Target.position.x);
        if (attackData != null && attackData.maxLungeDistance > 0.0f)
        {
            lunge = true;
            int trackLayer = 0;
            // Scans Spine track indices upward from 0 until it finds the track whose current
            // animation is the attack just played.
            while (attackTrack == null)
            {
                TrackEntry track = brain.enemyAnimation.spineAnimation.state.GetCurrent(trackLayer);
                if (track.Animation.Name == attackData.animName)
                {
                    attackTrack = track;
                }
                ++trackLayer;
            }
        }
    }
}
