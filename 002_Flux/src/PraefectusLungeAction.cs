/*
 * Drives one queued combat lunge for a PraefectusEquitumBrain as a four-state machine, advanced
 * once per Tick. In Moving, the brain approaches a point beside the target until it is within
 * attack range, or until maxWaitTime runs out. In Starting, it waits for the attack animation to
 * reach the brain's lunge start time. In Lunging, it pushes the brain along X each frame until the
 * lunge end time, and in Ending it waits for the animation to finish. Destination,
 * CurrentAttackData and the animation are state shared with the brain and changed here; for edge
 * lunges the lunge part of the animation is retimed to match the travel time to the camera bound.
 */
using UnityEngine;

public class PraefectusLungeAction : QueuedAction
{
    public const string Name = "PraefectusLunge";

    /// <summary>
    /// The owning brain: read for positions, tuning values and animation, and written for
    /// Destination and CurrentAttackData.
    /// </summary>
    private PraefectusEquitumBrain brain;

    private bool complete = false;

    private bool started = false;

    /// <summary>
    /// When false, Moving skips the approach and starts the attack on the first Tick that passes
    /// the guards.
    /// </summary>
    private bool canMove;

    private bool lungeToEdge;

    /// <summary>
    /// Limit in seconds on the Moving state; currentTime adds up deltaTime only while in that
    /// state.
    /// </summary>
    private float maxWaitTime;

    private float currentTime;

    private float lungeSpeed;

    /// <summary>
    /// Time scale applied to the attack track during Lunging; it stays 1 unless it is retimed for
    /// an edge lunge.
    /// </summary>
    private float lungeAnimSpeed;

    private EnemyBrain.AttackActionData actionData;

    /// <summary>
    /// Spine track found by animation name; it stays null when no track matches or the lunge is not
    /// to the edge, and then no retiming happens.
    /// </summary>
    private Spine.TrackEntry animTrack;

    /// <summary>
    /// -1, 1 or 0 for starting left of, right of or inside the camera bounds with margin 2; it is
    /// set only for edge lunges and otherwise keeps its default of 0.
    /// </summary>
    private int lungeStartSide;

    private State currentState = State.Moving;

    enum State
    {
        Moving,
        Starting,
        Lunging,
        Ending
    }

