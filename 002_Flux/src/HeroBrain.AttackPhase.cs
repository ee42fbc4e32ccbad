using UnityEngine;

// Player control and data.
public partial class HeroBrain : MonoBehaviour
{
	public void OnProjectilePause(float duration)
	{
		// A power-bash cancels any pause at once; otherwise a longer pause replaces a shorter one,
		// and no pause is applied while the held weapon's attack animation plays.
		bool pauseStopped = false;

		// If we're power-bashing, then just stop the animation when a projectile hits us.
		if (currentAction != null && currentAction == strongJumpAttackAction)
			pauseStopped = true;

		if (pauseStopped) {
			// Stop pausing.
			pauseTime = 0.0f;
			characterController.Pause(0.0f);
		} else if (heldWeapon == null || !heroAnimation.IsPlaying(GetWeaponAttackAnimation(heldWeapon))) {
			// Shorter or equal durations are ignored, so overlapping hits never cut a running
			// pause short.
			if (duration > pauseTime) {
				pauseTime = duration;
				characterController.Pause(duration);
			}
		}
	}

	public void OnStop()
	{
		// Cancel any lunging we're doing.
		lungeTime = 0.0f;
		characterController.LungeVelocity = Vector3.zero;

		// Stop the character sliding if it's on the ground.
		if (characterController.IsGrounded())
			characterController.Velocity = Vector3.zero;
	}

