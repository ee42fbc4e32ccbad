/*
 * Handles an enemy's reactions to being thrown, staggered, impaled and hit by hazards. This is one
 * part of the partial EnemyBrain class. Throw does most of the work. It releases grapples, tears
 * down the current attack and turns the enemy to face away from the push. It then chooses a fall
 * type depending on whether the ground below is on the nav mesh, and fills the tween fields
 * (velocity, duration, height). When impaling is allowed, Throw also scans the blackboard's
 * impalers and bends that tween toward the nearest free one. NotifyStagger, OnImpaleDismember and
 * OnHazardHit share the same attack, animation and throw fields, and both coroutines count their
 * delays in the enemy's own time scale.
 */
using UnityEngine;
using UnityEngine.AI;
using DarkTonic.MasterAudio;

public partial class EnemyBrain : MonoBehaviour
{
    #region Placeholder Functions
    /// <summary>
    /// Launches the enemy as a knocked-down projectile. force is the horizontal distance to cover
    /// over the flight, knockup is the rise height (raised to at least 1 for the launch speed), and
    /// startOffset is a one-off position shift. canHitOthers is stored in isThrown next to
    /// throwDamage. The method does nothing while vitals.canDamage is false.
    /// </summary>
    public virtual void Throw(Vector3 force, float knockup, GameObject source, Vector3 startOffset, float damage = 0.0f, bool canHitOthers = true, float speed = 1.0f)
    {
        if (!vitals.canDamage)
        {
            return;
        }

        NotifyEndGrappling();

        // kind of inefficient
        for (int i = 0; i < LevelController.Instance.PlayerCount; ++i)
        {
            HeroBrain player = LevelController.Instance.players[i];
            // Only the first player other than the source who is grappling this enemy is released;
            // the source's own grapple is not cancelled here.
            if (player != null && player.GrappleTarget == this && LevelController.Instance.players[i].gameObject != source)
            {
                player.CancelGrapple();
                break;
            }
        }

        throwDamage = damage;
        isThrown = canHitOthers;
        throwAirTime = 0.0f;
        thrower = source;
        lastPlayerToContact = thrower;
        thrownHits.Clear();

        // The attack zone and swipe animations are shut down before currentAttackData is set to
        // null below, because after that they can no longer be reached.
        if (currentAttackData != null && currentAttackData.attackZone != null)
        {
            currentAttackData.attackZone.gameObject.SetActive(false);
        }

        if (currentAttackData != null && currentAttackData.swipeAnims != null)
        {
            for (int i = 0; i < currentAttackData.swipeAnims.Length; ++i)
            {
                currentAttackData.swipeAnims[i].animator.Stop();
                currentAttackData.swipeAnims[i].Active = false;
            }
        }

        StopMoving(0.25f);
        if (currentAttackData != null)
        {
            if (currentAttackData.attackZone != null)
            {
                currentAttackData.attackZone.gameObject.SetActive(false);
            }

            currentAttackData = null;
        }

        currentStatus = ActionStatus.Tweening;

        // The enemy turns to face away from the push. Positive x force gives a 180° yaw and
        // direction -1, negative x force gives 0° and direction 1. A force with zero x keeps the
        // previous facing.
        if (force.x > 0.0f)
        {
            lastRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
            direction = -1;
        }
        else if (force.x < 0.0f)
        {
            lastRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            direction = 1;
        }

        animatedObject.rotation = lastRotation;
        myTransform.position += startOffset;
        if (navAgent != null)
        {
            navAgent.enabled = false;
        }

        knockdownFallType = KnockdownFallType.Physics;
        Vector3 hit;
        // The cast runs from half a unit above the enemy to ten units below. A hit means the
        // landing spot is on the nav mesh, so the fall stays Physics.
        if (NavUtils.Cast(myTransform.position + Vector3.up * 0.5f, myTransform.position - Vector3.up * 10.0f, int.MaxValue, 0.1f , out hit))
        {
            // We're getting knocked down on the nav mesh, do normal pasting throwing instead	
        }
        else
        {
            // We're getting knocked down off the nav mesh, try normal first in case source is level geo or an enemy on the nav mesh							

            Debug.Log("!! Thown from off the nav mesh !!");

            // Off the nav mesh the enemy falls in place. forcedTweenPosition starts at the current
            // position, and its y drops to the highest Default-layer hit below the enemy, or stays
            // unchanged if there is no such hit.
            knockdownFallType = KnockdownFallType.Forced;
            forcedTweenPosition = myTransform.position;            
            RaycastHit[] floorHits = Physics.RaycastAll(myTransform.position + Vector3.up * 0.5f, -Vector3.up, 10.0f, 1 << LayerMask.NameToLayer("Default"));
            float floorHeight = float.MinValue;
            bool foundFloor = false;
            for (int i = 0; i < floorHits.Length; ++i)
            {
                if (floorHits[i].point.y > floorHeight)
                {
                    if (floorHits[i].point.y < myTransform.position.y)
                    {
                        floorHeight = floorHits[i].point.y;
                        foundFloor = true;
                    }
                }
            }

            if (foundFloor)
            {
                forcedTweenPosition.y = floorHeight;
            }

            Vector3 sourceToThis = source.transform.position - myTransform.position;
            // sourceToThis points from this enemy to the source, so this check passes when the
            // force pushes toward the source. If the source stands on the nav mesh, the enemy
            // moves a tenth of a unit past the source along the force, at its own height, and
            // falls by physics after all.
            if ((sourceToThis.x < 0.0f && force.x < 0.0f) || (sourceToThis.x > 0.0f && force.x > 0.0f))
            {
                // we're throwing towards the nav mesh						
                if (NavUtils.Cast(source.transform.position + Vector3.up * 0.5f, source.transform.position - Vector3.up * 10.0f, int.MaxValue, 0.1f , out hit))
                {
                    Debug.Log("Throwing towards nav mesh so it's ok...");
                    knockdownFallType = KnockdownFallType.Physics;
                    Vector3 position = source.transform.position + force.normalized * 0.1f;
                    position.y = myTransform.position.y;
                    myTransform.position = position;
                }
            }
        }

        allowGravityManipulation = false;
        knockedDown = true;
        tweenHeight = knockup;
        tweenSpeed = speed;
        // Gravity is scaled by 1.6. The launch speed is what reaches the knockup height, and the
        // duration is the full rise-and-fall time. With gravity -9.81 (scaled to -15.696) and
        // knockup 2, vertical speed is sqrt(62.784) ≈ 7.92 and the duration is ≈ 1.01 s.
        tweenVelocity = Vector3.up * Mathf.Sqrt(-2.0f * Mathf.Max(1.0f, knockup) * Physics.gravity.y * 1.6f);
        tweenDuration = Mathf.Abs(2.0f * tweenVelocity.y / (Physics.gravity.y * 1.6f));
        if (knockdownFallType == KnockdownFallType.Physics)
        {
            // Horizontal speed is force spread over the flight time, so force.x 4 with a 1.01 s
            // flight gives about 3.96 and the enemy lands roughly 4 units away. Forced falls get
            // no horizontal tween velocity.
            tweenVelocity += force / tweenDuration;
        }

        // Both the delay and the playback speed grow linearly with knockup, so higher throws start
        // the knockdown pose later.
        StartCoroutine(DelayedPlayKnockdownAnimation(knockup * knockupDelayPerHeight, throwAnimStartTime, knockdownData.animBaseSpeed + knockdownData.animSpeedPerHeight * knockup, knockedDownAnimName));

        // impaling	
        foundImpaler = null;
        if (canImpale)
        {
            // first find the nearest impaler
            float maxDistance = 1.0f + Mathf.Abs(tweenVelocity.x) * tweenDuration;
            float closestSoFar = float.MaxValue;
            Vector3 throwDirection = tweenVelocity.x > 0.0f ? Vector3.right : -Vector3.right;
            // startOffset is subtracted so sampling starts from where the body was before the
            // shift applied above.
            Vector3 throwStart = (centerOfMass == null ? myTransform.position : centerOfMass.transform.position) - startOffset;
            for (int i = 0; i < AIBlackboard.Instance.Impalers.Count; ++i)
            {
                Impaler impaler = AIBlackboard.Instance.Impalers[i].GetComponent<Impaler>();


                // Impalers without the script or without an impaleRoot are reported and skipped;
                // occupied ones are skipped just after.
                if ( impaler == null || impaler.impaleRoot == null )
                {
                    Debug.LogError("Impaler script not found or does not have impale root properly configured", AIBlackboard.Instance.Impalers[i]);
                    continue;
                }


                if (impaler == null || impaler.CurrentImpaled != null )
                {
                    continue;
                }

                 // throwEnd is the unit direction from this enemy toward the impaler's root along
                 // x.
                 Vector3 throwEnd = impaler.impaleRoot.position.x > myTransform.position.x ? Vector3.right : -Vector3.right;
                // Points are sampled every 0.25 units along the throw. An impaler qualifies only
                // if a sample falls inside it and its ImpaleDirection points against both the
                // throw direction and throwEnd. Among qualifying impalers, the one nearest in z is
                // kept.
                for (float diff = 0.0f; diff < maxDistance; diff += 0.25f)
                {
                    if (impaler != null && impaler.CurrentImpaled == null && impaler.ContainsPoint(throwStart + throwDirection * diff)) // assuming long thin
                    {
                        if (Vector3.Dot(impaler.ImpaleDirection, throwDirection) < 0.0f && Vector3.Dot(impaler.ImpaleDirection, throwEnd) < 0.0f) // facing the same direction as the throw or equal to (opposite of throw)
                        {
                            float distance = Mathf.Abs(impaler.transform.position.z - myTransform.position.z);
                            if (foundImpaler == null || distance < closestSoFar)
                            {
                                closestSoFar = distance;
                                foundImpaler = impaler;
                                // Once this impaler becomes the best, its remaining samples are
                                // skipped.
                                break;
                            }
                        }
                    }
                }
            }

            if (foundImpaler != null)
            {
                float velocityMag = tweenVelocity.magnitude;
                float goalX = foundImpaler.impaleRoot.position.x - throwHitRoot.position.x;
                float goalY = foundImpaler.impaleRoot.position.y - throwHitRoot.position.y;
                // a is 2v²/|g| with the scaled gravity. A negative discriminant means the angle
                // solve finds nothing at the current speed, and the velocity is left as it was.
                float a = -2.0f * velocityMag * velocityMag / (Physics.gravity.y * 1.6f);
                float dis = a * (a - 2.0f * goalY) - 2.0f * goalX * goalX;

                if (dis < 0.0f)
                {
                    Debug.LogError("No solution found for adjusting the thrown trajectory");
                }
                else
                {
                    float angle1 = Mathf.Atan2((a + Mathf.Sqrt(dis)) * 0.5f, goalX);
                    float angle2 = Mathf.Atan2((a - Mathf.Sqrt(dis)) * 0.5f, goalX);
                    float xSaved = tweenVelocity.x;
                    float ySaved = tweenVelocity.y;
                    // Of the two candidate angles, the one whose horizontal speed at the current
                    // magnitude is closer to the present x speed is kept.
                    if (Mathf.Abs(Mathf.Cos(angle1) * velocityMag - tweenVelocity.x) < Mathf.Abs(Mathf.Cos(angle2) * velocityMag - tweenVelocity.x))
                    {
                        tweenVelocity.x = Mathf.Cos(angle1) * velocityMag;
                    }
                    else
                    {
                        tweenVelocity.x = Mathf.Cos(angle2) * velocityMag;
                    }

                    // This stores the peak height of the unchanged vertical speed; it is used as a
                    // cap further down.
                    float maxYFromLaunch = (tweenVelocity.y * tweenVelocity.y) / (-2.0f * Physics.gravity.y * 1.6f);
                    // The z distance blends the two speeds. At 0 the solved x speed is used, and
                    // at maxDistance the original. Below 0.5 a fixed halfway blend is used
                    // instead.
                    float newXVelocity = Mathf.Lerp(tweenVelocity.x, xSaved, closestSoFar / maxDistance);
                    if (closestSoFar < 0.5f)
                    {
                        newXVelocity = Mathf.Lerp(xSaved, tweenVelocity.x, 0.5f);
                    }

                    // Flight time goalX/vx gives the vertical speed that passes through the goal:
                    // vx·goalY/goalX + |g|·goalX/(2·vx). With scaled gravity 15.696, goalX 3,
                    // goalY 1 and vx 5, that is 1.667 + 4.709 ≈ 6.38. If the result is not
                    // positive, x keeps the angle-solved speed and y is unchanged.
                    float t1 = newXVelocity * goalY / goalX;
                    float t2 = goalX * Physics.gravity.y * 1.6f / (-2.0f * newXVelocity);
                    float newYVelocity = t1 + t2;
                    if (newYVelocity > 0.0f)
                    {
                        tweenVelocity.x = newXVelocity;
                        tweenVelocity.y = newYVelocity;
                    }

                    tweenDuration = Mathf.Abs(2.0f * tweenVelocity.y / (Physics.gravity.y * 1.6f));
                    tweenHeight = (tweenVelocity.y * tweenVelocity.y) / (-2.0f * Physics.gravity.y * 1.6f);
                    // If the adjusted arc peaks above the original launch peak, vertical speed is
                    // reset to that peak and x is scaled up by the height ratio.
                    if (tweenHeight > maxYFromLaunch)
                    {
                        tweenVelocity.x = tweenVelocity.x * (tweenHeight / maxYFromLaunch);
                        tweenVelocity.y = Mathf.Sqrt(-2.0f * maxYFromLaunch * Physics.gravity.y * 1.6f);
                    }
                }
            }
        }
    }

