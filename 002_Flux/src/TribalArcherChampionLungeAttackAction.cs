/*
 * Queued combat action that moves the archer champion to a striking distance on x, plays a hop,
 * then an attack that can carry a timed forward lunge. Tick runs it in phases: approach by
 * waypoints until the target is close enough on z and far enough on x; the hop phase (lunging)
 * until the hop ends or reaches DodgeAnimInterruptTime; then the attack, whose Spine track is
 * found so a LeanTween move can start after lungeDelay. The action finishes when the attack
 * animation stops. It also finishes early if the brain loses control, or if the hop hasn't started
 * within 3 seconds.
 */
using UnityEngine;

using Spine;

public class TribalArcherChampionLungeAttackAction : QueuedAction
{
    public const string Name = "ArcherChampionLungeAttack";
    /// <summary>
    /// Compared against the hop animation's current time; once reached, the attack starts even
    /// though the hop is still playing.
    /// </summary>
    public const float DodgeAnimInterruptTime = ( 0.6666667f );

    TribalArcherChampionBrain brain;
    bool complete = false;
    bool started = false;
    /// <summary>
    /// True only while waiting for the hop animation to end, before the attack is played.
    /// </summary>
    bool lunging = false;
    /// <summary>
    /// Set when an attack with a lunge is playing and the tween has not been started yet.
    /// </summary>
    bool lunge = false;
    EnemyBrain.AttackActionData attackData = null;
    float minLungeDist = 1; //dont lunge close or will be hit by melee
    /// <summary>
    /// Grows on every tick, but only checked before the hop has started.
    /// </summary>
    float approachTime = 0;

    TrackEntry attackTrack = null;

    public TribalArcherChampionLungeAttackAction( TribalArcherChampionBrain parent, EnemyBrain.AttackActionData attack, float minDist )
    {
        actionType = QueuedActionType.Combat;
        brain = parent;
        attackData = attack;
        this.minLungeDist = minDist;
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
        // Any action may interrupt during the approach; once the hop begins, nothing can.
        return !started;
    }

    public override void Interrupt()
    {
        // Sets the destination to the current position so the brain stops where it stands.
        brain.Destination = brain.transform.position;
        complete = true;
    }

