/*
 * Runs the hero's rage activation, pickups of projectiles and weapons, slam impacts, combo scoring
 * and hazard reactions. Picked-up objects are attached to Spine bones through a BoneFollower and
 * recorded in heldProjectile, heldWeapon or heldStrongWeapon; ForceRage later drops or holsters
 * whatever those fields hold. The slam handlers find targets with a sphere overlap on the
 * DamageTrigger layer, then narrow them to a depth band. They write into the shared slamDamageData
 * and advance the same hitComboCount and comboTime that the Increment methods use.
 * OnStartSequencing and OnStopSequencing must be called as a pair, because only the second one
 * gives movement and input back.
 */
using Spine;
using UnityEngine;
using DarkTonic.MasterAudio;
public partial class HeroBrain : MonoBehaviour {
	/// <summary>
	/// The six methods below differ only in the AttackPhase value that each one passes to
	/// SetAttackPhase as an int.
	/// </summary>
	public void OnSetAttackPhaseWarmup() {
		SetAttackPhase((int)AttackPhase.Warmup);
	}
	
	public void OnSetAttackPhaseAttack() {
		SetAttackPhase((int)AttackPhase.Attack);
	}
	
	public void OnSetAttackPhaseAttack2() {
		SetAttackPhase((int)AttackPhase.Attack2);
	}
	
	public void OnSetAttackPhaseFollowThrough1() {
		SetAttackPhase((int)AttackPhase.FollowThrough1);
	}
	
	public void OnSetAttackPhaseFollowThrough2() {
		SetAttackPhase((int)AttackPhase.FollowThrough2);
	}
	
	public void OnSetAttackPhaseRecovery() {
		SetAttackPhase((int)AttackPhase.Recovery);
	}
	
	/// <summary>
	/// Disables movement and input together; both stay off until OnStopSequencing turns them back
	/// on.
	/// </summary>
	public void OnStartSequencing() {
		characterController.enabled = false;
		characterInput.enabled = false;
	}
	
	public void OnStopSequencing() {
		characterController.enabled = true;
		characterInput.enabled = true;
		// Clearing the speed override and idleTime means the hero resumes with no leftover speed
		// override and an idle timer that starts again from zero.
		heroAnimation.movementSpeedOverride = 0f;
		idleTime = 0f;
	}
	
	/// <summary>
	/// Refuses to run when rage is already active, so the effects, the stun and the item drops
	/// cannot happen twice.
	/// </summary>
	public void ForceRage(bool freeRage = false, bool playAnimation = true) {
		if(IsRage) {
			Debug.LogError("Player already raging", gameObject);
			return;
		}
		
		// IsRage needs both rageTime and Rage above zero. With maxRage 100, Rage becomes 99, so
		// IsRage turns true for rageDuration seconds; with maxRage 1, Rage becomes 0 and IsRage
		// stays false. canChangeRage is set false so Rage stays at that value while rage lasts.
		vitals.Rage = vitals.maxRage - 1;
		vitals.canChangeRage = false;
		rageTime = rageDuration;
		freeRageMode = freeRage;
		
		// The same kind of activation effect is spawned twice: once on the hero's transform and
		// once on the foreground camera under a separate named action.
		NamedActionData.CreateAllActionEffects(gameObject,
			"RageActivated",
			ActionEffectData.TriggerTime.Start,
			myTransform,
			false,
			new Vector3(),
			new Vector3(),
			true);
		
		NamedActionData.CreateAllActionEffects(gameObject,
			"RageActivatedCamera",
			ActionEffectData.TriggerTime.Start,
			CameraSystem.Instance.foregroundCamera.transform,
			false,
			new Vector3(),
			new Vector3(),
			true);
		
		AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Rage, null);
		
		if(!string.IsNullOrEmpty(rageActivateSoundName)) MasterAudio.PlaySound3DAndForget(rageActivateSoundName, myTransform);
		if(!string.IsNullOrEmpty(rageActivateVoiceName)) MasterAudio.PlaySound3DAndForget(rageActivateVoiceName, myTransform);
		
