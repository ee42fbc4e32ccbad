/*
 * Applies one incoming hit to this enemy and plays out every consequence of it. The method first
 * rejects hits that don't count. It then resolves a shield block. After that it picks one damage
 * reaction from the current ActionStatus: grab, ground, airborne juggle, kneeling or floored, or
 * leap. Knockdowns and juggles turn knockup height into a vertical launch speed under gravity
 * scaled by 1.6, and a ground knockdown can bend its arc toward a free impaler. Once health has
 * changed, death spends a life and may spawn rage, health and score pickups, show a kill message,
 * trigger slowdown and dismember the body. The enemy is then registered with the HUD. Most results
 * are written into shared fields such as currentStatus, tweenVelocity, tweenDuration, pauseTime
 * and lungeVelocity instead of being returned.
 */
using UnityEngine;
using System;
using Spine;

public partial class EnemyBrain : MonoBehaviour
{
    // A method for receiving messages from a source when it wants to attack this enemy.
    // Typically called by an AttackZone instance.
    public virtual void OnDamaged(GameObject source, DamageData damageData)
    {
        // Filters out hits that don't count: a missing source, the enemy hitting itself, any
        // source with the same tag as this enemy, an enemy with no animation component, and the
        // case where vitals.canDamage is off. Because of this line, source can be treated as
        // non-null everywhere below.
        if(source == null || source == gameObject || source.CompareTag(tag) || enemyAnimation == null || !vitals.canDamage) { return; }

        // Unless the hit allows multi-hits, a source already in damageThisFrame is turned away
        // before any effect, including retargeting or events. Otherwise the source is recorded, so
        // only its first hit lands while that set holds it.
        if(!damageData.canMultiHit)
        {
            if(damageThisFrame.Contains(source))
            {
                return;
            }
            damageThisFrame.Add(source);
        }

        // Player and ally hits can pull aggro. The enemy switches to this source when its current
        // target is someone else standing at least MaxAttackDistanceX away horizontally. For
        // example, with MaxAttackDistanceX 3, a target 5 units away is dropped for the source,
        // while a target 2 units away is kept.
        if(source.CompareTag("Player") || source.CompareTag("Ally"))
        {
            if(target != null && target != source.transform)
            {
                if(Mathf.Abs(target.position.x - myTransform.position.x) >= MaxAttackDistanceX)
                {
                    target = source.transform;
                }
            }
            
            // With no target at all, the source becomes the target. Both last-hit and last-contact
            // records are updated for every player or ally hit.
            if(target == null)
            {
                target = source.transform;
            }
            lastPlayerToHit = source;
            lastPlayerToContact = source;
        }

        // Unit vector from the source toward this enemy. It decides block facing, the front or
        // back reaction when the hit carries almost no force, and facing after a knockdown when
        // the force has no clear horizontal sign. It becomes a zero vector if the two positions
        // coincide.
        Vector3 relativeDirection = (myTransform.position - source.transform.position).normalized;;

        bool blocked = false;
        // A block needs three things: a blockable hit, a ShieldBlock that is actively blocking,
        // and a shield that faces the incoming direction. Without a ShieldBlock the hit is never
        // blocked.
        if(damageData.CanBlock && shieldBlock != null && shieldBlock.isBlocking && shieldBlock.IsFacing(relativeDirection))
        {
            blocked = true;
        }

        // OnAttacked subscribers learn which hero hit, with which attack tag and whether it was
        // blocked. They are told before any health change, so they also see blocked hits. The tag
        // in the damage data wins, and the hero's current attack tag is used only when that one is
        // empty.
        HeroBrain attackerHero = source == null ? null : source.GetComponent<HeroBrain>();
        if(attackerHero != null)
        {
            string attackTag = string.IsNullOrEmpty(damageData.sourceAttackTag) ? attackerHero.CurrentAttackTag : damageData.sourceAttackTag;
            if(OnAttacked != null)
            {
                OnAttacked(this, attackerHero, attackTag, blocked);
            }
        }

        // Keeps a minimum Z gap of 0.025 from the source. Example: source z 1.00 and enemy z 1.01
        // gives a gap of 0.01, so the enemy is moved to z 1.025. The enemy always lands on the +Z
        // side of the source, whichever side it started on.
        if(source != null)
        {
            // If we're too close to the source on the Z axis, then separate slightly on the Z axis to ensure we don't
            // end up overlapping, which can result in random-seeming behavior from collisions and such.
            float zDist = myTransform.position.z - source.transform.position.z;
            Vector3 position = myTransform.position;
            if(Mathf.Abs(zDist) < 0.025f)
            {
                position.z = source.transform.position.z + 0.025f;
                // An enabled nav agent is moved with Warp so that its own position moves along
                // with the transform. Without an active agent, the transform is set directly.
                if(navAgent != null && navAgent.enabled)
                {
                    navAgent.Warp(position);
                }
                else
                {
                    myTransform.position = position;
                }
            }
        }

        // Health before this hit (and before a block's chip damage), used later to decide whether
        // the enemy was alive and whether the damaged sound plays.
        float origHealth = vitals.Health;

        if(blocked)
        {
            // A blocked hit still deals chip damage: base damage minus blockDamageReduction,
            // floored at zero. For example, 12 − 8 deducts 4, while 5 − 8 deducts nothing and
            // health stays unchanged.
            float finalDamage = Mathf.Max(0f, damageData.baseDamage - blockDamageReduction);
            if(finalDamage > 0f)
            {
                vitals.Health -= finalDamage;
            }

            // A block-breaking hit stuns for 0.25 s and lunges the enemy along the hit's X force
            // (force.x × 10 for 0.1 s). An ordinary block gives only a short recoil along the unit
            // X direction away from the source, at most 10 for 0.025 s.
            if(damageData.BreakBlock)
            {
                Stun(0.25f);
                lungeVelocity = damageData.force.x * 10f;
                lungeTime = 0.1f;
            }
            else
            {
                lungeVelocity = relativeDirection.x * 10f;
                lungeTime = 0.025f;
            }

            // Block feedback comes in four parts. The body shakes horizontally. The "block" action
            // effects play on blockEffectTarget, or on animatedObject when none is set. The source
            // gets an OnPause message that needs no receiver. The enemy flashes in
            // blockFlashColor.
            ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.3f, 12f, 0.3f, 0f, ShakeEffect.ShakeTarget.Position);
            NamedActionData.CreateAllActionEffects(gameObject, "block", ActionEffectData.TriggerTime.Start, blockEffectTarget == null ? animatedObject : blockEffectTarget, false, new Vector3(), new Vector3());

            if(source != null)
            {
                source.SendMessage("OnPause", SendMessageOptions.DontRequireReceiver);
            }

            colorController.Flash(blockFlashColor, 0.1f);

            // The blocked-hit animation is optional. When it is set, it plays once at normal time
            // scale, replacing whatever was playing.
            if(!string.IsNullOrEmpty(blockedHitAnimName))
            {
                enemyAnimation.enabled = true;
                enemyAnimation.TimeScale = 1f;
                enemyAnimation.PlayOnce(blockedHitAnimName);
            }

            // A survivable blocked hit ends here. When the chip damage was lethal, control falls
            // through into the full damage, death and drop handling below.
            if(!vitals.IsDead)
            {
                return;
            }
        }

        // Hit-stop for this enemy starts from the hit's own value. Later branches may raise it
        // (juggle, kneeling) or zero it (a floored enemy that can't be hit).
        pauseTime = damageData.hitStopDuration;
        rallyTarget = null; // Clear rally target, and possibly the target too??

        // Every "was alive" test here uses health from before this hit. An enemy already at zero
        // or below therefore doesn't replay the death sound, spawn drops or fire kill events
        // again. isAliveAndNotSpecial also excludes both grapple states and a paused game, and it
        // gates the death slowdown.
        bool wasAlive = vitals != null && origHealth > 0f;
        bool wasJuggling = currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2;
        bool wasAliveAndOnGround = vitals != null && origHealth > 0f;
        bool isAliveAndNotSpecial = vitals != null && origHealth > 0f && currentStatus != ActionStatus.Grappling && currentStatus != ActionStatus.GrapplingGround && !TimeUtils.Paused;

        // The knockdown decision is built in three steps. It starts from the hit's flag. It is
        // forced on when the source is blocking with its own shield while this enemy's attack is
        // marked knockdownWhenBlocked. It is also forced on when a knockdownWeak enemy takes a
        // KnockdownWeak hit.
        bool knockdown = damageData.Knockdown;