	/// <summary>
	/// Kills are counted on the profile only when a profile exists, but the combo, score and voice
	/// lines still update without one.
	/// </summary>
	public void NotifyEnemyKilled(GameObject go, EnemyType enemyType, int scorePerKill)
	{
		if (userProfile != null)
		{
			userProfile.TotalKills ++;

			if (AnalyticsManager.Provider != null)
			{
				AnalyticsEvent analyticsEvent = AnalyticsManager.CreateEvent();
				analyticsEvent.eventType = AnalyticsEventType.EnemyKilled;
				analyticsEvent.position = myTransform.localPosition;
				analyticsEvent.levelNumber = LevelController.Instance.LevelNumber;
				analyticsEvent.stringValue1 = go.name;
				analyticsEvent.intValue1 = GlobalVariables.LastWaveNumber;
				AnalyticsManager.Provider.QueueEvent(analyticsEvent);
			}
		}

		AchievementManager achievementManager = AchievementManager.GetInstance(userProfile);
		if (achievementManager != null) {
			achievementManager.IncrementCount("kill_enemies_1");
			achievementManager.IncrementCount("kill_enemies_2");
			achievementManager.IncrementCount("kill_enemies_3");
			achievementManager.IncrementCount("kill_enemies_4");
			achievementManager.IncrementCount("kill_enemies_5");
		}

		killComboCount ++;
		// Each kill resets the combo timer to the full reset time, and the streak bonus is taken
		// from the count that already includes this kill.
		comboTime = comboResetTime;
		if (stats != null) {
			stats.totalKills ++;

			int oldScore = stats.CurrentScore;
			stats.CurrentScore = oldScore + scorePerKill + GlobalUtils.GetKillStreakBonus(killComboCount);

			stats.MaxKillCombo = Mathf.Max(stats.MaxKillCombo, killComboCount);
		}

		if (rageTime > 0.0f)
		{
			rageKillCount ++;
			// The rage achievement is set once the rage kill count reaches 10, and it is set again
			// on every later kill during rage.
			if (rageKillCount >= 10)
			{
				if (achievementManager != null)
					achievementManager.SetCount("rage_kill", 1, false);
			}
		}

		// Voice reactions are only for games with more than one player, and never during rage or
		// after the hero has died.
		if (rageTime <= 0.0f && !vitals.IsDead && LevelController.Instance.PlayerCount > 1)
		{
			bool isAnyOnScreenEnemyAlive = false;
			Vector2 hudBounds = CameraSystem.Instance.GetCameraBounds(-2.0f);
			// Check whether any living enemy is still on screen.
			for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i ++)
			{
				// An enemy counts as on screen only while its x lies between the two bounds
				// returned for a margin of -2, and it is not dead.
				if (AIBlackboard.Instance.Enemies[i] != this && 
					AIBlackboard.Instance.Enemies[i].transform.position.x >= hudBounds.x && AIBlackboard.Instance.Enemies[i].transform.position.x <= hudBounds.y &&
					!AIBlackboard.Instance.Enemies[i].Vitals.IsDead) {
					isAnyOnScreenEnemyAlive = true;
					break;
				}
			}

			// If no living enemy remains on screen.
			if (!isAnyOnScreenEnemyAlive)
			{
				// Any other players that didn't kill the enemies react to me killing the enemy.
				for (int i = 0; i < LevelController.Instance.PlayerCount; i ++)
				{
					if (LevelController.Instance.players[i] != this)
						LevelController.Instance.players[i].OnAllyKilledEnemy(playerCharacterType);
				}

				// Also, I should boast about killing the enemy.
				string enemyName2 = string.Empty;
				if (enemyType == EnemyType.Auxiliary ||
					enemyType == EnemyType.AuxiliaryCenturion ||
					enemyType == EnemyType.AuxiliaryDual ||
					enemyType == EnemyType.AuxiliarySword ||
					enemyType == EnemyType.Cavalry ||
					enemyType == EnemyType.Decurions ||
					enemyType == EnemyType.Legionary ||
					enemyType == EnemyType.Optio ||
					enemyType == EnemyType.Praefectus ||
					enemyType == EnemyType.PrimusPilus ||
					enemyType == EnemyType.RomanChampion)
				{
					enemyName2 = "Roman";
				}
				// Any pending voice line is cancelled first, so only the newest trigger is heard
				// after its half-second delay.
				if (utteranceCoroutine != null)
					StopCoroutine(utteranceCoroutine);
				utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Boast, enemyName2, 0.5f));

			}
		}
	}

	public void OnEnemyVisible(EnemyBrain enemyBrain)
	{
		// Process x seconds after the alert
		if (!vitals.IsDead && rageTime <= 0.0f && enemyBrain.canTriggerPlayerUtterances)
		{
			string enemyName2 = string.Empty;
			if (enemyBrain.enemyType == EnemyType.Auxiliary ||
				enemyBrain.enemyType == EnemyType.AuxiliaryCenturion ||
				enemyBrain.enemyType == EnemyType.AuxiliaryDual ||
				enemyBrain.enemyType == EnemyType.AuxiliarySword ||
				enemyBrain.enemyType == EnemyType.Cavalry ||
				enemyBrain.enemyType == EnemyType.Decurions ||
				enemyBrain.enemyType == EnemyType.Legionary ||
				enemyBrain.enemyType == EnemyType.Optio ||
				enemyBrain.enemyType == EnemyType.Praefectus ||
				enemyBrain.enemyType == EnemyType.PrimusPilus ||
				enemyBrain.enemyType == EnemyType.RomanChampion)
			{
				enemyName2 = "Roman";
			}

			if (utteranceCoroutine != null)
				StopCoroutine(utteranceCoroutine);
			utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.StartEncounter, enemyName2, 0.5f));
		}
	}

	public void OnAllyKilledEnemy(PlayerCharacter otherCharacter)
	{
		// No rally line is spoken when either this hero or the ally is a Wulver.
		if (!vitals.IsDead && rageTime <= 0.0f && !GlobalUtils.IsWulver(playerCharacterType) && !GlobalUtils.IsWulver(otherCharacter))
		{
			string otherCharacterName = string.Empty;
			// Other characters leave the name empty.
			if (otherCharacter == PlayerCharacter.Brennus)
				otherCharacterName = "Brennus";
			else if (otherCharacter == PlayerCharacter.Caradoc)
				otherCharacterName = "Caradoc";
			else if (otherCharacter == PlayerCharacter.Guinevere)
				otherCharacterName = "Guinevere";

			if (utteranceCoroutine != null)
				StopCoroutine(utteranceCoroutine);
			utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Rally, otherCharacterName, 0.5f));
		}
	}

	public void SetAttackPhase(int n)
	{
		// Only 0 to 7 are cast to AttackPhase; any other value, or no current action, is ignored.
		if (currentAction == null || n < 0 || n >= 8)
			return;

		AttackPhase newPhase = (AttackPhase) n;

		// Do nothing if the parameter is the same.
		if (newPhase == currentAction.currentPhase)
			return;

		currentAction.currentPhase = newPhase;

		// Whenever the phase reaches a Attack phase, make the weapon's damage zone actually start processing.
		// Whenever the phase reaches a different phase, make the weapon deactivated.
		if (newPhase == AttackPhase.Attack && currentAction.attackZone != null && !currentAction.attackZone.gameObject.activeSelf) {
			currentAction.attackZone.gameObject.SetActive(true);
		} else if (newPhase == AttackPhase.Attack2 && currentAction.attackZone2 != null && !currentAction.attackZone2.gameObject.activeSelf) {
			currentAction.attackZone2.gameObject.SetActive(true);
		} else if (newPhase != AttackPhase.Attack && newPhase != AttackPhase.Attack2) {
			if (currentAction.attackZone != null)
				currentAction.attackZone.gameObject.SetActive(false);
			if (currentAction.attackZone2 != null)
				currentAction.attackZone2.gameObject.SetActive(false);
		}

		if (newPhase == AttackPhase.Attack)
		{
			bool isCurrentActionStrongAttack = false;
			for (int i = 0; i < strongAttackActions.Length; i ++)
			{
				if (currentAction == strongAttackActions[i])
				{
					isCurrentActionStrongAttack = true;
					break;
				}
			}
			if (!isCurrentActionStrongAttack)
				isCurrentActionStrongAttack = currentAction == strongJumpAttackAction;
		
			// If my strong attack is the one triggering this, I should play an attack fx during the attack phase.
			if (isCurrentActionStrongAttack && heldStrongWeapon != null && !string.IsNullOrEmpty(heldStrongWeapon.attackEffectName))
				NamedActionData.CreateAllActionEffects(heldStrongWeapon.gameObject, heldStrongWeapon.attackEffectName, ActionEffectData.TriggerTime.Start, animatedObject);
		}

		// If my grapple attack is the one triggering this, I should make the grappled enemy take damage.
		if (newPhase == AttackPhase.Attack || newPhase == AttackPhase.Attack2) {
			if (currentAction == groundGrappleAttack && grappleTarget != null) {
				// The ground grapple always hits the first damage zone, so the target needs at
				// least one; the hero's damage callback runs before the zone is notified and
				// success is reported last.
				DamageZone zone = grappleTarget.damageZones[0];

				OnAttackDamageCallback(null, grappleTarget.gameObject, groundGrappleDamageData);
				zone.NotifyDamage(gameObject, groundGrappleDamageData);
				OnAttackSuccess(null, zone, grappleTarget.gameObject);
			}
		}

		// Create an effect when EM attacking.
		if (newPhase == AttackPhase.Attack && currentAction == emAttackAction)
		{
			if (playerCharacterType == PlayerCharacter.Brennus || playerCharacterType == PlayerCharacter.Caradoc || GlobalUtils.IsWulver(playerCharacterType)) {
				NamedActionData.CreateAllActionEffects(gameObject, "emattack", ActionEffectData.TriggerTime.Start, transform);

				// Bounce the camera.
				if (currentAction.cameraBouncePower > 0.0f && currentAction.cameraBounceDuration > 0.0f)
				{
					// The bounce direction is the hero's right axis turned by a random angle
					// between 0 and 180 degrees around z.
					Vector3 bounceAngle = Quaternion.Euler(0.0f, 0.0f, Random.Range(0.0f, 180.0f)) * animatedObject.right;

					ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounceAngle * currentAction.cameraBouncePower, currentAction.cameraBounceDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
					// The HUD takes ten times the camera's bounce strength, for example 0.65 on
					// the camera becomes 6.5 on the HUD.
					ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounceAngle * currentAction.cameraBouncePower * 10.0f, currentAction.cameraBounceDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
				}

				if (!string.IsNullOrEmpty(emAttackSlamSoundName)) {
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(emAttackSlamSoundName, transform);
				}
			}
		}
		if (newPhase == AttackPhase.Attack && currentAction == emAttackAction)
		{
			// Play the EM attack voice sound for this player.
			if (!string.IsNullOrEmpty(emAttackBlastVoiceName))
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(emAttackBlastVoiceName, transform);
		}

		// If my grapple attack is the one triggering this, I should make the grappled enemy take damage.
		if (newPhase == AttackPhase.Attack) {
			// This only runs when the action has no attack zone of its own, so a grapple move with
			// a zone does not deal damage twice; only the first enabled zone is hit.
			if (controlState == ControlState.Grappling && currentAction.attackZone == null && grappleTarget != null) {
				for (int i = 0; i < grappleTarget.damageZones.Length; i ++) {
					if (grappleTarget.damageZones[i].enabled) {
						DamageZone zone = grappleTarget.damageZones[i];

						OnAttackDamageCallback(null, grappleTarget.gameObject, grappleDamageData);
						zone.NotifyDamage(gameObject, grappleDamageData);
						OnAttackSuccess(null, zone, grappleTarget.gameObject);
						break;
					}
				}
			}
		}

		// If Brennus' the one triggering this, I should make an effect when power charging.
		if (newPhase == AttackPhase.Attack && playerCharacterType == PlayerCharacter.Brennus && currentAction == dashBashAction) {
			NamedActionData.CreateAllActionEffects(gameObject, "charge_puff", ActionEffectData.TriggerTime.Start, animatedObject);
		}

		// When Wulver dashes, each attack phase can hit the same targets again.
		if (GlobalUtils.IsWulver(playerCharacterType) && currentAction == dashAction)
		{
			if (newPhase == AttackPhase.Attack || newPhase == AttackPhase.Attack2) {
				if (currentAction.attackZone != null)
					currentAction.attackZone.excludedSources.Clear();
				if (currentAction.attackZone2 != null)
					currentAction.attackZone2.excludedSources.Clear();
			}
		}

		// If we're grappledashing, a few things should happen at the middle of the grapple bash.
		if (newPhase == AttackPhase.Attack && currentAction == grappleSlamAction && playerCharacterType == PlayerCharacter.Brennus)
		{
			// Make the hero pause for at least a moment.
			pauseTime = Mathf.Max(0.25f, pauseTime);

			if (grappleTarget != null)
			{
				grappleTarget.enabled = true;
				grappleTarget.NotifyEndGrappling();
				grappleTarget.Vitals.canDamage = true;

                // Health is clamped at zero, so a slam with more damage than health left reads as
                // zero rather than negative.
                grappleTarget.Vitals.Health = Mathf.Max(0.0f, grappleTarget.Vitals.Health - grappleSlamAction.damage);
				grappleTarget.Pause(grappleSlamAction.hitStopDuration);
				grappleTarget.colorController.Flash(grappleTarget.damageFlashColor, 0.15f);

				// Make the enemy shake.
				if (grappleSlamAction.hitStopDuration > 0.0f)
				{
					ShakeEffect.Shake(grappleTarget.animatedObject.gameObject, Vector3.right * 0.25f, 12.0f, grappleSlamAction.hitStopDuration);
				}

				// Move the enemy to a safe position on the ground.
				Vector3 oldCenterOfMass = grappleTarget.CenterOfMass.transform.position;

				Vector3 transformForward = oldCenterOfMass - grappleTarget.transform.position;
				Vector3 localForward = Quaternion.Inverse(grappleTarget.transform.rotation) * transformForward;
				Vector3 newCenterOfMass = localForward + grappleTarget.transform.position;

				Vector3 safePosition = Vector3.zero;
				// First probe: a 5.5-unit downward cast from half a unit above the straightened
				// centre of mass, snapping within 0.25 to a walkable point; on failure it retries
				// from the midpoint between target and hero, then from the nearest walkable spot
				// to the hero.
				bool foundPosition = NavUtils.Cast(newCenterOfMass + Vector3.up * 0.5f, newCenterOfMass - Vector3.up * 5.0f, int.MaxValue, 0.25f, out safePosition);
				if (!foundPosition) {
					Vector3 foundPosition2 = (newCenterOfMass + myTransform.position) * 0.5f;
					foundPosition = NavUtils.Cast(foundPosition2 + Vector3.up * 0.5f, foundPosition2 - Vector3.up * 5.0f, int.MaxValue, 0.25f, out safePosition);
					if (foundPosition) {
						// The new centre is pushed away from the found point by the same offset,
						// so a hit at x=4 from a centre at x=5 moves the centre to x=6; only x and
						// z change.
						newCenterOfMass.x += newCenterOfMass.x - safePosition.x;
						newCenterOfMass.z += newCenterOfMass.z - safePosition.z;
					} else if (NavUtils.GetNearestPosition(myTransform.localPosition, 0.25f, int.MaxValue, out safePosition)) {
						newCenterOfMass.x += newCenterOfMass.x - safePosition.x;
						newCenterOfMass.z += newCenterOfMass.z - safePosition.z;
					}
				}

				// The rotation and the animated child's offset are reset before the throw and the
				// translate, so the final move works in unrotated world space.
				grappleTarget.transform.rotation = Quaternion.identity;
				grappleTarget.animatedObject.localPosition = Vector3.zero;

				// Throw the character away from the player.
				grappleTarget.Throw((characterController.CurrentDirection >= 0 ? -Vector3.right : Vector3.right) * grappleThrowDistance*0.65f, grappleThrowHeight, gameObject, Vector3.zero, grappleThownDamage, false);

				// The shift is the old world centre of mass minus the straightened one, plus a
				// quarter unit of lift, so the body lands where it looked to be rather than
				// jumping to its pivot.
				grappleTarget.transform.Translate(oldCenterOfMass - newCenterOfMass + Vector3.up * 0.25f, Space.World);

				// Clearing the target here stops the later grapple damage checks in this call and
				// future calls from touching an enemy that has already been thrown.
				grappleTarget = null;
			}

			// Bounce the camera.
			Vector3 bounceAngle = Quaternion.Euler(0.0f, 0.0f, Random.Range(0.0f, 180.0f)) * Vector3.right;

			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounceAngle * 0.65f, 0.2f, 0.0f, ShakeEffect.ShakeTarget.Position);
			ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounceAngle * 0.65f * 10.0f, 0.2f, 0.0f, ShakeEffect.ShakeTarget.Position);
			ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 12.0f, 0.25f);

			// Play sound for Brennus grapple slam
			foreach (string sound in grappleSlamSoundNames) {
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(sound, transform);
			}

			// Make the grapple slam effect.
			NamedActionData.CreateAllActionEffects(gameObject, "grapple_slam", ActionEffectData.TriggerTime.Start, animatedObject);
		}
	}

	void OnAnimationStart(string name)
	{
		// If the weapon is strong, we start shifting it when the strong animation starts.
		if (heldStrongWeapon != null && currentAction != null)
		{
			bool isCurrentActionStrongAttack = false;
			for (int i = 0; i < strongAttackActions.Length; i ++)
			{
				if (currentAction == strongAttackActions[i])
				{
					isCurrentActionStrongAttack = true;
					break;
				}
			}
			if (!isCurrentActionStrongAttack)
				isCurrentActionStrongAttack = currentAction == strongJumpAttackAction;

			if (isCurrentActionStrongAttack)
			{
				// The bone follower is fetched once and cached; it stays null if the weapon has
				// none.
				if (heldStrongWeaponBoneFollower == null)
					heldStrongWeaponBoneFollower = heldStrongWeapon.GetComponent<BoneFollower>();
				if (heldStrongWeaponBoneFollower != null)
				{
					// The small negative z offset moves the strong weapon slightly in depth while
					// the strong animation plays.
					heldStrongWeaponBoneFollower.worldOffset = new Vector3(0.0f, 0.0f, -0.005f);
					heldStrongWeaponBoneFollower.DoUpdate();
				}
			}
		}

		// For normal held weapons, when the attack animation starts, make the attack start.
		if (heldWeapon != null && name == GetWeaponAttackAnimation(heldWeapon))
			heldWeapon.AttackAnimationStart(this);

		// If the strong weapon is in hand, hide the held weapon slots after a delay; if it is holstered when an attack is blocked, holster the weapon.
		if (heldStrongWeaponBoneFollower != null && heldStrongWeaponBoneFollower.bone == weaponBone) {
			StartCoroutine(DelayedHideWeaponHeldSlots());
		} else if (name == attackBlockedAnimName && heldStrongWeaponBoneFollower != null && heldStrongWeaponBoneFollower.bone == holsterBone) {
			HolsterWeapon();
		}
	}

	void OnAnimationComplete(string name)
	{
		// If the weapon is strong, when the strong animation ends, shift the weapon back to normal.
		if (heldStrongWeapon != null)
		{
			bool isCurrentActionStrongAttack = false;
			for (int i = 0; i < strongAttackActions.Length; i ++)
			{
				// Here the animation name is matched instead of the current action, because the
				// action may already have changed when the animation completes.
				if (name == strongAttackActions[i].animationName)
				{
					isCurrentActionStrongAttack = true;
					break;
				}
			}
			if (!isCurrentActionStrongAttack)
				isCurrentActionStrongAttack = currentAction == strongJumpAttackAction;

			if (isCurrentActionStrongAttack)
			{
				heldStrongWeapon.EndSwing();

				// Real time is used, so time scaling and hit pauses do not change the stamp.
				lastStrongAttackTime = Time.realtimeSinceStartup;
				standUpGrappleDelayTime = 0.35f;
			}
		}

		// For normal held weapons, when the attack animation ends, make the attack end.
		if (heldWeapon != null && name == GetWeaponAttackAnimation(heldWeapon))
			heldWeapon.EndSwing();
	}
}
