/*
 * Resolves an incoming hit on the hero through a chain of checks that can end it early: self hits,
 * god mode, invincibility, floored states, friendly fire, repeat hits from one source, armored
 * attacks and rage. A hit that gets past them either lands on a raised shield, where reduced
 * damage, block effects, block breaking and the perfect-block reward are handled, or, when the
 * hero is airborne or slamming, costs health without interrupting. Anything else resets combos and
 * ends in a knockdown or a stagger. Outcomes are mostly written into shared fields such as
 * lungeVelocity, lungeTime, pauseTime, controlState, vitals and stats rather than applied
 * directly. The knockdown launch arc is derived from the hit's knockup height and the project's
 * gravity.
 */
using UnityEngine;
using System;
using Spine;
using Spine.Unity;
using DarkTonic.MasterAudio;

// Controls the actual behavior of a hero character.

public partial class HeroBrain : MonoBehaviour
{
   /// <summary>
   /// Takes the attacking object and the hit's DamageData and returns nothing; every outcome is a
   /// change to the hero's fields, its animation and audio, messages to other objects, or
   /// coroutines. The order of the checks matters: armor and rage are tested before block handling,
   /// so they take precedence over a raised shield. The block branch always returns before the
   /// shared hit handling further down.
   /// </summary>
   public void OnDamaged(GameObject source, DamageData damageData)
   {
       // A hero cannot hurt itself, and nothing happens while vitals forbid damage or god mode is
       // on.
       if (source != this.gameObject && vitals.canDamage && !GlobalVariables.godMode)
       {

           // Records that the hero was invincible but this hit was let through anyway; it is used
           // later to cancel a block made during a juke.
           bool sourceInvincible = false;
           if (invincible)
           {
               // While invincible, only a hit carrying this bit of damageEffectFlags gets through;
               // any other hit is ignored entirely.
               if ((damageData.damageEffectFlags & 1024) == 0)
               {
                   return;
               }
               else
               {
                   sourceInvincible = true;
               }
           }

           // On the floor or kneeling, the hero can only be hit by attacks whose data allows
           // hitting floored targets.
           if (controlState == ControlState.Floored || controlState == ControlState.Kneeling)
           {
               if (!damageData.CanHitFloored)
               {
                   return;
               }
           }

           // Working copy of the damage; the friendly fire option below may zero it, while the
           // armor check further down still reads baseDamage.
           float damage = damageData.baseDamage;
           
           // Everything after this point can dereference source, since it is known not to be null.
           if (source == null)
           {
           	    return;
           }
			 
			 if (GlobalVariables.friendlyFire == FriendlyFireOption.Off && source.CompareTag("Player") || source.CompareTag("Ally"))
			 {
			 	return;
			 }
			 else if (GlobalVariables.friendlyFire == FriendlyFireOption.NoDamage && source.CompareTag("Player"))
			 {
			 	damage = 0;
			 }
       
         	 // A hit that cannot multi-hit lands once per source while that source stays in
         	 // damageThisFrame, so a second overlap from the same attacker is dropped before any
         	 // effect or damage.
         	 if (!damageData.canMultiHit)
         	 {
         	 	if (damageThisFrame.Contains(source))
         	 	{
         	 		Debug.Log("Already damaged from this source");
         			return;
         	 	}
         	 	
         	 	damageThisFrame.Add(source);
         	 }
           
           // Whether the hero is in the middle of a strong attack. This is only checked while
           // holding a strong weapon or playing a Wulver, and it only counts if the current action
           // is one of strongAttackActions and its main or alternative animation is actually
           // playing.
           bool isStrongAttack = false;
           if (heldStrongWeapon != null || GlobalUtils.IsWulver(playerCharacterType))   
           {
           	if (currentAction != null)
           	{
           	for (int i = 0; i < strongAttackActions.Length; i++)
           	{
           		if (currentAction == strongAttackActions[i])
           		{
           			// only true for an actual hold attack, a long charge, a short and charge
           			if (heroAnimation.IsPlaying(currentAction.animationName) || heroAnimation.IsPlaying(currentAction.altAnimationName))
           			{
           				isStrongAttack = true;
           				break;
           			}
           		}
           	}
           	}
           }

           // the jump anim does not get set to altAnim until onrelease
           if (!isStrongAttack)
           {
           	    // The strong jump attack is matched by action alone, without the animation check
           	    // above.
           	    isStrongAttack = (currentAction == strongJumpAttackAction);
           }
           
           // Armor: during power or emergency attacks and charges the hero shrugs off any hit, and
           // during finishers, strong attacks, counter attacks and grapple throws any hit without
           // Knockdown. The hero flashes, shakes and loses its block and hit combos but no health,
           // unless baseDamage would bring health to zero or below; then handling continues. For
           // example, with 12 health a 10 damage hit is absorbed, while a 12 damage hit falls
           // through.
           if
           (
               (controlState == ControlState.PowerAttacking ||
                controlState == ControlState.PowerCharging ||
                controlState == ControlState.EmergencyAttacking ||
                controlState == ControlState.EmergencyCharging ||
                (controlState == ControlState.Finishing && !damageData.Knockdown) ||
                   (isStrongAttack && !damageData.Knockdown) ||
                       ((currentAction == counterAttackAction || currentAction == counterAttack2Action) && !damageData.Knockdown) ||
                       	(heroAnimation.IsPlaying(grappleThrowAnimName) || heroAnimation.IsPlaying(grappleThrowForwardAnimName)) && !damageData.Knockdown
               )
           )
           {
               if (vitals.Health - damageData.baseDamage > 0.0f) // still want to damage on a super if it is your last hit
               {
               	   if (!string.IsNullOrEmpty(damagedSoundGroupName))
               	   {
               	   	MasterAudio.PlaySound3DAtTransformAndForget(damagedSoundGroupName, transform);
               	   }

                   for (int i = 0; i < colorControllers.Length; i++)
                   {
                       colorControllers[i].Flash( blockFlashColor, 0.1f);
                   }
                   // The rumble from this shake is limited to this hero's controller through its
                   // player number.
                   ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.3f, 12f, 0.25f, 0, ShakeEffect.ShakeTarget.Position).SetVibrationMask(characterInput.playerNum);
                   blockComboCount = 0;
                   hitComboCount = 0;
                   return;
               }
           }

           // Every hit that gets past the armor check stops the emergency attack charge sound and
           // voice, including hits that are later blocked or absorbed by rage.
           if (!String.IsNullOrEmpty(emAttackChargeSoundName)) {
               MasterAudio.StopSoundGroupOfTransform(transform, emAttackChargeSoundName);
           }
           if (!String.IsNullOrEmpty(emAttackChargeVoiceName)) {
               MasterAudio.StopSoundGroupOfTransform(transform, emAttackChargeVoiceName);
           }

           // While rage is active the hit costs no health. The hero only flashes, optionally
           // shakes, and is pushed by the horizontal force clamped to 2 units. For example a force
           // x of 5 is clamped to 2, giving lungeVelocity 20 for 0.1 s, which covers 2 units.
           if (rageTime > 0)
           {
               if (damageData.shake)
               {
                   ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 15f, 0.2f, 0, ShakeEffect.ShakeTarget.Position);
               }
               float forceX = damageData.force.x;
               if (Mathf.Abs(forceX) > 2f)
               {
                   forceX = 2 * Mathf.Sign(forceX);
               }
               lungeVelocity = forceX / 0.1f;
               lungeTime = 0.1f;
               for (int i = 0; i < colorControllers.Length; i++)
               {
                   colorControllers[i].Flash(blockFlashColor, 0.1f);
               }
               return;
           }

