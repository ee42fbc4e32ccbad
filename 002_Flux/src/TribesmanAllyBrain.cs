/*
 * An allied tribesman that reuses the dagger tribesman's combat logic for the players' side. It
 * registers with the AI blackboard as an ally and shows a floating health bar only while injured.
 * It drops targets that can no longer be hurt, and heads toward the closest player when it strays
 * from the camera view. Damage from players or allies reaches it only under the NoDamage or Normal
 * friendly-fire options. Successful hits on enemies trigger hit stop, sounds and damage effects,
 * or a shake when a facing shield blocks.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class TribesmanAllyBrain : TribesmanDaggerBrain
{
	private EnemyHUDController healthController;

	private EnemyBrain cachedTargetEnemyBrain;

	private Transform cachedTargetEnemyTransform;

	public GameObject healthBarPrefab;

	/// <summary>
	/// Caches the target's EnemyBrain keyed by the target transform, so GetComponent runs only when
	/// the target changes.
	/// </summary>
	public EnemyBrain CachedTargetEnemyBrain
	{
		get
		{
			if ((Object)target == (Object)null)
			{
				return null;
			}
			if ((Object)target == (Object)cachedTargetEnemyTransform)
			{
				return cachedTargetEnemyBrain;
			}
			cachedTargetEnemyBrain = (((Object)target == (Object)null) ? null : ((Component)target).GetComponent<EnemyBrain>());
			cachedTargetEnemyTransform = target;
			return cachedTargetEnemyBrain;
		}
	}

	public override bool CanGrapple()
	{
		return false;
	}

	protected override void Awake()
	{
		// Set before base.Awake runs so the base setup already sees it false; the ally is
		// registered through AddAlly below instead.
		addToBlackboard = false;
		base.Awake();
		if ((Object)healthBarPrefab != (Object)null)
		{
			// The bar is parented to this ally, shares its vitals object and starts hidden until
			// damage is taken.
			GameObject healthBar = Object.Instantiate(healthBarPrefab, base.transform);
			healthBar.SetLayer(LayerMask.NameToLayer("Battlefield"));
			healthController = healthBar.GetComponent<EnemyHUDController>();
			healthController.vitals = vitals;
			healthBar.SetActive(false);
		}
		AIBlackboard.Instance.AddAlly(base.gameObject);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Mirrors the AddAlly call in Awake so the blackboard does not keep a destroyed ally.
		AIBlackboard.Instance.RemoveAlly(base.gameObject);
	}

	protected override void Update()
	{
		if ((Object)healthController != (Object)null)
		{
			// Hidden at full health and shown below it; SetActive is called only when the visible
			// state must change.
			if (vitals.Health >= vitals.maxHealth && ((Component)healthController).gameObject.activeSelf)
			{
				((Component)healthController).gameObject.SetActive(false);
			}
			else if (vitals.Health < vitals.maxHealth && !((Component)healthController).gameObject.activeSelf)
			{
				((Component)healthController).gameObject.SetActive(true);
			}
			((Component)healthController).transform.position = headHoverRoot.position + Vector3.forward * 0.1f;
			((Component)healthController).transform.rotation = Quaternion.identity;
			// Once dying or dead the bar is destroyed and the field nulled, so this whole block is
			// skipped on later frames.
			if (currentStatus == ActionStatus.Dying || currentStatus == ActionStatus.Dead)
			{
				Object.Destroy((Object)((Component)healthController).gameObject);
				healthController = null;
			}
		}
		base.Update();
	}

	protected override void SelectActions()
	{
		if ((Object)target != (Object)null)
		{
			EnemyBrain cachedTargetEnemyBrain = this.CachedTargetEnemyBrain;
			// A floored or disabled enemy is dropped for a new target, and base action selection
			// is skipped this frame.
			if ((Object)cachedTargetEnemyBrain != (Object)null && (cachedTargetEnemyBrain.IsFloored || !((Behaviour)cachedTargetEnemyBrain).enabled))
			{
				SelectTarget(targetingType);
				return;
			}
			if ((Object)cachedTargetEnemyBrain != (Object)null)
			{
				// The target is also replaced when none of its damage zones is enabled; an empty
				// array counts as none enabled.
				bool hasEnabledZone = false;
				for (int i = 0; i < cachedTargetEnemyBrain.damageZones.Length; i++)
				{
					if (((Behaviour)cachedTargetEnemyBrain.damageZones[i]).enabled)
					{
						hasEnabledZone = true;
						break;
					}
				}
				if (!hasEnabledZone)
				{
					SelectTarget(targetingType);
					return;
				}
			}
		}
		base.SelectActions();
		// The closest player is selected only to read its position as a waypoint, then target is
		// cleared so the ally travels instead of attacking.
		if ((Object)target == (Object)null && !CameraSystem.Instance.InsideCameraBounds(base.transform, 3f))
		{
			SelectTarget(TargetingType.ClosestPlayer);
			if ((Object)target != (Object)null)
			{
				SetWaypoint(target.position);
				soldierState = SoldierState.Traveling;
				travelUpdateTime = 0f;
				target = null;
			}
		}
		else if ((Object)target == (Object)null && soldierState == SoldierState.Traveling && CameraSystem.Instance.InsideCameraBounds(base.transform, 5f))
		{
			// Travel ends with the wider margin of 5, against the 3 used to start travelling.
			StopMoving(0.25f);
			restTime = 0f;
			soldierState = SoldierState.Resting;
		}
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// Hits from non-player, non-ally sources always pass; friendly hits pass only under
		// NoDamage or Normal.
		if ((!source.CompareTag("Player") && !source.CompareTag("Ally")) || (GlobalVariables.friendlyFire == FriendlyFireOption.NoDamage || GlobalVariables.friendlyFire == FriendlyFireOption.Normal))
		{
			base.OnDamaged(source, damageData);
		}
	}

	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		if ((Object)source == (Object)base.gameObject || !source.CompareTag("Enemy"))
		{
			return;
		}
		// Several damage zones of the same object can report in one frame; only the first is
		// handled.
		if (hitThisFrame.Contains(source))
		{
			Debug.Log("Already hit this object this frame");
			return;
		}
		hitThisFrame.Add(source);
		for (int i = 0; i < currentActions.Count; i++)
		{
			currentActions[i].OnAttackSuccess(source);
		}
		ShieldBlock targetShield = source.GetComponent<ShieldBlock>();
		if (targetShield != null && targetShield.isBlocking && targetShield.IsFacing(base.transform))
		{
			if (!enemyAnimation.IsPlaying(damagedFrontAnimName))
			{
				// Freezes the spine animation for 0.08 seconds and shakes the model to show the
				// blocked hit.
				enemyAnimation.spineAnimation.state.TimeScale = 0f;
				pauseResetTime = 0.08f;
				ShakeEffect.Shake(((Component)animatedObject).gameObject, Vector3.right * 0.28f, 14f, 0.3f, 0f, ShakeEffect.ShakeTarget.Position);
			}
		}
		else
		{
			if (currentAttackData == null)
			{
				return;
			}
			// Hit stop only lengthens an existing pause, never shortens it.
			if (currentAttackData.hitStopDuration > pauseTime)
			{
				pauseTime = currentAttackData.hitStopDuration;
			}
			// No sound is played when the value is LastAudioEffectType.
			if (currentAttackData.hitAudioEffect != AudioEffect.AudioEffectType.LastAudioEffectType)
			{
				AudioEffect.PlaySound(source, currentAttackData.hitAudioEffect, null);
			}
			if (!string.IsNullOrEmpty(currentAttackData.hitSoundGroupName))
			{
				MasterAudio.PlaySound3DAndForget(currentAttackData.hitSoundGroupName, base.transform, false, 1f, null, 0f, null);
			}
			if (currentAttackData.playCustomEffect)
			{
				if ((Object)currentAttackData.effectTarget != (Object)null)
				{
					// Moves the effect anchor to the struck object's depth so the effect appears
					// at its z.
					Vector3 position = currentAttackData.effectTarget.position;
					position.z = source.transform.position.z;
					currentAttackData.effectTarget.position = position;
				}
				CustomActionData.CreateAllActionEffects(base.gameObject, currentAttackData.effectType, ActionEffectData.TriggerTime.Start, (!((Object)currentAttackData.effectTarget == (Object)null)) ? currentAttackData.effectTarget : base.transform, default(Vector3), default(Vector3), true);
			}
			// Damage of 5 gives the light effect half the time; 5.5 always gives the heavy one.
			if (currentAttackData.damage <= 5f)
			{
				if (Random.value < 0.5f)
				{
					CustomActionData.CreateAllActionEffects(source, CustomActionData.ActionDataType.DamagedLight, ActionEffectData.TriggerTime.Start, effectTarget, default(Vector3), default(Vector3), true);
				}
			}
			else
			{
				CustomActionData.CreateAllActionEffects(source, CustomActionData.ActionDataType.DamagedHeavy, ActionEffectData.TriggerTime.Start, effectTarget, default(Vector3), default(Vector3), true);
			}
		}
	}
}