    public virtual void NotifyAllyAttacking(GameObject ally, GameObject target) { }
    /// <summary>
    /// Applies a stagger only while the enemy is navigating, and returns whether it took effect.
    /// The enemy lunges along dir.x, any wind-up is reset, and the damaged animation plays while
    /// movement is locked.
    /// </summary>
    public virtual bool NotifyStagger(GameObject source, Vector3 dir)
    {
        if (currentStatus == ActionStatus.Navigating)
        {
            pauseTime = 0.0f;

            // The lunge lasts 0.2 s. With staggerKnockback 2 and dir.x -1, lungeVelocity is -10.
            lungeVelocity = dir.x * staggerKnockback * 5.0f;
            lungeTime = 0.2f;

            counterAttackDamage = 0.0f;
            attackTime = 0.0f;
            lastStaggerTime = Time.time;

            // shake it off!
            ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.5f, 12.0f, 0.2f, 0.0f, ShakeEffect.ShakeTarget.Position);

            // The attack is stopped here, but currentAttackData is kept, unlike in Throw.
            if ( currentAttackData != null && currentAttackData.attackZone != null )
            {
                currentAttackData.attackZone.gameObject.SetActive(false);
            }

            if ( currentAttackData != null && currentAttackData.swipeAnims != null )
            {
                for ( int i = 0; i < currentAttackData.swipeAnims.Length; ++i )
                {                    
                    currentAttackData.swipeAnims[i].animator.Stop();
                    currentAttackData.swipeAnims[i].Active = false;
                }
            }

            float animTime = 0.0f;
            float startSlerpDuration = 0.0f;
            // If the damaged animation is already playing, it restarts from its halfway point and
            // the lock covers only the remaining half. For a 0.8 s clip at speed factor 1,
            // animTime is 0.4; otherwise it is the full 0.8.
            if (enemyAnimation.IsPlaying(damagedFrontAnimName))
            {
                Spine.Animation anim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(damagedFrontAnimName);
                if (anim != null)
                {
                    float slerpDuration = 0.5f * anim.Duration;
                    if (slerpDuration > startSlerpDuration)
                    {
                        startSlerpDuration = slerpDuration;
                    }

                    animTime = (anim.Duration - startSlerpDuration) * enemyAnimation.AnimSpeedFactor;
                }
            }
            else
            {
                Spine.Animation anim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(damagedFrontAnimName);
                if (anim != null) // will prob be either this one or the one above
                {
                    animTime = anim.Duration * enemyAnimation.AnimSpeedFactor;
                }
            }

            InterruptAll();

            if (shieldBlock != null)
            {
                shieldBlock.blockTime = -1.0f;
                shieldBlock.isBlocking = false;
            }

            enemyAnimation.enabled = true;
            enemyAnimation.ForceLooped();
            enemyAnimation.PlayOnce(damagedFrontAnimName, 0.0f, 0.5f, 0.0f, startSlerpDuration);
            // Movement stops, and the lock is extended by the clip time plus 0.05 s, never
            // shortened. For the 0.8 s case, moveLockTime becomes at least 0.85.
            if (animTime > 0.0f)
            {
                moveSpeed = 0.0f;
                animTime += 0.05f;
                moveLockTime = Mathf.Max(moveLockTime, animTime);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Always plays the impale sound. It dismembers only when an impaled slot has been stored,
    /// sending the part back from the enemy's facing and upward: scaled by 4, that is 14 units back
    /// and 10 up.
    /// </summary>
    public virtual void OnImpaleDismember()
    {
        DismemberSlot slot = impaledDismemberSlot;
        AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Impale);
        if (slot != null) // consider only dismembering a vital
        {
            Vector3 force = -animatedObject.right * 3.5f + Vector3.up * 2.5f;
            force *= 4.0f; // more hack values
            Dismember(slot, force);
        }
    }
    #endregion

    public virtual void OnHazardHit(Hazard.HazardType hazardType)
    {
        // Any earlier flicker on the visual root is removed, so a new burn replaces it rather than
        // stacking.
        GameObject obj = enemyAnimation.gameObject; // this is the broken out visual root, NOT the brain
        Component toRemove = obj.GetComponent<SpineColorFlicker>();
        if (toRemove != null)
        {
            Destroy(toRemove);
        }

        if (hazardType == Hazard.HazardType.Burning)
        {
            SpineColorFlicker colorFlicker = obj.AddComponent<SpineColorFlicker>();
            colorFlicker.spineAnimation = enemyAnimation.GetComponent<SkeletonAnimation>();
            colorFlicker.flickerMode = SpineColorFlicker.FlickerMode.Color;
            colorFlicker.flickerFunction = SpineColorFlicker.FlickerFunction.MultiSine;
            colorFlicker.defaultColor = Color.gray;
            colorFlicker.targetColor = Color.Lerp(Color.yellow * 0.75f, Color.red * 0.75f, 0.5f);
            colorFlicker.speed = 35.0f;
            colorFlicker.hasLifetime = true;
            colorFlicker.lifetime = 2.5f;

            // Burning ends the thrown state, so the flight carries no throw damage afterwards.
            isThrown = false;
            throwDamage = 0.0f;
        }

        if (hazardType == Hazard.HazardType.Burning && burningObject != null)
        {
            NamedActionData.CreateAllActionEffects(gameObject, "FlamesStart", ActionEffectData.TriggerTime.Start, centerOfMass == null ? myTransform : centerOfMass.transform, false, default(Vector3), default(Vector3), true);

            // The fire object and its sound start only if the fire isn't already showing. A burn
            // during a burn just respawns the start effects and resets the timer.
            if (!burningObject.gameObject.activeSelf)
            {
                burningObject.gameObject.SetActive(true);
                MasterAudio.PlaySound3DAndForget("FlamesShort", myTransform);
            }

            // Stopping by name before restarting means only the latest burn's timer can switch the
            // flames off, 2.5 s after the last hit.
            StopCoroutine("DelayedDisableFireEffects");
            StartCoroutine("DelayedDisableFireEffects");
        }
    }

    /// <summary>
    /// The flames go out after 2.5 s of enemy time, the burn's colour flicker lifetime.
    /// </summary>
    protected System.Collections.IEnumerator DelayedDisableFireEffects()
    {
        float time = 0f;
        while (time < 2.5f)
        {
            // Time advances by the delta for currentTimeScaleType, so slowed enemy time keeps the
            // flames burning longer in real time.
            time += TimeUtils.GetDeltaTime(currentTimeScaleType);
            yield return null;
        }
        burningObject.gameObject.SetActive(false);
    }

    /// <summary>
    /// After the delay (enemy time) the knockdown animation plays from startTime at the given
    /// speed; the animation controller is then switched off so the looped pass cannot replace the
    /// pose while the enemy flies and lies. Standing up switches it on again.
    /// </summary>
    protected System.Collections.IEnumerator DelayedPlayKnockdownAnimation(float delay, float startTime, float speed, string animName)
    {
        float time = 0f;
        while (time < delay)
        {
            time += TimeUtils.GetDeltaTime(currentTimeScaleType);
            yield return null;
        }
        enemyAnimation.enabled = true;
        enemyAnimation.PlayOnce(animName, 0f, speed, 0f, startTime);
        // Waiting one frame gives the PlayOnce call an update to take effect before the controller
        // is switched off.
        yield return null;
        enemyAnimation.enabled = false;
    }
}