           // Unit vector pointing from the attacker to the hero. It drives the shield facing test,
           // the block pushback and the choice between the front and back damaged animations.
           Vector3 diff = Vector3.right;

           // for environmental source like terrain box explosion or level script, no associated gameObject
           if  (source != null)
           {
               diff = (base.transform.position - source.transform.position).normalized;
           }
           else
           {
           	  Debug.Log("No source, assuming a direction of attack");
           	  diff = (characterController.CurrentDirection >= 0.0f) ? Vector3.right : -Vector3.right;
           }
           
           // Fetched once here and used only on the knockdown paths to turn the hero.
           DirectionChecker dirChecker = GetComponent<DirectionChecker>();

           bool didBlock = false;
           // Damage that gets through a block: blockDamageReduction is subtracted and the result
           // clamped at zero, then some characters take a further cut. For example 10 damage with
           // a reduction of 2 leaves 8, which Dracule halves to 4 and Guinevere cuts to 6. The
           // multipliers apply only when the subtraction leaves zero or more, because they share
           // an else-if chain with the clamp.
           float damageToTarget = damage - blockDamageReduction;
           if (damageToTarget < 0)
           {
               damageToTarget = 0;
           }
           else if (playerCharacterType == PlayerCharacter.Dracule)
           {
           	   damageToTarget *= 0.5f;
           }
           else if (playerCharacterType == PlayerCharacter.Guinevere)
           {
           	   damageToTarget *= 0.75f;
           }
           else if (GlobalUtils.IsWulver(playerCharacterType))
           {
           	damageToTarget *= 0.5f;
           }
           
           
           // A block needs all of the following: the blocking state, a shield that is raised and
           // faces the attacker, a hit that can be blocked, and enough health to survive the
           // reduced damage. A block that would be lethal is handled as an unblocked hit.
           if (controlState == ControlState.Blocking && vitals.Health - damageToTarget > 0.0f && damageData.CanBlock && shieldBlock != null && shieldBlock.isBlocking && shieldBlock.IsFacing(diff))
           {
               didBlock = true;
           }
           
