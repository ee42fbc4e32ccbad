/*
 * Helper members of the hero's controller. They turn a weapon hit into combo, score, hit-stop and
 * weapon-drop updates, react to rage, effect-state, combo and score events, and work out where
 * picked-up weapons and projectiles sit in the hand or holster. They also carry out an execution
 * on the current finisher's target, and play swipe and blood sprite effects mirrored to the hero's
 * facing. Most of them share hitComboCount, pauseTime, comboTime, currentAction and
 * currentFinisher. Every effect playback registers itself through AddSpriteEffectAnimation, which
 * keeps at most one list entry per animator. The Delayed* coroutines apply a change after a number
 * of frames or seconds, rechecking state first where it may have changed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class HeroBrain : MonoBehaviour
{
	/// <summary>
	/// Runs two independent passes: one for the light held weapon, which counts only while its
	/// attack animation is playing, and one for the strong weapon, which counts only while
	/// currentAction is a strong or strong jump attack. In both passes a floored enemy is skipped
	/// unless the weapon can hit floored targets. A false result from AttackHit means the weapon
	/// should be dropped.
	/// </summary>
	private void WeaponAttackSuccess(AttackZone attackZone, GameObject source, Vitals sourceVitals, EnemyBrain sourceBrain, bool blocked, bool hitObject)
	{
		// With friendly fire set to no damage, a hit on a Player-tagged object still calls
		// AttackHit and may drop the weapon, but it skips combo, vibration, score and damage
		// stats.
		bool noFriendlyDamage = GlobalVariables.friendlyFire == FriendlyFireOption.NoDamage && source.CompareTag("Player");
		if (heldWeapon != null && heroAnimation.IsPlaying(GetWeaponAttackAnimation(heldWeapon)) && sourceVitals != null && sourceVitals.canDamage)
		{
			if (sourceBrain == null || heldWeapon.CanHitFloored || !sourceBrain.IsFloored)
			{
				// AttackHit is called before the friendly-fire check, so its drop decision applies
				// to friendly hits too.
				bool dropWeapon = !heldWeapon.AttackHit(base.gameObject, source, blocked, currentAction);
				if (!noFriendlyDamage)
				{
					comboTime = comboResetTime;
					characterInput.Sensor.PlayVibration(VibrationType.RegularSwing);
					// Only targets that have been dead for under 0.1 s, or that have no brain,
					// raise the streak. Later hits on a corpse still refresh comboTime and give
					// score.
					if (sourceVitals == null || sourceBrain == null || sourceBrain.TotalDeathTime < 0.1f)
					{
						hitComboCount++;
						stats.MaxHitCombo = Mathf.Max(stats.MaxHitCombo, hitComboCount);
					}
					if (!hitObject)
					{
						// Hits on objects give no hit stop. Max means a hit never shortens a pause
						// that is already running.
						pauseTime = Mathf.Max(pauseTime, heldWeapon.heroHitStop);
					}
					if (stats != null)
					{
						if (sourceBrain != null && sourceBrain.canScoreHits)
						{
							// The base score is at least 1 even when scorePerHit is 0 or negative,
							// and the streak bonus for the already incremented combo count is
							// added on top.
							int hitScore = Mathf.Max(1, heldWeapon.scorePerHit) + GlobalUtils.GetHitStreakBonus(hitComboCount);
							stats.CurrentScore += hitScore;
						}
						// Damage is truncated when added to the int total, so 12.7 adds 12.
						stats.totalDamageGiven += (int)heldWeapon.damage;
					}
				}
				if (dropWeapon)
				{
					StartCoroutine(DelayedDropWeapon(heldWeapon));
				}
			}
		}
		// The strong-weapon pass runs even after the light pass has handled the same hit.
		if (!(heldStrongWeapon != null) || currentAction == null || !(sourceVitals != null) || !sourceVitals.canDamage)
		{
			return;
		}
		if (sourceBrain != null && !heldStrongWeapon.CanHitFloored && sourceBrain.IsFloored)
		{
			return;
		}
		bool isStrongAttack = false;
		for (int i = 0; i < strongAttackActions.Length; i++)
		{
			if (currentAction == strongAttackActions[i])
			{
				isStrongAttack = true;
				break;
			}
		}
		if (!isStrongAttack)
		{
			// The jump attack is kept apart from strongAttackActions because it is handled
			// differently for hit stop below.
			isStrongAttack = currentAction == strongJumpAttackAction;
		}
		if (isStrongAttack)
		{
			hasHit = true;
			bool dropStrongWeapon = !heldStrongWeapon.AttackHit(base.gameObject, source, blocked, currentAction);
			// Ground strong attacks take the largest of the current pause, the action's hit stop
			// and the weapon's hit stop. For example 0.08, 0.05 and 0.1 give 0.1. The jump attack
			// instead forces pauseTime to 0, overriding any pause set by the light pass, and
			// starts ResetPauseEndOfFrame.
			if (currentAction != strongJumpAttackAction)
			{
				pauseTime = Mathf.Max(pauseTime, currentAction.hitStopDuration);
				pauseTime = Mathf.Max(pauseTime, heldStrongWeapon.heroHitStop);
			}
			else
			{
				pauseTime = 0f;
				StartCoroutine(ResetPauseEndOfFrame());
			}
			if (!noFriendlyDamage)
			{
				comboTime = comboResetTime;
				characterInput.Sensor.PlayVibration(VibrationType.RegularSwing);
				if (sourceVitals == null || sourceBrain == null || sourceBrain.TotalDeathTime < 0.1f)
				{
					hitComboCount++;
					stats.MaxHitCombo = Mathf.Max(stats.MaxHitCombo, hitComboCount);
				}
				if (stats != null)
				{
					if (sourceBrain != null && sourceBrain.canScoreHits)
					{
						int hitScore = Mathf.Max(1, heldStrongWeapon.scorePerHit) + GlobalUtils.GetHitStreakBonus(hitComboCount);
						stats.CurrentScore += hitScore;
					}
					stats.totalDamageGiven += (int)heldStrongWeapon.damage;
				}
			}
			if (dropStrongWeapon)
			{
				StartCoroutine(DelayedDropStrongWeapon(heldStrongWeapon));
			}
		}
	}

	private void OnRageFilled(Vitals filledVitals)
	{
		// The ready sound tells the player that the Rage button now starts rage.
		if (!IsRage && !string.IsNullOrEmpty(rageReadySoundName))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(rageReadySoundName, base.transform);
		}
	}

	/// <summary>
	/// The walk sound group follows the most recently added state: blood or wet selects the moist
	/// group, and adding any other state selects the dry group. Blood also sets bloodyFootprintTime
	/// to 3.
	/// </summary>
	private void OnEffectStateAdded(EffectStateType stateType)
	{
		walkSoundGroupName = ((stateType != EffectStateType.Blood && stateType != EffectStateType.Wet) ? GlobalVariables.walkDrySoundGroup : GlobalVariables.walkMoistSoundGroup);
		if (stateType == EffectStateType.Blood)
		{
			bloodyFootprintTime = 3f;
		}
	}

	/// <summary>
	/// Any removal selects the dry group, whichever state was removed.
	/// </summary>
	private void OnEffectStateRemoved(EffectStateType stateType)
	{
		walkSoundGroupName = GlobalVariables.walkDrySoundGroup;
	}

	/// <summary>
	/// The thresholds are checked independently, so a combo of 300 sets all three counts. Each
	/// qualifying update sets the count to 1 again.
	/// </summary>
	private void OnHitComboUpdated(int hitCombo)
	{
		if (hitCombo >= 25)
		{
			AchievementManager.GetInstance(userProfile).SetCount("hit_streak_1", 1);
		}
		if (hitCombo >= 100)
		{
			AchievementManager.GetInstance(userProfile).SetCount("hit_streak_2", 1);
		}
		if (hitCombo >= 300)
		{
			AchievementManager.GetInstance(userProfile).SetCount("hit_streak_3", 1);
		}
	}

	/// <summary>
	/// Grants arcade-campaign extra lives on score milestones, only while the hero has 1 or 2
	/// lives. The last life score is read per player from the game session under a lazily built
	/// key. Rules are tried in order: crossing a new multiple of 250,000 when at least 250,000 past
	/// the last life score, then first reaching 250,000, then first reaching 100,000.
	/// </summary>
	private void OnScoreUpdated(int newScore, int deltaScore)
	{
		if (GlobalVariables.gameSession == null || !(GlobalVariables.gameSession is CampaignSession))
		{
			return;
		}
		CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
		if (!campaignSession.isArcade)
		{
			return;
		}
		if (string.IsNullOrEmpty(lastExtraLifeScoreKey))
		{
			lastExtraLifeScoreKey = "player_" + characterInput.playerNum + "_last_life_score";
		}
		int lastLifeScore = GlobalVariables.gameSession.GetInt(lastExtraLifeScoreKey, 0);
		int lifeScore = newScore;
		bool giveLife = false;
		// Example: last life score 250,000, score 495,000 rising to 505,000. 505,000/250,000 = 2
		// exceeds 495,000/250,000 = 1, and 505,000 − 250,000 ≥ 250,000, so lifeScore becomes
		// 500,000. The first rule needs a score above 250,000, so landing exactly on 250,000 falls
		// through to the next rule.
		if (newScore > 250000 && newScore / 250000 > (newScore - deltaScore) / 250000 && newScore - lastLifeScore >= 250000)
		{
			giveLife = true;
			lifeScore = newScore / 250000 * 250000;
			Debug.Log("Give life multiple of 250k " + (newScore - deltaScore) + " -> " + newScore);
		}
		else if (newScore >= 250000 && newScore - deltaScore < 250000 && lastLifeScore <= 100000)
		{
			giveLife = true;
			lifeScore = 250000;
			Debug.Log("Give life at 250k " + (newScore - deltaScore) + " -> " + newScore);
		}
		else if (newScore >= 100000 && newScore - deltaScore < 100000 && lastLifeScore <= 0)
		{
			giveLife = true;
			lifeScore = 100000;
			Debug.Log("Give life at 100k " + (newScore - deltaScore) + " -> " + newScore);
		}
		if (giveLife && vitals.Lives > 0 && vitals.Lives < 3)
		{
			StartCoroutine(DelayedGiveExtraLife(lifeScore));
		}
	}

	/// <summary>
	/// Duplicates are detected by animator, not by entry. A second entry that shares an animator is
	/// not added, and the first entry stays in the list.
	/// </summary>
	private void AddSpriteEffectAnimation(SpriteEffectAnimation spriteEffect)
	{
		bool alreadyAdded = false;
		for (int i = 0; i < spriteEffectAnimations.Count; i++)
		{
			if (spriteEffectAnimations[i].animator == spriteEffect.animator)
			{
				alreadyAdded = true;
				break;
			}
		}
		if (!alreadyAdded)
		{
			spriteEffectAnimations.Add(spriteEffect);
		}
	}

	/// <summary>
	/// Builds the gore slot mask lazily by ORing the slot type values and caches it on the action.
	/// For example, types with values 1 and 4 give 5. A positive mask is returned as it is.
	/// </summary>
	private int GetGoreSlotMask(AttackAction attackAction)
	{
		if (attackAction.goreSlotMask <= 0 && attackAction.goreSlotTypes.Length > 0)
		{
			attackAction.goreSlotMask = 0;
			if (attackAction.goreSlotTypes != null)
			{
				for (int i = 0; i < attackAction.goreSlotTypes.Length; i++)
				{
					attackAction.goreSlotMask |= (int)attackAction.goreSlotTypes[i];
				}
			}
		}
		else if (attackAction.goreSlotMask <= 0 && attackAction.goreSlotTypes.Length == 0)
		{
			attackAction.goreSlotMask = 0;
		}
		return attackAction.goreSlotMask;
	}

	/// <summary>
	/// Projectiles are checked before weapons. Anything that is neither gets 0.
	/// </summary>
	private float GetPickupMaxDistanceX(GameObject go)
	{
		if (Projectile.IsProjectile(go))
		{
			return go.GetComponent<Projectile>().pickupMaxDistanceX;
		}
		if (Weapon.IsWeapon(go))
		{
			return go.GetComponent<Weapon>().pickupMaxDistanceX;
		}
		return 0f;
	}

	private float GetPickupMaxDistanceZ(GameObject go)
	{
		if (Projectile.IsProjectile(go))
		{
			return go.GetComponent<Projectile>().pickupMaxDistanceZ;
		}
		if (Weapon.IsWeapon(go))
		{
			return go.GetComponent<Weapon>().pickupMaxDistanceZ;
		}
		return 0f;
	}

	/// <summary>
	/// An object can be picked up only if it is a projectile or weapon that allows pickup and still
	/// has uses above 0.
	/// </summary>
	private bool CanPickUp(GameObject go)
	{
		if (Projectile.IsProjectile(go))
		{
			Projectile projectile = go.GetComponent<Projectile>();
			return projectile.CanPickUp && projectile.uses > 0;
		}
		if (Weapon.IsWeapon(go))
		{
			Weapon weapon = go.GetComponent<Weapon>();
			return weapon.canPickUp && weapon.uses > 0;
		}
		return false;
	}

	/// <summary>
	/// A projectile's own offset is added to the overhead or regular projectile offset set, chosen
	/// by its type. A weapon's own offset is added to the set for its attack type, with one-handed
	/// as the fallback for any other type. Anything else gets zero.
	/// </summary>
	private Vector3 GetHeldOffset(GameObject go)
	{
		Vector3 offset = Vector3.zero;
		if (Projectile.IsProjectile(go))
		{
			Projectile projectile = go.GetComponent<Projectile>();
			offset = projectile.heldOffset + (projectile is OverheadProjectile ? overheadProjectileOffsets.heldOffset : projectileOffsets.heldOffset);
		}
		else if (Weapon.IsWeapon(go))
		{
			Weapon weapon = go.GetComponent<Weapon>();
			offset = weapon.heldOffset;
			if (weapon.attackType == Weapon.AttackType.Heavy)
			{
				offset += heavyWeaponOffsets.heldOffset;
				return offset;
			}
			if (weapon.attackType == Weapon.AttackType.Lunge)
			{
				offset += lungeWeaponOffsets.heldOffset;
				return offset;
			}
			offset += oneHandedWeaponOffsets.heldOffset;
		}
		return offset;
	}

	/// <summary>
	/// Projectile rotation comes only from the offset set, not from the projectile. For weapons,
	/// the scalar heldRotation is added to z after the type rotation, so a type rotation of
	/// (0,0,90) with heldRotation 15 gives z 105.
	/// </summary>
	private Vector3 GetHeldRotation(GameObject go)
	{
		Vector3 rotation = Vector3.zero;
		if (Projectile.IsProjectile(go))
		{
			Projectile projectile = go.GetComponent<Projectile>();
			rotation = (projectile is OverheadProjectile ? overheadProjectileOffsets.heldRotation : projectileOffsets.heldRotation);
		}
		else if (Weapon.IsWeapon(go))
		{
			Weapon weapon = go.GetComponent<Weapon>();
			rotation = Vector3.zero;
			if (weapon.attackType == Weapon.AttackType.Heavy)
			{
				rotation += heavyWeaponOffsets.heldRotation;
			}
			else if (weapon.attackType == Weapon.AttackType.Lunge)
			{
				rotation += lungeWeaponOffsets.heldRotation;
			}
			else
			{
				rotation += oneHandedWeaponOffsets.heldRotation;
			}
			rotation.z += weapon.heldRotation;
		}
		return rotation;
	}

	/// <summary>
	/// Holster offset adds the type offset to the weapon's own offset, and holster rotation uses
	/// the type rotation alone. Both fall back to the one-handed set.
	/// </summary>
	private Vector3 GetHolsterOffset(Weapon weapon)
	{
		Vector3 offset = weapon.holsterOffset;
		if (weapon.attackType == Weapon.AttackType.Heavy)
		{
			return offset + heavyWeaponOffsets.holsterOffset;
		}
		if (weapon.attackType == Weapon.AttackType.Lunge)
		{
			return offset + lungeWeaponOffsets.holsterOffset;
		}
		return offset + oneHandedWeaponOffsets.holsterOffset;
	}

	private Vector3 GetHolsterRotation(Weapon weapon)
	{
		Vector3 rotation = Vector3.zero;
		if (weapon.attackType == Weapon.AttackType.Heavy)
		{
			return rotation + heavyWeaponOffsets.holsterRotation;
		}
		if (weapon.attackType == Weapon.AttackType.Lunge)
		{
			return rotation + lungeWeaponOffsets.holsterRotation;
		}
		return rotation + oneHandedWeaponOffsets.holsterRotation;
	}

	/// <summary>
	/// Scales are multiplied per component, so (1,2,1) times (0.5,0.5,0.5) gives (0.5,1,0.5).
	/// </summary>
	private Vector3 GetHolsterScale(Weapon weapon)
	{
		Vector3 holsterScale = weapon.holsterScale;
		if (weapon.attackType == Weapon.AttackType.Heavy)
		{
			return Vector3.Scale(holsterScale, heavyWeaponOffsets.holsterScale);
		}
		if (weapon.attackType == Weapon.AttackType.Lunge)
		{
			return Vector3.Scale(holsterScale, lungeWeaponOffsets.holsterScale);
		}
		return Vector3.Scale(holsterScale, oneHandedWeaponOffsets.holsterScale);
	}

	/// <summary>
	/// Held scale ignores the weapon's own values. A type that matches none of the three cases gets
	/// Vector3.one.
	/// </summary>
	private Vector3 GetHeldScale(Weapon weapon)
	{
		Vector3 defaultScale = Vector3.one;
		if (weapon.attackType == Weapon.AttackType.OneHanded)
		{
			return oneHandedWeaponOffsets.heldScale;
		}
		if (weapon.attackType == Weapon.AttackType.Heavy)
		{
			return heavyWeaponOffsets.heldScale;
		}
		if (weapon.attackType == Weapon.AttackType.Lunge)
		{
			return lungeWeaponOffsets.heldScale;
		}
		return defaultScale;
	}

	/// <summary>
	/// Heavy weapons use the slam animation when useAltAttackAnim is set. One-handed and any other
	/// type get an empty name, which WeaponAttackSuccess passes to IsPlaying.
	/// </summary>
	private string GetWeaponAttackAnimation(Weapon weapon)
	{
		if (weapon.attackType == Weapon.AttackType.Heavy)
		{
			return (!weapon.useAltAttackAnim) ? heavyWeaponAttackAnimName : heavyWeaponSlamAttackAnimName;
		}
		if (weapon.attackType == Weapon.AttackType.Lunge)
		{
			return lungeWeaponAttackAnimName;
		}
		return string.Empty;
	}

	/// <summary>
	/// Requires currentFinisher and its currentTarget to be set. The target's health is zeroed
	/// first, then the damage zone is notified with executionDamageData, and then gore, shakes and
	/// blood are played. Score gains only the hit and kill streak bonuses for the incremented
	/// counts, with no base per-hit score.
	/// </summary>
	private void ExecuteEnemy()
	{
		currentFinisher.currentTarget.Vitals.Health = 0f;
		characterInput.Sensor.PlayVibration(VibrationType.Execution);
		// The rage bonus is always added, even when it is 0, but the visual effect is spawned only
		// for a positive bonus.
		vitals.Rage += rageExecutionBonus;
		AchievementManager achievementManager = AchievementManager.GetInstance(userProfile);
		if (achievementManager != null)
		{
			achievementManager.IncrementCount("executioner_1");
			achievementManager.IncrementCount("executioner_2");
		}
		if (rageExecutionBonus > 0f)
		{
			GameObject rageEffectObject = UnityEngine.Object.Instantiate(rageBonusEffectPrefab, base.transform);
			rageEffectObject.transform.localPosition = Vector3.zero;
			rageEffectObject.transform.localRotation = Quaternion.identity;
			PlayerRageEffect rageEffect = rageEffectObject.GetComponent<PlayerRageEffect>();
			rageEffect.sourceBrain = this;
		}
		hitComboCount++;
		killComboCount++;
		if (stats != null)
		{
			int streakBonus = GlobalUtils.GetHitStreakBonus(hitComboCount) + GlobalUtils.GetKillStreakBonus(killComboCount);
			stats.CurrentScore += streakBonus;
			stats.MaxHitCombo = Mathf.Max(stats.MaxHitCombo, hitComboCount);
			stats.MaxKillCombo = Mathf.Max(stats.MaxKillCombo, killComboCount);
		}
		currentFinisher.currentTarget.canDoubleBounce = false;
		if (currentFinisher.currentTarget.damageZones.Length > 0 && currentFinisher.currentTarget.damageZones[0].enabled)
		{
			currentFinisher.currentTarget.damageZones[0].NotifyDamage(base.gameObject, executionDamageData);
		}
		if (currentFinisher.forceGore)
		{
			DismemberSlot dismemberSlot = currentFinisher.currentTarget.SelectDismemberSlot(currentFinisher.goreSlotMask, currentFinisher.goreTag, ignoreCategories: false);
			if (dismemberSlot != null)
			{
				// The force points toward the hero's facing. With multiplier 1 facing right it is
				// (10, 7.2, 0), from 2.5×4 and 1.8×4. The last argument allows gore spawning
				// unless the finisher blocks it.
				Vector3 force = ((characterController.CurrentDirection >= 0) ? Vector3.right : (-Vector3.right)) * 2.5f * 4f * currentFinisher.goreForceMultiplier + Vector3.up * 1.8f * 4f * currentFinisher.goreForceMultiplier;
				currentFinisher.currentTarget.Dismember(dismemberSlot, force, !currentFinisher.blockGoreSpawning);
			}
		}
		if (currentFinisher.shakeDuration > 0f)
		{
			ShakeEffect.Shake(currentFinisher.currentTarget.animatedObject.gameObject, currentFinisher.currentTarget.animatedObject.rotation * currentFinisher.shakePower, currentFinisher.shakeSpeed, currentFinisher.shakeDuration);
		}
		if (currentFinisher.bounceDuration > 0f)
		{
			ShakeEffect.Bounce(currentFinisher.currentTarget.animatedObject.gameObject, currentFinisher.currentTarget.animatedObject.rotation * currentFinisher.bouncePower, currentFinisher.bounceDuration);
		}
		PlayBlood(currentFinisher);
		if (currentFinisher.cameraShakePower > 0f)
		{
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * currentFinisher.cameraShakePower, currentFinisher.cameraShakeSpeed, currentFinisher.cameraShakeDuration);
		}
		if (currentFinisher.cameraBouncePower > 0f)
		{
			// The camera bounce direction is the hero's right vector rotated by a random 0 to 180
			// degrees around z, so each execution bounces differently.
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 180f)) * animatedObject.right * currentFinisher.cameraBouncePower, currentFinisher.cameraBounceDuration);
		}
	}

	/// <summary>
	/// Plays one effect after an optional delay. Play followed by Pause leaves the animator started
	/// but halted on its first frame. The effect's speed, frame and time are reset before it is
	/// registered.
	/// </summary>
	private IEnumerator PlaySwipe(SpriteEffectAnimation effect, float speed, float delay, float showDelay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		effect.animator.gameObject.SetActive(value: true);
		effect.animator.StopAndResetFrame();
		effect.animator.Play();
		effect.animator.Pause();
		effect.animSpeed = speed;
		effect.frame = 0;
		effect.time = 0f;
		AddSpriteEffectAnimation(effect);
		Vector3 scale = effect.animator.transform.localScale;
		Vector3 pos = effect.animator.transform.localPosition;
		// With overridePosition, x and y come from the effect and x is negated when facing left.
		// Otherwise the existing x has its sign forced with Abs. Either way a repeated call with
		// the same facing gives the same result; for example, 0.3 facing left always becomes -0.3.
		if (effect.overridePosition)
		{
			pos.x = effect.x;
			pos.y = effect.y;
			if (characterController.CurrentDirection < 0)
			{
				scale.x = 0f - Mathf.Abs(scale.x);
				pos.x = 0f - pos.x;
			}
			else
			{
				scale.x = Mathf.Abs(scale.x);
			}
		}
		else if (characterController.CurrentDirection < 0)
		{
			scale.x = 0f - Mathf.Abs(scale.x);
			pos.x = 0f - Mathf.Abs(pos.x);
		}
		else
		{
			scale.x = Mathf.Abs(scale.x);
			pos.x = Mathf.Abs(pos.x);
		}
		pos.z = effect.zOffset;
		effect.animator.transform.localScale = scale;
		effect.animator.transform.localPosition = pos;
		// The effect is positioned and registered right away. Only its MeshRenderer stays hidden
		// until showDelay has passed.
		if (showDelay > 0f)
		{
			MeshRenderer renderer = effect.animator.GetComponent<MeshRenderer>();
			renderer.enabled = false;
		}
		if (showDelay > 0f)
		{
			yield return new WaitForSeconds(showDelay);
			MeshRenderer renderer = effect.animator.GetComponent<MeshRenderer>();
			renderer.enabled = true;
		}
	}

	/// <summary>
	/// Same setup as the single-effect overload, but for every swipe of an attack action. All
	/// swipes share one random z rotation and the action's attackSpeed. After a single showDelay
	/// wait, all renderers are shown together.
	/// </summary>
	private IEnumerator PlaySwipe(AttackAction action)
	{
		if (action.delay > 0f)
		{
			yield return new WaitForSeconds(action.delay);
		}
		float randRot = UnityEngine.Random.Range(action.minSwipeRandomRotation, action.maxSwipeRandomRotation);
		for (int i = 0; i < action.swipeAnims.Length; i++)
		{
			action.swipeAnims[i].animator.gameObject.SetActive(value: true);
			action.swipeAnims[i].animator.StopAndResetFrame();
			action.swipeAnims[i].animator.Play();
			action.swipeAnims[i].animator.Pause();
			action.swipeAnims[i].animSpeed = action.attackSpeed;
			action.swipeAnims[i].frame = 0;
			action.swipeAnims[i].time = 0f;
			AddSpriteEffectAnimation(action.swipeAnims[i]);
			Vector3 scale = action.swipeAnims[i].animator.transform.localScale;
			Vector3 pos = action.swipeAnims[i].animator.transform.localPosition;
			if (action.swipeAnims[i].overridePosition)
			{
				pos.x = action.swipeAnims[i].x;
				pos.y = action.swipeAnims[i].y;
				if (characterController.CurrentDirection < 0)
				{
					scale.x = 0f - Mathf.Abs(scale.x);
					pos.x = 0f - pos.x;
				}
				else
				{
					scale.x = Mathf.Abs(scale.x);
				}
			}
			else if (characterController.CurrentDirection < 0)
			{
				scale.x = 0f - Mathf.Abs(scale.x);
				pos.x = 0f - Mathf.Abs(pos.x);
			}
			else
			{
				scale.x = Mathf.Abs(scale.x);
				pos.x = Mathf.Abs(pos.x);
			}
			pos.z = action.swipeAnims[i].zOffset;
			action.swipeAnims[i].animator.transform.localRotation = Quaternion.Euler(0f, 0f, randRot);
			action.swipeAnims[i].animator.transform.localScale = scale;
			action.swipeAnims[i].animator.transform.localPosition = pos;
			if (action.showDelay > 0f)
			{
				MeshRenderer renderer = action.swipeAnims[i].animator.GetComponent<MeshRenderer>();
				renderer.enabled = false;
			}
		}
		if (!(action.showDelay > 0f))
		{
			yield break;
		}
		yield return new WaitForSeconds(action.showDelay);
		for (int j = 0; j < action.swipeAnims.Length; j++)
		{
			MeshRenderer renderer = action.swipeAnims[j].animator.GetComponent<MeshRenderer>();
			renderer.enabled = true;
		}
	}

	/// <summary>
	/// Blood effects have no override position or rotation. Their x position and scale are only
	/// mirrored to the facing through Abs.
	/// </summary>
	private void PlayBlood(AttackAction action)
	{
		for (int i = 0; i < action.bloodAnims.Length; i++)
		{
			action.bloodAnims[i].animator.gameObject.SetActive(value: true);
			action.bloodAnims[i].animator.StopAndResetFrame();
			action.bloodAnims[i].animator.Play();
			action.bloodAnims[i].animator.Pause();
			action.bloodAnims[i].animSpeed = action.attackSpeed;
			action.bloodAnims[i].frame = 0;
			action.bloodAnims[i].time = 0f;
			AddSpriteEffectAnimation(action.bloodAnims[i]);
			Vector3 localScale = action.bloodAnims[i].animator.transform.localScale;
			Vector3 localPosition = action.bloodAnims[i].animator.transform.localPosition;
			if (characterController.CurrentDirection < 0)
			{
				localScale.x = 0f - Mathf.Abs(localScale.x);
				localPosition.x = 0f - Mathf.Abs(localPosition.x);
			}
			else
			{
				localScale.x = Mathf.Abs(localScale.x);
				localPosition.x = Mathf.Abs(localPosition.x);
			}
			localPosition.z = action.bloodAnims[i].zOffset;
			action.bloodAnims[i].animator.transform.localScale = localScale;
			action.bloodAnims[i].animator.transform.localPosition = localPosition;
		}
	}

	/// <summary>
	/// Finisher swipes start at once, with no delay, random rotation or hidden period.
	/// </summary>
	private void PlaySwipe(FinisherAction action)
	{
		for (int i = 0; i < action.swipeAnims.Length; i++)
		{
			action.swipeAnims[i].animator.gameObject.SetActive(value: true);
			action.swipeAnims[i].animator.StopAndResetFrame();
			action.swipeAnims[i].animator.Play();
			action.swipeAnims[i].animator.Pause();
			action.swipeAnims[i].animSpeed = action.attackSpeed;
			action.swipeAnims[i].frame = 0;
			action.swipeAnims[i].time = 0f;
			AddSpriteEffectAnimation(action.swipeAnims[i]);
			Vector3 scale = action.swipeAnims[i].animator.transform.localScale;
			Vector3 pos = action.swipeAnims[i].animator.transform.localPosition;
			if (action.swipeAnims[i].overridePosition)
			{
				pos.x = action.swipeAnims[i].x;
				pos.y = action.swipeAnims[i].y;
				if (characterController.CurrentDirection < 0)
				{
					scale.x = 0f - Mathf.Abs(scale.x);
					pos.x = 0f - pos.x;
				}
				else
				{
					scale.x = Mathf.Abs(scale.x);
				}
			}
			else if (characterController.CurrentDirection < 0)
			{
				scale.x = 0f - Mathf.Abs(scale.x);
				pos.x = 0f - Mathf.Abs(pos.x);
			}
			else
			{
				scale.x = Mathf.Abs(scale.x);
				pos.x = Mathf.Abs(pos.x);
			}
			pos.z = action.swipeAnims[i].zOffset;
			action.swipeAnims[i].animator.transform.localScale = scale;
			action.swipeAnims[i].animator.transform.localPosition = pos;
		}
	}

	private void PlayBlood(FinisherAction action)
	{
		for (int i = 0; i < action.bloodAnims.Length; i++)
		{
			action.bloodAnims[i].animator.gameObject.SetActive(value: true);
			action.bloodAnims[i].animator.StopAndResetFrame();
			action.bloodAnims[i].animator.Play();
			action.bloodAnims[i].animator.Pause();
			action.bloodAnims[i].animSpeed = action.attackSpeed;
			action.bloodAnims[i].frame = 0;
			action.bloodAnims[i].time = 0f;
			AddSpriteEffectAnimation(action.bloodAnims[i]);
			Vector3 localScale = action.bloodAnims[i].animator.transform.localScale;
			Vector3 localPosition = action.bloodAnims[i].animator.transform.localPosition;
			if (characterController.CurrentDirection < 0)
			{
				localScale.x = 0f - Mathf.Abs(localScale.x);
				localPosition.x = 0f - Mathf.Abs(localPosition.x);
			}
			else
			{
				localScale.x = Mathf.Abs(localScale.x);
				localPosition.x = Mathf.Abs(localPosition.x);
			}
			localPosition.z = action.bloodAnims[i].zOffset;
			action.bloodAnims[i].animator.transform.localScale = localScale;
			action.bloodAnims[i].animator.transform.localPosition = localPosition;
		}
	}

	/// <summary>
	/// Creates a bubble only when none exists. Calling it while a bubble is up does not extend
	/// speechBubbleTime.
	/// </summary>
	public void ShowAndDestroySpeechBubble(float destroyDelay = 2f)
	{
		if (speechBubble == null && speechBubblePrefab != null && headHoverRoot != null)
		{
			speechBubble = UnityEngine.Object.Instantiate(speechBubblePrefab, Vector3.zero, Quaternion.identity);
			speechBubble.transform.parent = headHoverRoot;
			speechBubble.transform.localPosition = Vector3.zero;
			speechBubble.transform.localRotation = Quaternion.identity;
			speechBubbleTime = destroyDelay;
		}
	}

	private IEnumerator DelayedPlayBlood(AttackAction action, float delay)
	{
		yield return new WaitForSeconds(delay);
		PlayBlood(action);
	}

	/// <summary>
	/// Waits the given number of frames; with 0 frames the change applies inside StartCoroutine
	/// itself. Movement is reset before input is toggled, so re-enabled input starts from a reset
	/// movement state.
	/// </summary>
	private IEnumerator DelayedSetInputEnabled(bool enable, bool reset, int frames = 1)
	{
		for (int i = 0; i < frames; i++)
		{
			yield return null;
		}
		if (reset)
		{
			characterInput.ResetMovement();
		}
		characterInput.enabled = enable;
	}

	private IEnumerator DelayedSetAnimationControllerEnabled(bool enable, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			yield return null;
		}
		heroAnimation.enabled = enable;
	}

	/// <summary>
	/// After the wait, the zone is toggled only if the current action still uses it. This keeps a
	/// zone belonging to an action that has since ended or changed from being switched on or off.
	/// </summary>
	private IEnumerator DelayedSetAttackZoneEnabled(AttackZone attackZone, bool enabled, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			yield return null;
		}
		if (currentAction != null && (currentAction.attackZone == attackZone || currentAction.attackZone2 == attackZone))
		{
			attackZone.gameObject.SetActive(enabled);
		}
	}

	/// <summary>
	/// After the delay, the grapple is broken only if the hero is still in a grappling state. The
	/// target is notified, the animated body is recentered, and input and movement control are
	/// restored.
	/// </summary>
	private IEnumerator DelayedBreakGrapple(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (controlState == ControlState.Grappling || controlState == ControlState.GrapplingGround)
		{
			controlState = ControlState.Normal;
			grappleTarget.NotifyEndGrappling();
			animatedObject.localPosition = Vector3.zero;
			characterInput.enabled = true;
			characterController.controllerActive = true;
		}
	}
}
