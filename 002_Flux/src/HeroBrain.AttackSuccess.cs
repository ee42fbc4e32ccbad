/*
 * Handles one hit that the hero's attack zone lands on another object. The hit is first filtered
 * by the friendly-fire option and by a per-source duplicate check, and the target's components are
 * resolved through a small cache whose oldest slot is reused. The code then decides whether the
 * hit was blocked (a shield facing the hero, or a destructible or indestructible object) or
 * landed. Blocked outcomes set pauseTime, lunge recoil, shakes and sounds, and most of them return
 * early, sometimes cancelling currentAction. Landed hits update combo, score, rage and
 * achievements, queue effect names into effectNames for later processing, spawn blood, shake the
 * camera, disable attack zones, and finally call WeaponAttackSuccess.
 */
using UnityEngine;
using System.Linq;
using PathologicalGames;
using DarkTonic.MasterAudio;
using Spine;

public partial class HeroBrain : MonoBehaviour
{
    //called on successful enemyBrain character hit by attackZone through DamageZone
    public void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
    {
        // A hit on the hero's own object skips all handling, including the final
        // WeaponAttackSuccess call.
        if (source != gameObject)
        {
            // Ally-tagged targets are dropped under both the Off and the NoDamage options.
            if (GlobalVariables.friendlyFire == FriendlyFireOption.Off || GlobalVariables.friendlyFire == FriendlyFireOption.NoDamage)
            {
                if (source.CompareTag("Ally"))
                {
                    return;
                }
            }

            // Player targets are dropped under Off only; under NoDamage the hit goes on below.
            if (GlobalVariables.friendlyFire == FriendlyFireOption.Off)
            {
                if (source.CompareTag("Player"))
                {
                    return;
                }
            }

            // Under NoDamage a Player-tagged target still goes through hit handling. The noDamage
            // flag then suppresses the combo timer, combo count, score, damage stats and rage gain
            // further down.
            bool noDamage = GlobalVariables.friendlyFire == FriendlyFireOption.NoDamage && source.CompareTag("Player");

            // A source already in hitThisFrame is ignored, so two zones or colliders reporting the
            // same target are handled only once while it remains in that set.
            if (hitThisFrame.Contains(source))
            {
                return;
            }

            // The source is recorded before any of the block checks below can return, so a hit
            // that is filtered out later still counts as handled.
            hitThisFrame.Add(source);

            //cache attack success checks to chache of previous attack checks
            AttackSuccessCache cache = null;
            // These locals are filled either by fresh component lookups or from a cache slot, and
            // everything below reads only them.
            EnemyBrain enemyBrain = null;
            Destructible destructible = null;
            Indestructible indestructible = null;
            HeroBrain heroBrain = null;
            Vitals vitals = null;
            Dummy dummy = null;
            ShieldBlock shieldBlock = null;
            HitEffectOverride hitEffectOverride = null;

            //look for source in cache
            for (int i = 0; i < attackSuccessCache.Length; i++)
            {
                // The cache is matched by object reference, which is a linear scan over every
                // slot.
                if (attackSuccessCache[i].source == source)
                {
                    cache = attackSuccessCache[i];
                    break;
                }
            }

            if (cache == null)
            {
                // When a DamageZone is given, the enemy and hero brains come from its cached
                // references instead of from GetComponent calls on the source.
                enemyBrain = (damageZone == null ? source.GetComponent<EnemyBrain>() : damageZone.CachedEnemyBrain);
                // Destructible, Indestructible and HitEffectOverride are looked up only when no
                // EnemyBrain exists, so an enemy is never treated as a destructible object here.
                destructible = (enemyBrain == null ? source.GetComponent<Destructible>() : null);
                indestructible = (enemyBrain == null ? source.GetComponent<Indestructible>() : null);
                hitEffectOverride = (enemyBrain == null ? source.GetComponent<HitEffectOverride>() : null);
                heroBrain = (damageZone == null ? source.GetComponent<HeroBrain>() : damageZone.CachedHeroBrain);
                dummy = source.GetComponent<Dummy>();

                // Vitals and ShieldBlock come from the enemy brain first, then from the hero
                // brain, and only otherwise from components on the source itself.
                if (enemyBrain != null)
                {
                    vitals = enemyBrain.Vitals;
                    shieldBlock = enemyBrain.ShieldBlock;
                }
                else if (heroBrain != null)
                {
                    vitals = heroBrain.Vitals;
                    shieldBlock = heroBrain.shieldBlock;
                }
                else
                {
                    vitals = source.GetComponent<Vitals>();
                    shieldBlock = source.GetComponent<ShieldBlock>();
                }

                //replace oldest cache
                float oldest = 0;
                // The slot that gets replaced is the one with the smallest lastTime. The first
                // slot is always taken while cache is null, and a later slot wins only if it is
                // strictly older, so ties keep the lower index. For example, lastTimes {5, 2, 2}
                // select slot 1. The array must hold at least one non-null entry, because the
                // chosen slot is written without a null check.
                int oldestIndex = -1;

                for (int i = 0; i < attackSuccessCache.Length; i++)
                {
                    if (cache == null || attackSuccessCache[i].lastTime < oldest)
                    {
                        cache = attackSuccessCache[i];
                        oldest = attackSuccessCache[i].lastTime;
                        oldestIndex = i;
                    }
                }

                // Every field of the reused slot is overwritten, so references left over from its
                // previous source cannot carry into this one.
                cache.source = source;
                cache.enemyBrain = enemyBrain;
                cache.destructible = destructible;
                cache.indestructible = indestructible;
                cache.hitEffectOverride = hitEffectOverride;
                cache.heroBrain = heroBrain;
                cache.dummy = dummy;
                cache.vitals = vitals;
                cache.shieldBlock = shieldBlock;
            }
            else
            {
                // On a cache hit, all component references come from the slot, and no GetComponent
                // calls are made.
                enemyBrain = cache.enemyBrain;
                destructible = cache.destructible;
                indestructible = cache.indestructible;
                hitEffectOverride = cache.hitEffectOverride;
                heroBrain = cache.heroBrain;
                vitals = cache.vitals;
                dummy = cache.dummy;
                shieldBlock = cache.shieldBlock;
            }

            //update cache time
            cache.lastTime = Time.realtimeSinceStartup;

            //block hit checks (the melee weapon wil handle this)
            if (destructible != null && currentAction != null && !currentAction.CanHitDestructible)
            {
                return;
            }

            // An indestructible object that refuses this player is ignored, but only while an
            // action is running.
            if (indestructible != null && !indestructible.PlayerCanHit(this) && currentAction != null)
            {
                return;
            }

            // A held weapon whose zone processes every frame is skipped here for both
            // indestructible and destructible targets.
            if (indestructible != null && heldWeapon != null && heldWeapon.attackZone == attackZone && attackZone.processEveryFrame)
            {
                return;
            }

            if (destructible != null && heldWeapon != null && heldWeapon.attackZone == attackZone && attackZone.processEveryFrame)
            {
                return;
            }

            //is this the guinvere strong weapon?
            bool strongAttack = false;

            // strongAttack becomes true only when a strong weapon is held and the current action
            // is one of strongAttackActions or is strongJumpAttackAction.
            if (heldStrongWeapon != null)
            {
                for (int i = 0; i < strongAttackActions.Length; i++)
                {
                    if (currentAction == strongAttackActions[i])
                    {
                        strongAttack = true;
                        break;
                    }
                }

                if (!strongAttack)
                {
                    strongAttack = (currentAction == strongJumpAttackAction);
                }
            }

            // blocked records a facing-shield block. Later it suppresses blood and is passed on to
            // WeaponAttackSuccess.
            bool blocked = false;

            //process successful blocks
            if (currentAction == null || currentAction.CanBlock)
            {
                bool blockedAttack = false;
                // LastMaterialType serves as a marker meaning that no blocked sound should play at
                // the end.
                MaterialType woodMetalType = MaterialType.LastMaterialType;

                if (shieldBlock != null && shieldBlock.isBlocking)
                {
                    // This is the direction from the hero to the target. IsFacing decides whether
                    // the raised shield points back at the attacker.
                    Vector3 toSourceDirection = (source.transform.position - transform.position).normalized;

                    if (shieldBlock.IsFacing(toSourceDirection))
                    {
                        AudioEffect.PlaySound(source, AudioEffect.AudioEffectType.Block);

                        blocked = true;

                        // When a dash, or Guinevere's dash bash, runs into a facing shield, the
                        // camera and the HUD bounce by 0.5 along the hero's facing (the HUD by 10
                        // times that). The action's zone and its swipe animations are then
                        // switched off, and the dash is stopped.
                        if (currentAction == dashAction || (currentAction == dashBashAction && playerCharacterType == PlayerCharacter.Guinevere))
                        {
                            Vector3 offset = (characterController.CurrentDirection >= 0 ? 0.5f : -0.5f) * animatedObject.right;

                            ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, offset, 0.15f, 0.0f, ShakeEffect.ShakeTarget.Position);
                            ShakeEffect.Bounce(HUDController.Instance.shakeTarget, offset * 10.0f, 0.15f, 0.0f, ShakeEffect.ShakeTarget.Position);

                            currentAction.attackZone.gameObject.SetActive(false);

                            for (int i = 0; i < currentAction.swipeAnims.Length; i++)
                            {
                                currentAction.swipeAnims[i].Active = false;
                            }

                            //stop the player
                            characterInput.CancelDash();
                            characterInput.ResetMovement();
                            heroAnimation.Stop();

                            // Guinevere also loses her action and is stunned for the length of the
                            // damagedFront animation. If that animation is not found, the stun
                            // lasts 0.1 seconds.
                            if (playerCharacterType == PlayerCharacter.Guinevere)
                            {
                                currentAction = null;
                                lungeTime = 0.0f;

                                Spine.Animation anim = heroAnimation.spineAnimation.skeleton.Data.FindAnimation(damagedFrontAnimName);

                                if (anim != null)
                                {
                                    characterInput.Stun(anim.Duration);
                                }
                                else
                                {
                                    characterInput.Stun(0.1f);
                                }

                                heroAnimation.PlayOnce(damagedFrontAnimName);
                            }

                            //don't process collision anymore
                            return;
                        }
                        else if (currentAction == jumpPunchAction && playerCharacterType == PlayerCharacter.Guinevere && rageTime <= 0.0f)
                        {
                            //break animation
                            if (shieldBlock.materialType == MaterialType.Wood)
                            {
                                if (!string.IsNullOrEmpty(attackBlockedWoodSoundName))
                                    MasterAudio.PlaySound3DAndForget(attackBlockedWoodSoundName, transform);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(attackBlockedSoundName))
                                    MasterAudio.PlaySound3DAndForget(attackBlockedSoundName, transform);
                            }

                            NamedActionData.CreateAllActionEffects(gameObject, "attack_broken", 0, transform, false, Vector3.zero, Vector3.zero, true);

                            jumpAttackCount = 10;
                            // pauseTime is only raised here, never shortened. It becomes the
                            // larger of its current value and 0.08 times the shield's pause
                            // factor, so a factor of 2 gives at least 0.16.
                            pauseTime = Mathf.Max(pauseTime, 0.08f * (shieldBlock == null ? 1.0f : shieldBlock.attackBlockPauseFactor));

                            // The lunge is reversed at a quarter of the action's lunge speed. For
                            // example, a lungeVelocity of 6 with an action lungeVelocity of 8
                            // becomes -2.
                            if (Mathf.Abs(lungeVelocity) > 0.0f)
                            {
                                lungeVelocity = -Mathf.Sign(lungeVelocity) * currentAction.lungeVelocity * 0.25f;
                            }

                            //stop player's horizontal movement
                            characterInput.ResetMovement();
                            characterInput.Stun(0.25f);
                            characterController.gravityFactor = 1.0f;
                            characterController.LockDoubleJumpCount();
                            // After the bounce the hero pops straight up at speed 10, with normal
                            // gravity and double jump locked.
                            characterController.Velocity = Vector3.up * 10.0f;

                            //shake effect
                            ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.3f, 12.0f, pauseTime, 0.0f, ShakeEffect.ShakeTarget.Position);

                            if (currentAction.attackZone != null)
                            {
                                currentAction.attackZone.gameObject.SetActive(false);
                            }

                            // currentAction is cleared only after its zone has been disabled. The
                            // follow-up coroutine runs after 0.1 seconds.
                            currentAction = null;

                            StartCoroutine(DelayedGuinJumpAttackBlocked(0.1f));

                            //don't process collision anymore
                            return;
                        }
                        else if (currentAction == counterAttackAction || currentAction == counterAttack2Action)
                        {
                            // A counter attack into a shield plays a sound, shakes the camera and
                            // spawns heavy_block effects, but it does not return. With blocked set
                            // to true it falls through to the landed-hit path, where blood is
                            // suppressed.
                            if (shieldBlock.materialType == MaterialType.Wood)
                            {
                                if (!string.IsNullOrEmpty(attackBlockedWoodSoundName))
                                    MasterAudio.PlaySound3DAndForget(attackBlockedWoodSoundName, transform);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(attackBlockedSoundName))
                                    MasterAudio.PlaySound3DAndForget(attackBlockedSoundName, transform);
                            }

                            if (currentAction.cameraShakePower > 0.0f)
                            {
                                ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * currentAction.cameraShakePower, currentAction.cameraShakeSpeed, currentAction.cameraShakeDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
                            }

                            if (currentAction.cameraBouncePower > 0.0f)
                            {
                                Vector3 angleVector = Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 180.0f)) * animatedObject.right * currentAction.cameraBouncePower;
                                ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, angleVector, currentAction.cameraBounceDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
                                ShakeEffect.Bounce(HUDController.Instance.shakeTarget, angleVector * 10.0f, currentAction.cameraBounceDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
                            }

                            if (currentAction.effectTarget != null)
                            {
                                effectTarget.position = currentAction.effectTarget.position;
                                effectTarget.rotation = animatedObject.rotation;

                                NamedActionData.CreateAllActionEffects(gameObject, "heavy_block", 0, effectTarget, false, Vector3.zero, Vector3.zero, true);
                            }
                        }
                        //jump punch, jump spin and strong jump attack blocks are not treated as blocked attacks here
                        else if (currentAction != jumpPunchAction && currentAction != jumpSpinAction && currentAction != strongJumpAttackAction && rageTime <= 0.0f)
                        {
                            // Outside rage, any other action is treated as a blocked attack. The
                            // shield's material picks which sound plays later.
                            blockedAttack = true;
                            woodMetalType = shieldBlock.materialType;

                            //need to try to disable weapon swing to keep blocked attack soounds from playing on succeeding frames, especially for things like thrusts and pokes
                            if (heldWeapon != null && heldWeapon.attackType == Weapon.AttackType.Lunge && heldWeapon.attackZone != null)
                            {
                                // For lunge weapons the target is excluded from the weapon's zone,
                                // so the thrust cannot report this target again on later frames.
                                heldWeapon.attackZone.excludedSources.Add(source);
                            }
                        }
                    }
                }
                else
                {
                    //break the destructible
                    if (shieldBlock == null &&
                        currentAction != jumpPunchAction && currentAction != jumpSpinAction && currentAction != dashAction && currentAction != dashBashAction && currentAction != strongJumpAttackAction && !(GlobalUtils.IsWulver(playerCharacterType) && currentAction == blockBashAction) &&
                        (heldWeapon == null || heroAnimation.IsPlaying(GetWeaponAttackAnimation(heldWeapon))) && rageTime <= 0.0f)
                    {
                        // Without a shield, a destructible or indestructible object acts as a
                        // block against a regular swing. This applies only when the action is none
                        // of the listed special moves, the hero is not in rage, and the hero is
                        // either unarmed or the weapon's attack animation is playing.
                        if (indestructible != null)
                        {
                            blockedAttack = true;
                            woodMetalType = indestructible.materialType;
                        }
                        else if (destructible != null)
                        {
                            blockedAttack = true;
                            woodMetalType = MaterialType.Wood;
                        }
                    }

                    //play sounds for dashes into destructibles
                    if (shieldBlock == null)
                    {
                        // A dash or dash bash into a destructible pauses for at least 0.16
                        // seconds, or for the destructible's hitStopDuration if that is longer,
                        // and plays the wood sound. It is not marked as blockedAttack, so the hit
                        // goes on to the landed path.
                        if (currentAction == dashAction || currentAction == dashBashAction)
                        {
                            if (destructible != null)
                            {
                                pauseTime = 0.16f;
                                pauseTime = Mathf.Max(destructible.hitStopDuration, pauseTime);

                                if (!string.IsNullOrEmpty(attackBlockedWoodSoundName))
                                    MasterAudio.PlaySound3DAndForget(attackBlockedWoodSoundName, transform);
                            }
                        }
                    }
                }

                // A blocked attack ends in one of two ways. Either it rebounds with a short pause
                // and still reports the hit, or the attack is broken and no hit is reported.
                if (blockedAttack)
                {
                    //play inpact and attackblocked sounds
                    if (string.IsNullOrEmpty(attackBlockedAnimName) || (shieldBlock != null && shieldBlock.responseType == ShieldBlock.BlockResponseType.Slow || (currentAction != null && currentAction.BreakBlock || (heldWeapon != null && heldWeapon.BreakBlock || destructible != null || (indestructible != null && !indestructible.breakAttacks)))))
                    {
                        // pauseTime is replaced with 0.08 times the shield factor, or 0.08 when
                        // there is no shield. Destructible and indestructible objects can lengthen
                        // it to their own hitStopDuration.
                        pauseTime = 0.08f * (shieldBlock == null ? 1.0f : shieldBlock.attackBlockPauseFactor); //zero length pause time looks visually wrong

                        if (destructible != null)
                        {
                            pauseTime = Mathf.Max(destructible.hitStopDuration, pauseTime);
                        }

                        if (indestructible != null)
                        {
                            pauseTime = Mathf.Max(indestructible.hitStopDuration, pauseTime);
                        }

                        if (destructible == null && indestructible == null)
                        {
                            // The hero's visual shakes only when the blocker is neither kind of
                            // object.
                            ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 15.0f, 0.16f, 0.0f, ShakeEffect.ShakeTarget.Position);
                        }

                        if (shieldBlock != null && destructible == null && indestructible == null)
                        {
                            // Against a shield, the hero recoils at 2.5 opposite to its facing for
                            // 0.08 seconds. Against objects, the marker is restored so that the
                            // blocked sound at the end is skipped.
                            hasHit = true;
                            lungeVelocity = characterController.CurrentDirection >= 0 ? -2.5f : 2.5f;
                            lungeTime = 0.08f;
                        }
                        else
                        {
                            woodMetalType = MaterialType.LastMaterialType; //don't play sound
                        }

                        // This call passes blocked as true, and its Vitals come from a fresh
                        // lookup on the source rather than from the cached vitals.
                        WeaponAttackSuccess(attackZone, source, source.GetComponent<Vitals>(), enemyBrain, true, destructible != null || indestructible != null);
                    }
                    else
                    {
                        //shield is up while weapon is down, signal broken attack
                        if (heldWeapon != null && !heldWeapon.BreakBlock)
                        {
                            // A held weapon that cannot break blocks gets a pause of at least 0.4
                            // seconds, a recoil and a shake, and the current action keeps running.
                            pauseTime = Mathf.Max(pauseTime, 0.4f);
                            lungeVelocity = attackBlockedLungeSpeed * (characterController.CurrentDirection >= 0 ? -1.0f : 1.0f);
                            lungeTime = attackBlockedLungeTime;

                            ShakeEffect.Shake(animatedObject.gameObject, animatedObject.right * 0.5f, 12.0f, pauseTime, 0.0f, ShakeEffect.ShakeTarget.Position);
                        }
                        else
                        {
                            // slide adds 0.1 seconds when a strong swing that cannot break blocks
                            // is ended. For example, with a slide of 0.1 and a shield factor of 1,
                            // pauseTime is 0.1 + 0.15 = 0.25.
                            float slide = 0.0f;

                            if (heldStrongWeapon != null && strongAttack)
                            {
                                heldStrongWeapon.EndSwing();

                                if (!heldStrongWeapon.BreakBlock)
                                {
                                    slide = 0.1f;
                                }
                            }

                            if (currentAction != null)
                            {
                                if (currentAction.attackZone != null)
                                {
                                    currentAction.attackZone.gameObject.SetActive(false);
                                }
                                    
                                // The action is cancelled after its zone is switched off, so the
                                // broken attack stops dealing hits.
                                currentAction = null;
                            }

                            pauseTime = slide + 0.15f * (shieldBlock == null ? 1.0f : shieldBlock.attackBlockPauseFactor);

                            lungeVelocity = attackBlockedLungeSpeed * (characterController.CurrentDirection >= 0 ? -1.0f : 1.0f);
                            lungeTime = attackBlockedLungeTime;

                            ShakeEffect.Shake(animatedObject.gameObject, animatedObject.right * 0.5f, 12.0f, pauseTime, 0.0f, ShakeEffect.ShakeTarget.Position);

                            // The attack-broken animation is delayed by the same pauseTime, so it
                            // starts when the freeze ends.
                            StartCoroutine(DelayedPlayAttackBrokenAnimation(pauseTime));

                            NamedActionData.CreateAllActionEffects(gameObject, "attack_broken", 0, transform, false, Vector3.zero, Vector3.zero, true);
                        }
                    }

                    // Metal plays the blocked sound. Any other material except the marker plays
                    // the wood sound.
                    if (woodMetalType == MaterialType.Metal)
                    {
                        if (!string.IsNullOrEmpty(attackBlockedSoundName))
                            MasterAudio.PlaySound3DAndForget(attackBlockedSoundName, transform);
                    }
                    else if (woodMetalType != MaterialType.LastMaterialType)
                    {
                        if (!string.IsNullOrEmpty(attackBlockedWoodSoundName))
                            MasterAudio.PlaySound3DAndForget(attackBlockedWoodSoundName, transform);
                    }

                    // Every blocked attack ends here. The return skips the final
                    // WeaponAttackSuccess call, which the rebound branch has already made.
                    lungeVelocityZ = 0.0f;

                    return;
                }
            }

            if (hitEffectOverride != null)
            {
                // A disabled override is treated as if there were no override.
                if (!hitEffectOverride.enabled)
                {
                    hitEffectOverride = null;
                }
            }

            // These bound how far ahead of the target the blood-splatter ray starts, in units
            // along the direction from the hero to the target.
            float minBloodOffset = 2.0f;
            float maxBloodOffset = 4.0f;
            // Attack zones are disabled after a hit by default. Pass-through moves clear this flag
            // and instead exclude the target, so they can keep hitting other targets.
            bool disableAttackZones = true;

            if (vitals == null || vitals.canDamage)
            {
                if (source != gameObject && currentAction == dashAction && (enemyBrain == null || currentAction.CanHitFloored || !enemyBrain.IsFloored))
                {
                    // The dash keeps going through the target. The target is excluded from both of
                    // the dash's zones so that it is not hit twice.
                    disableAttackZones = false;

                    if (currentAction.attackZone != null)
                    {
                        currentAction.attackZone.excludedSources.Add(source);
                    }

                    if (currentAction.attackZone2 != null)
                    {
                        currentAction.attackZone2.excludedSources.Add(source);
                    }
                }
                else if (currentAction != jumpSpinAction)
                {
                    // Guinevere's jump punch and dash bash, and Wulver's block bash, likewise pass
                    // through with only the primary zone excluding this target.
                    if (playerCharacterType == PlayerCharacter.Guinevere && (currentAction == jumpPunchAction || currentAction == dashBashAction))
                    {
                        disableAttackZones = false;
                        currentAction.attackZone.excludedSources.Add(source);
                    }
                    else if (GlobalUtils.IsWulver(playerCharacterType) && currentAction == blockBashAction)
                    {
                        disableAttackZones = false;
                        currentAction.attackZone.excludedSources.Add(source);
                    }
                    else
                    {
                        //grapple attacks splatter blood closer to the target
                        for (int i = 0; i < grappleActions.Length - 1; i++)
                        {
                            if (currentAction == grappleActions[i])
                            {
                                minBloodOffset = 1.0f;
                                maxBloodOffset = 2.0f;
                                break;
                            }
                        }
                    }
                }
            }

            //remember kills made by rage attacks
            if (vitals != null && vitals.IsDead)
            {
                // IsDead is read from the target's vitals at this point, so the kill is recorded
                // only if the target is already dead when this hit is handled.
                bool rageAttack = false;

                for (int i = 0; i < rageAttack1Actions.Length; i++)
                {
                    if (currentAction == rageAttack1Actions[i])
                    {
                        rageAttack = true;
                        break;
                    }
                }

                // The second list is only scanned when the first list had no match.
                for (int i = 0; i < rageAttack2Actions.Length && !rageAttack; i++)
                {
                    if (currentAction == rageAttack2Actions[i])
                    {
                        rageAttack = true;
                        break;
                    }
                }

                if (rageAttack)
                {
                    // rageAttackKilled is only ever set here, never cleared.
                    rageAttackKilled = true;
                }
            }

            if (enemyBrain != null && destructible == null && indestructible == null)
            {
                // Guinevere's jump slam, or a strong jump attack with the strong weapon, adds the
                // enemy to slamHitsThisFrame. Once 5 or more are collected, the ground_smash count
                // is set to 1.
                if ((playerCharacterType == PlayerCharacter.Guinevere && currentAction == jumpSlamAction) || (currentAction == strongJumpAttackAction && heldStrongWeapon != null))
                {
                    slamHitsThisFrame.Add(enemyBrain);

                    if (slamHitsThisFrame.Count >= 5)
                    {
                        AchievementManager.GetInstance(userProfile).SetCount("ground_smash", 1, false);
                    }
                }
            }

            if (dummy == null && !noDamage)
            {
                // Real hits refill the combo timer. Dummies and NoDamage player hits do not.
                comboTime = comboResetTime;
            }

            //strong attacks don't stop combo timer when hitting fallen enemyBrains
            bool allowStrongAttack = false;

            // A strong attack may still hit an enemy whose FloorTime is between 0 and 0.45
            // seconds. For example, 0.3 is allowed, while 0.5 or a negative value is not.
            if (strongAttack && enemyBrain != null)
            {
                if (enemyBrain.FloorTime >= 0.0f && enemyBrain.FloorTime <= 0.45f)
                {
                    allowStrongAttack = true;
                }
            }

            if (currentAction != null)
            {
                // All remaining feedback requires an action to be running and target vitals that
                // can take damage.
                if (vitals != null && vitals.canDamage)
                {
                    //check that we can hit floored enemies
                    if (enemyBrain == null || currentAction.CanHitFloored || !enemyBrain.IsFloored || allowStrongAttack)
                    {
                        //check that we can hit floored players
                        if (heroBrain == null || currentAction.CanHitFloored || !heroBrain.IsFloored)
                        {
                            //count the hit for the end of level achievment checks
                            if (Time.frameCount != lastHitSuccessFrame)  //count once per frame
                            {
                                hasHit = true;

                                if (currentAction == emAttackAction)
                                {
                                    emHasHit = true;
                                }

                                lastHitSuccessFrame = Time.frameCount;
                            }

                            if ((destructible == null && indestructible == null))
                            {
                                //don't allow hit combo or stats for destructibles or when a pvp "friendly fire" option is enabled
                                if (enemyBrain == null || (enemyBrain.TotalDeathTime < 0.1f && enemyBrain.canScoreHits))
                                {
                                    if (!strongAttack && dummy == null && !noDamage)
                                    {
                                        hitComboCount++;
                                        stats.MaxHitCombo = Mathf.Max(stats.MaxHitCombo, hitComboCount);
                                    }
                                }

                                if (stats != null && !noDamage)
                                {
                                    if (enemyBrain != null && !enemyBrain.Vitals.IsDead && enemyBrain.canScoreHits)
                                    {
                                        // Each hit scores max(1, scorePerHit) plus the streak
                                        // bonus. A scorePerHit of 0 therefore still gives 1 plus
                                        // the bonus.
                                        int score = Mathf.Max(1, currentAction.scorePerHit) + GlobalUtils.GetHitStreakBonus(hitComboCount);
                                        stats.CurrentScore += score;
                                    }

                                    // The damage is truncated to an integer, so 7.8 damage adds 7.
                                    stats.totalDamageGiven += (int)currentAction.damage;
                                }

                                characterInput.Sensor.PlayVibration(VibrationType.RegularSwing);
                            }

                            // The multiplier rises linearly with combo count. A combo of 0 gives
                            // 1.0, a combo of 5 gives 1.25, and a combo of 10 or more gives 1.5.
                            float multiplier = Mathf.Lerp(1.0f, 1.5f, Mathf.Clamp01(hitComboCount / 10.0f));

                            //the attacker gains rage from landed hits
                            if (dummy == null && !noDamage && !vitals.IsDead && rageTime <= 0.0f)
                            {
                                // The rage goes to the attacker's own vitals, not the target's, as
                                // damage times rageAttackFactor, and only while rage is not
                                // already active.
                                this.vitals.canChangeRage = true;
                                this.vitals.Rage += currentAction.damage * rageAttackFactor;
                            }

                            //process simple effects...complex effects are processed in blood update
                            effectTarget.rotation = (characterController.CurrentDirection >= 0 ? Quaternion.identity : Quaternion.Euler(0.0f, 180.0f, 0.0f));
                            effectTarget.position = source.transform.position;

                            // Damage of 5 or less spawns the light effect only half the time.
                            // Heavier damage always spawns the heavy effect.
                            if (currentAction == null || currentAction.damage <= 5.0f)
                            {
                                if (UnityEngine.Random.value < 0.5f)
                                {
                                    CustomActionData.CreateAllActionEffects(source, CustomActionData.ActionDataType.DamagedLight, 0, effectTarget);
                                }
                            }
                            else
                            {
                                CustomActionData.CreateAllActionEffects(source, CustomActionData.ActionDataType.DamagedHeavy, 0, effectTarget);
                            }


                            float myHitStop = 0f;
                            //hit stop check...only causes extended pauses when they are defined 
                            if ((currentAction.currentPhase == AttackPhase.Attack && currentAction.useHitStopForZone1) || 
                                    (currentAction.currentPhase == AttackPhase.Attack2 && currentAction.useHitStopForZone2) ||
                                    currentAction == dashAction)
                            {
                                if (currentAction.hitStopDuration > pauseTime)
                                {
                                    myHitStop = currentAction.hitStopDuration;
                                    pauseTime = currentAction.hitStopDuration;
                                    if (currentAction.hitStopDuration > 0.0f)
                                    {
                                        characterController.Pause(currentAction.hitStopDuration);
                                    }
                                }
                            }

                            // Effect names are queued into effectNames without duplicates.
                            // effectPosition uses the smaller z of the effect point and the
                            // target, so the effect sits in front.
                            if (currentAction.effectNames.Length > 0)
                            {
                                if (hitEffectOverride == null || hitEffectOverride.playHit)
                                {
                                    Vector3 vec = transform.position;

                                    if (currentAction.effectTarget != null)
                                    {
                                        vec = currentAction.effectTarget.position;
                                    }

                                    float zVal = vec.z;
                                    vec.z = Mathf.Min(zVal, source.transform.position.z);
                                    effectPosition = vec;

                                    for (int i = 0; i < currentAction.effectNames.Length; i++)
                                    {
                                            if (!effectNames.Contains(currentAction.effectNames[i]))
                                                effectNames.Add(currentAction.effectNames[i]);
                                    }
                                }
                            }

                            // Blood effect names are skipped for shield blocks and for
                            // destructible or indestructible targets.
                            if (currentAction.bloodEffectNames.Length > 0 && !blocked)
                            {
                                if (hitEffectOverride == null || hitEffectOverride.playBlood)
                                {
                                    if (destructible == null && indestructible == null)
                                    {
                                        Vector3 vec = transform.position;

                                        if (currentAction.effectTarget != null)
                                        {
                                            vec = currentAction.effectTarget.position;
                                        }

                                        vec.z = Mathf.Min(vec.z, source.transform.position.z);
                                        effectPosition = vec;

                                        for (int i = 0; i < currentAction.bloodEffectNames.Length; i++)
                                        {
                                            if (!effectNames.Contains(currentAction.bloodEffectNames[i]))
                                                effectNames.Add(currentAction.bloodEffectNames[i]);
                                        }
                                    }
                                }
                            }

                            // Blood animations need blood enabled and a damageable, non-dummy,
                            // unblocked target. When there is a hit stop, they are delayed until
                            // it ends.
                            if (currentAction.bloodAnims != null && currentAction.bloodAnims.Length > 0 &&
                                    GlobalVariables.bloodEnabled)
                            {
                                if (hitEffectOverride == null || hitEffectOverride.playBlood)
                                {
                                    if (!blocked && dummy == null)
                                    {
                                        if (vitals == null || vitals.canDamage)
                                        {
                                            if (myHitStop > 0.0f)
                                            {
                                                StartCoroutine(DelayedPlayBlood(currentAction, myHitStop));
                                            }
                                            else
                                            {
                                                PlayBlood(currentAction);
                                            }
                                        }
                                    }
                                }
                            }

                            // The override can mute hit sounds independently of hit effects and
                            // blood.
                            if (hitEffectOverride == null || hitEffectOverride.playSound)
                            {
                                if (!string.IsNullOrEmpty(currentAction.hitEffectGroupName))
                                    MasterAudio.PlaySound3DAndForget(currentAction.hitEffectGroupName, transform);

                                for (int j = 0; j < currentAction.extraHitSoundNames.Length; j++)
                                {
                                    MasterAudio.PlaySound3DAndForget(currentAction.extraHitSoundNames[j], transform);
                                }
                            }

                            if (currentAction.hitEffectAudioType != AudioEffect.AudioEffectType.LastAudioEffectType)
                            {
                                AudioEffect.PlaySound(source, currentAction.hitEffectAudioType);
                            }

                            if (currentAction.cameraShakePower > 0.0f)
                            {
                                ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * currentAction.cameraShakePower, currentAction.cameraShakeSpeed, currentAction.cameraShakeDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
                            }

                            if (currentAction.cameraBouncePower > 0.0f)
                            {
                                Vector3 angleVector = Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 180.0f)) * animatedObject.right * currentAction.cameraBouncePower;
                                ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, angleVector, currentAction.cameraBounceDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
                                ShakeEffect.Bounce(HUDController.Instance.shakeTarget, angleVector * 10.0f, currentAction.cameraBounceDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
                            }

                            // When flagged, both zones are switched off through a coroutine called
                            // with a delay argument of 1, so this action stops registering further
                            // hits.
                            if (disableAttackZones)
                            {
                                if (currentAction.attackZone != null)
                                {
                                    StartCoroutine(DelayedSetAttackZoneEnabled(currentAction.attackZone, false, 1));
                                }

                                if (currentAction.attackZone2 != null)
                                {
                                    StartCoroutine(DelayedSetAttackZoneEnabled(currentAction.attackZone2, false, 1));
                                }
                            }

                            // A block bash shakes the hero. Characters other than Wulver also
                            // recoil at 5 opposite to their facing for 0.15 seconds.
                            if (currentAction == blockBashAction)
                            {
                                ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.5f, 12.0f, 0.25f, 0.0f, ShakeEffect.ShakeTarget.Position);

                                if (!GlobalUtils.IsWulver(playerCharacterType))
                                {
                                    lungeVelocityZ = 0.0f;
                                    lungeVelocity = characterController.CurrentDirection >= 0 ? -5.0f : 5.0f;
                                    lungeTime = 0.15f;
                                }
                            }

                            if (currentAction == groundGrappleAttack)
                            {
                                groundGrappleHitCooldown = 0.06f; //process at 60fps, ripple effect is getting excessive
                            }

                            // A grapple bash throws the enemy, using the action's damage, but only
                            // for Guinevere and Wulver.
                            if (currentAction == grappleBashAction)
                            {
                                //setting thrown on guin's grapple bash 2 is a bit of a challenge, but yep that attack needs that behavior
                                if (playerCharacterType == PlayerCharacter.Guinevere || GlobalUtils.IsWulver(playerCharacterType))
                                {
                                    enemyBrain.SetThrown(gameObject, currentAction.damage, true);
                                }
                            }

                            //counter attack impact effects
                            if (currentAction == counterAttackAction || currentAction == counterAttack2Action)
                            {
                                // The target only shakes when it is an enemy.
                                if (enemyBrain != null)
                                    ShakeEffect.Shake(enemyBrain.animatedObject.gameObject, Vector3.right, 12.0f, 0.25f, 0.0f, ShakeEffect.ShakeTarget.Position);
                                ShakeEffect.Shake(animatedObject.gameObject, Vector3.right, 12.0f, 0.25f, 0.0f, ShakeEffect.ShakeTarget.Position);

                                for (int i = 0; i < perfectBlockAttackSoundNames.Length; i++)
                                {
                                    MasterAudio.PlaySound3DAndForget(perfectBlockAttackSoundNames[i], transform);
                                }

                                if (SingletonResource<SlowdownManager>.Instance != null)
                                {
                                    // The slowdown applies only to the second counter attack, or
                                    // to any counter attack by a character other than Guinevere.
                                    if (currentAction == counterAttack2Action || playerCharacterType != PlayerCharacter.Guinevere)
                                    {
                                        Spine.Animation counterAnimation = heroAnimation.spineAnimation.Skeleton.Data.FindAnimation(currentAction.animationName);
                                        float blockSlowdownTime = perfectBlockSlowdownDuration;

                                        //block slowdown time duration needs to be long enough and cap before the swing completes to ensure swing doesn't complete during slowdown
                                        if (counterAnimation != null)
                                        {
                                            // The slowdown lasts until the counter animation ends,
                                            // plus 0.15 seconds. For example, a duration of 1.2
                                            // with a speed factor of 1 and an attackSpeed of 1.5
                                            // gives a full time of 0.8. At a current time of 0.3,
                                            // that leaves 0.65. If the animation is not found,
                                            // perfectBlockSlowdownDuration is used instead.
                                            float currentTime = heroAnimation.CurrentAnimationTime;
                                            float fullTime = counterAnimation.Duration / heroAnimation.AnimSpeedFactor / currentAction.attackSpeed;
                                            blockSlowdownTime = fullTime - currentTime + 0.15f;
                                        }

                                        // The world and enemies run at 0.3 scale while the player
                                        // runs at 0.65, so the hero moves faster than the
                                        // surroundings during the slowdown.
                                        SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.World, 0.3f, blockSlowdownTime);
                                        SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.Enemy, 0.3f, blockSlowdownTime);
                                        SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.Player, 0.65f, blockSlowdownTime);
                                    }
                                }

                                //richer feedback
                                if (currentAction.effectTarget != null)
                                {
                                    if (currentAction == counterAttack2Action || playerCharacterType != PlayerCharacter.Guinevere)
                                    {
                                        effectTarget.position = currentAction.effectTarget.position;
                                        effectTarget.rotation = animatedObject.rotation;

                                        NamedActionData.CreateAllActionEffects(gameObject, "heavy_blood", 0, effectTarget, false, Vector3.zero, Vector3.zero, true);
                                    }
                                }

                                // Only an enemy that can stagger and is in Normal status is pushed
                                // away from the hero. It flashes only if it accepts the stagger.
                                if (enemyBrain != null && enemyBrain.canStagger && enemyBrain.CurrentStatus == EnemyBrain.ActionStatus.Normal)
                                {
                                    float dirVal = enemyBrain.transform.position.x > transform.position.x ? 1.0f : -1.0f;

                                    if (enemyBrain.NotifyStagger(gameObject, Vector3.right * dirVal))
                                    {
                                        enemyBrain.colorController.Flash(enemyBrain.damageFlashColor, 0.15f);
                                    }
                                }
                            }

                            //process red blood splatter on surfaces if its enabled
                            if (hitEffectOverride == null || hitEffectOverride.playBlood)
                            {
                                if (!blocked && dummy == null)
                                {
                                    if (vitals == null || vitals.canDamage)
                                    {
                                        if (bloodSplatterPrefabs.Length > 0 && GlobalVariables.bloodEnabled)
                                        {
                                            RaycastHit hit;
                                            // The ray starts 1 unit above the target and a random
                                            // 2–4 units (or 1–2 for grapples) further along the
                                            // direction from the hero to the target. It then casts
                                            // 5 units down on the Default layer, ignoring
                                            // triggers.
                                            Vector3 forwardVector = (source.transform.position - transform.position).normalized;

                                            if (Physics.Raycast(source.transform.position + Vector3.up + forwardVector * UnityEngine.Random.Range(minBloodOffset, maxBloodOffset), -Vector3.up, out hit, 5.0f, 1 << LayerMask.NameToLayer("Default"), QueryTriggerInteraction.Ignore))
                                            {
                                                bool canSpray = true;
                                                //non blood trigger system
                                                Collider[] overlaps = Physics.OverlapSphere(hit.point, 0.5f, 1 << LayerMask.NameToLayer("Trigger"));

                                                for (int j = 0; j < overlaps.Length; j++)
                                                {
                                                    if (overlaps[j].GetComponent<BlockBloodEffectsZone>() != null)
                                                    {
                                                        canSpray = false;
                                                        break;
                                                    }
                                                }

                                                if (canSpray)
                                                {
                                                    // A random prefab is drawn, since the integer Range
                                                    // excludes its upper bound. It is spawned flat from
                                                    // the Blood pool, given a random yaw, tilted 25
                                                    // degrees and scaled between 0.75 and 1.25.
                                                    GameObject prefab = bloodSplatterPrefabs[UnityEngine.Random.Range(0, bloodSplatterPrefabs.Length)];
                                                    Transform spawnTransform = PoolManager.Pools["Blood"].Spawn(prefab, hit.point, Quaternion.Euler(90.0f, 0.0f, 0.0f));
                                                    spawnTransform.Rotate(0.0f, UnityEngine.Random.Range(0.0f, 359.0f), 0.0f, Space.World);
                                                    spawnTransform.Rotate(25.0f, 0.0f, 0.0f, Space.World);
                                                    spawnTransform.localScale = Vector3.one * UnityEngine.Random.Range(0.75f, 1.25f);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This is reached by unblocked hits, by counter attacks into shields, and by dashes
            // into destructibles. It passes the cached vitals and the blocked flag.
            WeaponAttackSuccess(attackZone, source, vitals, enemyBrain, blocked, destructible != null || indestructible != null);
        }
    }
}