        ShieldBlock otherBlock = source.GetComponent<ShieldBlock>();
        if(otherBlock != null && otherBlock.isBlocking && currentAttackData != null && currentAttackData.knockdownWhenBlocked)
        {
            knockdown = true;
        }

        if(!knockdown && knockdownWeak && damageData.KnockdownWeak)
        {
            knockdown = true;
        }

        // Stand-up immunity is checked last, so while standupKnockdownImmuneTime is positive it
        // cancels a knockdown from any of the sources above.
        if(knockdown && standupKnockdownImmuneTime > 0f)
        {
            knockdown = false;
        }
        
        // Taking a hit cancels a pending charge-up prompt. The id is cleared so that the same
        // prompt is not destroyed again on the next hit.
        if(!string.IsNullOrEmpty(chargeUpPromptId))
        {
            SingletonResource<PromptManager>.Instance.DestroyPrompt(chargeUpPromptId);
            chargeUpPromptId = string.Empty;
        }

        // Every hit interrupts the current attack. wasInAttack is true only when the attack
        // animation is still playing and its attack event has not fired, meaning the hit landed
        // during the wind-up. It later slows the damaged reaction to 0.75.
        bool wasInAttack = false;
        if(currentAttackData != null)
        {
            if(enemyAnimation.IsPlaying(currentAttackData.animName) && !currentAttackData.didAttackEvent)
            {
                wasInAttack = true;
            }

            // Disable any forced swipes
            if(currentAttackData != null && currentAttackData.swipeAnims != null)
            {
                for(int i = 0; i < currentAttackData.swipeAnims.Length; i++)
                {
                    currentAttackData.swipeAnims[i].animator.Stop();
                    currentAttackData.swipeAnims[i].Active = false;
                }
            }

            // A charged attack caught mid-charge has its Spine time scale put back to 1. Its
            // chargeTime is marked −1 so that the charge is no longer treated as in progress.
            if(currentAttackData.charged && currentAttackData.chargeTime > 0f)
            {
                enemyAnimation.spineAnimation.state.TimeScale = 1f;
                currentAttackData.chargeTime = -1f;
            }

            // The attack zone is switched off so the interrupted attack can't register hits.
            // Clearing currentAttackData here means every later check of it in this method sees
            // null.
            if(currentAttackData.attackZone != null)
            {
                currentAttackData.attackZone.gameObject.SetActive(false);
            }
            currentAttackData = null;
            
        }

