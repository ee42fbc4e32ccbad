/*
 * Runs a mounted enemy that gallops straight across the screen, carrying a rider EnemyBrain pinned
 * to a mount point. A small state machine drives it: SelectActions, in the Idle state, plays the
 * warning effects and moves to ChargeStarting; after one second the horse and rider appear at a
 * camera edge and charge; once past the far edge the horse either destroys itself or hides in
 * Turning and re-enters from the side it left. Hits on the rider's damage zones are routed into
 * OnDamaged, which dismounts the rider and may spawn a drop. After a dismount the horse finishes
 * its current charge and is destroyed once it leaves the screen.
 */
using System;
using System.Collections;
using UnityEngine;
using DarkTonic.MasterAudio;

public class RomanHorseBrain : EnemyBrain
{
	public GameObject riderPrefab;
	public Transform riderMount;
	public Transform dustRoot1;
	public Transform dustRoot2;
	public Transform dustRoot3;
	public Transform dustRoot4;
	public Transform trailDustRoot;
	public string chargeStartEffectName = string.Empty;
	public string[] chargeStartSoundNames;
	public string[] slotsHiddenOnDismount;
	public string gallopSoundName = string.Empty;
	public string snortSoundName = string.Empty;
	public float despawnOffscreenPadding = 1;
	public float turnWaitDurationMin = 1;
	public float turnWaitDurationMax = 1;
	public float footstepShakeMultiplyer = 1;
	public float offscreenShakeMultiplyer = 1;
	public float turnChargeVarianceZ;
	public int maxChargeCount = 3;
	public EnemyBrain riderExplicitReference;
	/// <summary>
	/// Found by the name "charge" in Start; code that uses it checks it for null first.
	/// </summary>
	AttackActionData chargeAttackAction;
	/// <summary>
	/// Starts at 1 because the first charge counts. With maxChargeCount 3, the count reaches 2 and
	/// then 3 on the re-entries, and the third exit destroys the horse, so there are three charges
	/// in total.
	/// </summary>
	int currentChargeCount = 1;
	EnemyBrain rider;
	/// <summary>
	/// Static, so all horses share it: the snort plays at most once every 3 real seconds across
	/// every instance.
	/// </summary>
	static float lastSnortPlayTime = 0;
	float turnWaitTime;
	float currentTurnWaitDuration;
	float chargeStartTime;
	/// <summary>
	/// Reset to 0 when each charge begins, so the offscreen check only runs after the charge has
	/// lasted one second.
	/// </summary>
	float boundsCheckTime;
	/// <summary>
	/// +1 when the horse left past the right camera bound and -1 for the left. The next charge
	/// starts from that same edge.
	/// </summary>
	int exitSide;
	bool canShowDangerPrompt;
	SoldierState soldierState;
	SoundGroupVariation gallopVariation;
	/// <summary>
	/// Static and shared: the charge warning sounds play at most once every 5 seconds, however many
	/// horses start charging.
	/// </summary>
	static float lastChargeStartSoundTime;
	public enum SoldierState
	{
		Idle,
		Charging,
		Turning,
		ChargeStarting
	}

	public SoldierState CurrentState
	{
		get
		{
			return soldierState;
		}
	}

	protected override void Start()
	{
		base.Start();
		// If no action is named "charge", this is null and the charge attack zone is never
		// switched on.
		chargeAttackAction = FindAttackActionData("charge");
		GameObject go = null;
		// An explicit rider reference takes priority. A prefab is spawned only when there is no
		// reference.
		if (riderExplicitReference != null)
		{
			rider = riderExplicitReference;
		}
		else if (riderPrefab != null)
		{
			go = (GameObject)Instantiate(riderPrefab, riderMount.position, Quaternion.identity);
			rider = go.GetComponent<EnemyBrain>();
		}
		if (rider != null)
		{
			for (int j = 0; j < rider.damageZones.Length; j++)
			{
				// Any hit on the rider is reported to this horse's OnDamaged, which is how the
				// rider gets dismounted.
				rider.damageZones[j].OnDamaged += OnDamaged;
			}
			SlaveSkeletonAnimation slaveSkeletonAnimation = rider.GetComponentInChildren<SlaveSkeletonAnimation>();
			if (slaveSkeletonAnimation != null)
			{
				// The rider's skeleton is driven by the horse's spine animation, which keeps the
				// two in step while mounted.
				slaveSkeletonAnimation.parentAnimation = enemyAnimation.spineAnimation;
			}
		}
		// Both stay hidden until the first ChargeStarting period has lasted one second.
		animatedObject.gameObject.SetActive(false);
		rider.gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		if (rider != null)
		{
			// Only a rider that is still mounted is destroyed. A dismounted rider was set to null
			// in OnDamaged, so it outlives the horse.
			Destroy(rider.gameObject);
		}
		base.OnDestroy();
	}

