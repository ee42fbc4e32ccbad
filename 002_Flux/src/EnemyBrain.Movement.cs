/*
 * Chooses where this enemy moves and how it gets there, and handles the jumps, slides, hits and
 * voice lines that come with moving. Destination pickers (dodge, spread out, move around,
 * non-conflicting spot) end in SetWaypoint or the Destination setter, which fill navWaypoints from
 * a nav mesh path and set moveEnabled. StopMoving clears that list and moveLockTime holds further
 * movement. Jump, Drop and Leap instead set fallingVelocity, tweenDuration and currentStatus
 * (Falling or Leaping). A leap with a wind-up animation goes through Navigating, and the
 * DelayedLeap coroutine turns it into Leaping. Utterances chain through utteranceCoroutine, so a
 * new line waits for or replaces the one pending.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using Rewired;
using UnityEngine;
using UnityEngine.AI;

public partial class EnemyBrain : MonoBehaviour
{
    /// <summary>
    /// Empty hook that subclasses can override to react to knockdown recovery, direction changes
    /// and counterattacks; the base class does nothing here.
    /// </summary>
    protected virtual void NotifyStartKnockdownRecover()
    {
    }

    protected virtual void NotifyKnockdownRecover()
    {
    }

    protected virtual void NotifyChangeDirection(int oldDirection, int newDirection)
    {
    }

    protected virtual void NotifyCounterAttack()
    {
    }

    /// <summary>
    /// Default for enemies without children: no action name, and the child target position below is
    /// the zero vector.
    /// </summary>
    public virtual string GetChildAction(EnemyBrain brain)
    {
        return string.Empty;
    }

    public virtual Vector3 GetChildTargetPosition(EnemyBrain brain)
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Base enemies preload no reinforcements, so callers that loop up to this count do no work.
    /// </summary>
    public virtual int GetPreloadReinforcementCount()
    {
        return 0;
    }

    public virtual void PreloadReinforcement(int index, Vector3 spawnPos)
    {
    }

    /// <summary>
    /// Tries a sidestep of 1.5 units along +z or -z, picked at random, then the mirrored side, and
    /// takes the first reachable spot that is not in a hazard area. It returns false if both fail.
    /// </summary>
    public bool DodgeTarget()
    {
        InterruptAll();
        Vector3 offset = ((UnityEngine.Random.value < 0.5f) ? (-Vector3.forward) : Vector3.forward) * 1.5f;
        Vector3 destination = Vector3.zero;
        for (int i = 0; i < 2; i++)
        {
            // Searches within 5 units of the offset point for a spot that a valid path from the
            // current position reaches.
            if (NavUtils.FindValidPathPosition(myTransform.position, myTransform.position + offset, int.MaxValue, 5f, out destination))
            {
                int layerMask = NavUtils.GetLayerMask(destination, 0.25f);
                // A negative mask is let through along with any mask that has no Hazard bit set.
                if (layerMask < 0 || (layerMask & (1 << NavMesh.GetAreaFromName("Hazard"))) == 0)
                {
                    Destination = destination;
                    idleTime = 0f;
                    return true;
                }
            }
            // Flips to the other side for the second and last try.
            offset = -offset;
        }
        return false;
    }

    /// <summary>
    /// Moves away from the average of the unit vectors that point from each other enemy to this
    /// one. It tries distances from maxDist down in steps of 0.5 (maxDist 3 tries 3, 2.5, 2, 1.5, 1
    /// and 0.5) and takes the first reachable, non-hazard point, inside the camera when
    /// restrictToCamera is set.
    /// </summary>
    public bool SpreadOut(float maxDist, bool restrictToCamera = true)
    {
        InterruptAll();
        int otherCount = 0;
        Vector3 awayDirection = Vector3.zero;
        for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
        {
            if (AIBlackboard.Instance.Enemies[i] != this)
            {
                Vector3 away = myTransform.position - AIBlackboard.Instance.Enemies[i].transform.position;
                // If another enemy stands exactly here, Unity's Normalize gives the zero vector,
                // so that enemy adds nothing to the average.
                away.Normalize();
                awayDirection += away;
                otherCount++;
            }
        }
        if (otherCount > 0)
        {
            // The average is not normalized again. Enemies on opposite sides cancel out and
            // shorten the actual step, and in that case the loop may find only spots close to the
            // current position.
            awayDirection /= (float)otherCount;
            Vector3 destination = Vector3.zero;
            // A maxDist of zero or less skips the loop, and the method returns false.
            for (float spreadDist = maxDist; spreadDist > 0f; spreadDist -= 0.5f)
            {
                if (!restrictToCamera || CameraSystem.Instance.InsideCameraBounds(myTransform.position + awayDirection * spreadDist, 1f))
                {
                    if (NavUtils.FindValidPathPosition(myTransform.position, myTransform.position + awayDirection * spreadDist, int.MaxValue, 5f, out destination))
                    {
                        int layerMask = NavUtils.GetLayerMask(destination, 0.25f);
                        if (layerMask < 0 || (layerMask & (1 << NavMesh.GetAreaFromName("Hazard"))) == 0)
                        {
                            SetWaypoint(destination);
                            idleTime = 0f;
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Cuts the horizontal push of a drop when there is no floor for it. The floor test casts from
    /// 0.25 above down to 10 below. With no floor under checkPos, x is zeroed, so (4,2,0) becomes
    /// (0,2,0). With floor there but none at checkPos+force, x is halved, giving (2,2,0).
    /// </summary>
    public virtual Vector3 GetValidDropForce(Vector3 checkPos, Vector3 force)
    {
        Vector3 hitPoint = Vector3.zero;
        if (!NavUtils.Cast(checkPos + Vector3.up * 0.25f, checkPos - Vector3.up * 10f, int.MaxValue, 0.1f, out hitPoint))
        {
            return new Vector3(0f, force.y, force.z);
        }
        if (!NavUtils.Cast(checkPos + force + Vector3.up * 0.25f, checkPos + force - Vector3.up * 10f, int.MaxValue, 0.1f, out hitPoint))
        {
            return new Vector3(force.x * 0.5f, force.y, force.z);
        }
        return force;
    }

    /// <summary>
    /// Starts a free fall with the given velocity. It only works on enemies that can fall, and
    /// otherwise it logs an error and changes nothing.
    /// </summary>
    public virtual void Jump(Vector3 velocity, bool playKnockdownAnim = false)
    {
        if (!canFall)
        {
            Debug.LogError("Jump called when canFall is false");
            return;
        }
        fallingVelocity = velocity;
        currentStatus = ActionStatus.Falling;
        if (playKnockdownAnim && !string.IsNullOrEmpty(knockedDownAnimName))
        {
            enemyAnimation.PlayOnce(knockedDownAnimName, 0f, 1f, 0f, 0f);
            // The controller is turned off one frame later, after the knockdown clip has had a
            // frame to start.
            StartCoroutine(DelayedSetAnimationControllerEnabled(false, 1));
        }
    }

    /// <summary>
    /// Snaps the enemy over the nav mesh point found within 25 units below and lets it fall there
    /// from its current height with no velocity. fallTargetDest records where it will land.
    /// </summary>
    public virtual void Drop()
    {
        if (!canFall)
        {
            Debug.LogError("Drop called when canFall is false");
            return;
        }
        Vector3 dropPoint = Vector3.zero;
        if (NavUtils.Cast(myTransform.position + Vector3.up, myTransform.position - Vector3.up * 25f, int.MaxValue, 0.5f, out dropPoint))
        {
            fallTargetDest = dropPoint;
            fallTargetValid = true;
            // Only x and z come from the hit; keeping the current y makes the fall visible instead
            // of teleporting to the ground.
            dropPoint.y = myTransform.position.y;
            myTransform.position = dropPoint;
            fallingVelocity = Vector3.zero;
            currentStatus = ActionStatus.Falling;
        } else
        {
            Debug.LogError("Drop called with no nav mesh drop point found");
        }
    }

    /// <summary>
    /// Places the enemy at the camera x bound nearer its ground point, then launches it inward. It
    /// aborts if the start or the predicted landing is in a hazard, or if no nav mesh is found for
    /// the start.
    /// </summary>
    public virtual void LeapOnScreen(float speed = 8f, float upHeight = 2f, float offscreenPadding = -1f)
    {
        Vector3 position = Vector3.zero;
        if (NavUtils.Cast(myTransform.position + Vector3.up, myTransform.position - Vector3.up * 25f, int.MaxValue, 0.5f, out position))
        {
            Vector3 leapDirection = Vector3.right;
            Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(offscreenPadding);
            // bounds.x is the left edge and bounds.y the right one; the nearer edge wins, and the
            // leap heads toward the other.
            if (Mathf.Abs(cameraBounds.x - position.x) < Mathf.Abs(cameraBounds.y - position.x))
            {
                position.x = cameraBounds.x;
                leapDirection = Vector3.right;
            }
            else
            {
                position.x = cameraBounds.y;
                leapDirection = -Vector3.right;
            }
            // Snaps the edge point onto the nav mesh within 0.25 units; a miss ends in the
            // "offscreen start point" error.
            if (NavUtils.GetNearestPosition(position, 0.25f, int.MaxValue, out position))
            {
                int hazardMask = 1 << NavMesh.GetAreaFromName("Hazard");
                if ((NavUtils.GetLayerMask(position, 0.5f) & hazardMask) != 0)
                {
                    Debug.LogWarning("LeapOnScreen starting jump inside hazard");
                    return;
                }
                // Warp keeps an active agent in step with the new position; setting the transform
                // directly is used only when there is no enabled agent.
                if (navAgent != null && navAgent.enabled)
                {
                    navAgent.Warp(position);
                }
                else
                {
                    myTransform.position = position;
                }
                // The flight uses gravity scaled by 1.6. Launch speed is sqrt(2·h·g'): with
                // upHeight 2 and gravity -9.81, g' is 15.70 and the speed is about 7.92.
                float launchSpeed = Mathf.Sqrt(-2f * upHeight * Physics.gravity.y * 1.6f);
                fallingVelocity = leapDirection * speed + Vector3.up * launchSpeed;
                // Time in the air is 2·vy/g', about 1.01 s for the numbers above. At speed 8 the
                // landing lies about 8.1 units along leapDirection.
                tweenDuration = Mathf.Abs(2f * fallingVelocity.y / (Physics.gravity.y * 1.6f));
                Vector3 landingPos = position + leapDirection * speed * tweenDuration;
                // The landing check only looks 1 unit above and below the predicted point; if
                // nothing is found there, the leap goes ahead.
                if (NavUtils.Cast(landingPos + Vector3.up, landingPos - Vector3.up, int.MaxValue, 0.5f, out position))
                {
                    int layerMask = NavUtils.GetLayerMask(position, 0.25f);
                    if ((layerMask & hazardMask) != 0)
                    {
                        Debug.LogWarning("LeapOnScreen trying to jump into hazard");
                        return;
                    }
                }
                StopMoving();
                if (!string.IsNullOrEmpty(leapAnimName))
                {
                    // With a wind-up clip, movement is locked for its length and the status stays
                    // Navigating until DelayedLeap switches it to Leaping.
                    moveLockTime = leapData.animStartTime;
                    enemyAnimation.PlayOnce(leapAnimName, 0f, 1f, 0f, 0f);
                    currentStatus = ActionStatus.Navigating;
                    StartCoroutine(DelayedLeap());
                }
                else
                {
                    currentStatus = ActionStatus.Leaping;
                }
                enemyAnimation.enabled = true;
            } else
            {
                Debug.LogError("LeapOnScreen: offscreen start point not found");
            }
        } else
        {
            Debug.LogError("LeapOnScreen called with no nav mesh start point found");
        }
    }

    /// <summary>
    /// Leaps xVel units per second along x with the same arc formula as LeapOnScreen. The hazard
    /// check samples the ground one second of horizontal travel ahead, and a missing floor there
    /// does not stop the leap.
    /// </summary>
    public virtual void Leap(float xVel, float upHeight = 2f, float offscreenPadding = -1f)
    {
        Vector3 horizontalVelocity = Vector3.right;
        horizontalVelocity.x *= xVel;
        Vector3 position = myTransform.position + horizontalVelocity;
        Vector3 landingPos = Vector3.zero;
        if (NavUtils.Cast(position + Vector3.up, position - Vector3.up * 25f, int.MaxValue, 0.5f, out landingPos))
        {
            Debug.Log("Checking leap landing pos for hazard");
            int layerMask = NavUtils.GetLayerMask(landingPos, 0.25f);
            int hazardMask = 1 << NavMesh.GetAreaFromName("Hazard");
            if ((layerMask & hazardMask) != 0)
            {
                Debug.LogWarning("Leap trying to jump into hazard");
                return;
            }
        }
        // Same arc as LeapOnScreen: g' = 1.6·|gravity|, launch speed sqrt(2·upHeight·g') and air
        // time 2·vy/g'.
        float launchSpeed = Mathf.Sqrt(-2f * upHeight * Physics.gravity.y * 1.6f);
        fallingVelocity = horizontalVelocity + Vector3.up * launchSpeed;
        tweenDuration = Mathf.Abs(2f * fallingVelocity.y / (Physics.gravity.y * 1.6f));
        StopMoving();
        if (!string.IsNullOrEmpty(leapAnimName))
        {
            moveLockTime = leapData.animStartTime;
            enemyAnimation.PlayOnce(leapAnimName, 0f, 1f, 0f, 0f);
            currentStatus = ActionStatus.Navigating;
            StartCoroutine(DelayedLeap());
        }
        else
        {
            currentStatus = ActionStatus.Leaping;
        }
        enemyAnimation.enabled = true;
    }

    public bool ForceMoving
    {
        get
        {
            return forceMove;
        }
    }

    /// <summary>
    /// Moves toward dest even while locked or stunned, because both timers are zeroed.
    /// disableMoveAfter and forceRun are kept as flags for the movement code to read.
    /// </summary>
    public virtual void ForceMove(Vector3 dest, bool disableMoveAfter = false, bool forceRun = false)
    {
        SetWaypoint(dest);
        moveLockTime = 0f;
        stunTime = 0f;
        forceMove = true;
        forceMoveRun = forceRun;
        disableMoveAfterForceMove = disableMoveAfter;
        if (enemyAnimation != null)
        {
            enemyAnimation.enabled = true;
            enemyAnimation.TimeScale = 1f;
        }
    }

    /// <summary>
    /// Setting Destination to the current position is under the setter's threshold, so it does not
    /// compute a new path. Only the force-move flags are cleared here.
    /// </summary>
    public void CancelForceMove()
    {
        Destination = myTransform.position;
        forceMove = false;
        disableMoveAfterForceMove = false;
    }

    public void SetMoveLock(float time)
    {
        moveLockTime = time;
    }

    /// <summary>
    /// Setting this only computes a new path when the new point is farther than
    /// max(destinationFudgeDistance, 0.25). With a fudge of 0.1, a point 0.2 away is ignored and
    /// the old path and destination stay.
    /// </summary>
    public Vector3 Destination
    {
        get
        {
            return destination;
        }
        set
        {
            if (Vector3.Distance(value, myTransform.position) > Mathf.Max(destinationFudgeDistance, 0.25f))
            {
                SetWaypoint(value);
            }
        }
    }

    /// <summary>
    /// Replaces the waypoint list with a fresh nav mesh path to dest. Complete and partial paths
    /// both count, and the path's first corner is the start point. On failure the list stays empty,
    /// yet moveEnabled and destination are still set.
    /// </summary>
    public bool SetWaypoint(Vector3 dest)
    {
        // Each area mask is sampled within destinationFudgeDistance of its point.
        int layerMask = NavUtils.GetLayerMask(myTransform.position, destinationFudgeDistance);
        int destLayerMask = NavUtils.GetLayerMask(dest, destinationFudgeDistance);
        int hazardMask = 1 << NavMesh.GetAreaFromName("Hazard");
        int walkableMask = 1 << NavMesh.GetAreaFromName("Walkable");
        moveEnabled = true;
        destination = dest;
        if (tempNavPath == null)
        {
            tempNavPath = new NavMeshPath();
        }
        else
        {
            tempNavPath.ClearCorners();
        }
        navWaypoints.Clear();
        if (navAgent != null && navAgent.enabled && navAgent.isOnNavMesh)
        {
            // Hazard areas are only allowed while leaving one: standing in a hazard with a dest
            // outside it permits Walkable|Hazard. Every other case is Walkable only, so the enemy
            // neither paths into nor through hazards.
            navAgent.areaMask = (((layerMask & hazardMask) != 0 && (destLayerMask & hazardMask) == 0) ? (walkableMask | hazardMask) : walkableMask);
            navAgent.CalculatePath(destination, tempNavPath);
            // After the path is computed, the agent's own mask goes back to Walkable|Hazard.
            navAgent.areaMask = walkableMask | hazardMask;
        }
        else
        {
            NavMesh.CalculatePath(myTransform.position, destination, ((layerMask & hazardMask) != 0 && (destLayerMask & hazardMask) == 0) ? (walkableMask | hazardMask) : walkableMask, tempNavPath);
        }
        if ((tempNavPath.status == NavMeshPathStatus.PathComplete || tempNavPath.status == NavMeshPathStatus.PathPartial) && tempNavPath.corners.Length > 0)
        {
            for (int i = 0; i < tempNavPath.corners.Length; i++)
            {
                navWaypoints.Add(tempNavPath.corners[i]);
            }
            tempNavPath.ClearCorners();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Extends the current route to dest, starting from the last waypoint or, with none queued,
    /// from the current position. Corner 0 is skipped because it is that start point. It overwrites
    /// destination, so Destination then reports the end of the whole route.
    /// </summary>
    public bool AddWaypoint(Vector3 dest)
    {
        int layerMask = NavUtils.GetLayerMask(myTransform.position, destinationFudgeDistance);
        int destLayerMask = NavUtils.GetLayerMask(dest, destinationFudgeDistance);
        int hazardMask = 1 << NavMesh.GetAreaFromName("Hazard");
        int walkableMask = 1 << NavMesh.GetAreaFromName("Walkable");
        moveEnabled = true;
        destination = dest;
        if (tempNavPath == null)
        {
            tempNavPath = new NavMeshPath();
        }
        else
        {
            tempNavPath.ClearCorners();
        }
        Vector3 position = ((navWaypoints.Count > 0) ? navWaypoints[navWaypoints.Count - 1] : myTransform.position);
        // Unlike SetWaypoint, hazards are allowed whenever the enemy stands in one, whatever
        // dest's area is.
        NavMesh.CalculatePath(position, destination, ((layerMask & hazardMask) != 0x0) ? (walkableMask | hazardMask) : walkableMask, tempNavPath);
        if ((tempNavPath.status == NavMeshPathStatus.PathComplete || tempNavPath.status == NavMeshPathStatus.PathPartial) && tempNavPath.corners.Length > 0)
        {
            for (int i = 1; i < tempNavPath.corners.Length; i++)
            {
                navWaypoints.Add(tempNavPath.corners[i]);
            }
            tempNavPath.ClearCorners();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Halts pathing and holds movement for lockTime seconds (0.25 by default). StopCoroutine with
    /// a string only stops a coroutine started under that same name.
    /// </summary>
    public void StopMoving(float lockTime = 0.25f)
    {
        moveEnabled = false;
        moveLockTime = lockTime;
        if (tempNavPath != null)
        {
            tempNavPath.ClearCorners();
        }
        navWaypoints.Clear();
        StopCoroutine("CalculateWaypoint");
    }

    /// <summary>
    /// Ends any knockback tween at once: velocity, duration and height are zeroed and the speed
    /// reset to 1. The enemy goes to Idle, or to Kneeling when isKneeling is set.
    /// </summary>
    public void CancelKnockdown(bool isKneeling = false)
    {
        knockedDown = true;
        tweenVelocity = Vector3.zero;
        tweenDuration = 0f;
        tweenHeight = 0f;
        tweenSpeed = 1f;
        currentStatus = ((!isKneeling) ? ActionStatus.Idle : ActionStatus.Kneeling);
    }

    /// <summary>
    /// Sends the enemy sliding at speed for time seconds. The hit clip depends on whether the slide
    /// goes against the facing: facing right (right.x &gt; 0) with speed -3 gives different signs
    /// and the front clip. The clip is then frozen by disabling the controller.
    /// </summary>
    public virtual void Slide(float speed, float time)
    {
        currentStatus = ActionStatus.Sliding;
        lungeVelocity = speed;
        lungeTime = time;
        slideTime = time;
        string animName = string.Empty;
        // Mathf.Sign returns 1 for zero, so a speed of 0 counts as moving right.
        if (Mathf.Sign(animatedObject.right.x) != Mathf.Sign(speed))
        {
            animName = damagedFrontAnimName;
        } else
        {
            animName = damagedBackAnimName;
        }
        if (!string.IsNullOrEmpty(animName))
        {
            enemyAnimation.PlayOnce(animName, 0f, 1f, 0f, 0f);
            enemyAnimation.enabled = false;
        }
    }

    public virtual void ForceLunge(float speed, float time)
    {
        lungeVelocity = speed;
        lungeTime = time;
    }

    public virtual void ForcePush(float speed, float time)
    {
        pushVelocity = speed;
        pushTime = time;
    }

    /// <summary>
    /// True when the target stands at or past either x bound that the camera reports for this
    /// padding. With no target it is false.
    /// </summary>
    public bool IsTargetEdgeCamping(float padding = 3f)
    {
        if (target != null)
        {
            Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(padding);
            if (target.position.x <= cameraBounds.x || target.position.x >= cameraBounds.y)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsOffscreen()
    {
        Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
        return myTransform.position.x <= cameraBounds.x || myTransform.position.x >= cameraBounds.y;
    }

    /// <summary>
    /// Drops current actions and movement first, so the stun starts from a standstill.
    /// </summary>
    public void Stun(float time)
    {
        InterruptAll();
        StopMoving();
        stunTime = time;
    }

    /// <summary>
    /// Pauses only extend: a shorter request does not cut a longer pause already running.
    /// </summary>
    public void Pause(float time)
    {
        pauseTime = Mathf.Max(time, pauseTime);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so with no leap clip named, or with that clip not playing,
    /// the result is true whatever the status is.
    /// </summary>
    public virtual bool CanGrapple()
    {
        return currentStatus == ActionStatus.Idle && (currentAttackData == null || currentAttackData.inRecovery) || string.IsNullOrEmpty(leapAnimName) || !enemyAnimation.IsPlaying(leapAnimName);
    }

    public virtual bool CanGroundGrapple()
    {
        return true;
    }

    public virtual bool CanWeaponStun()
    {
        return true;
    }

    public virtual bool CanWeaponPush()
    {
        return string.IsNullOrEmpty(leapAnimName) || !enemyAnimation.IsPlaying(leapAnimName);
    }

    public virtual bool CanShowImpaleOverlap()
    {
        return true;
    }

    /// <summary>
    /// With the Level limit, probes a straight path along the facing for pounceMinLimit + 0.1
    /// units. With a limit of 3, the probe goes to 3.1, and a blocked stop 2.4 units away refuses
    /// the pounce. If the probe returns false, the pounce is allowed.
    /// </summary>
    public virtual bool CanPounce()
    {
        if (pounceLimit == PounceLimitType.Level)
        {
            float facing = ((direction == 1) ? 1 : (-1));
            Vector3 foundPos = Vector3.zero;
            if (NavUtils.FindStraightPathPosition(myTransform.position, myTransform.position + Vector3.right * facing * (pounceMinLimit + 0.1f), int.MaxValue, 0.1f, out foundPos) && Vector3.Distance(foundPos, myTransform.position) < pounceMinLimit)
            {
                Debug.Log("Not enough room to pounce");
                return false;
            }
        }
        return true;
    }

    public virtual WeaponType GetWeaponType()
    {
        return weaponType;
    }

    /// <summary>
    /// Nudges add up in targetNudgeVec until other code uses them.
    /// </summary>
    public virtual void OnNudge(Vector3 vec)
    {
        targetNudgeVec += vec;
    }

    /// <summary>
    /// Any explosion sets the fatigue chance override to 0.5; the source is not looked at.
    /// </summary>
    public void OnExplosion(GameObject source)
    {
        fatigueChanceOverride = 0.5f;
    }

    public void SetFatigueOverride(float f)
    {
        fatigueChanceOverride = f;
    }

    public void ShowChargeUpPrompt()
    {
        chargeUpPromptId = SingletonResource<PromptManager>.Instance.CreateHeadHoverPrompt(this, StaticPromptType.ChargeUp, default(Vector3), -1f);
    }

    /// <summary>
    /// Fills the hit from the attack now running: damage, stun, knockup, shake, hit stop and effect
    /// flags are overwritten, and force is scaled by knockback. With no current attack it only logs
    /// a warning.
    /// </summary>
    public virtual void OnAttackDamageCallback(AttackZone attackZone, GameObject target, DamageData damageData)
    {
        if (currentAttackData == null)
        {
            Debug.LogWarning("OnAttackDamageCallback with currentAttackData=null");
            return;
        }
        damageData.baseDamage = currentAttackData.damage;
        damageData.force *= currentAttackData.knockback;
        damageData.stunTime = currentAttackData.stun;
        damageData.knockup = currentAttackData.knockup;
        damageData.shake = currentAttackData.shake;
        damageData.useKnockupDelay = true;
        damageData.hitStopDuration = currentAttackData.hitStopDuration;
		damageData.knockdownSpeed = 1f;
        damageData.forceGore = false;
        damageData.weapon = GetWeaponType();
        damageData.enemyType = enemyType;
        damageData.SetDamageEffectFlags(currentAttackData.damageEffectFlags);
    }

    /// <summary>
    /// Handles a landed hit once per target per frame, and only for Player- or Ally-tagged objects
    /// other than this one. Actions are told first; then a facing shield block ends it. Otherwise
    /// hero invincibility and floored checks may end it before the boast, hit stop, sounds and
    /// effects run.
    /// </summary>
    public virtual void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
    {
        if (!(source != base.gameObject) || 
            (!source.CompareTag("Player") && !source.CompareTag("Ally")) || 
            hitThisFrame.Contains(source))
            return;

        // hitThisFrame stops a target touched by several zones in one frame from being handled
        // again.
        hitThisFrame.Add(source);
        for (int actionIndex = 0; actionIndex < currentActions.Count; actionIndex++)
        {
            currentActions[actionIndex].OnAttackSuccess(source);
        }
        ShieldBlock sourceShield = source.GetComponent<ShieldBlock>();
        // A block by a shield that faces this enemy freezes its Spine animation, sets
        // pauseResetTime to 0.08 and shakes the model sideways. All of this is skipped while the
        // front hit clip is playing.
        if ((sourceShield != null) && sourceShield.isBlocking && sourceShield.IsFacing(myTransform))
        {
            if (!enemyAnimation.IsPlaying(damagedFrontAnimName))
            {
                enemyAnimation.spineAnimation.state.TimeScale = 0f;
                pauseResetTime = 0.08f;
                ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.28f, 14f, 0.3f, 0f, ShakeEffect.ShakeTarget.Position);
            }
            return;
        }
        if (currentAttackData != null)
        {
            HeroBrain hero = source.GetComponent<HeroBrain>();
            if (hero != null && hero.IsInvincible &&
                (currentAttackData == null || !currentAttackData.IgnoreInvincible))
            {
                return;
            }
            if (hero != null && 
                (hero.CurrentState == HeroBrain.ControlState.Floored || hero.CurrentState == HeroBrain.ControlState.Kneeling) && 
                currentAttackData != null && 
                !currentAttackData.CanHitFloored)
            {
                return;
            }
            if (playUtterances && 
                hero != null && 
                hero.IsKnockedDown && 
                (!SingletonResource<SlowdownManager>.Exists || !SingletonResource<SlowdownManager>.Instance.IsSlow(TimeScaleType.Global)))
            {
                if (utteranceCoroutine != null)
                {
                    StopCoroutine(utteranceCoroutine);
                }
                utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Boast, string.Empty, 0.5f, false));
            }
            if (hero != null)
            {
                OnHeroAttackSuccess(hero);
            }

            // Hit stop only lengthens pauseTime, in the same way as Pause.
            if (currentAttackData.hitStopDuration > pauseTime)
            {
                pauseTime = currentAttackData.hitStopDuration;
            }
            // LastAudioEffectType is treated as "no effect"; any other value plays.
            if (currentAttackData.hitAudioEffect != AudioEffect.AudioEffectType.LastAudioEffectType)
            {
                AudioEffect.PlaySound(source, currentAttackData.hitAudioEffect, null);
            }
            if (!string.IsNullOrEmpty(currentAttackData.hitSoundGroupName))
            {
                MasterAudio.PlaySound3DAndForget(currentAttackData.hitSoundGroupName, myTransform);
            }
            if (currentAttackData.playCustomEffect)
            {
                // The effect target is moved onto the source's z before the effects are created on
                // it; without a target, the effects go on this enemy.
                if (currentAttackData.effectTarget != null)
                {
                    Vector3 position = currentAttackData.effectTarget.position;
                    position.z = source.transform.position.z;
                    currentAttackData.effectTarget.position = position;
                }
                Transform effectTarget = (currentAttackData.effectTarget == null) ? myTransform : currentAttackData.effectTarget;
                CustomActionData.CreateAllActionEffects(gameObject, currentAttackData.effectType, ActionEffectData.TriggerTime.Start, effectTarget, default(Vector3), default(Vector3), true);
            }
        }
    }

    protected virtual void OnHeroAttackSuccess(HeroBrain heroBrain)
    {
    }

    /// <summary>
    /// Returns null when no attack has that name, because TryGetValue writes the default.
    /// </summary>
    public virtual AttackActionData FindAttackActionData(string name)
    {
        AttackActionData attackActionData = null;
        attackActions.TryGetValue(name, out attackActionData);
        return attackActionData;
    }

    public virtual int GetAttackDataLength()
    {
        return attackActionData.Length;
    }

    /// <summary>
    /// Looks for nav mesh near pos in 0.5 steps, first downward and then upward, using
    /// round(searchHeight·2) probes each way. searchHeight 2 probes offsets 0, 0.5, 1 and 1.5
    /// below, then the same above. A hit must then be reachable from the current position within 5
    /// units.
    /// </summary>
    public bool FindValidPathPosition(Vector3 pos, float searchHeight, out Vector3 foundPos)
    {
        foundPos = Vector3.zero;
        bool found = false;
        // A searchHeight under 0.25 rounds to zero probes, so the result is false.
        int probeCount = Mathf.RoundToInt(searchHeight * 2f);
        for (int i = 0; i < probeCount; i++)
        {
            if (NavUtils.GetNearestPosition(pos - Vector3.up * ((float)i * 0.5f), 0.5f, int.MaxValue, out foundPos))
            {
                found = true;
                break;
            }
        }
        if (!found)
        {
            for (int j = 0; j < probeCount; j++)
            {
                if (NavUtils.GetNearestPosition(pos + Vector3.up * ((float)j * 0.5f), 0.5f, int.MaxValue, out foundPos))
                {
                    found = true;
                    break;
                }
            }
        }
        if (found)
        {
            return NavUtils.FindValidPathPosition(myTransform.position, foundPos, int.MaxValue, 5f, out foundPos);
        }
        return false;
    }

    public void BlockNextFatigue()
    {
        blockFatigue = true;
    }

    /// <summary>
    /// Rescales the tween's x velocity so it covers f units over tweenDuration in its current
    /// direction: f 3 over 0.5 s gives 6. A zero x counts as positive because Sign(0) is 1.
    /// </summary>
    public void ForceTweenKnockback(float f)
    {
        tweenVelocity.x = Mathf.Sign(tweenVelocity.x) * f / tweenDuration;
    }

    /// <summary>
    /// Marks the enemy as thrown by source. Grappling ends and the air timer and list of enemies
    /// hit are reset. isThrown is only set when the throw can hit others, and the damage is kept
    /// for those hits.
    /// </summary>
    public void SetThrown(GameObject source, float damage, bool canHitOthers)
    {
        NotifyEndGrappling();
        throwAirTime = 0f;
        throwDamage = damage;
        isThrown = canHitOthers;
        thrower = source;
        lastPlayerToContact = source;
        thrownHits.Clear();
    }

    /// <summary>
    /// The leap animation winds up for leapData.animStartTime (enemy time) before the jump
    /// itself starts; an enemy knocked out of the wind-up does not leap.
    /// </summary>
    protected System.Collections.IEnumerator DelayedLeap()
    {
        float time = 0f;
        while (time < leapData.animStartTime)
        {
            // Uses this enemy's time scale, so slowdowns lengthen the wind-up as well.
            time += TimeUtils.GetDeltaTime(currentTimeScaleType);
            yield return null;
        }
        if (currentStatus == ActionStatus.Navigating)
        {
            currentStatus = ActionStatus.Leaping;
        }
    }

    /// <summary>
    /// Waits the given number of rendered frames, then enables or disables the animation
    /// controller.
    /// </summary>
    protected System.Collections.IEnumerator DelayedSetAnimationControllerEnabled(bool b, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }
        enemyAnimation.enabled = b;
    }

    /// <summary>
    /// Circles to the far side of the target: past it along x and across it along z, inside the
    /// walkable depth. False when no path there is found.
    /// </summary>
    protected bool MoveAround(bool restrictToCamera)
    {
        if (target == null)
        {
            return false;
        }
        Vector3 targetPosition = target.position;
        // 2 units past the target on the side away from this enemy: with the target at x 10 and
        // this enemy at 14, the goal x is 8.
        targetPosition.x += (target.position.x < myTransform.position.x) ? -2f : 2f;
        Vector2 bounds = GetZBounds(target.position);
        // The margin keeps the goal off the depth edges: a quarter of the depth, at most 1. Depth
        // 0..4 gives margin 1, so the goal z is 3 when coming from nearer z, or 1 from farther.
        float margin = Mathf.Min(Mathf.Abs(bounds.x - bounds.y) * 0.25f, 1f);
        targetPosition.z = (myTransform.position.z < target.position.z) ? bounds.y - margin : bounds.x + margin;
        if (restrictToCamera && CameraSystem.Instance != null)
        {
            Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
            targetPosition.x = Mathf.Clamp(targetPosition.x, cameraBounds.x, cameraBounds.y);
        }
        Vector3 foundPos;
        if (NavUtils.FindValidPathPosition(myTransform.position, targetPosition, int.MaxValue, 5f, out foundPos))
        {
            // Going through the setter means a goal within the fudge distance leaves movement
            // unchanged, though true is still returned.
            Destination = foundPos;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The walkable depth at pos: x is the nearest z and y the farthest z the nav mesh reaches;
    /// off the nav mesh both are pos.z.
    /// </summary>
    protected Vector2 GetZBounds(Vector3 pos)
    {
        float minDepth;
        float maxDepth;
        if (NavUtils.GetNavDepth(pos, int.MaxValue, 0.25f, out minDepth, out maxDepth))
        {
            return new Vector2(minDepth, maxDepth);
        }
        return new Vector2(pos.z, pos.z);
    }

    /// <summary>
    /// Keeps enemies from piling onto one spot: tries pos, then spots stepped along z on either
    /// side within the walkable depth, and returns the first no other enemy stands on or heads for.
    /// </summary>
    public Vector3 FindNonConflictingPosition(Vector3 pos, float minDistance)
    {
        Vector2 bounds = GetZBounds(pos);
        for (int i = 0; i < 5; i++)
        {
            // Candidate offsets along z run 0, +d, -d, +2d, -2d, because (i+1)/2 is integer
            // division. With minDistance 1 they are 0, 1, -1, 2 and -2.
            Vector3 tryPos = pos + Vector3.forward * minDistance * ((i + 1) / 2) * ((i % 2 == 1) ? 1f : -1f);
            // Only pos itself may lie outside the walkable depth; stepped candidates outside it
            // are skipped.
            if (i > 0 && (tryPos.z < bounds.x || tryPos.z > bounds.y))
            {
                continue;
            }
            bool taken = false;
            for (int j = 0; j < AIBlackboard.Instance.Enemies.Count && !taken; j++)
            {
                EnemyBrain other = AIBlackboard.Instance.Enemies[j];
                // Inactive enemies and this one do not block. A spot is taken when another enemy
                // stands, or is heading, within minDistance of it.
                taken = other != this && other.gameObject.activeInHierarchy &&
                    (Vector3.Distance(other.Destination, tryPos) < minDistance || Vector3.Distance(other.transform.position, tryPos) < minDistance);
            }
            if (!taken)
            {
                return tryPos;
            }
        }
        // When every candidate is taken, pos is returned unchanged.
        return pos;
    }

    /// <summary>
    /// Hangs the speech bubble over the head for the duration; at most one is shown at a time.
    /// </summary>
    public System.Collections.IEnumerator ShowAndDestroySpeechBubble(float duration)
    {
        if (speechBubble != null || speechBubblePrefab == null || headHoverRoot == null)
        {
            yield break;
        }
        speechBubble = UnityEngine.Object.Instantiate(speechBubblePrefab, Vector3.zero, Quaternion.identity);
        speechBubble.transform.parent = headHoverRoot;
        speechBubble.transform.localPosition = Vector3.zero;
        speechBubble.transform.localRotation = Quaternion.identity;
        // WaitForSeconds runs on scaled time, so slowdowns keep the bubble up longer.
        yield return new WaitForSeconds(duration);
        Destroy(speechBubble);
        // Clearing the field is what lets the next bubble appear.
        speechBubble = null;
    }

    /// <summary>
    /// Speaks a line of this enemy's utterance source after the delay, unless the level is not
    /// running or a slowdown is on. Without canInterrupt a line or caption still playing wins and
    /// the new one is dropped.
    /// </summary>
    protected System.Collections.IEnumerator DelayedTriggerUtterance(UtteranceTrigger trigger, string tag, float extraDelay = 0f, bool canInterrupt = true)
    {
        if (!playUtterances || !GlobalVariables.utterancesEnabled || string.IsNullOrEmpty(utteranceSource) ||
            (LevelController.Instance != null && LevelController.Instance.CurrentState != LevelController.State.Ready))
        {
            yield break;
        }
        if (extraDelay > 0f)
        {
            yield return new WaitForSeconds(extraDelay);
        }
        // The wait for a global slowdown runs after the delay, so the line can come out later than
        // extraDelay.
        while (SingletonResource<SlowdownManager>.Exists && SingletonResource<SlowdownManager>.Instance.IsSlow(TimeScaleType.Global))
        {
            yield return null;
        }
        if (canInterrupt || ((VoiceOverPlayer.Instance == null || !VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Utterance)) &&
            (string.IsNullOrEmpty(utterancePromptId) || !SingletonResource<PromptManager>.Instance.HasPrompt(utterancePromptId))))
        {
            UtteranceController.Instance.TriggerUtterance(utteranceSource, trigger, tag, false, OnUtterancePlayed);
        }
        // Cleared in both cases, whether or not the line played, so WaitTriggerUtterance no longer
        // waits on this run.
        utteranceCoroutine = null;
    }

    /// <summary>
    /// As the hero's: waits out messages, dialog and the utterance already running, then speaks.
    /// </summary>
    public System.Collections.IEnumerator WaitTriggerUtterance(UtteranceTrigger trigger, string tag, bool waitForMessages, bool waitForDialog)
    {
        while (waitForMessages && SceneManagerResource<ModelessFadeIn>.Exists && SceneManagerResource<ModelessFadeIn>.Instance.IsShown)
        {
            yield return null;
        }
        while (waitForDialog && SceneManagerResource<DialogSystem>.Exists && SceneManagerResource<DialogSystem>.Instance.IsPlaying)
        {
            yield return null;
        }
        if (utteranceCoroutine != null)
        {
            // Yielding a Coroutine waits until that utterance has finished.
            yield return utteranceCoroutine;
        }
        utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(trigger, tag));
    }

    /// <summary>
    /// Captions the line over this enemy (when captions are on) and plays its voice, replacing
    /// the line before.
    /// </summary>
    private void OnUtterancePlayed(UtteranceTriggerData triggerData, UtteranceLine line)
    {
        // The old voice is stopped only if the previous line had one, so a caption-only line
        // leaves other utterance audio alone.
        if (utteranceLine != null && !string.IsNullOrEmpty(utteranceLine.voiceOverName) && VoiceOverPlayer.Instance != null)
        {
            VoiceOverPlayer.Instance.Stop(VoiceOverChannelType.Utterance);
        }
        SingletonResource<PromptManager>.Instance.DestroyPrompt(utterancePromptId);
        utteranceLine = line;
        if (GlobalVariables.showCaptions)
        {
            utterancePromptId = SingletonResource<PromptManager>.Instance.CreateCaptionPrompt(this, line.Text, Vector3.forward * -0.1f, line.GetLineAutoDuration(), line.translationText);
        }
        if (!string.IsNullOrEmpty(line.voiceOverName) && VoiceOverPlayer.Instance != null)
        {
            // The voice runs as a coroutine on VoiceOverPlayer, not on this enemy, so disabling or
            // destroying the enemy does not stop it.
            VoiceOverPlayer.Instance.StartCoroutine(VoiceOverPlayer.Instance.PlayAsync(line.voiceOverName, VoiceOverChannelType.Utterance, line.voiceOverVolume, false, false, null));
        }
    }

    /// <summary>
    /// The nav mesh floor (walkable or hazard) below start, searched down to maxDistance.
    /// </summary>
    protected bool GetClosestNavMeshFloor(out Vector3 floor, Vector3 start, float maxDistance, float sampleDist)
    {
        // Uses fallGroundMask instead of the all-areas mask used by the other casts in this class.
        return NavUtils.Cast(start, start - Vector3.up * maxDistance, fallGroundMask, sampleDist, out floor);
    }
}