           // A block made while the hero was invincible is dropped if a juke animation is playing,
           // so the hit takes the normal damage path instead.
           if(didBlock && sourceInvincible)
           {
           	   // can't block during juking.. This is kind of an exception stop gap - really both injury and block should be moved to an interuppted state instead of continuing
           	   if
           	   (
           	   	heroAnimation.IsPlaying(jukeForwardAnimName) ||
           	   	heroAnimation.IsPlaying(jukeBackAnimName)
           	   )
           	   {
           	   	didBlock = false;
           	   }
           }
           // Sampled once here and reused by the airborne check in the unblocked branch, the fatal
           // test and the knockdown condition.
           bool isGrounded = characterController.IsGrounded(0.1f, true); 
           if (didBlock)
           {
           	   // Set when the block lands inside the perfect block window. It spares the combos
           	   // and enables the perfect block reward further down.
           	   bool sourceJuke = false;
               if (!heroAnimation.IsPlaying(jukeForwardAnimName) && !heroAnimation.IsPlaying(jukeBackAnimName))
               {
                   // Hits that knock back through a block push the hero by their own horizontal
                   // force, clamped to 2 units over 0.1 s. Other blocks give only a short nudge
                   // away from the attacker: 10 units per second for 0.025 s, about 0.25 units.
                   if (damageData.KnockbackThroughBlock)
                   {
              	       float forceX = Mathf.Sign(damageData.force.x) * Mathf.Min(2f, Mathf.Abs(damageData.force.x));
              	       lungeVelocity = forceX / 0.1f;
              	       lungeTime = 0.1f;
                   }
                   else
                   {
                       lungeVelocity = diff.x * 10.0f;
                       lungeTime = 0.025f;
                   }
               	   
               	   
               	   blockComboCount++;
                   ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.3f, 12f, 0.3f, 0, ShakeEffect.ShakeTarget.Position).SetVibrationMask(characterInput.playerNum);

                   // The camera only shakes when some damage gets through the block.
                   if (damageToTarget > 0.0f)
                   {
                       ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * 0.3f, 15f, 0.3f, 0, ShakeEffect.ShakeTarget.Position);
                   }

               	   if (!string.IsNullOrEmpty(blockedSoundGroupName))
               	   {
               	   	MasterAudio.PlaySound3DAtTransformAndForget(blockedSoundGroupName, transform);
               	   }

               	   // The block voice plays on about three out of four blocks.
               	   if (!string.IsNullOrEmpty(blockVoiceGroupName) && UnityEngine.Random.value < 0.75f)
               	   {
               	   	MasterAudio.PlaySound3DAtTransformAndForget(blockVoiceGroupName, transform);
               	   }

               	   if (!string.IsNullOrEmpty(blockedEffectName))
               	   {
                       // The block effect is not spawned here. Its position and name are recorded
                       // in effectPosition and effectNames, with duplicate names skipped. The z
                       // value is the smaller of the hero's (or blockedEffectTarget's) z and the
                       // attacker's.
                       Vector3 pos = base.transform.position;
                       if (blockedEffectTarget != null)
                       {
                           pos = blockedEffectTarget.position;
                       }
                       pos.z = Mathf.Min(pos.z, source.transform.position.z);
                       effectPosition = pos;
                       if (!effectNames.Contains(blockedEffectName))
                       {
                       	effectNames.Add(blockedEffectName);
                       }
               	   }
               	   
               	   stats.totalBlocks++;
                   for (int i = 0; i < colorControllers.Length; i++)
                   {
                       colorControllers[i].Flash( blockFlashColor, 0.1f);
                   }
                   