	protected override void Update()
	{
		base.Update();
		isRunning = true;
		alwaysFaceTarget = false;
		if (soldierState == SoldierState.Charging)
		{
			currentAttackData = chargeAttackAction;
			if (chargeAttackAction != null && !chargeAttackAction.attackZone.gameObject.activeSelf && rider != null)
			{
				// The exclusion list is cleared each time the zone is switched on. OnAttackSuccess
				// adds every source it hits, so each target can be struck at most once per charge.
				chargeAttackAction.attackZone.excludedSources.Clear();
				chargeAttackAction.attackZone.gameObject.SetActive(true);
			}
			// The charge animation is replayed whenever it stops, so it loops for as long as the
			// charge lasts.
			if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.animName) && !enemyAnimation.IsPlaying(currentAttackData.animName))
			{
				enemyAnimation.PlayOnce(currentAttackData.animName, 0, currentAttackData.attackSpeed, 0, 0);
			}
			// Normal movement is turned off; the position is moved directly below.
			moveEnabled = false;
			// One frame's step along x in the facing direction. For example, runSpeed 10 at an
			// enemy delta of 0.02 gives 0.2 units.
			Vector3 nextPosition = transform.position + (((Direction >= 0) ? Vector3.right : (-Vector3.right)) * runSpeed * TimeUtils.GetDeltaTime(TimeScaleType.Enemy));
			Vector3 navPosition = Vector3.zero;
			// The point is snapped to the nav mesh within 0.25. If that fails, up to 12 probes are
			// tried at 0.25 to 3 units along +z, then the same along -z. If every probe fails, the
			// unsnapped point is used.
			if (NavUtils.GetNearestPosition(nextPosition, 0.25f, int.MaxValue, out navPosition))
			{
				nextPosition = navPosition;
			}
			else
			{
				bool foundNavPosition = false;
				Vector3 searchDirection = Vector3.forward;
				float offset;
				for (offset = 0.25f; offset <= 3f; offset += 0.25f)
				{
					if (NavUtils.GetNearestPosition(nextPosition + searchDirection * offset, 0.25f, int.MaxValue, out navPosition))
					{
						nextPosition = navPosition;
						foundNavPosition = true;
						break;
					}
				}
				if (!foundNavPosition)
				{
					searchDirection = -Vector3.forward;
					for (offset = 0.25f; offset <= 3f; offset += 0.25f)
					{
						if (NavUtils.GetNearestPosition(nextPosition + searchDirection * offset, 0.25f, int.MaxValue, out navPosition))
						{
							nextPosition = navPosition;
							foundNavPosition = true;
							break;
						}
					}
				}
			}
			UpdateGallopSound();
			// The speed comes from the actual distance moved, so a snap sideways to the nav mesh
			// shows up as a higher speed.
			moveSpeed = Vector3.Distance(nextPosition, transform.position) / TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
			transform.position = nextPosition;
			if (rider != null)
			{
				rider.transform.position = riderMount.position;
				rider.animatedObject.localRotation = animatedObject.localRotation;
			}
			boundsCheckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			if (boundsCheckTime >= 1)
			{
				Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(despawnOffscreenPadding);
				if ((Direction >= 0 && transform.position.x > cameraBounds.y) || (Direction < 0 && transform.position.x < cameraBounds.x))
				{
					// The gallop sound is stopped before destroying because it follows this
					// transform.
					if (currentChargeCount >= maxChargeCount || rider == null)
					{
						if (!string.IsNullOrEmpty(gallopSoundName))
						{
							MasterAudio.StopSoundGroupOfTransform(transform, gallopSoundName);
						}
						Destroy(base.gameObject);
						return;
					}
					// Not the last charge: both bodies are hidden, and the horse waits a random
					// time before re-entering.
					turnWaitTime = 0;
					currentTurnWaitDuration = UnityEngine.Random.Range(turnWaitDurationMin, turnWaitDurationMax);
					soldierState = SoldierState.Turning;
					StopMoving(0.25f);
					animatedObject.gameObject.SetActive(false);
					rider.gameObject.SetActive(false);
					if (transform.position.x > cameraBounds.y)
					{
						exitSide = 1;
					}
					else if (transform.position.x < cameraBounds.x)
					{
						exitSide = -1;
					}
				}
			}
		}
		else if (soldierState == SoldierState.Turning)
		{
			turnWaitTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			// Set again every frame, so base movement stays locked while the horse waits.
			moveLockTime = 0.1f;
			// If the rider was lost while offscreen, the horse leaves instead of charging again.
			if (rider == null)
			{
				if (!string.IsNullOrEmpty(gallopSoundName))
				{
					MasterAudio.StopSoundGroupOfTransform(transform, gallopSoundName);
				}
				Destroy(base.gameObject);
				return;
			}
			if (turnWaitTime >= currentTurnWaitDuration)
			{
				// The re-entry point is the exit-side camera bound, with z near the target's z
				// plus or minus turnChargeVarianceZ.
				Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(despawnOffscreenPadding);
				Vector3 position = transform.position;
				if (exitSide >= 1)
				{
					position.x = cameraBounds.y;
				}
				else if (exitSide <= -1)
				{
					position.x = cameraBounds.x;
				}
				if (target != null)
				{
					position.z = target.position.z + UnityEngine.Random.Range(-turnChargeVarianceZ, turnChargeVarianceZ);
				}
				// This casts down from one unit above the point to find ground. On failure it
				// retries 0.5 further along z, then 1 back. If all three fail, the transform is
				// not moved.
				if (NavUtils.Cast(position + Vector3.up, position - Vector3.up, int.MaxValue, 0.25f, out position))
				{
					transform.position = position;
				}
				else
				{
					position.z += 0.5f;
					if (NavUtils.Cast(position + Vector3.up, position - Vector3.up, int.MaxValue, 0.25f, out position))
					{
						transform.position = position;
					}
					else
					{
						position.z -= 1f;
						if (NavUtils.Cast(position + Vector3.up, position - Vector3.up, int.MaxValue, 0.25f, out position))
						{
							transform.position = position;
						}
					}
				}
				canShowDangerPrompt = false;
				currentChargeCount++;
				moveLockTime = 0;
				chargeStartTime = 0;
				// The rider is hidden, so it is turned toward the target by hand to match the
				// horse.
				FaceTarget();
				if (target != null)
				{
					if (target.position.x > transform.position.x)
					{
						rider.animatedObject.localRotation = Quaternion.identity;
					}
					else
					{
						rider.animatedObject.localRotation = Quaternion.Euler(0, 180, 0);
					}
				}
				if (!string.IsNullOrEmpty(chargeStartEffectName))
				{
					// Three warnings, 0.4 seconds apart, at the edge the horse will come from.
					StartCoroutine(DelayedShowChargeStartEffects(3, 0.4f, exitSide));
				}
				if (Time.time - lastChargeStartSoundTime > 5)
				{
					lastChargeStartSoundTime = Time.time;
					for (int i = 0; i < chargeStartSoundNames.Length; i++)
					{
						MasterAudio.PlaySound3DAndForget(chargeStartSoundNames[i], transform);
					}
				}
				// The offset points in a random direction above the horizontal, with length 0.6
				// times the multiplier. The HUD gets ten times that offset.
				Vector2 shakeOffset = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.6f * offscreenShakeMultiplyer;
				ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, shakeOffset, 10, 1.5f, 0, ShakeEffect.ShakeTarget.Position);
				ShakeEffect.Shake(HUDController.Instance.shakeTarget, shakeOffset * 10, 10, 1.5f, 0, ShakeEffect.ShakeTarget.Position);
				soldierState = SoldierState.ChargeStarting;
			}
		}
		else if (soldierState == SoldierState.ChargeStarting)
		{
			chargeStartTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			// After one second of warning the horse appears. It is snapped to the exit edge again
			// because the camera bounds may have moved during the wait.
			if (chargeStartTime >= 1f)
			{
				animatedObject.gameObject.SetActive(true);
				rider.gameObject.SetActive(true);
				Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(despawnOffscreenPadding);
				Vector3 position = transform.position;
				if (exitSide >= 1)
				{
					position.x = cameraBounds.y;
				}
				else if (exitSide <= -1)
				{
					position.x = cameraBounds.x;
				}
				if (NavUtils.Cast(position + Vector3.up, position - Vector3.up, int.MaxValue, 0.25f, out position))
				{
					transform.position = position;
				}
				FaceTarget();
				boundsCheckTime = 0;
				soldierState = SoldierState.Charging;
			}
			else
			{
				// The gallop plays during the warning, so it is heard before the horse appears.
				UpdateGallopSound();
			}
		}
		// The charge zone is only active while charging, so a hidden or waiting horse cannot hit
		// anything.
		if (soldierState != SoldierState.Charging)
		{
			if (chargeAttackAction != null && chargeAttackAction.attackZone.gameObject.activeSelf)
			{
				chargeAttackAction.attackZone.gameObject.SetActive(false);
			}
		}
		if (rider != null)
		{
			rider.transform.position = riderMount.position;
		}
		if (canShowDangerPrompt)
		{
			SingletonResource<PromptManager>.Instance.CreateDangerPrompt(centerOfMass.transform, target, 1.5f, true);
			canShowDangerPrompt = false;
		}
		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			// Debug text, shown only while the state label is visible.
			stateLabel.text = soldierState.ToString() + " Turn wait: " + turnWaitTime + " Charge start: " + chargeStartTime;
		}
	}

	protected void UpdateGallopSound()
	{
		// While paused the gallop is neither started nor adjusted.
		if (GlobalVariables.pauseMenuActive)
		{
			return;
		}
		if (!string.IsNullOrEmpty(gallopSoundName) && gallopVariation == null)
		{
			// Started once and cached; later calls only change its volume.
			gallopVariation = MasterAudio.PlaySound3DFollowTransform(gallopSoundName, myTransform).ActingVariation;
		}
		if (gallopVariation != null)
		{
			Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(0f);
			float cameraWidth = cameraBounds.y - cameraBounds.x;
			float volume = 1f;
			if (myTransform.position.x < cameraBounds.x)
			{
				// The volume fades from 1 at the camera edge to 0.4 at 30% of the camera width
				// beyond it. For example, with a width of 20 and the horse 3 units left of the
				// edge, 3/6 = 0.5 gives a volume of 0.7.
				volume = Mathf.Lerp(1, 0.4f, Mathf.Clamp01((cameraBounds.x - myTransform.position.x) / (cameraWidth * 0.3f)));
			}
			else if (myTransform.position.x > cameraBounds.y)
			{
				volume = Mathf.Lerp(1, 0.4f, Mathf.Clamp01((myTransform.position.x - cameraBounds.y) / (cameraWidth * 0.3f)));
			}
			gallopVariation.AdjustVolume(volume);
		}
	}

	protected override void SelectActions()
	{
		// With no target there is no charge, so the horse stays hidden in Idle.
		if (target == null)
		{
			return;
		}
		float distanceX = ((target == null) ? 0f : Mathf.Abs(target.position.x - transform.position.x));
		float distanceZ = ((target == null) ? 0f : Mathf.Abs(target.position.z - transform.position.z));
		switch (soldierState)
		{
		// Only Idle needs a decision here. Every other state is advanced in Update.
		case SoldierState.Idle:
			currentAttackData = null;
			FaceTarget();
			if (rider != null)
			{
				rider.ForceDirection(Direction);
			}
			canShowDangerPrompt = false;
			moveEnabled = false;
			chargeStartTime = 0;
			// The first charge comes from whichever side of the camera center the horse was placed
			// on.
			exitSide = ((transform.position.x > CameraSystem.Instance.transform.position.x) ? 1 : (-1));
			if (!string.IsNullOrEmpty(chargeStartEffectName))
			{
				StartCoroutine(DelayedShowChargeStartEffects(3, 0.4f, exitSide));
			}
			if (Time.time - lastChargeStartSoundTime > 5f)
			{
				lastChargeStartSoundTime = Time.time;
				for (int i = 0; i < chargeStartSoundNames.Length; i++)
				{
					MasterAudio.PlaySound3DAndForget(chargeStartSoundNames[i], transform);
				}
			}
			Vector2 shakeOffset = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.6f * offscreenShakeMultiplyer;
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, shakeOffset, 10, 1.5f, 0, ShakeEffect.ShakeTarget.Position);
			ShakeEffect.Shake(HUDController.Instance.shakeTarget, shakeOffset * 10, 10, 1.5f, 0, ShakeEffect.ShakeTarget.Position);
			soldierState = SoldierState.ChargeStarting;
			break;
		}
	}

	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		// Excludes the struck source for the rest of this charge. Update clears the list when the
		// next charge switches the zone on.
		if (currentAttackData == chargeAttackAction && currentAttackData.attackZone != null)
		{
			currentAttackData.attackZone.excludedSources.Add(source);
		}
		base.OnAttackSuccess(attackZone, damageZone, source);
	}

	protected override void OnHeroAttackSuccess(HeroBrain heroBrain)
	{
		// Real time is used, so time scaling does not change the 3-second snort throttle.
		if (!string.IsNullOrEmpty(snortSoundName) && Time.realtimeSinceStartup - lastSnortPlayTime > 3f)
		{
			lastSnortPlayTime = Time.realtimeSinceStartup;
			MasterAudio.PlaySound3DAndForget(snortSoundName, myTransform);
		}
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// Hits from itself or from Enemy-tagged sources are ignored. Once the rider is null, later
		// hits do nothing here, so only the first qualifying hit dismounts.
		if (source != gameObject && !source.CompareTag("Enemy") && rider != null)
		{
			// The rider becomes an independent enemy: it is enabled, it can move, and its skeleton
			// is detached from the horse's animation.
			rider.enabled = true;
			rider.canMove = true;
			rider.canDoubleBounce = false;
			SlaveSkeletonAnimation slaveSkeletonAnimation = rider.enemyAnimation.spineAnimation as SlaveSkeletonAnimation;
			slaveSkeletonAnimation.parentAnimation = null;
			rider.enemyAnimation.PlayOnce(rider.knockedDownAnimName, 0, 1, 0, 0);
			rider.enemyAnimation.TimeScale = 1f;
			slaveSkeletonAnimation.timeScale = 1f;
			for (int i = 0; i < slotsHiddenOnDismount.Length; i++)
			{
				// Each slot named in slotsHiddenOnDismount is hidden on the horse's skeleton by
				// setting its alpha to 0. Names that are not found are skipped.
				Spine.Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot(slotsHiddenOnDismount[i]);
				if (slot != null)
				{
					slot.A = 0f;
				}
			}
			for (int j = 0; j < rider.damageZones.Length; j++)
			{
				// Unsubscribing means that later hits on the freed rider no longer reach the
				// horse.
				rider.damageZones[j].OnDamaged -= OnDamaged;
			}
			if (currentAttackData == chargeAttackAction)
			{
				currentAttackData.attackZone.gameObject.SetActive(false);
				currentAttackData = null;
			}
			// With no rider, the horse is destroyed the next time it passes the offscreen check or
			// enters Turning.
			rider = null;
			if (UnityEngine.Random.value <= dropChance && drops.Length > 0)
			{
				// The drop is spawned facing opposite to the horse, then placed at dropTarget or 2
				// units above the spawn point.
				GameObject dropObject = SpawnChance.Instantiate(drops, base.transform.position, animatedObject.rotation * Quaternion.Euler(0, 180, 0));
				if (dropObject != null)
				{
					if (dropTarget != null)
					{
						dropObject.transform.position = dropTarget.position;
					}
					else
					{
						dropObject.transform.position = dropObject.transform.position + Vector3.up * 2f;
					}
					Rigidbody rigidbody = null;
					Projectile projectile = dropObject.GetComponent<Projectile>();
					if (projectile != null)
					{
						projectile.dropOnStart = false;
						if (projectile.collider != null)
						{
							projectile.collider.enabled = true;
						}
						if (projectile.rigidbody != null)
						{
							// Physics is requested from Drop only when the item has a rigidbody.
							// That rigidbody is then launched below.
							projectile.Drop(dropObject.transform.position, 3f, Quaternion.identity, false, true);
							rigidbody = projectile.rigidbody;
						}
						else
						{
							projectile.Drop(dropObject.transform.position, 3f, Quaternion.identity, false, false);
						}
					}
					Weapon weapon = dropObject.GetComponent<Weapon>();
					if (weapon != null)
					{
						weapon.dropOnStart = false;
						if (weapon.collider != null)
						{
							weapon.collider.enabled = true;
						}
						if (weapon.rigidbody != null)
						{
							weapon.Drop(dropObject.transform.position, 3f, Quaternion.identity, false, true);
							rigidbody = weapon.rigidbody;
						}
						else
						{
							weapon.Drop(dropObject.transform.position, 3f, Quaternion.identity, false, false);
						}
					}
					if (rigidbody != null)
					{
						// The launch is twice the hit force plus five times the knockup, upward.
						// The spin is positive z when the force points toward -x, and negative z
						// otherwise.
						rigidbody.velocity = damageData.force * 2f + Vector3.up * damageData.knockup * 5f;
						if (damageData.force.x < 0f)
						{
							rigidbody.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(15f, 35f));
						}
						else
						{
							rigidbody.angularVelocity = new Vector3(0f, 0f, 0f - UnityEngine.Random.Range(15f, 35f));
						}
					}
				}
			}
		}
	}

	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		base.OnAnimationEvent(name, arg, intArg, floatArg);
		if (arg == "footstep1")
		{
			// The first footstep is the heaviest: a 0.2 bounce plus a 0.3 shake on the camera and
			// the HUD. The other three steps only bounce 0.1 and spawn dust at their own root.
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.2f * footstepShakeMultiplyer, 0.2f);
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Run, ActionEffectData.TriggerTime.Start, dustRoot1);
			Vector2 shakeOffset = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.3f * footstepShakeMultiplyer;
			ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, shakeOffset, 10, 0.25f, 0, ShakeEffect.ShakeTarget.Position);
			ShakeEffect.Shake(HUDController.Instance.shakeTarget, shakeOffset * 10, 10, 0.25f, 0, ShakeEffect.ShakeTarget.Position);
		}
		else if (arg == "footstep2")
		{
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.1f * footstepShakeMultiplyer, 0.2f);
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Run, ActionEffectData.TriggerTime.Start, dustRoot2);
		}
		else if (arg == "footstep3")
		{
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.1f * footstepShakeMultiplyer, 0.2f);
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Run, ActionEffectData.TriggerTime.Start, dustRoot3);
		}
		else if (arg == "footstep4")
		{
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.1f * footstepShakeMultiplyer, 0.2f);
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Run, ActionEffectData.TriggerTime.Start, dustRoot4);
		}
	}

	IEnumerator DelayedShowChargeStartEffects(int count, float intervalDelay, int side)
	{
		for (int i = 0; i < count; i++)
		{
			// The bounds are recomputed on each pass, so every effect lands at the camera edge as
			// it is at that moment, padded by 1.
			Vector2 bounds = CameraSystem.Instance.GetCameraBounds(1f);
			effectTarget.position = new Vector3((side < 1) ? bounds.x : bounds.y, transform.position.y, transform.position.z);
			// The facing comes from the exitSide field as it is at each pass, not from the side
			// parameter.
			effectTarget.rotation = ((exitSide >= 1) ? Quaternion.identity : Quaternion.Euler(0, 180, 0));
			NamedActionData.CreateAllActionEffects(gameObject, chargeStartEffectName, ActionEffectData.TriggerTime.Start, effectTarget);
			yield return new WaitForSeconds(intervalDelay);
		}
	}
}