		// The stun length is the clip length scaled by the animation speed; a 1.2 s clip at
		// AnimSpeedFactor 2 stuns controller and input for 0.6 s. If the clip is not found, the
		// stun is skipped but PlayOnce still runs. rageDelay is 0.5 only on this animated path,
		// otherwise 0.
		if(!string.IsNullOrEmpty(rageActivateAnimName) && playAnimation) {
			Spine.Animation anim = heroAnimation.spineAnimation.skeleton.Data.FindAnimation(rageActivateAnimName);
			if(anim != null) {
				characterController.Stun(anim.Duration / heroAnimation.AnimSpeedFactor);
				characterInput.Stun(anim.Duration / heroAnimation.AnimSpeedFactor);
			}
			if(LevelController.Instance != null) LevelController.Instance.rageDelay = 0.5f;
			heroAnimation.PlayOnce(rageActivateAnimName, 0f, 1f);
		}
		else if(LevelController.Instance != null) LevelController.Instance.rageDelay = 0f;
		
		// Clears any running slowdown, then locks slowdown for the whole rage duration.
		SingletonResource<SlowdownManager>.Instance.Reset();
		SingletonResource<SlowdownManager>.Instance.SetSlowLockTime(rageDuration);
		
		if(!string.IsNullOrEmpty(groundGrapplePromptId)) {
			SingletonResource<PromptManager>.Instance.DestroyPrompt(groundGrapplePromptId);
			// The id is emptied so the same prompt is not destroyed again later.
			groundGrapplePromptId = string.Empty;
		}
		
		// The projectile is dropped at its own x but at the hero's y and z. It is flipped 180
		// degrees about z when flipProjectileOnDrop is set. HeldRemoved runs before the reference
		// is cleared.
		if(heldProjectile != null) {
			heldProjectile.enabled = true;
			heldProjectile.Drop(new Vector3(heldProjectile.transform.position.x, myTransform.position.y, myTransform.position.z), 2.0f, (flipProjectileOnDrop ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity) * animatedObject.rotation);
			HeldRemoved();
			heldProjectile = null;
		}
		if(heldWeapon != null) {
			heldWeapon.enabled = true;
			Vector3 restrictedPoint = Vector3.zero;
			// Casts vertically from 5 units above to 5 units below the hero's local position. The
			// result decides whether the dropped weapon is held to the nav mesh.
			heldWeapon.restrictToNavMesh = NavUtils.Cast(myTransform.localPosition + Vector3.up * 5f, myTransform.localPosition - Vector3.up * 5f, int.MaxValue, 0.5f, out restrictedPoint);;
			heldWeapon.Drop(new Vector3(heldWeapon.transform.position.x, myTransform.position.y, myTransform.position.z), 2.0f, (flipWeaponOnDrop ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity) * animatedObject.rotation);
			HeldRemoved();
			heldWeapon = null;
		}
		// A one-handed strong weapon is holstered rather than dropped, so the hero keeps it
		// through rage.
		if(heldStrongWeapon != null) {
			HolsterWeapon();
		}
		
