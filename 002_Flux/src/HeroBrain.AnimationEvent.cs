/*
 * Turns the hero's Spine animation events into gameplay side effects: attack phases, sounds, dust
 * and finisher effects, weapon swings, slams and lunges, invincibility windows, projectile throws,
 * weapon draw order and a damaging roar. Each event goes through one if/else chain, so only the
 * first matching test runs. Branches read and write state held elsewhere on HeroBrain, chiefly
 * currentAction, heldWeapon, heldStrongWeapon, lungeVelocity, lungeTime, pauseTime, controlState
 * and heroAnimation.TimeScale. The strong-weapon branches share a membership test against
 * strongAttackActions and strongJumpAttackAction. The jump-slam timing is done in
 * heavyweapon_startswing for most characters and in slamdown for Wulver.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using DarkTonic.MasterAudio;
using Event = Spine.Event;

public partial class HeroBrain : MonoBehaviour {
	
	/// <summary>
	/// Most tests compare arg, and a few also accept name. Because the chain stops at the first
	/// match, a name test such as "JukeStop" is reached only after every earlier arg test has
	/// failed. An event whose arg and name match nothing does nothing.
	/// </summary>
	void OnAnimationEvent (string name, string arg, int intArg, float floatArg)
	{
		if (arg == "warmup") {
			// The seven phase markers map to the numbers 1 to 7 in the order warmup, attack,
			// attack2, followthrough1, followthrough2, recovery, recovery_special.
			SetAttackPhase(1);
			
		} else if (arg == "attack") {
			SetAttackPhase(2);
			
		} else if (arg == "attack2") {
			SetAttackPhase(3);
			
		} else if (arg == "followthrough1") {
			SetAttackPhase(4);
			
		} else if (arg == "followthrough2") {
			SetAttackPhase(5);
			
		} else if (arg == "recovery") {
			SetAttackPhase(6);
			
		} else if (arg == "recovery_special") {
			SetAttackPhase(7);
			
		} else if (arg == "attacksound") {
			// A held weapon takes priority. While one is held, only its swing sound is considered,
			// so the current action's sound group is not played even when the weapon has no swing
			// sound name.
			if (heldWeapon != null) {
				if (!string.IsNullOrEmpty(heldWeapon.swingSoundName)) {
					MasterAudio.PlaySound3DAtTransformAndForget(heldWeapon.swingSoundName, this.transform);
				}
			} else if (currentAction != null && !string.IsNullOrEmpty(currentAction.soundEffectGroupName)) {
				MasterAudio.PlaySound3DAtTransformAndForget(currentAction.soundEffectGroupName, this.transform);
			}
			
		} else if (arg == "forceend") {
			// Force the weapon attack to end
			if (heldWeapon != null && heroAnimation.IsPlaying(GetWeaponAttackAnimation(heldWeapon))) {
				// The attack zone is switched off before EndSwing and the completion call, so the
				// weapon stops registering hits at once.
				if (heldWeapon.attackZone != null) { heldWeapon.attackZone.gameObject.SetActive(false); };
				
				heldWeapon.EndSwing();
				// Runs the completion path for the weapon attack animation directly, without
				// waiting for the animation to reach its end.
				OnAnimationComplete(GetWeaponAttackAnimation(heldWeapon));
				
				// FIX: FORCIBLY ZERO OUT ANY MOVEMENT FROM INPUT
				characterInput.Stun(0);
				characterController.Stun(0);
			}
			
			// The rest of the attacks
			if (currentAction != null) {
				// Both attack zones and every swipe animation of the current action are switched
				// off. swipeAnims is read without a null check, so it must be a non-null array
				// whenever currentAction is set.
				if (currentAction.attackZone != null) { currentAction.attackZone.gameObject.SetActive(false); }
				if (currentAction.attackZone2 != null) { currentAction.attackZone2.gameObject.SetActive(false); }
				for (int i = 0; i < currentAction.swipeAnims.Length; i++) {
					currentAction.swipeAnims[i].Active = false;
				}
			}
			// ForceLooped runs whether or not either block above ran.
			heroAnimation.ForceLooped();
			
		} else if (arg == "rundust") {
			// Run dust spawns only while effectStateController reports zero states.
			if (effectStateController.StateCount == 0) {
				effectTarget.rotation = animatedObject.rotation;
				// The effect target copies the animated object's rotation and is offset 0.1 units
				// along negative z. The run, jump and land branches share this placement and
				// differ only in the ActionDataType passed.
				effectTarget.position = animatedObject.position - Vector3.forward * 0.1f;
				CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.Run, ActionEffectData.TriggerTime.Start, effectTarget, new Vector3(), new Vector3(), true);
			}
			
		} else if (arg == "dustjump") {
			effectTarget.rotation = animatedObject.rotation;
			effectTarget.position = animatedObject.position - Vector3.forward * 0.1f;
			CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.Jump, ActionEffectData.TriggerTime.Start, effectTarget, new Vector3(), new Vector3(), true);
			
		} else if (arg == "dustland") {
			effectTarget.rotation = animatedObject.rotation;
			effectTarget.position = animatedObject.position - Vector3.forward * 0.1f;
			CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.Land, ActionEffectData.TriggerTime.Start, effectTarget, new Vector3(), new Vector3(), true);
			
		} else if (arg == "resetspeed") {
			// used for getting up with adjustible speed
			heroAnimation.TimeScale = 1;
			
		
		} else if (name == "JukeStop" || arg == "jukestop") {
			// The lunge is cleared only while blocking or while the knocked-down animation plays.
			// In any other state this event has no effect.
			if (controlState == ControlState.Blocking || heroAnimation.IsPlaying(knockedDownAnimName)) {
				lungeTime = 0;
				lungeVelocity = 0;
			}
		} else if (name == "handskin") {
			// The handskin event is logged as an error and otherwise ignored.
			Debug.LogError("\"handskin\" animation event not supported");
			
			
		} else if (arg == "walksound") {
			// The footstep sound plays on every walk event. A footprint spawns only while
			// bloodyFootprintTime is positive, a prefab is assigned and blood is enabled globally.
			MasterAudio.PlaySound3DAtTransformAndForget(walkSoundGroupName, this.transform);
			
			// blood footprint
			if (bloodyFootprintTime > 0 && bloodyFootprintPrefab != null && GlobalVariables.bloodEnabled) {
				GameObject.Instantiate(bloodyFootprintPrefab, transform.position, transform.rotation);
			}
			
		} else if (arg == "canceldash") {
			// Stops the dash, clears residual movement and zeroes the lunge timer, in that order.
			characterInput.CancelDash();
			
			// In case you're still sliding for some reason
			characterInput.ResetMovement();
			
			// In case it's a double dash, you may have moved more than 0.2 seconds, so need to change out of forward dash
			lungeTime = 0;
			
		} else if (arg == "attackeffect") {
			// The charge puff appears only for Guinevere, only during the dash-bash animation, and
			// only while the controller is in the RUNNING state.
			if (playerCharacterType == PlayerCharacter.Guinevere && heroAnimation.IsPlaying(dashBashAnimName) && characterController.State == CharacterState.RUNNING) {
				NamedActionData.CreateAllActionEffects(base.gameObject, "charge_puff", ActionEffectData.TriggerTime.Start, animatedObject, false, new Vector3(), new Vector3(), true);
			}
			
		} else if (arg == "heavyweapon_startswing") {
			if (heldWeapon != null) {
				// The regular weapon's swing starts unconditionally. The strong weapon below needs
				// the current action to be a strong attack.
				heldWeapon.StartSwing();
				heldWeapon.swingStarted = true;
			}
			if (currentAction != null && heldStrongWeapon != null) {
				// isAnyStrongAction becomes true when currentAction equals any entry of
				// strongAttackActions or the strong jump attack. The same test is repeated in the
				// attack, slam and lunge branches, so an action missing from these fields is
				// ignored by all four.
				bool isAnyStrongAction = false;
				for (int i = 0; i < strongAttackActions.Length; i++) {
					if (currentAction == strongAttackActions[i]) {
						isAnyStrongAction = true;
						break;
					}
				}
				if (!isAnyStrongAction) {
					isAnyStrongAction = (currentAction == strongJumpAttackAction);
				}
				// The strong weapon's swing starts only when it has an attack zone.
				if (isAnyStrongAction && heldStrongWeapon.attackZone != null) {
					heldStrongWeapon.StartSwing();
					heldStrongWeapon.swingStarted = true;
					
					// Determine duration of slam based on height to floor, and apply it to the strong jump attack animation
					if (currentAction == strongJumpAttackAction && !GlobalUtils.IsWulver(playerCharacterType)) { // Wulver does this in slamdown event
						// First, check for pause _at the beginning_ of the animation (which applies to Lance/Brennus)
						if (playerCharacterType == PlayerCharacter.Lancelot) {
							// Lancelot gets a 0.066666 second freeze at the start and Brennus a
							// 0.0333333 second freeze, each set as pauseTime with TimeScale 0.
							// Other characters get no freeze.
							pauseTime = 0.066666f;
							heroAnimation.TimeScale = 0;
						} else if (playerCharacterType == PlayerCharacter.Brennus) {
							pauseTime = 0.0333333f;
							heroAnimation.TimeScale = 0;
						}
						
						// The slam flags are cleared, controlState becomes StrongSlamming, and
						// realStrongSlamDownSpeed is copied from strongSlamDownSpeed for the
						// timing below.
						isSlamming = false;
						slamDown = false;
						controlState = ControlState.StrongSlamming; // so first frame in air won't cancel dash
						realStrongSlamDownSpeed = strongSlamDownSpeed;
						
						// find the animation being played and set its timing accordingly (not working for any actions set to override or multiple actions overlapping!)
						int trackIndex = 0;
			 			// Walks Spine tracks upward from index 0 and stops at the first index
			 			// whose current entry is null. Only the first track playing the jump
			 			// attack's main or alt animation is retimed. If no track matches, no time
			 			// scale changes.
			 			TrackEntry trackEntry = heroAnimation.spineAnimation.state.GetCurrent(trackIndex);
						while (trackEntry != null) {
							if (trackEntry.Animation.Name == strongJumpAttackAction.animationName || trackEntry.Animation.Name == strongJumpAttackAction.altAnimationName) {
								RaycastHit hit;
								// Casts straight down from 0.1 units above the hero, up to 100
								// units, against the background layer mask, ignoring triggers.
								if (Physics.Raycast(transform.position + Vector3.up*0.1f, -Vector3.up, out hit, 100f, characterController.BackgroundLayerMask, QueryTriggerInteraction.Ignore)) {
									// Worked example: the floor is 4 units below the ray origin
									// and the slam speed is 20, so the fall takes 0.2 seconds.
									// With strongSlamAnimDuration 0.5 the track plays at 2.5 times
									// speed, so the slam animation spans the fall.
									float timeToReachFloor = hit.distance / realStrongSlamDownSpeed;
									trackEntry.TimeScale = strongSlamAnimDuration / timeToReachFloor;
								} else {
									// With no floor within 100 units, the action's own attackSpeed
									// is used instead.
									trackEntry.TimeScale = strongJumpAttackAction.attackSpeed;
								}
								break;
							}
							trackIndex++;
							trackEntry = heroAnimation.spineAnimation.state.GetCurrent(trackIndex);
						}
					}
				}
			}
			
		} else if (arg == "heavyweapon_endswing") {
			// Both weapons end their swings without the strong-action test that guards starting
			// them.
			if (heldWeapon != null) {
				heldWeapon.EndSwing();
			}
			if (heldStrongWeapon != null) {
				heldStrongWeapon.EndSwing();
			}
			
		} else if (arg == "heavyweapon_attack") {
			if (heldWeapon != null && heldWeapon.attackZone != null) {
				// StartAttack for the regular weapon needs an attack zone. The strong weapon below
				// also needs the strong-action membership.
				heldWeapon.StartAttack(this);
			}
			if (currentAction != null && heldStrongWeapon != null) {
				bool isAnyStrongAction = false;
				for (int i = 0; i < strongAttackActions.Length; i++) {
					if (currentAction == strongAttackActions[i]) {
						isAnyStrongAction = true;
						break;
					}
				}
				if (!isAnyStrongAction) {
					isAnyStrongAction = (currentAction == strongJumpAttackAction);
				}
				if (isAnyStrongAction && heldStrongWeapon.attackZone != null) {
					heldStrongWeapon.StartAttack(this);
				}
			}
			
			
		} else if (arg == "heavyweapon_slam") {
			if (heldWeapon != null) {
				// The slam effect coroutine starts for the held weapon whenever one is held. For
				// the strong weapon it starts only during a strong action, with no attack-zone
				// requirement.
				StartCoroutine(DelayedWeaponSlamEffect(heldWeapon));
			}
			if (currentAction != null && heldStrongWeapon != null) {
				bool isAnyStrongAction = false;
				for (int i = 0; i < strongAttackActions.Length; i++) {
					if (currentAction == strongAttackActions[i]) {
						isAnyStrongAction = true;
						break;
					}
				}
				if (!isAnyStrongAction) {
					isAnyStrongAction = (currentAction == strongJumpAttackAction);
				}
				if (isAnyStrongAction) {
					StartCoroutine(DelayedWeaponSlamEffect(heldStrongWeapon));
				}
			}
			
			
		} else if (arg == "heavyweapon_lunge") {
			if (heldWeapon != null) {
				// Lunge-type weapons use the lunge constants and all other types use the heavy
				// ones. The sign follows CurrentDirection, with 0 counted as facing right.
				// Example: speed 10, lungeFactor 0.5, facing left gives lungeVelocity -5.
				float weaponLungeSpeed = (heldWeapon.attackType == Weapon.AttackType.Lunge ? lungeWeaponLungeSpeed : heavyWeaponLungeSpeed);
				float weaponLungeTime = (heldWeapon.attackType == Weapon.AttackType.Lunge ? lungeWeaponLungeTime : heavyWeaponLungeTime);
				if (characterController.CurrentDirection < 0) {
					lungeVelocity = -weaponLungeSpeed * heldWeapon.lungeFactor;
					lungeTime = weaponLungeTime;
				} else if (characterController.CurrentDirection >= 0) {
					lungeVelocity = weaponLungeSpeed * heldWeapon.lungeFactor;
					lungeTime = weaponLungeTime;
				}
			}
			if (currentAction != null && heldStrongWeapon != null) {
				bool isAnyStrongAction = false;
				for (int i = 0; i < strongAttackActions.Length; i++) {
					if (currentAction == strongAttackActions[i]) {
						isAnyStrongAction = true;
						break;
					}
				}
				if (!isAnyStrongAction) {
					isAnyStrongAction = (currentAction == strongJumpAttackAction);
				}
				if (isAnyStrongAction) {
					// Probes only the DamageTrigger layer and then filters by the Enemy tag.
					int enemyLayer = 1 << LayerMask.NameToLayer("DamageTrigger");
					Vector3 lungeDir = (characterController.CurrentDirection > 0) ? Vector3.right : -Vector3.right;
					// check ahead for a target
					bool foundTarget = false;
					float foundDist = -1f;
					// Spheres of radius 0.5 are tested every 0.5 units out to the action's normal
					// lunge distance. For example, velocity 8 and duration 0.25 give a distance of
					// 2, probed at 0, 0.5, 1 and 1.5. The scan stops at the first enemy that is
					// not floored.
					for (float offset = 0; offset < currentAction.lungeVelocity * currentAction.lungeDuration && !foundTarget; offset += 0.5f) {
						Collider[] colliders = Physics.OverlapSphere(transform.position + lungeDir*offset, 0.5f, enemyLayer);
						for (int j = 0; j < colliders.Length; j++) {
							if (colliders[j].CompareTag("Enemy")) {
 								DamageZone dz = colliders[j].GetComponent<DamageZone>();
								EnemyBrain eb = (dz == null || dz.source == null) ? null : dz.source.GetComponent<EnemyBrain>();
								if (dz != null && dz.source != null && eb != null && !eb.IsFloored) {
									foundTarget = true;
									// The stored distance is the centre-to-centre distance minus
									// 1, clamped at 0, so the lunge stops short of the enemy's
									// centre.
									foundDist = Mathf.Max(0f, Vector3.Distance(transform.position, dz.source.position) - 1f);
									break;
								}
							}
						}
					}

					// modify the lunge velocity to reach that distance in the lungeDuration
					float lungeVel = currentAction.lungeVelocity;
					float lungeDur = currentAction.lungeDuration;

					if (foundTarget) {
						// With a target, the speed is chosen to cover max(2, foundDist) within the
						// unchanged duration. Example: an enemy 4.5 units away gives foundDist
						// 3.5, and with lungeDur 0.25 the speed is 14. A very close target still
						// gets 2 units of travel.
						lungeVel = Mathf.Max(2f, foundDist) / lungeDur;
					}
						
					// lunge ALWAYS regardless of input direction
					if (characterController.CurrentDirection < 0) {
						lungeVelocity = -lungeVel;
						lungeTime = lungeDur;
					} else if (characterController.CurrentDirection >= 0) {
						lungeVelocity = lungeVel;
						lungeTime = lungeDur;
					}
				}
			}
			
			
		} else if (arg == "heavyweapon_charge") {
			// Only weapons with chargeUp react. The effect needs both a target and a name, and the
			// sound needs a name; after both, the animation is frozen with TimeScale 0 and
			// pauseTime set to the weapon's chargeDuration.
			if (heldWeapon != null && heldWeapon.chargeUp) {
				if (heldWeapon.chargeEffectTarget != null && !string.IsNullOrEmpty(heldWeapon.chargeEffectName)) {
					NamedActionData.CreateAllActionEffects(heldWeapon.gameObject, heldWeapon.chargeEffectName, ActionEffectData.TriggerTime.Start, heldWeapon.chargeEffectTarget, false, new Vector3(), new Vector3(), true);
				}
				if (!string.IsNullOrEmpty(heldWeapon.chargeSoundName)) {
					MasterAudio.PlaySound3DAndForget(heldWeapon.chargeSoundName, this.transform);
				}
				
				heroAnimation.TimeScale = 0;
				pauseTime = heldWeapon.chargeDuration;
			}
		} else if (arg == "heavyweapon_attacksprite_on") {
			if (heldWeapon != null) {
				// Toggles the weapon's attack sprite; the on and off events must be paired in the
				// animation.
				heldWeapon.SetAttackSprite(true);
			}
		} else if (arg == "heavyweapon_attacksprite_off") {
			if (heldWeapon != null) {
				heldWeapon.SetAttackSprite(false);
			}
			
			
			
		} else if (arg == "slamdown") {
			// This is the Wulver counterpart of the jump-slam timing in heavyweapon_startswing. It
			// uses a fixed 0.1 second opening freeze and logs the computed track speed.
			if (currentAction == strongJumpAttackAction && GlobalUtils.IsWulver(playerCharacterType)) {
				// Determine duration of slam based on height to floor, and apply it to the strong jump attack animation
				if (currentAction == strongJumpAttackAction) {
					// First, check for pause _at the beginning_ of the animation (which applies to Wulver)
					pauseTime = 1f/10f;
					heroAnimation.TimeScale = 0;

					isSlamming = false;
					slamDown = false;
					controlState = ControlState.StrongSlamming; // so first frame in air won't cancel dash
					realStrongSlamDownSpeed = strongSlamDownSpeed;
					
					// find the animation being played and set its timing accordingly (not working for any actions set to override or multiple actions overlapping!)
					int trackIndex = 0;
		 			TrackEntry trackEntry = heroAnimation.spineAnimation.state.GetCurrent(trackIndex);
					while (trackEntry != null) {
						if (trackEntry.Animation.Name == strongJumpAttackAction.animationName || trackEntry.Animation.Name == strongJumpAttackAction.altAnimationName) {
							RaycastHit hit;
							if (Physics.Raycast(transform.position + Vector3.up*0.1f, -Vector3.up, out hit, 100f, characterController.BackgroundLayerMask, QueryTriggerInteraction.Ignore)) {
								float timeToReachFloor = hit.distance / realStrongSlamDownSpeed;
								trackEntry.TimeScale = strongSlamAnimDuration / timeToReachFloor;
								Debug.Log("Slamming down " + hit.distance.ToString("N2") + " with new animation speed: " + trackEntry.TimeScale);
							} else {
								trackEntry.TimeScale = strongJumpAttackAction.attackSpeed;
							}
							break;
						}
						trackIndex++;
						trackEntry = heroAnimation.spineAnimation.state.GetCurrent(trackIndex);
					}
				}
			}
		} else if (arg == "attack_lunge") {
			// A lunge needs the current action's main animation to be playing and a positive
			// action lungeVelocity.
			if (currentAction != null && heroAnimation.IsPlaying(currentAction.animationName) && currentAction.lungeVelocity > 0) {
				bool doLunge = true;
				if (playerCharacterType == PlayerCharacter.Lancelot || playerCharacterType == PlayerCharacter.Guinevere) {
					// Backward uppercut changes direction for Lance/Guin
					if (currentAction == uppercutAction) {
						// For a Lancelot or Guinevere uppercut, the lunge is dropped unless the
						// input held matches the facing direction. Facing left requires Left, and
						// facing right or 0 requires Right.
						if (characterController.CurrentDirection < 0 && !characterInput.Sensor.GetActionActive(InputManager.ActionType.Left)) {
							doLunge = false; // backward uppercut Lance or Guin
						} else if (characterController.CurrentDirection >= 0 && !characterInput.Sensor.GetActionActive(InputManager.ActionType.Right)) {
							doLunge = false; // backward uppercut Lance or Guin
						}
					}
				}
				
				if (doLunge) {
					// ATTACK LUNGE
					if (characterController.CurrentDirection < 0) {
						lungeVelocity = -currentAction.lungeVelocity;
					} else if (characterController.CurrentDirection >= 0) {
						lungeVelocity = currentAction.lungeVelocity;
					}
					// A zero or negative action duration falls back to a 0.2 second lunge.
					lungeTime = (currentAction.lungeDuration > 0) ? currentAction.lungeDuration : 0.2f;
					
					// Override the lunge velocity to allow the perfect counter to reach the enemy (also during super armor)
					if (currentAction == counterAttackAction || currentAction == counterAttack2Action) {
						// The counter override applies only while the perfect-block target is
						// alive and within 0.75 units on z of the hero.
						if (perfectBlockTarget != null && !perfectBlockTarget.Vitals.IsDead) {
							Vector3 currentLocalPosition = myTransform.localPosition;
							if (Mathf.Abs(currentLocalPosition.z - perfectBlockTarget.transform.position.z) <= (0.25f + 0.5f)) {
								float dist = Mathf.Abs(myTransform.localPosition.x - perfectBlockTarget.transform.position.x);
								
								// Determine min lunge distance to reach the enemy
								if (dist < 1f) {
									lungeVelocity = 0;
								} else if (dist <= 2.5f) {
									lungeVelocity = Mathf.Sign(lungeVelocity) * Mathf.Min(5f, currentAction.lungeVelocity); // guaranteed to reach them or just under their feet
								} else if (dist <= 4f) {
									lungeVelocity = Mathf.Sign(lungeVelocity) * Mathf.Max(5f, currentAction.lungeVelocity*0.5f); // guaranteed to reach them or just under their feet
								} // else do nothing use default lunge
							}
						}
					}
				}
			}
			
			
		} else if (arg == "invincible_on") {
			// Sets the invincible flag; the matching invincible_off event clears it.
			invincible = true;
		} else if (arg == "invincible_off") {
			invincible = false;
			
			
		} else if (arg == "execute") {
			// Runs the execution only while a finisher with a current target is set. The other
			// execute events are gated the same way.
			if (currentFinisher != null && currentFinisher.currentTarget != null) {
				ExecuteEnemy();
			}
		} else if (arg == "execute_hit" || arg == "execute_blood" || name == "ExecuteHit" || name == "ExecuteBlood") {
			if (currentFinisher != null && currentFinisher.currentTarget != null) {
				// Hit variants pick the hit effect names and hit target, while blood variants pick
				// the blood ones. The local effectTarget shadows the field of the same name inside
				// this branch. Nothing spawns when the array is empty or the target is missing.
				string[] effectNames = (arg == "execute_hit" || name == "ExecuteHit") ? currentFinisher.hitEffectNames : currentFinisher.bloodEffectNames;
				Transform effectTarget = (arg == "execute_hit" || name == "ExecuteHit") ? currentFinisher.hitEffectTarget : currentFinisher.bloodEffectTarget;
				if (effectNames.Length > 0 && effectTarget != null) {
					for (int i = 0; i < effectNames.Length; i++) {
						NamedActionData.CreateAllActionEffects(base.gameObject, effectNames[i], ActionEffectData.TriggerTime.Start, effectTarget, false, new Vector3(), new Vector3(), true);
					}
				}
			}
		} else if (arg == "execute_blood2" || name == "ExecuteBlood2") {
			if (currentFinisher != null && currentFinisher.currentTarget != null) {
				// Spawns the fixed execution_blood2 effect at the finisher's blood target.
				Transform effectTarget = currentFinisher.bloodEffectTarget;
				// Optional extra bloody death effect
				NamedActionData.CreateAllActionEffects(base.gameObject, "execution_blood2", ActionEffectData.TriggerTime.Start, effectTarget, false, new Vector3(), new Vector3(), true);
			}
		} else if (arg == "execute_shake" || name == "ExecuteShake") {
			if (currentFinisher != null && currentFinisher.currentTarget != null) {
				// The four shakes are independent, and each runs only when its duration or power
				// is positive. The target shakes are rotated into the target's animated
				// orientation.
				if (currentFinisher.shakeDuration > 0) {
					ShakeEffect.Shake(currentFinisher.currentTarget.animatedObject.gameObject, currentFinisher.currentTarget.animatedObject.rotation * currentFinisher.shakePower, currentFinisher.shakeSpeed, currentFinisher.shakeDuration);
				}
				if (currentFinisher.bounceDuration > 0) {
					ShakeEffect.Bounce(currentFinisher.currentTarget.animatedObject.gameObject, currentFinisher.currentTarget.animatedObject.rotation * currentFinisher.bouncePower, currentFinisher.bounceDuration);
				}
				if (currentFinisher.cameraShakePower > 0) {
					ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * currentFinisher.cameraShakePower, currentFinisher.cameraShakeSpeed, currentFinisher.cameraShakeDuration);
				}
				if (currentFinisher.cameraBouncePower > 0) {
					// The camera bounce uses the hero's right axis rotated by a random 0 to 180
					// degrees about z. The HUD target gets ten times that power.
					Vector3 randomBouncePower = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * animatedObject.right * currentFinisher.cameraBouncePower;
					ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, randomBouncePower, currentFinisher.cameraBounceDuration);
					ShakeEffect.Bounce(HUDController.Instance.shakeTarget, randomBouncePower * 10f, currentFinisher.cameraBounceDuration); // need to go a lot further
				}
					
			}
		} else if (arg == "execute_sound" || name == "ExecuteSound") {
			if (currentFinisher != null && currentFinisher.currentTarget != null) {
				// The AudioEffect call is skipped when the type equals LastAudioEffectType, and
				// the group sound is skipped when its name is empty.
				if (currentFinisher.hitEffectAudioType != AudioEffect.AudioEffectType.LastAudioEffectType) {
					AudioEffect.PlaySound(currentFinisher.currentTarget.gameObject, currentFinisher.hitEffectAudioType);
				}
				
				if (!string.IsNullOrEmpty(currentFinisher.hitEffectGroupName)) {
					MasterAudio.PlaySound3DAndForget(currentFinisher.hitEffectGroupName, this.transform);
				}
			}
		} else if (arg == "execute_sound2" || name == "ExecuteSound2") {
			if (currentFinisher != null && currentFinisher.currentTarget != null) {
				// Plays a fixed sound group name.
				MasterAudio.PlaySound3DAndForget("Guts_Rip_Out_Organ_Blood", this.transform);
			}
			
		} else if (arg == "resetgravity") {
			// Restores normal gravity. If an action is still set, it is cleared, heroAnimation is
			// re-enabled and looping is forced.
			characterController.gravityFactor = 1;
			
			// Just in case you only made it part-way through the retrieved-item animation
			if (currentAction != null) {
				currentAction = null;
				heroAnimation.enabled = true;	// revert for heroAnimation calls
				heroAnimation.ForceLooped();
			}
		} else if (arg == "throw") {
			if (heldProjectile != null) {
				// The projectile is set to damage Enemy-tagged targets, enabled, kept from
				// dropping and shown with shadows before it is positioned.
				heldProjectile.DamageTag = "Enemy";
				heldProjectile.enabled = true;
				heldProjectile.dropOnStart = false;
				
				heldProjectile.SetShadowsVisible(true);
				
				if (throwRoot != null) {
					// Spawns at throwRoot plus the projectile's heldOffset, or 3 units above the
					// hero when there is no throw root. Both cases add 0.01 along z.
					heldProjectile.transform.position = throwRoot.position + heldProjectile.heldOffset + (Vector3.forward * 0.01f);
				} else {
					heldProjectile.transform.position = transform.position + (Vector3.up * 3f) + (Vector3.forward * 0.01f);
				}
				heldProjectile.transform.rotation = animatedObject.rotation;
				
				// Counts as grounded within 0.1 units.
				bool isGrounded = characterController.IsGrounded(0.1f);
				if (isGrounded) {
					Vector3 throwForce = animatedObject.right * throwSpeed;
					// Skill shots skip the aiming below and are thrown along the facing direction
					// at throwSpeed.
					if (!heldProjectile.forceSkillShot) { // for skill shots like arrows
						float distance = 5f;
						bool foundEnemy = false;
						Vector3 lungeDir = (characterController.CurrentDirection >= 0) ? Vector3.right : -Vector3.right;
						// Check distance to nearest target
						int enemyLayer = 1 << LayerMask.NameToLayer("DamageTrigger");
						// Spheres of radius 0.5 are probed at 1 to 19 units ahead, stopping at the
						// first damage zone whose source is tagged Enemy. With no enemy found, the
						// distance stays at 5.
						for (int i = 1; i < 20 && !foundEnemy; i++) {
							Collider[] colliders = Physics.OverlapSphere(transform.position + lungeDir*i, 0.5f, enemyLayer);
							for (int j = 0; j < colliders.Length; j++) {
								DamageZone dz = colliders[j].GetComponent<DamageZone>();
								if (dz != null && dz.source != null && dz.source.CompareTag("Enemy")) {
									distance = Vector3.Distance(dz.source.position, transform.position);
									foundEnemy = true;
									break;
								}
							}
						}
						// The upward part grows linearly with distance. Example: throwSpeed 10, an
						// enemy 6 units away and throwUpSpeedPerDistance 0.5 give a forward force
						// of 10 and an upward force of 3.
						throwForce = throwForce + (Vector3.up * throwUpSpeedPerDistance * distance); // increase force to land farther away, this way there's no guesswork
					}
					if (playerCharacterType == PlayerCharacter.Brennus) { // Brennus throws lower in the air?
						throwForce -= (Vector3.up * 0.3f);
					}
					heldProjectile.Toss(throwForce);
				} else {
					// Airborne throws aim a quarter of the way from the facing axis toward
					// straight down. The lerped vector is not normalised, so for a horizontal
					// facing axis its length is about 0.79, and the throw uses roughly 0.79 times
					// throwSpeed.
					Vector3 throwForce3D = Vector3.Lerp(animatedObject.right, -Vector3.up, 0.25f);
					heldProjectile.Toss(throwForce3D * throwSpeed);
				}
				
				stats.totalProjectiles++;
				
				if (!string.IsNullOrEmpty(throwWeaponSoundName)) {
					MasterAudio.PlaySound3DAndForget(throwWeaponSoundName, this.transform);
				}
				
				// HeldRemoved is called while heldProjectile is still set; the field is cleared
				// only afterwards.
				HeldRemoved();
				heldProjectile = null;
				
				if (OnAttack != null) {
					// Listeners on OnAttack receive the label "Projectile".
					OnAttack("Projectile");
				}
			}
			
		} else if (arg == "weapon_back") {
			// heldWeapon uses Unity's object truth test, so a destroyed weapon counts as absent.
			// Only one weapon is adjusted, the regular one first. A z offset of +0.005 is paired
			// with the "put behind" comment here and -0.005 with "put in front" in weapon_front.
			if (heldWeapon) {
				BoneFollower bf = heldWeapon.GetComponent<BoneFollower>();
				if (bf != null) {
					bf.worldOffset = new Vector3(0, 0, 0.005f); // put behind
				}
			} else if (heldStrongWeapon != null) {
				if (heldStrongWeaponBoneFollower == null) {
					// The strong weapon's BoneFollower is cached on first use, and DoUpdate
					// applies the new offset at once. The regular weapon's follower is looked up
					// on every event.
					heldStrongWeaponBoneFollower = heldStrongWeapon.GetComponent<BoneFollower>();
				}
				if (heldStrongWeaponBoneFollower != null) {
					heldStrongWeaponBoneFollower.worldOffset = new Vector3(0, 0, 0.005f); // put behind
					heldStrongWeaponBoneFollower.DoUpdate();
				}
				
			}
		} else if (arg == "weapon_front") {
			if (heldWeapon != null) {
				BoneFollower bf = heldWeapon.GetComponent<BoneFollower>();
				if (bf != null) {
					bf.worldOffset = new Vector3(0, 0, -0.005f); // put in front
				}
			} else if (heldStrongWeapon != null) {
				if (heldStrongWeaponBoneFollower == null) {
					heldStrongWeaponBoneFollower = heldStrongWeapon.GetComponent<BoneFollower>();
				}
				if (heldStrongWeaponBoneFollower != null) {
					heldStrongWeaponBoneFollower.worldOffset = new Vector3(0, 0, -0.005f); // put in front
					heldStrongWeaponBoneFollower.DoUpdate();
				}
			} 
			
		} else if (arg == "weapon_effect_up") {
			// Records the swing direction for strong-attack effects; the sprite events below set a
			// separate direction field.
			strongAttackEffectDirection = SwingDirection.Up;
		} else if (arg == "weapon_effect_down") {
			strongAttackEffectDirection = SwingDirection.Down;
			
		} else if (arg == "weapon_sprite_up") {
			strongAttackSpriteDirection = SwingDirection.Up;
		} else if (arg == "weapon_sprite_down") {
			strongAttackSpriteDirection = SwingDirection.Down;
			
			
		} else if (arg == "roar") {
			// The roar acts only during Wulver's em attack.
			if (currentAction == emAttackAction && GlobalUtils.IsWulver(playerCharacterType)) { 
				Vector3 randomBouncePower = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * animatedObject.right * currentAction.cameraShakePower;
				// The camera and HUD targets each get a 0.25 second bounce, a shake, and a lock
				// lasting the shake duration plus 0.25.
				ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, randomBouncePower, 0.25f); // lock it too because of multiple roars 
				ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, randomBouncePower, currentAction.cameraShakeSpeed, currentAction.cameraShakeDuration);
				ShakeEffect.Lock(CameraSystem.Instance.shakeTarget.gameObject, currentAction.cameraShakeDuration + 0.25f); // lock it also
				
				ShakeEffect.Bounce(HUDController.Instance.shakeTarget, randomBouncePower * 10f, 0.25f); // lock it too because of multiple roars 
				ShakeEffect.Shake(HUDController.Instance.shakeTarget, randomBouncePower * 10f, currentAction.cameraShakeSpeed, currentAction.cameraShakeDuration);
				ShakeEffect.Lock(HUDController.Instance.shakeTarget, currentAction.cameraShakeDuration + 0.25f); // lock it also
				
				// Create effects
				for (int i = 0; i < currentAction.effectNames.Length; i++) {
					NamedActionData.CreateAllActionEffects(base.gameObject, currentAction.effectNames[i], ActionEffectData.TriggerTime.Start, currentAction.effectTarget, false, new Vector3(), new Vector3(), true);
				}
				
				// Create sounds
				if (!string.IsNullOrEmpty(currentAction.hitEffectGroupName)) {
					MasterAudio.PlaySound3DAndForget(currentAction.hitEffectGroupName, this.transform);
				}
				for (int i = 0; i < currentAction.extraHitSoundNames.Length; i++) {
					MasterAudio.PlaySound3DAndForget(currentAction.extraHitSoundNames[i], this.transform);
				}
				
				// Check for enemies in range of camera
				for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++) {
					Transform t = AIBlackboard.Instance.Enemies[i].transform;
					// Only enemies inside the camera bounds are checked. Each must be active,
					// damageable, enabled and have its first damage zone active.
					if (CameraSystem.Instance.InsideCameraBounds(t, 0)) { // check if inside of camera bounds
						EnemyBrain enemy = AIBlackboard.Instance.Enemies[i];
						if (enemy != null && enemy.gameObject.activeInHierarchy && enemy.Vitals.canDamage && enemy.enabled && enemy.damageZones.Length > 0 && enemy.damageZones[0].gameObject.activeSelf) {
							// Deal damage
							roarDamageData.force = t.position.x > myTransform.localPosition.x ? Vector3.right : -Vector3.right; // Left or Right
							OnAttackDamageCallback(null, enemy.gameObject, roarDamageData);
							enemy.OnDamaged(this.gameObject, roarDamageData);
							// emHasHit is set once at least one enemy is damaged by the roar.
							emHasHit = true;
						}
					}
				}
				
			}
		}
	}
}