                   // A hit landing less than 0.25 s after blockTime counts as a perfect block and
                   // deals no damage. For example, with blockTime at 10.0 s, a hit at 10.2 s is
                   // perfect, while a hit at 10.3 s takes the reduced damage.
                   if (Time.time - blockTime < 0.25f)
                   {
                   	sourceJuke = true;
                   	// if blocked the hit then it can't drain health, this is actually a perfect block! Still show the flare
                   	damageToTarget = 0;
                   }
               }
               else
               {
               	    // a juke will allow you to dodge quickly but still consequences ... damages and flares to let you know it did damage
                   if (!string.IsNullOrEmpty(damagedSoundGroupName))
                   {
                   	    MasterAudio.PlaySound3DAtTransformAndForget(damagedSoundGroupName, transform);
                   }

                   // During a juke the block still counts, but the full damage is taken instead of
                   // the reduced amount, and the hero flashes the damage colour.
                   damageToTarget = damage;
                   for (int i = 0; i < colorControllers.Length; i++)
                   {
                           colorControllers[i].Flash( damageFlashColor, 0.1f);
                   }
               }
               
               // Health is reduced on every block, including perfect ones where the amount is
               // zero. The cast for stats truncates, so 4.5 damage is recorded as 4.
               vitals.Health -= damageToTarget; 
               stats.totalDamageTaken += (int)damageToTarget;

               // Hit and kill combos survive perfect blocks and blocks that cost no health.
               if (!sourceJuke && damageToTarget > 0)
               {
                   hitComboCount = 0;
                   killComboCount = 0;
               }
               
               if (source != null)
               {
                    // The attacker is asked to pause for blockHitStopDuration; objects without a
                    // Pause receiver ignore the message.
                    source.SendMessage("Pause", blockHitStopDuration, SendMessageOptions.DontRequireReceiver);
               }
               
				// Block breaking only affects Brennus and Guinevere, and it is skipped only when
				// the hit was perfectly blocked and allows perfect blocks. It applies the hit stop
				// capped at 0.05 s, plays the block broken effects and sounds, and restarts
				// DelayedBreakBlock with the hit's horizontal force. It then returns before the
				// perfect block and damaged block handling.
				if (damageData.BreakBlock)
                {
                    if (playerCharacterType == PlayerCharacter.Brennus || playerCharacterType == PlayerCharacter.Guinevere)
                    {
                   	    if (!sourceJuke || !damageData.CanPerfectBlock)
                   	    {
                   	    	pauseTime = Mathf.Max(pauseTime, damageData.hitStopDuration);
                   	    	pauseTime = Mathf.Min(0.05f, pauseTime);
	                        NamedActionData.CreateAllActionEffects(this.gameObject, "block_broken", ActionEffectData.TriggerTime.Start, transform, false, new Vector3(), new Vector3(), true);
	                        if (!string.IsNullOrEmpty(blockBrokenSoundName))
	                        {
	                            MasterAudio.PlaySound3DAndForget(blockBrokenSoundName, transform);
	                        }

	                        if (playerCharacterType == PlayerCharacter.Brennus && ! string.IsNullOrEmpty(damagedSoundGroupName))
	                        {
	                        	MasterAudio.PlaySound3DAndForget(damagedSoundGroupName, transform);
	                        }
	                        
	                        // Stopping by name first keeps only one DelayedBreakBlock running when
	                        // blocks break in quick succession.
	                        StopCoroutine("DelayedBreakBlock");
                            StartCoroutine("DelayedBreakBlock", damageData.force.x);
	                        return;
	                    }
                    }
                }
                
                // Perfect block reward: the attacker is staggered if it is an EnemyBrain that can
                // stagger. The camera and HUD bounce, time slows, a sound and an effect play, and
                // achievement progress is counted.
                if (sourceJuke && damageData.CanPerfectBlock)
                {
                	perfectBlockTarget = null;
                	EnemyBrain target = source.GetComponent<EnemyBrain>();
                	if (target != null && target.canStagger)
                	{
                		Vector3 stePos = target.transform.position;
                		// The enemy is pushed away from the hero: to the right when it stands to
                		// the hero's right, otherwise to the left.
                		float multiplier = (stePos.x > base.transform.position.x) ? 1f : -1f;
                		if (target.NotifyStagger(this.gameObject, Vector3.right * multiplier))
                		{
                			// The enemy only flashes when NotifyStagger reports success, but
                			// perfectBlockTarget is kept either way.
                			target.colorController.Flash(target.damageFlashColor, 0.15f);
                		}
                		perfectBlockTarget = target;
                	}
                    
                	if (CameraSystem.Instance != null)
                	{
                	    // A random offset of length 0.75, rotated 0 to 180 degrees about z, so it
                	    // never points downward; the HUD bounce uses ten times that offset.
                	    Vector3 extraShake = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 180f)) * Vector3.right* 0.75f;
                	    ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, extraShake, 0.25f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(characterInput.playerNum);
                	    ShakeEffect.Bounce(HUDController.Instance.shakeTarget, extraShake * 10.0f, 0.25f, 0, ShakeEffect.ShakeTarget.Position).SetVibrationMask(characterInput.playerNum);
                	}
                	
                	

                	// World and enemies slow to 0.3 speed while the player slows only to 0.65 for
                	// perfectBlockSlowdownDuration, so during the slowdown the hero runs about
                	// twice as fast as enemies relative to normal.
                	if (SingletonResource<SlowdownManager>.Instance != null)
                	{
                		SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.World, 0.3f, perfectBlockSlowdownDuration);
                		SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.Enemy, 0.3f, perfectBlockSlowdownDuration);
                		SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.Player, 0.65f, perfectBlockSlowdownDuration);
                	}

                	if (!string.IsNullOrEmpty(perfectBlockSoundName))
                	{
               	   		MasterAudio.PlaySound3DAndForget(perfectBlockSoundName, transform);
                	}
                	
                	
                	if (!string.IsNullOrEmpty(perfectBlockEffectName))
                	{
                		NamedActionData.CreateAllActionEffects(this.gameObject, perfectBlockEffectName, ActionEffectData.TriggerTime.Start, animatedObject, false, new Vector3(), new Vector3(), true);
                	}

					// Each perfect block increments the three counters once, when the profile has
					// an AchievementManager.
					AchievementManager instance = AchievementManager.GetInstance(userProfile);
					if (instance != null)
					{
						instance.IncrementCount("counter_1");
						instance.IncrementCount("counter_2");
						instance.IncrementCount("counter_3");
					}

              		perfectBlockTime = 0;
                }
                else if (!heroAnimation.IsPlaying(jukeForwardAnimName) && ! heroAnimation.IsPlaying(jukeBackAnimName) && damageToTarget > 0 && !String.IsNullOrEmpty(damagedBlockAnimName))
                {
                    heroAnimation.PlayOnce(damagedBlockAnimName, 0, 1f, 0, 0);

                }
               
               return; // so player does not get staggered on blocking a true damage
            }
            else
            {
               // An unblocked hit while slamming or airborne that is not a knockdown and leaves
               // the hero alive only costs health. The combos reset, the hero flashes, and the
               // method returns without interrupting movement. Handling falls through to the full
               // hit path only if vitals then reports death; knockdown hits and lethal hits go
               // straight to it.
               if (controlState == ControlState.Slamming || !isGrounded)
               {
                    if (!damageData.Knockdown && vitals.Health - damage > 0.0f) // still want to damage on a super if it is your last hit
                    {
                        blockComboCount = 0;
                        hitComboCount = 0;
                        killComboCount = 0;
                        vitals.Health -= damage;

                        for (int i = 0; i < colorControllers.Length; i++)
                        {
                            colorControllers[i].Flash( damageFlashColor, 0.1f);
                        }
                        stats.totalDamageTaken += (int)damage;

                        if (!vitals.IsDead)
                        {
                            return;
                        }
                    }
               }
            
            }
            
            // From here on the hit interrupts the hero. Everything below applies to unblocked hits
            // on the ground, knockdowns and lethal hits.
            blockComboCount = 0;
            
            for (int i = 0; i < colorControllers.Length; i++)
            {
                    colorControllers[i].Flash( damageFlashColor, 0.1f);
            }

            // The swipe animations of the interrupted action are stopped and deactivated so they
            // do not keep playing over the hit reaction.
            if (currentAction != null && currentAction.swipeAnims != null)
            {
                for (int i = 0; i < currentAction.swipeAnims.Length; i++)
                {
                    currentAction.swipeAnims[i].animator.Stop();
                    currentAction.swipeAnims[i].Active = false;
                }
            }

            // For the dash and for Guinevere's jump punch, the action's attack zone is switched
            // off so the interrupted move cannot keep hitting.
            if (currentAction == dashAction || (playerCharacterType == PlayerCharacter.Guinevere && currentAction == jumpPunchAction))
            {
                if (currentAction.attackZone != null)
                    currentAction.attackZone.gameObject.SetActive(false);
            }

            // Hits taken while dashing cancel the dash; a knockdown taken while dashing carries the
            // hero 1.5 times as far.
            float factor = 1.0f;
            if (characterInput.IsDashing || currentAction == dashAction)
            {
                characterInput.CancelDash();
                heroAnimation.ForceLooped();
                factor = 1.5f;
            }

            // Cleared only after the checks above, which still read the interrupted action.
            currentAction = null;
            // A punch chain past its first punch restarts from zero.
            if (punchCount > 1)
            {
                punchCount = 0;
            }
            // The full damage is taken here, not the block-reduced amount.
            vitals.Health -= damage;
            stats.totalDamageTaken += (int)damage;

            // Hits the hero survives build rage in proportion to the damage: 10 damage with a
            // rageDamageFactor of 0.5 adds 5.
            if (!vitals.IsDead)
            {
                vitals.Rage += damage * rageDamageFactor;
            }

            // Dying on the last life slows time to 0.35 for 3 seconds.
            if (vitals.IsDead && vitals.Lives <= 1)
            {
                SingletonResource<SlowdownManager>.Instance.StartSlowdown(0.35f, 3f);
            }

            idleTime = 0;
            hitComboCount = 0;
            killComboCount = 0;

            // Keeps the longer of the current hit stop and this hit's own.
            pauseTime = Mathf.Max(pauseTime, damageData.hitStopDuration);

            // Weak knockdowns stack. The first one only sets knockdownWeakTime to at least 0.75,
            // and a second weak knockdown that arrives while that time is still above zero becomes
            // a real knockdown.
            bool knockdownWeak = false;
            if (damageData.KnockdownWeak)
            {
                if (knockdownWeakTime > 0.0f)
                {
                    knockdownWeak = true;
                }

                knockdownWeakTime = Mathf.Max(knockdownWeakTime, 0.75f);
            }

            if (knockdownWeak)
            {
                Debug.Log("KNOCKDOWN WEAK!");
            }

            // Being hit by the very enemy the hero is grappling releases that enemy and re-enables
            // the hero's input and controller.
            if (controlState == ControlState.Grappling && source == grappleTarget.gameObject)
            {
                controlState = ControlState.Normal;
                grappleTarget.NotifyEndGrappling();
                grappleTarget = null;
                standUpGrappleDelayTime = 0.5f;
                characterInput.enabled = true;
                characterController.controllerActive = true;
            }

            // An overhead projectile is dropped on any interrupting hit; other held projectiles
            // are only dropped on a knockdown below.
            if (heldProjectile != null && heldProjectile is OverheadProjectile)
            {
                ForceDropProjectile();
            }

            // A hit knocks down when it is a knockdown, a repeated weak knockdown or any hit on an
            // airborne Guinevere. A KnockdownInAir hit taken while the hero was last airborne,
            // falling or jumping also knocks down.
            bool isFatal = damageData.Knockdown || knockdownWeak || (playerCharacterType == PlayerCharacter.Guinevere && !isGrounded);
            if (lastState == CharacterState.AIRBORNE ||
                lastState == CharacterState.FALLING ||
                lastState == CharacterState.JUMPING ||
                lastState == CharacterState.DOUBLE_JUMPING)
            {
                if (damageData.KnockdownInAir)
                {
                    isFatal = true;
                }
            }

            // Knockdown path, also taken on death. A Wulver on the ground only falls here for
            // KnockdownStrong hits; its other fatal hits can reach the stagger branch below, which
            // plays the knocked down animation instead.
            if ((isFatal && ((!GlobalUtils.IsWulver(playerCharacterType)) || !isGrounded || damageData.KnockdownStrong)) || vitals.IsDead)
            {
                // A slam is driven by tweens, so they are cancelled and the controller is switched
                // back on before the fall.
                if (controlState == ControlState.Slamming)
                {
                    iTween.Stop(this.gameObject);
                    LeanTween.cancel(this.gameObject);
                    characterController.controllerActive = true;
                }

                // Any grapple in progress is ended on the target, and standUpGrappleDelayTime is
                // set to 0.35 s.
                if (controlState == ControlState.Grappling || controlState == ControlState.GrapplingGround || controlState == ControlState.GrappleThrowing)
                {
                    grappleTarget.NotifyEndGrappling();
                    standUpGrappleDelayTime = 0.35f;
                    characterController.controllerActive = true;
                }

                // Blocking or finishing is torn down. The finisher's target has its execution
                // cancelled, and blockTime on the hero and on the shield is set to -1. That puts
                // every later hit at least one second past blockTime, so no perfect block can
                // follow until a new block sets it again.
                if (controlState == ControlState.Blocking || controlState == ControlState.Finishing)
                {
                    if (currentFinisher != null && currentFinisher.currentTarget != null)
                    {
                        currentFinisher.currentTarget.CancelExecution();
                    }

                    currentFinisher = null;

                    standUpGrappleDelayTime = 0.25f;
                    characterController.controllerActive = true;
                    blockTime = -1f;

                    if (shieldBlock != null)
                    {
                        shieldBlock.isBlocking = false;
                        shieldBlock.blockTime = -1f;
                    }
                }

                // A held weapon is always dropped here. A strong weapon is dropped here only on
                // death and is otherwise handled after the projectile below.
                if (heldWeapon != null)
                {
                    ForceDropWeapon();
                }

                if (vitals.IsDead)
                {
                    if (heldStrongWeapon != null)
                    {
                        ForceDropStrongWeapon();
                    }
                }

                // Guinevere knocked down during an uppercut is moved to footRoot's position before
                // the fall starts.
                if (playerCharacterType == PlayerCharacter.Guinevere && heroAnimation.IsPlaying(uppercutAction.animationName) && footRoot != null)
                {
                    Vector3 footPos = footRoot.position;
                    base.transform.position = footPos;
                }

                // Puts the hero into the Tweening state for the fall, with gravity back to normal.
                controlState = ControlState.Tweening;
                characterController.gravityFactor = 1f;


                
                
                // The launch direction comes from the hit's force. A force shorter than 0.1 is
                // replaced by a flat horizontal push of length 2 away from the attacker.
                Vector3 force = damageData.force;

                if (force.magnitude < 0.1f)
                {
                    force = base.transform.position - source.transform.position;
                    force.z = 0;
                    force.y = 0;
                    force.Normalize();
                    force *= 2f;
                }

                // a hit from the right should knockdown you pointing left, a hit from the left should knock you down right
                if (force.magnitude < 1.5f)
                {
                    force.x = Mathf.Sign(force.x) * 1.5f;
                }

                if (force.x > 0)
                {                    
                    dirChecker.ForceDirection(-1);
                    animatedObject.rotation = Quaternion.Euler(0, 180.0f, 0);
                }
                else
                {
                    dirChecker.ForceDirection(1);
                    animatedObject.rotation = Quaternion.identity;
                }



                // A held projectile is dropped at the hero's height, flipped when
                // flipProjectileOnDrop is set, and released from the hands.
                if (heldProjectile != null)
                {
                    heldProjectile.enabled = true;
                    heldProjectile.SetShadowsVisible(true);
                    heldProjectile.Drop(new Vector3(heldProjectile.transform.position.x, base.transform.position.y, base.transform.position.z),
                        2f,
                        ((flipProjectileOnDrop) ? Quaternion.Euler(0,0,180) : Quaternion.identity) * animatedObject.rotation, false, false);
                    HeldRemoved();
                    heldProjectile = null;
                }

                // A strong weapon in mid swing ends its swing and is dropped; otherwise it is
                // holstered, and a delayed holster is also started.
                if (heldStrongWeapon != null)
                {
                    if (isStrongAttack)
                    {
                        heldStrongWeapon.EndSwing();
                        ForceDropStrongWeapon();
                    }
                    else
                    {
                        HolsterWeapon();
                        StartCoroutine(DelayedHolsterWeapon());
                    }
                }

                // Launch arc: the knockup height, at least 1.5, gives the launch speed under
                // gravity scaled by 1.6. The time to return to launch height becomes
                // knockdownDuration, and force.x is spread over it. With gravity y of -9.81 and
                // knockup 1.5, upVelocity is about 6.86 and knockdownDuration about 0.87 s. A
                // force x of 1.5 then gives an xVelocity of about 1.72, or 2.57 when the hit ended
                // a dash, and upVelocity is raised to about 8.58.
                float knockup = Mathf.Max(damageData.knockup, 1.5f);
                float upVelocity = Mathf.Sqrt(-2.0f * knockup * Physics.gravity.y * 1.6f);
                knockdownDuration = Mathf.Abs(2.0f * upVelocity / (Physics.gravity.y * 1.6f));
                float xVelocity = force.x / knockdownDuration;
                upVelocity *= 1.25f; // velocity always needs to be much higher since you start offscreen and fall to your final position
                xVelocity *= factor;
                jumpAttackCount = 0;
                characterInput.CancelDash();
                characterInput.CancelJump();
                // The vertical launch goes into the controller's velocity and the horizontal part
                // into lunge velocity for a full second. Dash and jump input are cancelled, and
                // MoveInYDirection and MoveInXZDirection are set false for the fall.
                characterController.Velocity = new Vector3(0, upVelocity, 0);
                characterController.LungeVelocity = Vector3.right * xVelocity;
                lungeVelocity = xVelocity;
                lungeTime = 1f;
                lungeVelocityZ = 0.0f;
                characterController.MoveInYDirection(false);
                characterController.MoveInXZDirection(false);

                // Death animations play when dead and for any Wulver; otherwise the knocked down
                // ones play. Each has a rage variant used while rageTime is above zero, which also
                // selects rageFallSpeed over fallSpeed.
                heroAnimation.PlayOnce((rageTime > 0)
                                ? ((vitals.IsDead || GlobalUtils.IsWulver(playerCharacterType)) ? rageDeathAnimName : rageKnockedDownAnimName)
                                : ((vitals.IsDead || GlobalUtils.IsWulver(playerCharacterType)) ? deathAnimName : knockedDownAnimName),
                                0, ((rageTime > 0) ? rageFallSpeed : fallSpeed), 0, 0);
                // The hero's damage zones are switched off while it is down.
                for (int i = 0; i < damageZones.Length; i++)
                {
                    damageZones[i].enabled = false;
                }

                if (!String.IsNullOrEmpty(knockedDownSoundGroupName))
                {
                    MasterAudio.PlaySound3DAtTransformAndForget(knockedDownSoundGroupName, transform);
                }

                // Every coroutine running on the hero is stopped before the animation controller
                // is disabled after a short delay.
                StopAllCoroutines();
                StartCoroutine(DelayedSetAnimationControllerEnabled(false, 2));
            }
            else if (heldWeapon != null && heroAnimation.IsPlaying(GetWeaponAttackAnimation(heldWeapon))) // on an attack we don't cancel it
            {
                ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 15f, 0.2f, 0, ShakeEffect.ShakeTarget.Position);
                if (damageData.force.x < 0.0f)
                {
                    lungeVelocity = -damageData.force.magnitude / 0.1f;
                    lungeTime = 0.1f;
                }
                else if (damageData.force.x > 0.0f)
                {
                    lungeVelocity = damageData.force.magnitude / 0.1f;
                    lungeTime = 0.1f;
                }
            }
            else if (GlobalUtils.IsWulver(playerCharacterType) && heroAnimation.IsPlaying(knockedDownAnimName)) // on an attack we don't cancel it
            {
                ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 15f, 0.2f, 0, ShakeEffect.ShakeTarget.Position);
            }
            else if (
                (lastState == CharacterState.IDLE ||
                    lastState == CharacterState.RUNNING ||
                    lastState == CharacterState.WALKING ||
                    lastState == CharacterState.STUNNED)
                    )
            {
                // do not set the final lunge velocity based on the direction of the juke if the character does not get damaged / stuck
                if (!heroAnimation.IsPlaying(jukeForwardAnimName) && !heroAnimation.IsPlaying(jukeBackAnimName))
                {
                    // The push uses the force's full length over 0.1 s, so a force of length 1
                    // moves the hero 1 unit at 10 units per second.
                    if (damageData.force.x < 0.0f)
                    {
                        lungeVelocity = -damageData.force.magnitude / 0.1f;
                        lungeTime = 0.1f;

                    }
                    else if (damageData.force.x > 0.0f)
                    {
                        lungeVelocity = damageData.force.magnitude / 0.1f;
                        lungeTime = 0.1f;
                    }
                }
                
                // Starting values that a played damaged animation below can raise: the stun
                // becomes at least the animation's scaled length, and the shake amount at least
                // 0.3.
                float stunTime = damageData.stunTime;
                float shakeAmount = (damageData.shake) ? 0.5f : 0;
                float shakeTime = (damageData.shake) ? 0.2f : 0;

                // A blocking hero that got here failed to block and only gets a small pushback.
                // The exception is a Wulver on a fatal hit, which still gets the knocked down
                // reaction.
                if (controlState != ControlState.Blocking || (isFatal && GlobalUtils.IsWulver(playerCharacterType)))
                {
                    if (
                    controlState != ControlState.Grappling &&
                    controlState != ControlState.GrapplingGround &&
                        !damageData.ignoreHitAnimation)
                    {
                        Spine.Animation playAnimation = null;
                        // diff points from the attacker to the hero, so a positive dot product
                        // with animatedObject.right means the hero faces away from the attacker
                        // and gets the back animation. For example, a hero at x 5 facing right and
                        // hit from x 3 gets the back animation.
                        if (Vector3.Dot(animatedObject.right, diff) <= 0)
                        {
                            playAnimation = heroAnimation.spineAnimation.Skeleton.Data.FindAnimation(damagedFrontAnimName);
                        }
                        else if (Vector3.Dot(animatedObject.right, diff) > 0)
                        {
                            playAnimation = heroAnimation.spineAnimation.Skeleton.Data.FindAnimation(damagedBackAnimName);
                        }



                        // A Wulver on a fatal hit that was not knocked down above plays the
                        // knocked down animation as a stagger. It turns toward the side the push
                        // comes from and slides with the force's length clamped between 1.5 and 3
                        // over 0.2 s, which is 7.5 to 15 units per second, for 0.5 s. For example,
                        // a force of length 5 gives a speed of 15.
                        if (isFatal && GlobalUtils.IsWulver(playerCharacterType))
                        {
                            playAnimation = heroAnimation.spineAnimation.Skeleton.Data.FindAnimation(knockedDownAnimName);

                            if (damageData.force.x < 0)
                            {
                                dirChecker.ForceDirection(1);
                                lungeVelocity = -Mathf.Max(1.5f, Mathf.Min(3.0f, damageData.force.magnitude)) / 0.2f;
                                lungeTime = 0.5f;
                            }
                            else if (damageData.force.x > 0)
                            {
                                dirChecker.ForceDirection(-1);
                                lungeVelocity = Mathf.Max(1.5f, Mathf.Min(3.0f, damageData.force.magnitude)) / 0.2f;
                                lungeTime = 0.5f;
                            }

                            // The controller and the input are both stunned for the animation's
                            // length divided by the animation speed factor.
                            float knockdownStun = playAnimation.Duration / heroAnimation.AnimSpeedFactor; 
                            characterController.Stun(knockdownStun);
                            characterInput.Stun(knockdownStun);

                            if (!string.IsNullOrEmpty(knockedDownSoundGroupName))
                            {
                                MasterAudio.PlaySound3DAndForget(knockedDownSoundGroupName, transform);
                            }

                            if (playAnimation != null)
                            {
                                heroAnimation.PlayOnce(playAnimation.Name, 0, 1.0f, 0, 0);
                                characterInput.ResetMovement();
                            }

                            return; // skip other strange vfx that wulver has
                        }

                        if (playAnimation != null)
                        {
                            // Damaged animations play slower than normal for most characters
                            // (0.75, with 0.9 for Brennus and 1.0 for Wulver), and the stun
                            // stretches to match.
                            float animSpeed = 0.75f;
                            if (playerCharacterType == PlayerCharacter.Brennus)
                            {
                                animSpeed = 0.9f;
                            }
                            else if (GlobalUtils.IsWulver(playerCharacterType))
                            {
                                animSpeed = 1.0f;
                            }

                            heroAnimation.PlayOnce(playAnimation.Name, 0, animSpeed, 0, 0);
                            characterInput.ResetMovement();
                            // For example, an animation of 0.6 s at a speed factor of 1 and an
                            // animSpeed of 0.75 stuns for at least 0.8 s. The shake time takes the
                            // minimum with that length, so a hit without shake keeps shakeTime at
                            // 0 and plays no shake even though shakeAmount was raised.
                            stunTime = Mathf.Max(stunTime, playAnimation.Duration / heroAnimation.AnimSpeedFactor / animSpeed);
                            shakeAmount = Mathf.Max(shakeAmount, 0.3f);
                            shakeTime = Mathf.Min(shakeTime, playAnimation.Duration / heroAnimation.AnimSpeedFactor / animSpeed);
                        }

                        // A strong weapon is given a delayed holster only when it has no bone
                        // follower or already follows the holster bone.
                        if (heldStrongWeapon != null)
                        {
                            if (heldStrongWeaponBoneFollower == null || heldStrongWeaponBoneFollower.bone == holsterBone)
                            {
                                StartCoroutine(DelayedHolsterWeapon());
                            }
                        }
                        // A held projectile's slots are hidden after a delay.
                        if (heldProjectile)
                        {
                            StartCoroutine(DelayedHideWeaponHeldSlots());
                        }
                    }
                    else if (controlState == ControlState.Blocking && !heroAnimation.IsPlaying(jukeForwardAnimName) && !heroAnimation.IsPlaying(jukeBackAnimName))
                    {
                        // Reached only by a blocking Wulver on a fatal hit whose data ignores the
                        // hit animation. It gets the same 0.25 unit pushback as a failed block.
                        lungeVelocity = diff.x * 10.0f;
                        lungeTime = 0.025f;
                    }
                }
                else if (controlState == ControlState.Blocking && !heroAnimation.IsPlaying(jukeForwardAnimName) && !heroAnimation.IsPlaying(jukeBackAnimName))
                {
                    // A failed block with no hit reaction nudges the hero 10 units per second
                    // along diff.x for 0.025 s, about 0.25 units, unless it is juking.
                    lungeVelocity = diff.x * 10.0f;
                    lungeTime = 0.025f;
                }

                if (shakeAmount > 0 && shakeTime > 0)
                {
                    // The shake is mostly sideways, with half as much upward movement.
                    ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * shakeAmount + Vector3.up * shakeAmount * 0.5f, 12f, shakeTime, 0, ShakeEffect.ShakeTarget.Position);
                }

                // The controller and the input are stunned together; with a zero stunTime and no
                // animation played, the stun is zero.
                characterController.Stun(stunTime);
                characterInput.Stun(stunTime);
                
                // The damaged sound plays on about three quarters of staggers.
                if (!string.IsNullOrEmpty(damagedSoundGroupName) && UnityEngine.Random.value < 0.75f)
                {
                    MasterAudio.PlaySound3DAtTransformAndForget(damagedSoundGroupName, transform);
                }
            }

            // Every path that reaches the end of the hit handling resets the animation time scale
            // to normal, while the early returns leave it unchanged.
            heroAnimation.TimeScale = 1.0f;
        }
    }

    public void OnHitCount(int numHit)
    {
    	if (currentAction == uppercutAction && numHit >= 4)
    	{
    	}
    }
    
    /// <summary>
    /// Returns WeaponType.Default whatever the hero holds.
    /// </summary>
    public WeaponType GetWeaponType()
    {
    	return WeaponType.Default;
    }
    
}