    public override void Tick(float deltaTime)
    {
        //When not in control
        if (brain.Target == null || brain.IsAirborn || brain.IsFloored || brain.Vitals.IsDead)
        {
            this.complete = true;
            attackData.attackZone.gameObject.SetActive(false);
            return;
        }

        //cancel if taking too long, wont be accurate in this case
        this.approachTime += deltaTime;
        // At 60 ticks per second this is about 180 approach ticks. Clearing CurrentAttackData
        // leaves no stale attack on the brain.
        if (this.approachTime >= 3 && !started)
        {
            this.complete = true;
            brain.CurrentAttackData = null;
            return;			
        }
        //handles lunge
        if (attackData != null && lunge && attackTrack != null && attackTrack.Time >= attackData.lungeDelay)
        {
            // Cleared at once so the tween is started only once per attack.
            lunge = false;
            // Direction below zero lunges left. For example, a maxLungeDistance of 2 with
            // Direction -1 gives an offset of (-2, 0, 0). A lungeDuration of zero or less falls
            // back to 0.2.
            Vector3 lungePos = (brain.Direction < 0 ? -Vector3.right : Vector3.right) * attackData.maxLungeDistance;       
                LeanTween.move(brain.gameObject, brain.transform.position + lungePos, attackData.lungeDuration > 0 ? attackData.lungeDuration : 0.2f);
        }
       
        //the meat of the action
        if (started)
        {
            //wait for the dodge anim to finish
            if (lunging)
            {
                //passed the interrupt time, moving on
                if (!brain.enemyAnimation.IsPlaying(brain.hopAnimName) || (brain.enemyAnimation.IsPlaying(brain.hopAnimName) && brain.enemyAnimation.CurrentAnimationTime >= DodgeAnimInterruptTime))
                {
                    lunging = false;
                    brain.StopMoving(0.25f);
                    brain.CurrentAttackData = attackData;
                    brain.enemyAnimation.spineAnimation.state.TimeScale = 1;
                    // The speed passed is attackSpeed times AttackSpeedBonus, for example 1.2 ×
                    // 1.5 = 1.8.
                    brain.enemyAnimation.PlayOnce(attackData.animName, 0, attackData.attackSpeed * brain.AttackSpeedBonus, 0, attackData.animStartTime);
                    brain.PlaySwipe(attackData);

                    //if lunge, start track ptr 
                    if (attackData != null && attackData.maxLungeDistance > 0)
                    {
                        lunge = true;

                        //ptr that smells odd but this is the only reliable way to get the track
                        int track = 0;
                        // Scans tracks from 0 upward and ends only when a track playing
                        // attackData.animName is found.
                        while (attackTrack == null)
                        {
                            var curTrack = brain.enemyAnimation.spineAnimation.state.GetCurrent(track);
                            if (curTrack.Animation.Name == attackData.animName)
                            {
                                attackTrack = curTrack;
                            }

                            track++;
                        }
                    }
                    
                }
            }
            //ended the length of the attack
            else if (!brain.enemyAnimation.IsPlaying(attackData.animName))
            {
                brain.CurrentAttackData = null;
                // DontRequireReceiver means no error is raised if no component handles
                // ResetRoundTimer.
                brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                attackData.attackZone.gameObject.SetActive(false);
                complete = true;
            }
        }
        else
        {
            float z = Mathf.Abs( brain.transform.position.z - brain.Target.position.z );

            // Z and x gaps are checked separately: z must be within reach, and x must not be too
            // close.
            float dist = Mathf.Abs( brain.transform.position.x - brain.Target.position.x );
                        
            //target is in range and not too close, start the hop before the lunge
            if ( z <= brain.maxAttackDistanceZ && dist >= minLungeDist )
            {
                brain.StopMoving( 0.25f );
                brain.FaceTarget();
                brain.enemyAnimation.PlayOnce(brain.hopAnimName, 0, 1.25f, 0);
                started = true;
                lunging = true;
                
            }
            //else keep repositioning if not at right distance
            else
            {
                Vector3 pos = brain.transform.position;
                // The goal is 90% of the dodge lunge reach from the target, on the side the
                // champion is already on. For example, speed 5 × time 0.4 × 0.9 = 1.8.
                float checkDist = brain.dodgeLungeSpeed * brain.dodgeLungeTime * 0.9f;
                if(brain.transform.position.x < brain.Target.position.x)
                {
                    pos = brain.Target.position - (Vector3.right * checkDist);
                }
                else
                {
                    pos = brain.Target.position + (Vector3.right * checkDist);
                }

                if(CameraSystem.Instance != null)
                {
                    // bounds.x is used as the lowest allowed x and bounds.y as the highest.
                    Vector2 bounds = CameraSystem.Instance.GetCameraBounds();
                    if(pos.x < bounds.x)
                    {
                        pos.x = bounds.x;
                    }
                    else if (pos.x > bounds.y)
                    {
                        pos.x = bounds.y;
                    }
                    
                }

                Vector3 finalPos = Vector3.zero;
                // If no valid path position is found, the champion stops rather than keeping its
                // old waypoint.
                if (NavUtils.FindValidPathPosition(brain.transform.position, pos, int.MaxValue, 1f, out finalPos))
                {
                    brain.SetWaypoint(finalPos);
                }
                else
                {
                    brain.StopMoving(0.25f);
                }
            }
        }
    }

    /// <summary>
    /// Damage has no effect on this action.
    /// </summary>
    public override void OnDamaged(GameObject source, float baseDamage, Vector3 force )
    {
    }
}