        // && binds tighter than ||, so this reads as (Grappling, no knockdown and the hit is
        // survivable) or GrapplingGround. Example: grappled at 30 health, a non-knockdown hit of
        // 10 lands here, while a hit of 40 goes to the general reaction. A ground grapple always
        // lands here, lethal or not.
        if(currentStatus == ActionStatus.Grappling && !knockdown && (vitals.Health - damageData.baseDamage) > 0f || currentStatus == ActionStatus.GrapplingGround) 
        {
            // Damaged during grab!
            damageTime = 0f;
            // Inside a grab, a hit costs health and flashes the enemy. It does not stun or push
            // the enemy and does not change its status.
            vitals.Health -= damageData.baseDamage;
            colorController.Flash(damageFlashColor, 0.1f);

            if(currentStatus == ActionStatus.Grappling)
            {
                // A dot product of the facing axis with the direction away from the source of 0 or
                // less means the hit came from the front. Example: facing +X with the source on
                // the +X side gives relativeDirection −X and a dot of −1, so the front grapple
                // damage animation plays.
                if(Vector3.Dot(animatedObject.right, relativeDirection) <= 0.0f)
                {
                    if(!string.IsNullOrEmpty(grappleDamageName))
                    {
                        enemyAnimation.PlayOnce(grappleDamageName);
                    }
                }
                else
                {
                    if(!string.IsNullOrEmpty(grappleDamageBackAnimName))
                    {
                        enemyAnimation.PlayOnce(grappleDamageBackAnimName);
                    }
                }

                // The shake runs only when the hit asks for one. It uses the hit's own strength,
                // duration and delay, at frequency 10.
                if(damageData.shake)
                {
                    ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * damageData.shakeStrength, 10f, damageData.shakeDuration, damageData.shakeDelay, ShakeEffect.ShakeTarget.Position);
                }
            }
            else if(currentStatus == ActionStatus.GrapplingGround)
            {
                // Nothing - no animation for this one 

                if(damageData.shake)
                {
                    ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * damageData.shakeStrength, 10f, damageData.shakeDuration, damageData.shakeDelay, ShakeEffect.ShakeTarget.Position);
                }
            }
        }
        else
        {
            // Compare health to find out if we're NOT already dead

            if (currentStatus == ActionStatus.Normal || currentStatus == ActionStatus.Sliding ||
                (currentStatus == ActionStatus.Leaping && (vitals.Health - damageData.baseDamage) <= 0f) ||
                (currentStatus == ActionStatus.Grappling && (knockdown || (vitals.Health - damageData.baseDamage) <= 0f)))
            {
                // Notify actions of damaged event
                for(int i = 0; i < currentActions.Count; i++)
                {
                    // The general reaction covers four cases: Normal and Sliding always, Leaping
                    // only on a lethal hit, and Grappling only on knockdown or a lethal hit. Every
                    // current action is told the raw damage and force before the force is altered
                    // below.
                    currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);
                }

                // From here on, the hit's vertical force is dropped in this branch. Vertical
                // motion comes from the knockup height instead, and the death drops below also see
                // a force with Y set to 0.
                damageData.force.y = 0f;

                damageTime = 0f;

                vitals.Health -= damageData.baseDamage;
                // Damage is also added to counterAttackDamage. This running total is checked
                // against counterAttackDamageThreshold at the end of this branch.
                counterAttackDamage += damageData.baseDamage;
                colorController.Flash(damageFlashColor, 0.1f);

                // The stun lasts at least as long as the damaged clip. For example, a clip of 0.4
                // with a stunTime of 0.25 stuns for 0.4.
                Stun(Mathf.Max(damagedClipLength, damageData.stunTime));

                // Disable the attack zone, even if we haven't hit anything, so no other hit events will be registered
                if(currentAttackData != null && currentAttackData.attackZone != null)
                {
                    currentAttackData.attackZone.gameObject.SetActive(false);
                }

                if(currentAttackData != null && currentAttackData.swipeAnims != null)
                {
                    for(int i = 0; i < currentAttackData.swipeAnims.Length; i++)
                    {
                        currentAttackData.swipeAnims[i].animator.Stop();
                        currentAttackData.swipeAnims[i].Active = false;
                    }
                }

                // When the enemy dies while grabbed without a knockdown, it is launched with
                // knockup 1.5 and a force of 3 along the direction away from the source, replacing
                // the hit's values.
                if(currentStatus == ActionStatus.Grappling && !knockdown && vitals.IsDead)
                {
                    damageData.knockup = 1.5f;
                    damageData.force = relativeDirection * 3f;
                }

                // The damaged animation is picked by the side the force pushes toward. A force
                // against the facing axis plays the front animation and a force along it plays the
                // back one, each at a random speed from 0.9 to 1.1. A zero force normalizes to a
                // zero vector, gives a dot of 0 and counts as front.
                float animSpeed = 1f;
                float animStartTime = 0f;
                string animToPlay = string.Empty;
                if(Vector3.Dot(animatedObject.right, damageData.force.normalized) <= 0f)
                {
                    animToPlay = damagedFrontAnimName;
                    animSpeed = UnityEngine.Random.Range(0.9f, 1.1f);
                }
                else if(Vector3.Dot(animatedObject.right, damageData.force.normalized) > 0f)
                {
                    animToPlay = damagedBackAnimName;
                    animSpeed = UnityEngine.Random.Range(0.9f, 1.1f);
                }

                // When the force is weak (magnitude 0.1 or less), the side is decided from the
                // source position instead, using the same dot-product test as the grapple case.
                // The random speed chosen above is kept.
                if(damageData.force.magnitude <= 0.1f)
                {
                    if(Vector3.Dot(animatedObject.right, relativeDirection.normalized) <= 0.0f)
                    {
                        animToPlay = damagedFrontAnimName;
                    }
                    else if(Vector3.Dot(animatedObject.right, relativeDirection.normalized) > 0f)
                    {
                        animToPlay = damagedBackAnimName;
                    }
                }

                // Animation is re-enabled. Any iTween or LeanTween motion running on this object
                // is stopped so that it can't move the enemy during the reaction.
                enemyAnimation.enabled = true;

                 // Clear current iTween?
                iTween.Stop(gameObject);
                LeanTween.cancel(gameObject);

                // A knockdown or a lethal hit launches the enemy. Before that, the danger prompt
                // is hidden, any grapple is ended and movement is stopped for 0.25 s.
                if(knockdown || vitals.Health <= 0f)
                {
                    showDangerPrompt = false;
                    NotifyEndGrappling();

                    StopMoving(0.25f);

                    // The X sign of the force decides facing when it is clear (|x| > 0.1).
                    // Otherwise the direction away from the source is used. A push toward +X sets
                    // rotation 180 and direction −1, and a push toward −X sets rotation 0 and
                    // direction 1. At exactly zero X, the previous lastRotation is reapplied.
                    if(Mathf.Abs(damageData.force.x) > 0.1f)
                    {
                        relativeDirection = damageData.force.x < 0f ? -Vector3.right : Vector3.right;
                    }
                
                    if(relativeDirection.x > 0f)
                    {
                        lastRotation = Quaternion.Euler(0f, 180f, 0f);
                        direction = -1;
                    }
                    else if(relativeDirection.x < 0f)
                    {
                        lastRotation = Quaternion.Euler(0f, 0f, 0f);
                        direction = 1;
                    }
                    
                    animatedObject.rotation = lastRotation;
                    // A shaking knockdown delays the knockdown animation by the shake's duration
                    // plus its delay. For example, 0.2 + 0.05 gives a tweenDelay of 0.25. Without
                    // a shake, tweenDelay is 0.
                    if(knockdown && damageData.shake)
                    {
                        ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * damageData.shakeStrength, 10f / damageData.shakeDuration, damageData.shakeDuration, damageData.shakeDelay, ShakeEffect.ShakeTarget.Position);
                        tweenDelay = damageData.shakeDuration + damageData.shakeDelay;
                    }
                    else
                    {
                        tweenDelay = 0f;
                    }

                    // The launch height has a floor: 1 for a living enemy and 1.8 for a killed
                    // one. Examples: knockup 0.5 gives 1 alive or 1.8 dead, and knockup 3 gives 3.
                    float finalKnockupHeight = Mathf.Max(1f, damageData.knockup);
                    if(vitals.IsDead)
                    {
                        finalKnockupHeight = Mathf.Max(1.8f, damageData.knockup);
                    }

                    // Adjust knockback
                    Vector3 adjKnockback = damageData.force;
                    // The horizontal knockback also has a minimum size: 2.5 for a killed enemy and
                    // 0.75 otherwise. The force's own sign is kept when |x| > 0.1, else the sign
                    // of the direction away from the source is used. Examples: dead with x 1.0
                    // gives 2.5, alive with x 0.3 gives 0.75.
                    knockdownFallType = KnockdownFallType.Physics;
                    if(vitals.IsDead && Mathf.Abs(adjKnockback.x) < 2.5f)
                    {
                        if(Mathf.Abs(adjKnockback.x) > 0.1)
                        {
                            adjKnockback.x = Mathf.Sign(adjKnockback.x) * 2.5f;
                        }
                        else
                        {
                            // Unity's Mathf.Sign returns 1 for 0. When both the force and the
                            // direction away from the source have zero X, the knockback therefore
                            // goes toward +X.
                            adjKnockback.x = Mathf.Sign(relativeDirection.x) * 2.5f;
                        }
                    }
                    else if(Mathf.Abs(adjKnockback.x) < 0.75f)
                    {
                        if(Mathf.Abs(adjKnockback.x) > 0.1)
                        {
                            adjKnockback.x = Mathf.Sign(adjKnockback.x) * 0.75f;
                        }
                        else
                        {
                            adjKnockback.x = Mathf.Sign(relativeDirection.x) * 0.75f;
                        }
                    }

                    // The nav mesh is probed from half a unit above down to 10 below. If it isn't
                    // found, the enemy falls Forced in place at forcedTweenPosition, and no
                    // horizontal knockback is added to the arc.
                    Vector3 hGroundPos = Vector3.zero;
                    if(!NavUtils.Cast(myTransform.position + Vector3.up * 0.5f, myTransform.position - Vector3.up * 10f, int.MaxValue, 0.1f, out hGroundPos))
                    {
                        // We've hit this and fell off of the nav mesh - so we will forcibly put the person down in place (will need to adjust animation as well)
                        Debug.Log("!! Knocked down from off the nav mesh !!");
                        knockdownFallType = KnockdownFallType.Forced;

                        forcedTweenPosition = myTransform.position;

                        // When a meaningful knockback (|x| > 0.25) comes from a source within 5
                        // units, the code walks from the enemy toward the source in 0.1 steps, up
                        // to about 50 probes. At the first spot with nav mesh below, it moves the
                        // enemy there and halves and reverses the knockback. For example, x 2
                        // becomes −1. It then switches back to a Physics fall.
                        if(Mathf.Abs(adjKnockback.x) > 0.25f)
                        {
                            Vector3 rayCastDir = source.transform.position - myTransform.position;
                            float castDist = rayCastDir.magnitude;
                        
                            Debug.Log("Distance to knockdown source: "+ castDist);
                            if(Mathf.Abs(castDist) <= 5f)
                            {
                                rayCastDir.Normalize();

                                for(float checkTest = 0f; checkTest < castDist; checkTest += 0.1f)
                                {
                                    if(NavUtils.Cast(myTransform.position + rayCastDir * checkTest + Vector3.up * 0.5f, myTransform.position + rayCastDir * checkTest - Vector3.up * 10f, int.MaxValue, 0.1f, out hGroundPos))
                                    {
                                        Debug.Log("Found nav mesh knocking back towards source");
                                        adjKnockback.x = -adjKnockback.x * 0.5f;
                                        knockdownFallType = KnockdownFallType.Physics;

                                        // The landing point is nudged 0.1 along the reversed
                                        // knockback. Its Y is reset to the enemy's current height,
                                        // so only X and Z take the probe result.
                                        hGroundPos += adjKnockback.normalized * 0.1f;
                                        hGroundPos.y = myTransform.position.y;

                                        myTransform.position = hGroundPos;
                                        break;
                                    }        
                                }
                            }
                        }
                    }

                    // Tweening marks the start of the airborne arc. Feather fall follows the hit's
                    // flag, and any lunge is cancelled so that it doesn't add to the arc.
                    currentStatus = ActionStatus.Tweening;

                    allowGravityManipulation = damageData.FeatherFall;
                    // Next, set the tween-up velocity values

                    // Note: we might want to mark existing lunge forces as done ("Finish") rather than
                    // just setting them to zero, so they will mark things as finished

                    lungeVelocity = 0f;
                    lungeTime = 0f;

                    // Airborne hits start the knockdown animation 0.1 s in; grounded hits start it
                    // from the beginning.
                    animStartTime = damageData.isAirborne ? 0.100f : 0f;

                    knockedDown = true;
                    tweenHeight = finalKnockupHeight;
                    tweenSpeed = damageData.knockdownSpeed > 0f ? damageData.knockdownSpeed : 1f;
                    // The launch speed is v = sqrt(2·h·g′), where g′ = 1.6·|gravity.y|. With
                    // Unity's default −9.81, g′ ≈ 15.70, so a height of 1 gives v ≈ 5.60.
                    tweenVelocity = Vector3.up * Mathf.Sqrt(-2f * finalKnockupHeight * Physics.gravity.y * 1.6f);

                    if(tweenVelocity.y < Mathf.Sqrt(Mathf.Abs(Physics.gravity.y)))
                    {
                        Debug.Log("Somehow our tween up in < gravity...");
                        tweenVelocity.y = Mathf.Sqrt(Mathf.Abs(Physics.gravity.y));
                    }

                    // The flight time up and back down is 2v/g′, about 0.714 s for v 5.60. A
                    // Physics fall adds knockback ÷ duration as constant horizontal speed, so the
                    // arc covers the knockback distance. For example, 0.75 over 0.714 s is about
                    // 1.05 units per second.
                    tweenDuration = Mathf.Abs(2f * tweenVelocity.y / (Physics.gravity.y * 1.6f));   // make up at this apex velocity changes the time base on gravity
                    if(knockdownFallType == KnockdownFallType.Physics)
                    {
                        tweenVelocity += adjKnockback / tweenDuration;
                    }
                    
                    animToPlay = string.Empty;

                    // The knockdown animation waits for knockup × knockupDelayPerHeight, counted
                    // only when the hit sets useKnockupDelay, plus tweenDelay. This uses the raw
                    // knockup, not the floored height. Example: knockup 2, a per-height delay of
                    // 0.1 and a tweenDelay of 0.25 give 0.45 s.
                    float knockedDownDelay = damageData.knockup * knockupDelayPerHeight * (damageData.useKnockupDelay ? 1f : 0f) + tweenDelay;
                    if(!string.IsNullOrEmpty(knockedDownAnimName))
                    {
                        // There are two speed modes. The Speed type adds a per-height term to a
                        // base speed. The other mode scales playback so that animMaxHeightTime is
                        // reached at the apex. For example, 0.5 / (0.714 × 0.5) gives a speed of
                        // about 1.40.
                        if(knockdownData.animType == KnockdownAnimType.Speed)
                        {
                            StartCoroutine(DelayedPlayKnockdownAnimation(knockedDownDelay, animStartTime, (knockdownData.animBaseSpeed + (knockdownData.animSpeedPerHeight * finalKnockupHeight)), knockedDownAnimName));
                        }
                        else
                        {
                            StartCoroutine(DelayedPlayKnockdownAnimation(knockedDownDelay, animStartTime, knockdownData.animMaxHeightTime / (tweenDuration * 0.5f), knockedDownAnimName));
                        }
                    }

                    // The impaler search runs only for an enemy that was alive before the hit and
                    // that canImpale. minBlockDistance is 1 plus the horizontal travel of the arc,
                    // so 1 + 1.05 × 0.714 ≈ 1.75.
                    foundImpaler = null;
                    if(wasAliveAndOnGround && canImpale)
                    {
                        // 1 meter is assumed to be a safe wall thickness
                        float minBlockDistance = 1f + (Mathf.Abs(tweenVelocity.x) * tweenDuration);
                        float foundImpalerDist = float.MaxValue;

                        // Find the impaler that we're closest to, 
                        Vector3 throwDir = tweenVelocity.x > 0f ? Vector3.right : -Vector3.right;
                        // Each free impaler is tested at points along the throw direction every
                        // 0.5 units: 0, 0.5, 1.0 and 1.5 for the example above. It counts only if
                        // its impale direction opposes the throw and points back from its side
                        // toward this enemy. Among those, the one nearest in Z wins.
                        for(int eI = 0; eI < AIBlackboard.Instance.Impalers.Count; eI++)
                        {
                            Impaler impaler = AIBlackboard.Instance.Impalers[eI].GetComponent<Impaler>();
                            if(impaler == null || impaler.impaleRoot == null)
                            {
                                // A misconfigured impaler is logged with itself as the context
                                // object and skipped.
                                Debug.LogError("Impaler script not found or does not have impale root properly configured", AIBlackboard.Instance.Impalers[eI]);
                                continue;
                            }

                            if(impaler != null && impaler.CurrentImpaled == null)
                            {
                                Vector3 impalerDir = impaler.impaleRoot.position.x > myTransform.position.x ? Vector3.right : -Vector3.right;

                                for(float distanceTest = 0f; distanceTest < minBlockDistance; distanceTest += 0.5f)
                                {
                                    if(impaler.ContainsPoint(myTransform.position + throwDir * distanceTest))
                                    {
                                        // Make sure the impaler is facing into us, but in a different direction than our travel direction
                                        // Make sure the impaler map position is facing "out" from us
                                        if(Vector3.Dot(impaler.ImpaleDirection, throwDir) < 0f && Vector3.Dot(impaler.ImpaleDirection, impalerDir) < 0f)
                                        {
                                            float zDistTo = Mathf.Abs(impaler.transform.position.z - myTransform.position.z);
                                            if(foundImpaler == null || zDistTo < foundImpalerDist)
                                            {
                                                foundImpalerDist = zDistTo;
                                                foundImpaler = impaler;
                                                // This break leaves only the distance loop; the
                                                // search still goes through the remaining impalers
                                                // and keeps the smallest Z distance.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Once an impaler is chosen, feather fall is turned off because the arc is
                        // reshaped here. The horizontal and vertical offsets are measured from
                        // throwHitRoot to the impale root.
                        if(foundImpaler != null)
                        {
                            // Disable the featherfall target, since we're modifying the arc here
                            allowGravityManipulation = false;

                            float velocityLength = tweenVelocity.magnitude;
                            // Determine horizontal and vertical distance to impale point from our start position
                            float verticalDist = foundImpaler.impaleRoot.position.y - throwHitRoot.position.y;
                            float horizontalDist = foundImpaler.impaleRoot.position.x - throwHitRoot.position.x;

                            // With k = 2|v|²/g′, the value k(k − 2·dy) − 2·dx² must be
                            // non-negative for an angle at the current speed to exist. When it is
                            // negative, an error is logged and the unmodified arc is kept.
                            float doubleVelDivGrav = -2f * velocityLength * velocityLength / (Physics.gravity.y * 1.6f);

                            float partA = doubleVelDivGrav * (doubleVelDivGrav - (2f * verticalDist));
                            float partB = (2f * horizontalDist * horizontalDist);

                            float result = partA - partB;

                            if(result < 0f)
                            {
                                Debug.LogError("No solution found for adjusting the thrown trajectory");
                            }
                            else
                            {
                                // Solve quadratic function to compute appropriate launch angles
                                float root1 = Mathf.Atan2((doubleVelDivGrav + Mathf.Sqrt(result)) * 0.5f, horizontalDist);
                                float root2 = Mathf.Atan2((doubleVelDivGrav - Mathf.Sqrt(result)) * 0.5f, horizontalDist);
                            
                                float originalX = tweenVelocity.x;
                                float originalY = tweenVelocity.y;

                                // use root closest to 'original' tween up angle
                                if(Mathf.Abs((Mathf.Cos(root1) * velocityLength) - tweenVelocity.x) < Mathf.Abs((Mathf.Cos(root2) * velocityLength) - tweenVelocity.x))
                                {
                                    tweenVelocity.x = Mathf.Cos(root1) * velocityLength;
                                }
                                else
                                {
                                    tweenVelocity.x = Mathf.Cos(root2) * velocityLength;
                                }


                                // origHeight is the apex of the current vertical speed, vy²/(2g′).
                                // The horizontal speed is then blended from the solved value back
                                // toward the original in proportion to the impaler's Z distance
                                // over minBlockDistance, with Lerp clamping the factor to between
                                // 0 and 1.
                                float origHeight = tweenVelocity.y * tweenVelocity.y / (-2f * Physics.gravity.y * 1.6f);
                                float origHorizontalForce = Mathf.Lerp(tweenVelocity.x, originalX, foundImpalerDist / minBlockDistance);

                                // An impaler closer than 0.5 in Z instead uses the midpoint of the
                                // original and solved horizontal speeds.
                                if(foundImpalerDist < 0.5f)
                                {
                                    origHorizontalForce = Mathf.Lerp(originalX, tweenVelocity.x, 0.5f);
                                    Debug.Log("Too close to impaler!");
                                }

                                // With horizontal speed hx, the vertical speed that passes through
                                // the impale point is hx·dy/dx + g′·dx/(2·hx). For example, hx 2,
                                // dx 3, dy 1 and g′ 15.70 give 0.667 + 11.77 ≈ 12.44. It is
                                // applied only if positive.
                                float newVerticalVel = (origHorizontalForce * verticalDist) / horizontalDist;
                                float newHorizontalDist = horizontalDist * Physics.gravity.y * 1.6f / (-2 * origHorizontalForce);
                                float newHeight = newVerticalVel + newHorizontalDist;
                                if(newHeight > 0.0f)
                                {
                                    tweenVelocity.x = origHorizontalForce;
                                    tweenVelocity.y = newHeight;
                                }

                                // ASSUMPTION: our time won't change if we are going to the same height
                                tweenDuration = Mathf.Abs(2f * tweenVelocity.y / (Physics.gravity.y * 1.6f));   // make up at this apex velocity changes the time base on gravity
                                // When the new apex is higher than the original, the vertical
                                // speed goes back to the original height's speed and the
                                // horizontal speed is scaled up by the height ratio. For example,
                                // a height of 4 against an original of 1 multiplies hx by 4.
                                tweenHeight = tweenVelocity.y * tweenVelocity.y / (-2f * Physics.gravity.y * 1.6f);
                                if(tweenHeight > origHeight)
                                {
                                    tweenVelocity.x *= tweenHeight / origHeight;
                                    tweenVelocity.y = Mathf.Sqrt(-2f * origHeight * Physics.gravity.y * 1.6f);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A non-lethal hit without a knockdown has no feather fall. A Normal enemy
                    // lunges for 0.1 s at |force| × 10 in the X sign of the force. For example, a
                    // force of (−0.5, 0, 0) gives −5. A force with exactly zero X gives no lunge.
                    allowGravityManipulation = false;
                    if(currentStatus == ActionStatus.Normal)
                    {
                        if(damageData.force.x < 0f)
                        {
                            lungeVelocity = -damageData.force.magnitude * 10f;
                            lungeTime = 0.1f;
                        }
                        else if(damageData.force.x > 0f)
                        {
                            lungeVelocity = damageData.force.magnitude * 10f;
                            lungeTime = 0.1f;
                        }
                        // The nav agent is switched back on. A hit with hit-stop starts the
                        // damaged animation at damageHitStopAnimStartTime, and the optional shake
                        // runs at frequency 12.
                        if(navAgent != null)
                        {
                            navAgent.enabled = true;
                        }
                        if(damageData.hitStopDuration > 0f)
                        {
                            animStartTime = damageHitStopAnimStartTime;
                        }

                        if(damageData.shake)
                        {
                            ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * damageData.shakeStrength, 12f, damageData.shakeDuration, damageData.shakeDelay, ShakeEffect.ShakeTarget.Position);
                        }
                    }
                    else if(currentStatus == ActionStatus.Sliding)
                    {
                        // A sliding enemy plays no damaged animation. ignoreHitAnimation
                        // suppresses it in every non-knockdown case.
                        animToPlay = string.Empty; // No damaged anim while we're sliding
                    }

                    if(damageData.ignoreHitAnimation)
                    {
                        animToPlay = string.Empty;
                    }
                }

                // When the same damaged animation is already playing, it restarts from at least
                // half its duration. The move lock covers only the remaining part, scaled by
                // AnimSpeedFactor. For example, a 0.6 s clip restarts at 0.3 with 0.3 left. An
                // animation the skeleton doesn't have leaves the lock at zero.
                if(!string.IsNullOrEmpty(animToPlay))
                {
                    float animSecondDelay = 0f;
                    // Play back from damage 'knockdown'
                    if(enemyAnimation.IsPlaying(animToPlay))
                    {
                        Spine.Animation damagedAnim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(animToPlay);

                        if(damagedAnim != null)
                        {
                            float finalAnimStart = damagedAnim.Duration * 0.5f;
                            if(finalAnimStart > animStartTime)
                            {
                                animStartTime = finalAnimStart;
                            }
                            animSecondDelay = (damagedAnim.Duration - animStartTime) * enemyAnimation.AnimSpeedFactor;
                        }
                    }
                    else
                    {
                        Spine.Animation damagedAnim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(animToPlay);
                        if(damagedAnim != null)
                        {
                            animSecondDelay = damagedAnim.Duration * enemyAnimation.AnimSpeedFactor;
                        }
                    }

                    // A hit that lands during an attack wind-up slows the reaction animation and
                    // its lock by a factor of 0.75.
                    if(currentStatus != ActionStatus.Tweening && currentStatus != ActionStatus.Tweening2 && wasInAttack)
                    {
                        animSpeed *= 0.75f;
                        animSecondDelay *= 0.75f;
                    }

                    enemyAnimation.ForceLooped();
                    enemyAnimation.TimeScale = 1f;
                    enemyAnimation.PlayOnce(animToPlay, 0f, animSpeed, 0f, animStartTime);

                    // Movement stops for the remaining animation time plus 0.05 s. Max means an
                    // existing longer lock is never shortened: 0.35 against a current 0.5 stays at
                    // 0.5.
                    if(animSecondDelay > 0f)
                    {
                        moveSpeed = 0f;
                        animSecondDelay += 0.050f;
                        moveLockTime = Mathf.Max(moveLockTime, animSecondDelay);
                    }
                }

                // A counter-attack fires once the accumulated damage reaches the threshold, for a
                // living enemy that wasn't knocked down and is still Normal. The total then resets
                // to zero. Example: with a threshold of 30 and hits of 12, the third hit (36)
                // triggers it.
                if(!vitals.IsDead && canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold && !knockdown && currentStatus == ActionStatus.Normal)
                {
                    NotifyCounterAttack();
                    counterAttackDamage = 0f;
                }
            }
            else if(currentStatus == ActionStatus.Tweening || (currentStatus == ActionStatus.Tweening2 && knockdown))
            {
                // This is the juggle branch: any hit while Tweening, or a knockdown hit while
                // Tweening2. It deals damage, re-faces the enemy on a knockdown using the same
                // rules as the ground knockdown, and cancels any lunge.
                damageTime = 0f;
                vitals.Health -= damageData.baseDamage;
                colorController.Flash(damageFlashColor, 0.1f);

                if(knockdown)
                {
                    if(Mathf.Abs(damageData.force.x) > 0.1f)
                    {
                        relativeDirection = damageData.force.x < 0f ? -Vector3.right : Vector3.right;
                    }
                
                    if(relativeDirection.x > 0f)
                    {
                        lastRotation = Quaternion.Euler(0f, 180f, 0f);
                        direction = -1;
                    }
                    else if(relativeDirection.x < 0f)
                    {
                        lastRotation = Quaternion.Euler(0f, 0f, 0f);
                        direction = 1;
                    }

                    animatedObject.rotation = lastRotation;
                }

                allowGravityManipulation = damageData.FeatherFall;

                lungeVelocity = 0f;
                lungeTime = 0f;
                knockedDown = true;
                float upHeight = damageData.knockup;
                float animStartTime = juggleAnimStartTime;

                // A hit with knockup 0 or less is a "pop". Upward speed is raised to the value for
                // a 0.2 height, sqrt(0.4·g′) ≈ 2.51 with default gravity, only if it is lower than
                // that. Otherwise the current speed is kept and the recorded height stays at the
                // hit's non-positive knockup.
                if(upHeight <= 0f)
                {
                    float minUpwardVelocity = Mathf.Sqrt(-0.4f * Physics.gravity.y * 1.6f);
                    // For dealing with "pop" juggle hits when already moving upward
                    if(tweenVelocity.y < minUpwardVelocity)
                    {
                        tweenVelocity.y = minUpwardVelocity;
                        upHeight = 0.2f;
                    }
                }
                else
                {
                    // A positive knockup relaunches at full speed for that height, as in the
                    // ground knockdown but without the 1-unit minimum.
                    tweenVelocity.y = Mathf.Sqrt(-2f * upHeight * Physics.gravity.y * 1.6f);
                }
            
                tweenDuration = Mathf.Abs(2f * tweenVelocity.y / (Physics.gravity.y * 1.6f));   // make up at this apex velocity changes the time base on gravity
                tweenHeight = upHeight;
                // The tween speed here is the hit's knockdownSpeed times 1.2; this branch has no
                // fallback to 1 for a zero value.
                tweenSpeed = 1.2f * damageData.knockdownSpeed;

                // The horizontal speed is replaced, not added to, when the fall type left from the
                // last launch is Physics and the force has a clear X. Otherwise the current
                // horizontal drift continues.
                if(knockdownFallType == KnockdownFallType.Physics && Mathf.Abs(damageData.force.x) > 0.1f)
                {
                    tweenVelocity.x = damageData.force.x / tweenDuration;
                }

                // The juggle hit-stop is fixed at 0.2 s, overriding the hit's own value.
                pauseTime = 0.2f;

                bool    playJuggle = true;

                // Spine tracks are scanned from 0 until GetCurrent returns null. If the knockdown
                // animation is on a track and hasn't yet reached the juggle start time, it is left
                // running rather than restarted.
                int i = 0;
                TrackEntry enemyAnimTime = enemyAnimation.spineAnimation.state.GetCurrent(i);
                while(enemyAnimTime != null)
                {
                    if(enemyAnimTime.Animation.Name == knockedDownAnimName && enemyAnimTime.Time < animStartTime)
                    {
                        playJuggle = false;
                        break;
                    }

                    i++;
                    enemyAnimTime = enemyAnimation.spineAnimation.state.GetCurrent(i);
                }

                float knockedDownDelay = damageData.knockup * knockupDelayPerHeight * (damageData.useKnockupDelay ? 1f : 0f) + tweenDelay;
                if(playJuggle && !string.IsNullOrEmpty(knockedDownAnimName))
                {
                    if(knockdownData.animType == KnockdownAnimType.Speed)
                    {
                        StartCoroutine(DelayedPlayKnockdownAnimation(knockedDownDelay, animStartTime, (knockdownData.animBaseSpeed + (knockdownData.animSpeedPerHeight * upHeight)), knockedDownAnimName));
                    }
                    else
                    {
                        StartCoroutine(DelayedPlayKnockdownAnimation(knockedDownDelay, animStartTime, knockdownData.animMaxHeightTime / (tweenDuration * 0.5f), knockedDownAnimName));
                    }
                }
                else if(!playJuggle)
                {
                    pauseTime = Mathf.Max(pauseTime, 0.1f);
                }
            }
            else if(currentStatus == ActionStatus.Kneeling || currentStatus == ActionStatus.Floored)
            {
                // Kneeling or floored enemies can be hit only by CanHitFloored hits. With a
                // knockdown they take damage and re-orient from the force's X when it is clear.
                if(damageData.CanHitFloored && knockdown)
                {
                    vitals.Health -= damageData.baseDamage;
                    colorController.Flash(damageFlashColor, 0.15f);

                    // We can only apply a more powerful knockdown if we were kneeling only
                    if(Mathf.Abs(damageData.force.x) > 0.1f)
                    {
                        relativeDirection = damageData.force.x < 0f ? -Vector3.right : Vector3.right;
                    }

                    // The enemy is relaunched when the hit kills it, when the hit allows knocking
                    // down floored enemies, or when it is Floored. A kneeling survivor instead
                    // gets a 0.2 s pause, a lunge of 10 for 0.15 s away from the source and a
                    // diagonal shake.
                    if(vitals.IsDead || damageData.CanKnockdownFloored || (knockdown && currentStatus == ActionStatus.Floored))
                    {
                        // Do the knockdown thing instead

                        if(relativeDirection.x > 0f)
                        {
                            lastRotation = Quaternion.Euler(0f, 180f, 0f);
                            direction = -1;
                        }
                        else if(relativeDirection.x < 0f)
                        {
                            lastRotation = Quaternion.Euler(0f, 0f, 0f);
                            direction = 1;
                        }

                        animatedObject.rotation = lastRotation;

                        // A knockdown on an already floored enemy sets instantFloorTime.
                        if(knockdown && currentStatus == ActionStatus.Floored)
                        {
                            instantFloorTime = true;
                        }
                    
                        knockdownFallType = KnockdownFallType.Physics;

                        // The nav mesh probe matches the one used for the ground knockdown. When
                        // the mesh is missing, the enemy is simply dropped in place, with no
                        // search toward the source.
                        Vector3 hGroundPos = Vector3.zero;
                        if(!NavUtils.Cast(myTransform.position + Vector3.up * 0.5f, myTransform.position - Vector3.up * 10f, int.MaxValue, 0.1f, out hGroundPos))
                        {
                            // We've hit this and fell off of the nav mesh - so we will forcibly put the person down in place (will need to adjust animation as well)
                            Debug.Log("!! Knocked down from off the nav mesh !!");
                            knockdownFallType = KnockdownFallType.Forced;

                            forcedTweenPosition = myTransform.position;
                        }

                        allowGravityManipulation = damageData.FeatherFall;
                                    
                        // The relaunch height has a minimum of 0.25. That gives vy = sqrt(0.5·g′)
                        // ≈ 2.80 and a flight time of about 0.357 s with default gravity. The
                        // whole force vector, including Y, is spread over that time on a Physics
                        // fall.
                        float upHeight = Mathf.Max(0.25f, damageData.knockup);

                        lungeVelocity = 0f;
                        lungeTime = 0f;
                        float animStartTime = 0.1f;
                        knockedDown = true;
                        tweenVelocity = Vector3.up * Mathf.Sqrt(-2f * upHeight * Physics.gravity.y * 1.6f);
                        tweenDuration = Mathf.Abs(2f * tweenVelocity.y / (Physics.gravity.y * 1.6f));   // make up at this apex velocity changes the time base on gravity
                        if(knockdownFallType == KnockdownFallType.Physics)
                        {
                            tweenVelocity += (damageData.force / (tweenDuration));
                        }
                    
                        tweenHeight = upHeight;
                        // Tween speed is 1.25 × knockdownSpeed. Double bounce and fatigue are
                        // reset. Status switches to Tweening only after the arc and the delayed
                        // animation are set up.
                        tweenSpeed = 1.25f * damageData.knockdownSpeed;
                        canDoubleBounce = false;
                        fatigueTime = 0f;

                        float knockedDownDelay = damageData.knockup * knockupDelayPerHeight * (damageData.useKnockupDelay ? 1f : 0f) + tweenDelay;
                        if(!string.IsNullOrEmpty(knockedDownAnimName))
                        {
                            if(knockdownData.animType == KnockdownAnimType.Speed)
                            {
                                StartCoroutine(DelayedPlayKnockdownAnimation(knockedDownDelay, animStartTime, (knockdownData.animBaseSpeed + (knockdownData.animSpeedPerHeight * upHeight)), knockedDownAnimName));
                            }
                            else
                            {
                                StartCoroutine(DelayedPlayKnockdownAnimation(knockedDownDelay, animStartTime, knockdownData.animMaxHeightTime / (tweenDuration * 0.5f), knockedDownAnimName));
                            }
                        }

                        currentStatus = EnemyBrain.ActionStatus.Tweening;
                    }
                    else
                    {
                        pauseTime = Mathf.Max(pauseTime, 0.2f);
                        lungeVelocity = relativeDirection.x * 10f;
                        lungeTime = 0.15f;

                        ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.3f + (relativeDirection.x > 0f ? Vector3.right : -Vector3.right)* 0.5f, 12f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
                    }
                }
                // Can we hit while we're kneeling?
                else if(damageData.CanHitFloored)
                {
                    // Without a knockdown, a CanHitFloored hit only damages the enemy, nudges it
                    // with a lunge of force.x × 4 for 0.1 s and shakes it. The shake direction is
                    // horizontal when |x| > 0.1, otherwise the normalized force, which is a zero
                    // vector for zero force.
                    vitals.Health -= damageData.baseDamage;
                    colorController.Flash(damageFlashColor, 0.15f);

                    lungeVelocity = damageData.force.x * 4f;
                    lungeTime = 0.1f;

                    relativeDirection = damageData.force.normalized; 
                    if(Mathf.Abs(damageData.force.x) > 0.1f)
                    {
                        relativeDirection = damageData.force.x < 0f ? -Vector3.right : Vector3.right;
                    }

                    ShakeEffect.Shake(animatedObject.gameObject, relativeDirection * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
                }
                else
                {
                    // A hit that can't reach a grounded enemy deals no damage and cancels the
                    // hit-stop. The retargeting, events and attack interruption above have still
                    // happened.
                    pauseTime = 0f;
                }
            }
            else if(currentStatus == ActionStatus.Leaping)
            {
                // A survivable hit during a leap costs health and flashes the enemy. The leap is
                // left to continue.
                vitals.Health -= damageData.baseDamage;
                colorController.Flash(damageFlashColor, 0.15f);
                // damage during the leap
            }
        }

        // Each time the vitals report dead, one life is taken. The death sound plays only when
        // health was above zero before this hit. While lives remain, health is refilled to the
        // maximum and rage is reset to zero.
        if(vitals.IsDead)
        {
            vitals.Lives--;

            if(wasAlive)
            {
                AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Death);
            }
            
            if(vitals.Lives > 0)
            {
                vitals.Health = vitals.maxHealth;
                vitals.Rage = 0f;
            }
        }
        else if(currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2)
        {
            // While airborne and not dead, the knockdown voice plays only for an enemy whose
            // health was already zero or below before this hit.
            if(!wasAlive && !string.IsNullOrEmpty(knockdownVoiceName))
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(knockdownVoiceName, myTransform);
            }
        }

        // A rage pickup has a 10% chance for an enemy killed by this hit, if it canDropRage, and
        // only when more than 0.25 s have passed since lastRagePickupSpawnTime. The prefab is
        // chosen at random from the global list.
        if(vitals.IsDead && wasAlive && canDropRage && Time.time - lastRagePickupSpawnTime > 0.25f && UnityEngine.Random.value < 0.10f)
        {
            GameObject ragePrefab = GlobalVariables.rageChunkPrefabs[UnityEngine.Random.Range(0, GlobalVariables.rageChunkPrefabs.Length)];
            if(ragePrefab != null)
            {
                bool allowedSpawn = true;
                bool useBestSpawnPatch = true;
                
                Vector3 hGroundPos = Vector3.zero;
                // The spawn point is 2 up with ±0.5 jitter in X and Y, shifted 0.15 toward −Z. If
                // a narrow nav mesh probe below fails, a wider probe from 1.1 up takes over X and
                // Z and the throw loses its sideways push. If both probes fail, nothing spawns.
                Vector3 spawnPos = myTransform.position + Vector3.up * 2f + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f) - Vector3.forward * 0.15f;
                if(!NavUtils.Cast(spawnPos + Vector3.up * 0.25f, spawnPos - Vector3.up * 10f, int.MaxValue, 0.1f, out hGroundPos))
                {
                    useBestSpawnPatch = false;
                    // No nav mesh directly below the player... try a larger one?
                    if(NavUtils.Cast(spawnPos + Vector3.up * 1.1f, spawnPos - Vector3.up * 10f, int.MaxValue, 1f, out hGroundPos))
                    {
                        Debug.Log("!!! Moving drop spawn point to nav mesh !!!");
                        spawnPos.x = hGroundPos.x;
                        spawnPos.z = hGroundPos.z;
                    }
                    else
                    {
                        Debug.Log("!!! No nav mesh found near drop spawn point !!!");
                        allowedSpawn = false;
                    }
                }

                if(allowedSpawn)
                {
                    // The throw starts from the hit force plus knockup upward. A small X becomes
                    // 1.5 away from the source, and a large X is capped at 2.5. A Y under 2 in
                    // size becomes +2. The result is then ×4 and ×0.9–1.1. Example: force X 0.4
                    // and knockup 1 give (±1.5, 2), then about (±6, 8).
                    Vector3 dropForce = damageData.force + Vector3.up * damageData.knockup;
                    // Up drop - no forward or backward
                    if(Mathf.Abs(dropForce.x) < 1.5f)
                    {
                        if(myTransform.position.x < source.transform.position.x)
                        {
                            dropForce.x = -1.5f;
                        }
                        else
                        {
                            dropForce.x = 1.5f;
                        }
                    }
                    else if(Mathf.Abs(dropForce.x) > 2.5f)
                    {
                        dropForce.x = Mathf.Sign(dropForce.x) * 2.5f;
                    }

                
                    if(Mathf.Abs(dropForce.y) < 2f)
                    {
                        dropForce.y = 2f;
                    }

                    dropForce *= 4f;
                    dropForce *= UnityEngine.Random.Range(0.9f, 1.1f);
                    
                    if(!useBestSpawnPatch)
                    {
                        // X forc = 0
                        dropForce.x = 0f;
                    }
                    
                    GameObject spawnedItem = MonoBehaviour.Instantiate(ragePrefab, spawnPos, Quaternion.identity) as GameObject;
                    Rigidbody rageRB = spawnedItem.GetComponent<Rigidbody>();
                    
                    rageRB.velocity = dropForce;
                    // Spin around Z runs opposite to the sideways travel, at 25 to 55. A throw
                    // whose X was zeroed counts as non-negative and gets negative spin.
                    if(dropForce.x < 0f)
                    {
                        rageRB.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(25f, 55f));
                    }
                    else
                    {
                        rageRB.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(25f, 55f));
                    }
                }
            }
        }

        // Now we incorporate health drop chance as well
        if(vitals.IsDead && wasAlive)
        {
            // A health pickup has a 10% chance on Medium difficulty and 5% on any other setting.
            // It uses the same spawn point, fallback and throw rules as the rage pickup, but with
            // no time spacing.
            if(UnityEngine.Random.value < (GlobalVariables.Difficulty == GameOption.Medium ? 0.10f : 0.05f))
            {
                GameObject healItem = GlobalVariables.healthChunkPrefabs[UnityEngine.Random.Range(0, GlobalVariables.healthChunkPrefabs.Length)];
                if(healItem != null)
                {
                    bool allowedSpawn = true;
                    bool useBestSpawnPatch = true;
                
                    Vector3 hGroundPos = Vector3.zero;
                    Vector3 spawnPos = myTransform.position + Vector3.up * 2f + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f) - Vector3.forward * 0.15f;
                    if(!NavUtils.Cast(spawnPos + Vector3.up * 0.25f, spawnPos - Vector3.up * 10f, int.MaxValue, 0.1f, out hGroundPos))
                    {
                        useBestSpawnPatch = false;
                        // No nav mesh directly below the player... try a larger one?
                        if(NavUtils.Cast(spawnPos + Vector3.up * 1.1f, spawnPos - Vector3.up * 10f, int.MaxValue, 1f, out hGroundPos))
                        {
                            Debug.Log("!!! Moving drop spawn point to nav mesh !!!");
                            spawnPos.x = hGroundPos.x;
                            spawnPos.z = hGroundPos.z;
                        }
                        else
                        {
                            Debug.Log("!!! No nav mesh found near drop spawn point !!!");
                            allowedSpawn = false;
                        }
                    }
                
                    if(allowedSpawn)
                    {
                        Vector3 dropForce = damageData.force + Vector3.up * damageData.knockup;
                        // Up drop - no forward or backward
                        if(Mathf.Abs(dropForce.x) < 1.5f)
                        {
                            if(myTransform.position.x < source.transform.position.x)
                            {
                                dropForce.x = -1.5f;
                            }
                            else
                            {
                                dropForce.x = 1.5f;
                            }
                        }
                        else if(Mathf.Abs(dropForce.x) > 2.5f)
                        {
                            dropForce.x = Mathf.Sign(dropForce.x) * 2.5f;
                        }

                
                        if(Mathf.Abs(dropForce.y) < 2f)
                        {
                            dropForce.y = 2f;
                        }

                        dropForce *= 4f;
                        dropForce *= UnityEngine.Random.Range(0.9f, 1.1f);
                    
                        if(!useBestSpawnPatch)
                        {
                            // X forc = 0
                            dropForce.x = 0f;
                        }
                    
                        GameObject spawnedItem = MonoBehaviour.Instantiate(healItem, spawnPos, Quaternion.identity) as GameObject;
                        Rigidbody rageRB = spawnedItem.GetComponent<Rigidbody>();
                    
                        rageRB.velocity = dropForce;
                        if(dropForce.x < 0f)
                        {
                            rageRB.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(25f, 55f));
                        }
                        else
                        {
                            rageRB.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(25f, 55f));
                        }
                    }
                }
            }
        }

        // Score pickups have a 25% chance. They spawn only when the ScorePrefabData singleton
        // exists and isn't loading. Every prefab of the selected group comes from the
        // "ScorePickups" pool at one spawn point, each with its own throw scaled ×6 and a faster
        // spin of 60 to 120.
        if(vitals.IsDead && wasAlive && UnityEngine.Random.value < 0.25f)
        {
            ScorePrefabData scoreDrops = SingletonResource<ScorePrefabData>.Instance;
            if(scoreDrops != null)
            {
                bool allowedSpawn = true;
                bool useBestSpawnPatch = true;
                
                Vector3 hGroundPos = Vector3.zero;
                Vector3 spawnPos = myTransform.position + Vector3.up * 2f + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f) - Vector3.forward * 0.25f; ;
                if(!NavUtils.Cast(spawnPos + Vector3.up * 0.25f, spawnPos - Vector3.up * 10f, int.MaxValue, 0.1f, out hGroundPos))
                {
                    useBestSpawnPatch = false;
                    // No nav mesh directly below the player... try a larger one?
                    if(NavUtils.Cast(spawnPos + Vector3.up * 1.1f, spawnPos - Vector3.up * 10f, int.MaxValue, 1f, out hGroundPos))
                    {
                        Debug.Log("!!! Moving drop spawn point to nav mesh !!!");
                        spawnPos.x = hGroundPos.x;
                        spawnPos.z = hGroundPos.z;
                    }
                    else
                    {
                        Debug.Log("!!! No nav mesh found near drop spawn point !!!");
                        allowedSpawn = false;
                    }
                }

                if(allowedSpawn && SingletonResource<ScorePrefabData>.Exists && !SingletonResource<ScorePrefabData>.Instance.IsLoading)
                {
                    ScorePrefabData.ScorePrefab scoreGroup = scoreDrops.SelectScoreGroup();

                    if(scoreGroup != null)
                    {
                        for(int i = 0; i < scoreGroup.prefabs.Length; i++)
                        {
                            GameObject scoreItem = scoreGroup.prefabs[i].gameObject;
                            if(scoreItem != null)
                            {
                                Vector3 dropForce = damageData.force + Vector3.up * damageData.knockup;
                                // Up drop - no forward or backward
                                if(Mathf.Abs(dropForce.x) < 1.5f)
                                {
                                    if(myTransform.position.x < source.transform.position.x)
                                    {
                                        dropForce.x = -1.5f;
                                    }
                                    else
                                    {
                                        dropForce.x = 1.5f;
                                    }
                                }
                                else if(Mathf.Abs(dropForce.x) > 2.5f)
                                {
                                    dropForce.x = Mathf.Sign(dropForce.x) * 2.5f;
                                }

                
                                if(Mathf.Abs(dropForce.y) < 2f)
                                {
                                    dropForce.y = 2f;
                                }

                                dropForce *= 6f;
                                dropForce *= UnityEngine.Random.Range(0.9f, 1.1f);
                    
                                if(!useBestSpawnPatch)
                                {
                                    // X forc = 0
                                    dropForce.x = 0f;
                                }

                                Transform spawnedObj = PathologicalGames.PoolManager.Pools["ScorePickups"].Spawn(scoreItem, spawnPos, Quaternion.identity);
                                Rigidbody rb = spawnedObj.GetComponent<Rigidbody>();
                    
                                rb.velocity = dropForce;
                                if(dropForce.x < 0f)
                                {
                                    rb.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(60f, 120f));
                                }
                                else
                                {
                                    rb.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(60f, 120f));
                                }
                            }
                        }
                    }
                }
            }
        }

        // A final death (no lives left) by a hit that found the enemy alive queues the kill
        // message after 0.25 s. A non-fixed name is passed as empty so that the coroutine shows
        // the enemy type instead.
        if(vitals.IsDead && vitals.Lives <= 0 && wasAlive && showKillMessage)
        {
            StartCoroutine(DelayedShowKillMessage(nameType == NameType.Fixed ? displayName : string.Empty, 0.25f));
        }


        // The same final death fires OnKilled and, for a hero source, credits the hero with the
        // kill, the enemy type and scorePerKill.
        if(vitals.IsDead && vitals.Lives <= 0 && wasAlive)
        {
            if(OnKilled != null)
            {
                OnKilled(this);
            }

            if(attackerHero != null)
            {
                attackerHero.NotifyEnemyKilled(gameObject, enemyType, scorePerKill);
            }
        }

        // ENEMY DEATH!
        if(vitals.IsDead && vitals.Lives <= 0 && currentStatus != ActionStatus.Dying)
        {
            // This block is not gated on wasAlive. It runs for every hit while no lives remain and
            // the status isn't Dying. The fatigue effect is hidden first.
            if(fatigueObject != null && fatigueObject.activeSelf)
            {
                fatigueObject.SetActive(false);
            }

            // Death slowdown needs four things: the enemy was alive and not grabbed before the
            // hit, the game is not paused, and the enemy has canSlowdownOnDeath. It then happens
            // when forced or on a 25% roll, outside a raging level.
            if(isAliveAndNotSpecial && canSlowdownOnDeath)
            {
                if(forceSlowdownOnDeath || UnityEngine.Random.value < 0.25f)
                {
                    if(LevelController.Instance == null || !LevelController.Instance.IsRaging)
                    {
                        // Unless the slowdown is forced, it is skipped while another living enemy
                        // stands between the X limits returned by GetCameraBounds(-2f). It is also
                        // skipped when a hazard made the kill or this enemy is offscreen.
                        bool positiveThreatExists = false;
                        Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-2f);
                        for(int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
                        {
                            if(AIBlackboard.Instance.Enemies[i] != this)
                            {
                                if(AIBlackboard.Instance.Enemies[i].transform.position.x >= cameraBounds.x && AIBlackboard.Instance.Enemies[i].transform.position.x <= cameraBounds.y && !AIBlackboard.Instance.Enemies[i].Vitals.IsDead)
                                {
                                    positiveThreatExists = true;
                                    break;
                                }
                            }
                        }

                        if(forceSlowdownOnDeath || !positiveThreatExists)
                        {
                            if(!Hazard.IsHazard(source) && !IsOffscreen())
                            {
                                SingletonResource<SlowdownManager>.Instance.StartSlowdown(0.35f, 3f);
                            }
                        }
                    }
                }
            }

            // Gore happens on a roll under dismemberChance, or when the hit forces gore and the
            // chance is above zero. It also needs dismemberment enabled globally. A forceAllGore
            // hit picks up to five slots, other hits pick one.
            if(UnityEngine.Random.value < dismemberChance || (dismemberChance > 0f && damageData.forceGore) || (dismemberChance > 0f && damageData.forceAllGore))
            {
                if(GlobalVariables.dismembermentEnabled)
                {
                    // Update all dismemberment visibility
                    UpdateAllDismembers();
                    for(int i = damageData.forceAllGore ? 5 : 1; i > 0; i--)
                    {
                        DismemberSlot next = SelectDismemberSlot(damageData.goreSlotMask, string.Empty, damageData.forceAllGore);

                        if(next != null)
                        {
                            // Each severed part is thrown with the same clamps as the drops: X
                            // between 1.5 and 2.5 away from the source, Y at least 2, then ×4.
                            // There is no random factor here.
                            Vector3 dropForce = damageData.force + Vector3.up * damageData.knockup;
                            // Up drop - no forward or backward
                            if(Mathf.Abs(dropForce.x) < 1.5f)
                            {
                                if(myTransform.position.x < source.transform.position.x)
                                {
                                   dropForce.x = -1.5f;
                                }
                                else
                                {
                                    dropForce.x = 1.5f;
                                }
                            }
                            else if(Mathf.Abs(dropForce.x) > 2.5f)
                            {
                                dropForce.x = Mathf.Sign(dropForce.x) * 2.5f;
                            }

                
                            if(Mathf.Abs(dropForce.y) < 2f)
                            {
                                dropForce.y = 2f;
                            }

                            dropForce *= 4f;
                            UpdateDismemberSlot(next);
                            Dismember(next, dropForce);
                        }
                    }
                }
            }
        }
        // still alive but damaged, play damaged voice
        else if(!string.IsNullOrEmpty(damagedSoundGroup) && vitals.Health < origHealth)
        {
            // A damaged voice plays for a non-final outcome only when this hit actually lowered
            // health below its earlier value.
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(damagedSoundGroup, myTransform);
        }

        // Every hit that gets past the early checks registers the enemy with the HUD manager; a
        // warning is logged when no HUD prefab is assigned.
        if(hudPrefab != null)
        {
            SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
        }
        else
        {
            Debug.LogWarning("No hud prefab assigned to enemy");
        }
    }

    /// <summary>
    /// Announces the kill after the delay (real time, so a kill slowdown does not stretch it),
    /// by the enemy's name, or its type when it has no fixed name.
    /// </summary>
    private System.Collections.IEnumerator DelayedShowKillMessage(string killedName, float delay)
    {
        float startTime = Time.realtimeSinceStartup;
        // The wait polls once per frame against the unscaled clock.
        while (Time.realtimeSinceStartup - startTime < delay)
        {
            yield return null;
        }
        // The translated kill label is followed by the passed name, or by the enemy type when that
        // name is empty. It is queued as a normal message on the modeless fade-in display.
        ModelessFadeIn.Instance.QueueMessage(LanguageUtils.GetTranslation("KILL_MESSAGE", "Killed:") + " " + (string.IsNullOrEmpty(killedName) ? enemyType.ToString() : killedName), false, ModelessFadeIn.MessageType.Normal, string.Empty, InputManager.ActionType.LastAction, string.Empty);
    }
}