		// Analytics are queued only when a provider exists; the wave number goes in intValue1.
		if(AnalyticsManager.Provider != null) {
			AnalyticsEvent analyticsEvent = AnalyticsManager.CreateEvent();
			analyticsEvent.eventType = AnalyticsEventType.RageActivated;
			analyticsEvent.position = myTransform.localPosition;
			analyticsEvent.levelNumber = LevelController.Instance.LevelNumber;
			analyticsEvent.intValue1 = GlobalVariables.LastWaveNumber;
			AnalyticsManager.Provider.QueueEvent(analyticsEvent);
		}
	}
	
	public void ForcePickup(Projectile projectile, bool playAnim = true, bool playSound = true) {
		Vector3 heldRotation = Vector3.zero;
		// Without canThrow the projectile is left completely untouched.
		if(!canThrow) return;
		
		// The held rotation is read before the projectile's tag and state are changed below.
		heldRotation = GetHeldRotation(projectile.gameObject);
		
		// These lines make the projectile belong to the hero. It takes the player's time scale and
		// the Player tag, its DamageTag is cleared, and its own component is disabled while it is
		// held.
		projectile.source = gameObject;
		projectile.timeScaleType = TimeScaleType.Player;
		projectile.DamageTag = string.Empty;
		projectile.gameObject.tag = "Player";
		projectile.SetVisible(true);
		projectile.SetShadowsVisible(false);
		projectile.SetGrabbed();
		projectile.enabled = false;
		
		if(playSound && !string.IsNullOrEmpty(projectile.pickupSoundName)) {
			MasterAudio.PlaySound3DAndForget(projectile.pickupSoundName, transform);
		}
		
		if(!string.IsNullOrEmpty(projectile.pickupNoteUnlock)) {
			Note note = NoteManager.Instance.GetNote(projectile.pickupNoteUnlock);
			if(note != null && !NoteManager.Instance.GetUnlocked(projectile.pickupNoteUnlock)) {
				// A note's own unlockId takes precedence. If it is empty, the projectile's
				// pickupNoteUnlock string is used as the unlock id. The pref is written only when
				// a key comes back.
				string unlockId = string.IsNullOrEmpty(note.unlockId) ? projectile.pickupNoteUnlock : note.unlockId;
				string unlockKey = UnlockManager.Instance.GetPrefKey(unlockId);
				if(!string.IsNullOrEmpty(unlockKey)) UnlockManager.Instance.SetUnlockPref(unlockKey, true);
			}
		}
		
		heldProjectile = projectile;
		
		// A strong weapon's swing and attack zone are shut down before holstering, so a swing
		// cannot stay live while a projectile is held.
		if(heldStrongWeapon != null) {
			heldStrongWeapon.EndSwing();
			if(heldStrongWeapon.attackZone != null) heldStrongWeapon.attackZone.gameObject.SetActive(false);
			HolsterWeapon();
		}
		
		// Slots in slotsDisabled are hidden (alpha 0) and slots in slotsEnabled are shown (alpha
		// 1); null entries are skipped.
		for(int i = 0; i < slotsDisabled.Count; ++i) {
			if(slotsDisabled[i] != null) slotsDisabled[i].A = 0f;
		}
		for(int i = 0; i < slotsEnabled.Count; ++i) {
			if(slotsEnabled[i] != null) slotsEnabled[i].A = 1f;
		}
		
		// Any TimedDestroy is disabled, so it stops updating while the projectile is held.
		TimedDestroy timedDestroy = projectile.GetComponent<TimedDestroy>();
		if(timedDestroy != null) timedDestroy.enabled = false;
		
		// The weapon bone is looked up again on every pickup. An existing BoneFollower is reused,
		// otherwise one is added.
		weaponBone = heroAnimation.spineAnimation.skeleton.FindBone(weaponBoneName);
		
		BoneFollower boneFollower = projectile.GetComponent<BoneFollower>();
		if(boneFollower == null) boneFollower = projectile.gameObject.AddComponent<BoneFollower>();
		boneFollower.followBoneRotation = true;
		boneFollower.skeletonRenderer = heroAnimation.spineAnimation;
		boneFollower.bone = weaponBone;
		boneFollower.boneName = weaponBoneName;
		boneFollower.localOffset = GetHeldOffset(projectile.gameObject);
		// A world z offset of -0.005 on the hand bone; held items use this sign, while holstered
		// weapons use +0.005.
		boneFollower.worldOffset = new Vector3(0f, 0f, -5f / 1000f);
		boneFollower.rotationOffset = heldRotation;
		if(playAnim) {
			heroAnimation.enabled = true;
			string animName = pickUpAnimName;
			Spine.Animation anim = heroAnimation.spineAnimation.skeleton.Data.FindAnimation(animName);
			// The pickup animation rate is pickupTime / pickupStunTime. For example, a 0.8 s clip
			// at factor 1 with pickupStunTime 0.4 plays at rate 2. If the clip is missing,
			// pickupTime falls back to 0.1. Kneeling is entered only when the animation plays.
			float pickupTime = 0.1f;
			if(anim != null) pickupTime = anim.Duration / heroAnimation.AnimSpeedFactor;
			heroAnimation.PlayOnce(animName, 0f, pickupTime / pickupStunTime);
			controlState = ControlState.Kneeling;
		}
	}
	
	/// <summary>
	/// Unlike the projectile overload, there is no canThrow check, and any strong weapon is
	/// holstered before the new weapon is configured.
	/// </summary>
	public void ForcePickup(Weapon weapon, bool playAnim = true, bool playSound = true) {
		if(heldStrongWeapon != null) {
			heldStrongWeapon.EndSwing();
			if(heldStrongWeapon.attackZone != null) heldStrongWeapon.attackZone.gameObject.SetActive(false);
			HolsterWeapon();
		}
		
		weapon.source = gameObject;
		weapon.timeScaleType = TimeScaleType.Player;
		weapon.DamageTag = string.Empty;
		weapon.gameObject.tag = "Player";
		weapon.SetVisible(true);
		weapon.SetShadowsVisible(false);
		weapon.SetGrabbed(this);
		weapon.enabled = false;
		
		if(playSound && !string.IsNullOrEmpty(weapon.pickupSoundName)) {
			MasterAudio.PlaySound3DAndForget(weapon.pickupSoundName, transform);
		}
		
		if(!string.IsNullOrEmpty(weapon.pickupNoteUnlock)) {
			Note note = NoteManager.Instance.GetNote(weapon.pickupNoteUnlock);
			if(note != null && !NoteManager.Instance.GetUnlocked(weapon.pickupNoteUnlock)) {
				string unlockId = string.IsNullOrEmpty(note.unlockId) ? weapon.pickupNoteUnlock : note.unlockId;
				string unlockKey = UnlockManager.Instance.GetPrefKey(unlockId);
				if(!string.IsNullOrEmpty(unlockKey)) UnlockManager.Instance.SetUnlockPref(unlockKey, true);
			}
		}
		
		// Both bones are resolved up front because the attack type below decides which of them the
		// weapon follows.
		weaponBone = heroAnimation.spineAnimation.skeleton.FindBone(weaponBoneName);
		holsterBone = heroAnimation.spineAnimation.skeleton.FindBone(weaponHolsterBoneName);
		
		// A one-handed weapon goes to the holster bone and becomes heldStrongWeapon. Any other
		// weapon goes to the hand bone, becomes heldWeapon, and toggles the slot alphas the same
		// way a projectile does.
		if(weapon.attackType == Weapon.AttackType.OneHanded) {
			BoneFollower boneFollower = weapon.GetComponent<BoneFollower>();
			if(boneFollower == null) boneFollower = weapon.gameObject.AddComponent<BoneFollower>();
			boneFollower.followBoneRotation = true;
			boneFollower.skeletonRenderer = heroAnimation.spineAnimation;
			boneFollower.bone = holsterBone;
			boneFollower.boneName = weaponHolsterBoneName;
			boneFollower.localOffset = GetHolsterOffset(weapon);
			boneFollower.worldOffset = new Vector3(0f, 0f, 5f / 1000f);
			boneFollower.rotationOffset = GetHolsterRotation(weapon);
			// Bone scale is ignored, so the weapon's scale comes only from the explicit localScale
			// set from GetHolsterScale.
			boneFollower.scaleMode = BoneFollower.ScaleMode.Ignore;
			weapon.transform.localScale = GetHolsterScale(weapon);
			
			heldStrongWeapon = weapon;
			heldStrongWeapon.NotifyHosltered();
		}
		else {
			BoneFollower boneFollower = weapon.GetComponent<BoneFollower>();
			if(boneFollower == null) boneFollower = weapon.gameObject.AddComponent<BoneFollower>();
			boneFollower.followBoneRotation = true;
			boneFollower.skeletonRenderer = heroAnimation.spineAnimation;
			boneFollower.bone = weaponBone;
			boneFollower.boneName = weaponBoneName;
			boneFollower.localOffset = GetHeldOffset(weapon.gameObject);
			boneFollower.worldOffset = new Vector3(0f, 0f, -5f / 1000f);
			boneFollower.rotationOffset = GetHeldRotation(weapon.gameObject);
			boneFollower.scaleMode = BoneFollower.ScaleMode.Ignore;
			heldWeapon = weapon;
			
			for(int i = 0; i < slotsDisabled.Count; ++i) {
				if(slotsDisabled[i] != null) slotsDisabled[i].A = 0f;
			}
			for(int i = 0; i < slotsEnabled.Count; ++i) {
				if(slotsEnabled[i] != null) slotsEnabled[i].A = 1f;
			}
		}
		
		// heroAnimation is enabled even when no pickup animation is played; the projectile
		// overload enables it only when playAnim is true.
		heroAnimation.enabled = true;
		if(playAnim) {
			string animName = pickUpAnimName;
			Spine.Animation anim = heroAnimation.spineAnimation.skeleton.Data.FindAnimation(animName);
			float pickupTime = 0.1f;
			if(anim != null) pickupTime = anim.Duration / heroAnimation.AnimSpeedFactor;
			// Forces the character to IDLE before the pickup clip starts.
			characterController.ForceSetCharacterState(CharacterState.IDLE, true);
			heroAnimation.PlayOnce(animName, 0f, pickupTime / pickupStunTime);
			controlState = ControlState.Kneeling;
		}
	}
	
	public void OnSlamDown() {
		// Runs only in the Slamming state. The HUD bounce below is ten times the camera bounce.
		if(controlState != ControlState.Slamming) return;
		
		if(currentAction != null) {
			if(currentAction.cameraShakePower > 0) {
				ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.up * currentAction.cameraShakePower, currentAction.cameraShakeSpeed, currentAction.cameraShakeDuration, 0f, ShakeEffect.ShakeTarget.Position);
			}
			if(currentAction.cameraBouncePower > 0) {
				Vector3 power = -Vector3.up * currentAction.cameraBouncePower;
				ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, power, currentAction.cameraBounceDuration, 0f, ShakeEffect.ShakeTarget.Position);
				ShakeEffect.Bounce(HUDController.Instance.shakeTarget, power * 10f, currentAction.cameraBounceDuration, 0f, ShakeEffect.ShakeTarget.Position);
			}
			
			for(int i = 0; i < currentAction.effectNames.Length; ++i) {
				NamedActionData.CreateAllActionEffects(gameObject,
					currentAction.effectNames[i],
					ActionEffectData.TriggerTime.Start,
					transform,
					false,
					new Vector3(),
					new Vector3(),
					true);
			}
			
			// Only Marco and Wulver characters deal slam damage here; for all other characters
			// only the feedback effects play.
			if(playerCharacterType == PlayerCharacter.Marco || 
			   GlobalUtils.IsWulver(playerCharacterType)) 
			{
				bool succeeded = false;
				int hitCount = 0;
				
				// The overlap radius is slamDamageDistanceX. Hits are then limited to a depth band
				// of slamDamageDistanceZ, so the hit area is a sphere trimmed in z.
				int damageLayer = 1 << LayerMask.NameToLayer("DamageTrigger");
				Collider[] colliders = Physics.OverlapSphere(transform.position, slamDamageDistanceX, damageLayer);
				for(int i = 0; i < colliders.Length; ++i) {
					if(Mathf.Abs(colliders[i].transform.position.z - transform.position.z) > slamDamageDistanceZ) continue;
					
					DamageZone damageZone = colliders[i].GetComponent<DamageZone>();
					// Skips zones that have no source or whose source is the hero itself.
					if(damageZone == null || damageZone.source == null || damageZone.source == transform) continue;
					
					// Only the x component is kept, so knockback is purely sideways, +1 or -1
					// along x. A target at exactly the hero's x gets zero force, because Unity
					// normalizes a near-zero vector to zero.
					Vector3 direction = (colliders[i].transform.position - transform.position).normalized;
					direction.y = 0f;
					direction.z = 0f;
					direction.Normalize();
					
					// hitCount counts every zone that has an enemy brain, dead or not. succeeded
					// needs at least one live enemy that can score hits, so the combo advances at
					// most once per slam however many targets are hit.
					EnemyBrain enemyBrain = damageZone.CachedEnemyBrain;
					if(enemyBrain != null) hitCount++;
					
					if(!succeeded && enemyBrain != null && enemyBrain.canScoreHits && !enemyBrain.Vitals.IsDead) {
						succeeded = true;
					}
					
					// Knockback comes from jumpSlamAction, not from currentAction. The shared
					// slamDamageData is overwritten for each target before it is sent.
					slamDamageData.force = direction * jumpSlamAction.knockback;
					damageZone.NotifyDamage(gameObject, slamDamageData);
				}
				
				if(succeeded) {
					hitComboCount++;
					comboTime = comboResetTime;
					characterInput.Sensor.PlayVibration(VibrationType.RegularSwing);
					
					if(stats != null) {
						// With scorePerHit 0 the base is still 1, so the slam adds 1 plus the
						// streak bonus for the new combo count.
						int baseScore = Mathf.Max(1, currentAction.scorePerHit) + GlobalUtils.GetHitStreakBonus(hitComboCount);
						stats.CurrentScore += baseScore;
						stats.MaxHitCombo = Mathf.Max(stats.MaxHitCombo, hitComboCount);
					}
					
					// The achievement needs five zones that have enemy brains, counted over the
					// whole slam.
					if(hitCount >= 5) {
						AchievementManager.GetInstance(userProfile).SetCount("ground_smash", 1);
					}
				}
			}
		}
		
		// The sound and landing effects play in the Slamming state even when currentAction is
		// null.
		if(!string.IsNullOrEmpty(slamSoundGroupName)) {
			MasterAudio.PlaySound3DAtTransformAndForget(slamSoundGroupName, transform);
		}
		MasterAudio.PlaySound3DAndForget("Ground_Thud", transform);
		CustomActionData.CreateAllActionEffects(gameObject,
			CustomActionData.ActionDataType.Land,
			ActionEffectData.TriggerTime.Start,
			transform);
	}
	
	/// <summary>
	/// Has no state check and deals no damage; it gives only camera and HUD feedback, the slam
	/// sound, and landing effects.
	/// </summary>
	public void OnRageSlamDown() {
		if(currentAction.cameraShakePower > 0) {
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.up * currentAction.cameraShakePower, currentAction.cameraShakeSpeed, currentAction.cameraShakeDuration, 0f, ShakeEffect.ShakeTarget.Position);
		}
		if(currentAction.cameraBouncePower > 0) {
			Vector3 power = -Vector3.up * currentAction.cameraBouncePower;
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, power, currentAction.cameraBounceDuration, 0f, ShakeEffect.ShakeTarget.Position);
			ShakeEffect.Bounce(HUDController.Instance.shakeTarget, power * 10f, currentAction.cameraBounceDuration, 0f, ShakeEffect.ShakeTarget.Position);
		}
		
		if(!string.IsNullOrEmpty(slamSoundGroupName)) {
			MasterAudio.PlaySound3DAtTransformAndForget(slamSoundGroupName, transform);
		}
		
		// effectTarget copies the animated object's rotation and is placed 0.1 units along
		// negative z from it.
		effectTarget.rotation = animatedObject.rotation;
		effectTarget.position = animatedObject.position - (Vector3.forward * 0.1f);
		CustomActionData.CreateAllActionEffects(gameObject,
			CustomActionData.ActionDataType.Land,
			ActionEffectData.TriggerTime.Start,
			effectTarget);
	}
	
	public void OnWulverSlamDown() {
		// Runs only in StrongSlamming and only for Wulver characters. Unlike OnSlamDown, there is
		// no achievement check.
		if(controlState != ControlState.StrongSlamming) return;
		
		if(GlobalUtils.IsWulver(playerCharacterType)) {
			bool succeeded = false;
			int hitCount = 0;
			
			int damageLayer = 1 << LayerMask.NameToLayer("DamageTrigger");
			Collider[] colliders = Physics.OverlapSphere(transform.position, slamDamageDistanceX, damageLayer);
			for(int i = 0; i < colliders.Length; ++i) {
				if(Mathf.Abs(colliders[i].transform.position.z - transform.position.z) > slamDamageDistanceZ) continue;
				
				DamageZone damageZone = colliders[i].GetComponent<DamageZone>();
				if(damageZone == null || damageZone.source == null || damageZone.source == transform) continue;
				
				// Knockback follows the hero's facing, not the target's position, so every target
				// is pushed the same way.
				Vector3 direction = (characterController.CurrentDirection >= 0) ? Vector3.right : -Vector3.right;
				
				// The callback receives slamDamageData as it is before this target's force and
				// flags are set; for the first target that is the previous contents.
				OnAttackDamageCallback(null, damageZone.source.gameObject, slamDamageData);
				slamDamageData.force = direction * currentAction.knockback;
				// The hit-stop and floored flags are set on the shared slamDamageData, and nothing
				// in this class clears them afterwards.
				slamDamageData.hitStopDuration = 0.1f;
				slamDamageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
				slamDamageData.SetDamageEffectFlag(DamageEffectFlags.KnockdownFloored, true);
				EnemyBrain enemyBrain = damageZone.CachedEnemyBrain;
				if(enemyBrain != null) hitCount++;
				
				if(!succeeded && enemyBrain != null && enemyBrain.canScoreHits && !enemyBrain.Vitals.IsDead) {
					succeeded = true;
				}
				damageZone.NotifyDamage(gameObject, slamDamageData);
			}
			
			if(succeeded) {
				hitComboCount++;
				comboTime = comboResetTime;
				characterInput.Sensor.PlayVibration(VibrationType.RegularSwing);
				
				if(stats != null) {
					int baseScore = Mathf.Max(1, currentAction.scorePerHit) + GlobalUtils.GetHitStreakBonus(hitComboCount);
					stats.CurrentScore += baseScore;
					stats.MaxHitCombo = Mathf.Max(stats.MaxHitCombo, hitComboCount);
				}
			}
		}
	}
	
	/// <summary>
	/// Only the hit and kill counts are reset. The block count and comboTime stay as they are.
	/// </summary>
	public void ResetComboCount() {
		hitComboCount = 0;
		killComboCount = 0;
	}
	
	/// <summary>
	/// Unlike the slam paths, no per-hit base is added; the score is only the streak bonus for the
	/// new count.
	/// </summary>
	public void IncrementComboCount() {
		hitComboCount++;
		comboTime = comboResetTime;
		
		if(stats != null) {
			int baseScore = GlobalUtils.GetHitStreakBonus(hitComboCount);
			stats.CurrentScore += baseScore;
			stats.MaxHitCombo = Mathf.Max(stats.MaxHitCombo, hitComboCount);
		}
	}
	
	/// <summary>
	/// Kill streaks share comboTime with hit streaks, so either one keeps both alive.
	/// </summary>
	public void IncrementKillComboCount() {
		killComboCount++;
		comboTime = comboResetTime;
		
		if(stats != null) {
			int baseScore = GlobalUtils.GetKillStreakBonus(killComboCount);
			stats.CurrentScore += baseScore;
			stats.MaxKillCombo = Mathf.Max(stats.MaxKillCombo, killComboCount);
		}
	}
	
	public int HitComboCount { get { return hitComboCount; } }
	public int KillComboCount { get { return killComboCount; } }
	public int BlockComboCount { get { return blockComboCount; } }
	/// <summary>
	/// An attack can be interrupted when there is no current action, or when it is in Warmup,
	/// Recovery or FollowThrough2. Attack, Attack2 and FollowThrough1 cannot be interrupted.
	/// </summary>
	public bool CanInterruptAttackPhase { get { return currentAction == null || 
	                                                   currentAction.currentPhase == AttackPhase.Recovery || 
	                                                   currentAction.currentPhase == AttackPhase.Warmup || 
	                                                   currentAction.currentPhase == AttackPhase.FollowThrough2; } }
	public bool IsRage { get { return rageTime > 0f && vitals.Rage > 0f; } }
	public bool FreeRageMode { get { return freeRageMode; } }
	public bool IsHoldingWeapon(Weapon weapon) { return heldWeapon == weapon || heldStrongWeapon == weapon; }
	/// <summary>
	/// Holstered means the strong weapon's follower is attached to the holster bone. The object
	/// casts force a reference comparison.
	/// </summary>
	public bool IsWeaponHolstered { 
		get { 
			if(heldStrongWeapon == null) return false;
			return heldStrongWeaponBoneFollower != null && (object)heldStrongWeaponBoneFollower.bone == (object)holsterBone; }
	}
	
	/// <summary>
	/// Any existing flicker is removed on every hazard hit, and a new one is added only for
	/// Burning. Its 2.5 s lifetime matches the burningTime set below.
	/// </summary>
	public virtual void OnHazardHit(Hazard.HazardType hazardType) {
		GameObject heroSpineObj = heroAnimation.gameObject;
		Component flicker = heroSpineObj.GetComponent<SpineColorFlicker>();
		if(flicker != null) Destroy(flicker);
		if(hazardType == Hazard.HazardType.Burning) {
			SpineColorFlicker colorFlicker = heroSpineObj.AddComponent<SpineColorFlicker>();
			colorFlicker.spineAnimation = heroAnimation.GetComponent<SkeletonAnimation>();
			colorFlicker.flickerMode = SpineColorFlicker.FlickerMode.Color;
			colorFlicker.flickerFunction = SpineColorFlicker.FlickerFunction.MultiSine;
			colorFlicker.defaultColor = Color.gray;
			colorFlicker.targetColor = Color.Lerp(Color.yellow * 0.75f, Color.red * 0.75f, 0.5f);
			colorFlicker.speed = 35f;
			colorFlicker.hasLifetime = true;
			colorFlicker.lifetime = 2.5f;
		}
		
		if(hazardType == Hazard.HazardType.Burning && burningObject != null) {
			// The shake plays only in Normal control and only when neither damaged animation is
			// already playing, so it does not stack on a hit reaction.
			if(controlState == ControlState.Normal &&
			   !heroAnimation.IsPlaying(damagedFrontAnimName) &&
			   !heroAnimation.IsPlaying(damagedBackAnimName)) {
				ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.3f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
			}
			burningObject.gameObject.SetActive(true);
			burningTime = 2.5f;
		}
	}
}