    /// <summary>
    /// Edge lunges use 2.5 times the brain's shortLungeSpeed, so a speed of 4 becomes 10 units per
    /// second.
    /// </summary>
    public PraefectusLungeAction(PraefectusEquitumBrain parent, bool goToEdge = false, bool followPlayer = true, float maxTime = 5f)
    {
        this.actionType = QueuedActionType.Combat;

        this.brain = parent;

        this.maxWaitTime = maxTime;

        this.actionData = parent.LungeActionData;

        this.canMove = followPlayer;

        this.lungeToEdge = goToEdge;

        this.lungeAnimSpeed = 1.0f;

        this.lungeSpeed = this.brain.shortLungeSpeed;
        
        if (this.lungeToEdge)
        {
            this.lungeSpeed *= 2.5f;
        }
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

    /// <summary>
    /// Stops pathing by setting the destination to the brain's own position, then marks the action
    /// complete.
    /// </summary>
    public override void Interrupt()
    {
        this.brain.Destination = this.brain.transform.position;
        this.complete = true;
    }

    public override void Tick(float deltaTime)
    {
        // Missing attack data, or any brain status other than None, ends the action at once in
        // every state.
        if (this.actionData == null || this.brain.CurrentStatus != EnemyBrain.ActionStatus.None)
        {
            complete = true;
            return;
        }

        if (this.brain == null || this.brain.Target == null)
        {
            complete = true;
            return;
        }

        if (this.currentState == State.Moving)
        {
            // Range is checked per axis: Z against the brain's maxAttackDistanceZ and X against
            // the action data's maxAttackDistanceX.
            float zDiff = Mathf.Abs(this.brain.CachedTransform.position.z - this.brain.Target.position.z);

            float xDiff = Mathf.Abs(this.brain.CachedTransform.position.x - this.brain.Target.position.x);

            this.currentTime += deltaTime;

            // The timeout applies only while approaching; once the attack starts, the animation
            // decides when the action completes.
            if (this.currentTime >= this.maxWaitTime)
            {
                this.complete = true;
                return;
            }

            if (!canMove || (zDiff <= this.brain.maxAttackDistanceZ && xDiff <= actionData.maxAttackDistanceX))
            {
                this.brain.StopMoving(0.25f);
                this.brain.FaceTarget();

                // Starting, Lunging and Ending all poll this animation by name to detect when it
                // stops.
                this.brain.enemyAnimation.PlayOnce(actionData.animName, 0f, this.actionData.attackSpeed, 0f, 0f);
                
                if (actionData.attackZone != null)
                {
                    // Empties the zone's excludedSources before this attack, so entries from an
                    // earlier use of the zone don't carry over.
                    this.actionData.attackZone.excludedSources.Clear();
                }

                this.brain.CurrentAttackData = actionData;

                if (this.lungeToEdge && CameraSystem.Instance != null)
                {
                    float diffX = 0f;

                    // The bounds are used as x = left edge and y = right edge with margin 2, and
                    // the facing direction picks which edge the lunge runs to.
                    Vector2 lungeBounds = CameraSystem.Instance.GetCameraBounds(2f);

                    if (this.brain.Direction >= 0)
                    {
                        diffX = lungeBounds.y - this.brain.CachedTransform.position.x;
                    }
                    else
                    {
                        diffX = lungeBounds.x - this.brain.CachedTransform.position.x;
                    }

                    float calculatedLungeTime = Mathf.Abs(diffX / this.lungeSpeed);

                    // Scales the start-to-end animation segment to last the travel time. With
                    // diffX 10 and lungeSpeed 10 the lunge takes 1 second, so a segment from 0.4
                    // to 0.9 gets a time scale of 0.5 / 1 = 0.5.
                    this.lungeAnimSpeed = (this.brain.lungeAnimEndTime - this.brain.lungeAnimStartTime) / calculatedLungeTime;
                
                    this.animTrack = null;

                    int trNum = 0;
                    
                    // Scans Spine tracks from 0 upward until the first empty slot and takes the
                    // first track whose animation name matches the attack.
                    Spine.TrackEntry tr = this.brain.enemyAnimation.spineAnimation.state.GetCurrent(trNum);

                    while (tr != null)
                    {
                        if (tr.Animation.Name == actionData.animName)
                        {
                            animTrack = tr;
                            break;
                        }

                        trNum++;

                        tr = this.brain.enemyAnimation.spineAnimation.state.GetCurrent(trNum);
                    }

                    // The danger prompt is placed 1.5 units above the brain when CenterOfMass is
                    // null, and is attached to CenterOfMass otherwise.
                    if (this.brain.CenterOfMass == null)
                    {
                        SingletonResource<PromptManager>.Instance.CreateDangerPrompt(this.brain.CachedTransform.position + Vector3.up * 1.5f, this.brain.Target, 1f, true);
                    }
                    else
                    {
                        SingletonResource<PromptManager>.Instance.CreateDangerPrompt(this.brain.CenterOfMass.transform, this.brain.Target, 1f, true);
                    }

                    // Records whether the lunge starts outside the bounds, so Lunging can stop the
                    // movement once the brain passes out the opposite side.
                    if (this.brain.CachedTransform.position.x < lungeBounds.x)
                    {
                        this.lungeStartSide = -1; 
                    }
                    else if (this.brain.CachedTransform.position.x > lungeBounds.y)
                    {
                        this.lungeStartSide = 1; 
                    }
                    else
                    {
                        this.lungeStartSide = 0;
                    }

                    this.currentState = State.Starting;
                }
                else
                {
                    this.currentState = State.Starting;
                }
            }
            else
            {
                Vector3 targetPos = Vector3.zero;

                if (this.brain.CachedTransform.position.x < this.brain.Target.position.x)
                {
                    // Aims at a point on the brain's side of the target at 75% of
                    // maxAttackDistanceX (4 gives 3 units), so arriving there falls inside the X
                    // range.
                    targetPos = this.brain.Target.position - Vector3.right * actionData.maxAttackDistanceX * 0.75f;
                }
                else
                {
                    targetPos = this.brain.Target.position + Vector3.right * actionData.maxAttackDistanceX * 0.75f;
                }

                if (CameraSystem.Instance != null)
                {
                    // The approach point is clamped into the camera bounds with margin 1, so the
                    // brain never paths to a point outside them.
                    Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
                    
                    if (targetPos.x < cameraBounds.x)
                    {
                        targetPos.x = cameraBounds.x;
                    }
                    else if (targetPos.x > cameraBounds.y)
                    {
                        targetPos.x = cameraBounds.y;
                    }
                }

                Vector3 validPos = Vector3.zero;

                // If no valid path position is found, the brain stops instead of keeping its old
                // destination.
                if (NavUtils.FindValidPathPosition(this.brain.CachedTransform.position, targetPos, int.MaxValue, 5.0f, out validPos))
                {
                    this.brain.Destination = validPos;
                }
                else
                {
                    this.brain.StopMoving(0.25f);
                }
            }
        }
        else if (this.currentState == State.Starting)
        {
            // Runs every Tick, so the 0.1-second lock keeps being renewed until Lunging begins.
            this.brain.SetMoveLock(0.1f);

            if (!this.brain.enemyAnimation.IsPlaying(actionData.animName))
            {
                this.complete = true;
                return;
            }

            if (this.brain.enemyAnimation.CurrentAnimationTime >= this.brain.lungeAnimStartTime)
            {
                if (this.animTrack != null)
                {
                    // Changes the track speed so the lunge segment lasts exactly the computed
                    // travel time.
                    this.animTrack.TimeScale = this.lungeAnimSpeed;
                }
                
                this.currentState = State.Lunging;
            }
        }
        else if (this.currentState == State.Lunging)
        {
            if (!this.brain.enemyAnimation.IsPlaying(actionData.animName))
            {
                this.complete = true;
                return;
            }

            // At the lunge end time the track speed returns to 1, the attack zone is switched off
            // and CurrentAttackData is cleared, so the rest of the animation plays with the zone
            // inactive.
            if (this.brain.enemyAnimation.CurrentAnimationTime >= this.brain.lungeAnimEndTime)
            {
                if (this.animTrack != null)
                {
                    this.animTrack.TimeScale = 1f;
                }

                if (this.brain.CurrentAttackData != null)
                {
                    this.brain.CurrentAttackData.attackZone.gameObject.SetActive(false);

                    this.brain.CurrentAttackData = null;
                }

                this.brain.StopMoving(0.25f);
                
                this.currentState = State.Ending;
            }
            else
            {
                Vector3 targetPos = this.brain.CachedTransform.position;

                Vector3 movement = Vector3.zero;

                // The distance per Tick scales with frame time: lungeSpeed 10 at a deltaTime of
                // 0.02 moves 0.2 units.
                float movementX = this.lungeSpeed * deltaTime;

                bool moveValid = true;
                
                // Without a camera system the bounds are unlimited, as in the Moving state.
                Vector2 cameraBounds = CameraSystem.Instance != null ? CameraSystem.Instance.GetCameraBounds(2f) : new Vector2(float.NegativeInfinity, float.PositiveInfinity);

                // A lunge that began right of the bounds halts once the brain is left of the left
                // bound, and one that began left halts once it is past the right bound; a start
                // inside the bounds (0) never halts here.
                if (this.lungeStartSide > 0)
                {
                    if (this.brain.CachedTransform.position.x < cameraBounds.x)
                    {
                        moveValid = false;
                    }
                }

                if (this.lungeStartSide < 0)
                {
                    if (this.brain.CachedTransform.position.x > cameraBounds.y)
                    {
                        moveValid = false;
                    }
                }

                if (moveValid)
                {
                    // Only a Direction of 1 or more moves right, and anything lower moves left.
                    // The move goes through NavAgent when the brain has one; otherwise the
                    // transform is moved directly.
                    Vector3 actualMovementVector = this.brain.Direction >= 1 ? Vector3.right : -Vector3.right;

                    if (this.brain.NavAgent != null)
                    {
                        this.brain.NavAgent.Move(actualMovementVector * movementX);
                    }
                    else
                    {
                        this.brain.CachedTransform.position += actualMovementVector * movementX;
                    }
                }
            }
        }
        else if (this.currentState == State.Ending)
        {
            if (!this.brain.enemyAnimation.IsPlaying(actionData.animName))
            {
                // When the animation ends, ResetRoundTimer is sent to the brain's GameObject, and
                // no receiver is required.
                this.brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);

                this.brain.StopMoving(0.25f);

                this.complete = true;
            }
        }
    }

    /// <summary>
    /// Damage and hit callbacks are empty, so neither one changes the lunge.
    /// </summary>
    public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
    {
        
    }
    
    public override void OnAttackSuccess(GameObject target)
    {
        
    }
}
