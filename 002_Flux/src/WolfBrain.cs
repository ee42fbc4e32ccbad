/*
 * A summoned wolf that attacks one EnemyBrain for a HeroBrain. A WolfState machine runs in Update,
 * facing and lunges are applied in LateUpdate, and damage is dealt from Spine animation events.
 * StartAttack starts the sequence. If the target is mid-air or getting up, the wolf waits.
 * Otherwise it plans a navmesh path toward the target and runs. On arrival it either leaps on the
 * target and kills it, when the target has wolfInstantKill, or lunges and attacks. Afterwards it
 * retreats toward a screen edge and is destroyed once it passes the camera bounds. Separately, it
 * fades out and is destroyed after maxLifetime plus two seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class WolfBrain : MonoBehaviour
{
	public EnemyBrain target;
	public HeroBrain source;

	public Transform animatedObject;
	public Transform attackEffectTarget;

	public WolfSpineAnimationController animController;
	public SpineColorController colorController;

	public Renderer overSkeleton;

	public bool isRunning = false;

	private Transform myTransform;

	private Quaternion lastRotation;
	
	/// <summary>
	/// +1 when facing right and -1 when facing left, updated in LateUpdate from velocity. It starts
	/// at 0, which the lunge code treats as left.
	/// </summary>
	private int direction;
	
	/// <summary>
	/// A lunge moves the wolf by lungeVelocity per second along its local right, for lungeTime
	/// seconds, applied in LateUpdate.
	/// </summary>
	private float lungeTime;
	private float lungeVelocity;

	private float jumpOffDelayTime;

	private float retreatRefreshTime;

	private float lifetime;
	
	/// <summary>
	/// Unscaled seconds since enemyDied was set; reset to 0 when the kill animation starts.
	/// </summary>
	private float targetDeadTime;

	/// <summary>
	/// While positive, navigation movement is suspended. It counts down by wolf-scaled time and is
	/// set from outside through MoveLockTime.
	/// </summary>
	private float moveLockTime;

	private bool enemyDied;

	private Vector3 lastPos = Vector3.zero;
	private Vector3 lastVel = Vector3.zero;

	/// <summary>
	/// Path corners, consumed from the front as each one is reached.
	/// </summary>
	private List<Vector3> navWaypoints = new List<Vector3>();
	private List<Vector3> retreatWaypoints = new List<Vector3>();
	
	public enum WolfState
	{
		Idle,
		Running,
		Leaping,
		Killing,
		Dismounting,
		Retreating,
		Despawning,
		Attacking,
		Waiting
	};

	public float walkSpeed = 4f;
	public float runSpeed = 8f;

	public float destinationFudgeDistance = 0.05f;

	public float leapDistance = 1f;
	public float jumpOffDelay = 0.1f;
	public float jumpOffAirDuration = 0.1f;
	public float jumpOffSpeed = 1f;
	
	public float attackLungeSpeed = 1f;
	public float attackLungeDuration = 1f;
	
	private WolfState wolfState;
	
	/// <summary>
	/// Offset along the wolf's local right from the target's position during the leap and the kill.
	/// </summary>
	public float killOffsetX;

	public float attackDamage = 100f;
	
	private DamageData killDamageData = new DamageData();
	private DamageData attackDamageData = new DamageData();

	public float maxLifetime = 10f;
	public float targetDeadCooldown = 1f;

	public string leapAnimName = string.Empty;
	public string leapGroundAnimName = string.Empty;
	public string killAnimName = string.Empty;
	public string attackAnimName = string.Empty;
	public string jumpOffAnimName = string.Empty;
	public string footstepSoundName = string.Empty;
	public string maulSoundName = string.Empty;

	public string[] hitSoundNames;
	public string[] killSoundNames;

	public string[] randomSkins;
	
	/// <summary>
	/// Static, so it is shared by every wolf: the maul sound plays at most once per 0.3 seconds
	/// across all of them.
	/// </summary>
	static float lastMaulSoundTime = 0;

	void Start()
	{
		myTransform = transform;
		lastPos = myTransform.position;

		animController.OnAnimationEvent += OnAnimationEvent;

		killDamageData.baseDamage = 10000f;
		killDamageData.isAirborne = true;
		killDamageData.knockdownSpeed = 1f;
		killDamageData.knockup = 1.25f;
		killDamageData.SetDamageEffectFlags(DamageEffectFlags.Knockdown, DamageEffectFlags.HitFloored, DamageEffectFlags.IgnoreBlock);

		// attackDamage is copied once here, so changing it after Start has no effect.
		attackDamageData.baseDamage = attackDamage;
		attackDamageData.isAirborne = true;
		attackDamageData.knockdownSpeed = 1f;
		attackDamageData.knockup = 1.5f;
		attackDamageData.SetDamageEffectFlags(DamageEffectFlags.BreakBlock, DamageEffectFlags.Knockdown, DamageEffectFlags.IgnoreBlock, DamageEffectFlags.HitFloored);
		
		if(randomSkins.Length > 0)
		{
			// The same index is used for the over skeleton, so both skeletons get the same skin.
			int randomIndex = Random.Range(0, randomSkins.Length);
            animController.spineAnimation.Skeleton.SetSkin( randomSkins[ randomIndex ] );
			if(overSkeleton != null)
			{
				SkeletonAnimation horseAnims = overSkeleton.GetComponent<SkeletonAnimation>();
				horseAnims.Skeleton.SetSkin( randomSkins[ randomIndex ] );
			}
		}

		// The wolf starts fully transparent. Update adds dt to the alpha each frame, so it is
		// fully opaque after one second of wolf time.
		colorController.A = 0f;
	}

	void Update()
	{
		float dt = TimeUtils.GetDeltaTime(TimeScaleType.Wolf);
		Vector3 currentPos = myTransform.position;
		// Velocity is measured from how far the wolf actually moved since the last frame.
		Vector3 deltaVel = (currentPos - lastPos) / dt;

		lastPos = currentPos;
		
		bool needsNav = false;

		lifetime += dt;
		if(lifetime > maxLifetime)
		{
			Debug.Log("Wolf beyond max lifetime");
			
			// Fades over two seconds. With maxLifetime 10, a lifetime of 11 gives alpha 0.5, and
			// at 12 the wolf is destroyed.
			float alpha = (lifetime - maxLifetime) / 2f;
			colorController.A = 1f - alpha;
			
			if(lifetime >= maxLifetime + 2f)
			{
				enemyDied = true;

				Destroy(gameObject);
			}
		}
		else
		{
			if(colorController.A < 1f)
			{
				colorController.A = Mathf.Min(1f, colorController.A + dt);
			}
		}

		if(enemyDied)
		{
			// Counted in unscaled time, so the TargetDead cooldown runs regardless of the wolf's
			// time scale.
			targetDeadTime += Time.unscaledDeltaTime;
		}

		if(wolfState == WolfState.Idle)
		{

		}
		else if(wolfState == WolfState.Running)
		{
			needsNav = true;

			// If the target is gone or already dead, the wolf retreats at once. The early return
			// skips the renderer toggle and movement for this frame.
			if(target == null || target.Vitals.IsDead)
			{
				enemyDied = true;

				isRunning = true;
				animController.enabled = true;
				animController.ForceLooped();

				wolfState = WolfState.Retreating;
				return;
			}

			float xDist = Mathf.Abs(target.CachedTransform.position.x - currentPos.x);
            float zDist = Mathf.Abs(target.CachedTransform.position.z - currentPos.z);
            // Arrival means within leapDistance on x and within 0.75 on z, or the path has run
            // out. With leapDistance 1, a target 0.8 away on x and 0.5 on z counts as reached.
            if ((xDist < leapDistance && zDist < 0.75f) || navWaypoints.Count == 0)
            {
				if(target.wolfInstantKill)
				{
					if(target.IsKnockedDown && !target.IsGettingUp)
					{
						animController.PlayOnce(leapGroundAnimName);
					}
					else
					{
						animController.PlayOnce(leapAnimName);
					}
					animController.enabled = false;

					wolfState = WolfState.Leaping;
				}
				else
				{
					// Places the wolf 0.01 short of the target on z before the attack animation.
					Vector3 pos = lastPos;
					pos.z = target.CachedTransform.position.z - 0.01f;
					myTransform.position = pos;

					animController.PlayOnce(attackAnimName);
					animController.enabled = false;

					wolfState = WolfState.Attacking;
					
					// The lunge follows the current facing and is applied over attackLungeDuration
					// in LateUpdate.
					lungeVelocity = (direction > 0) ? attackLungeSpeed : -attackLungeSpeed;
					lungeTime = attackLungeDuration;
				}
			}
		}
		else if(wolfState == WolfState.Leaping)
		{
			// Eases toward the kill point by dt * 10 of the remaining gap each frame, about one
			// sixth per frame at 60 fps.
			myTransform.position = Vector3.Lerp(myTransform.position, target.CachedTransform.position + myTransform.rotation * Vector3.right * killOffsetX + (Vector3.forward * 0.005f), Mathf.Clamp01(dt * 10f));

			// The kill starts only after both leap animations have ended and the target is on the
			// ground; the wolf then snaps exactly to the kill point.
			if(!animController.IsPlaying(leapAnimName) && !animController.IsPlaying(leapGroundAnimName) && !target.IsAirborn)
			{
				myTransform.position = target.CachedTransform.position + myTransform.rotation * Vector3.right * killOffsetX + (Vector3.forward * 0.005f);
				
				animController.PlayOnce(killAnimName);
				
				targetDeadTime = 0;
				
				wolfState = WolfState.Killing;
			}
		}
		else if(wolfState == WolfState.Killing)
		{
			if(!animController.IsPlaying(killAnimName))
			{
				isRunning = true;
				animController.enabled = true;
				animController.ForceLooped();
				
				wolfState = WolfState.Retreating;
			}
		}
		else if(wolfState == WolfState.Dismounting)
		{
			// After jumpOffDelay seconds, a single jump-off lunge is set up in the facing
			// direction.
			if(jumpOffDelayTime < jumpOffDelay)
			{
				jumpOffDelayTime += dt;
				
				if(jumpOffDelayTime >= jumpOffDelay)
				{
					Debug.Log("" + direction);
					lungeVelocity = (direction > 0) ? jumpOffSpeed : -jumpOffSpeed;
					lungeTime = jumpOffAirDuration;
				}
			}

			if(!animController.IsPlaying(jumpOffAnimName))
			{
				isRunning = true;
				animController.enabled = true;
				animController.ForceLooped();
				
				wolfState = WolfState.Retreating;
			}
		}
		else if(wolfState == WolfState.Retreating)
		{
			needsNav = true;

			Vector2 screenBounds = CameraSystem.Instance.GetCameraBounds(-3f);

			// The bounds are read as a left x and a right x. Once the wolf is past either one, it
			// is removed.
			if(transform.position.x <= screenBounds.x || transform.position.x >= screenBounds.y)
			{
				Destroy(gameObject);
				return;
			}
			
			retreatRefreshTime -= dt;

			// Candidate retreat points are rebuilt every 0.25 seconds.
			if(retreatRefreshTime <= 0f)
			{
				retreatRefreshTime = 0.25f;

				// Candidates use a margin of -3.5, not the -3 used by the exit test above.
				screenBounds = CameraSystem.Instance.GetCameraBounds(-3.5f);

				retreatWaypoints.Clear();

				UnityEngine.AI.NavMeshPath locPath = new UnityEngine.AI.NavMeshPath();

				Vector3 castedPosition = Vector3.zero;
				// The wolf's position is projected down onto the navmesh and used as the path
				// goal; if that cast fails, the raw position is used.
				if(!NavUtils.Cast(transform.position + Vector3.up, transform.position - (Vector3.up * 5f), int.MaxValue, 1f, out castedPosition))
				{
					castedPosition = transform.position;
				}

				// Samples twenty z values, from 5 below the wolf up to 4.5 above it in steps of
				// 0.5. Each one is tried on both screen edges, and a point is kept only if a
				// complete path links it to the wolf.
				for(float z = transform.position.z - 5f; z < transform.position.z + 5f; z += 0.5f)
				{
					Vector3 pt = Vector3.zero;
					
					if(NavUtils.Cast(new Vector3(screenBounds.x, transform.position.y + 5f, z), new Vector3(screenBounds.x, transform.position.y - 5f, z), int.MaxValue, 1f, out pt))
					{
						locPath.ClearCorners();
						if(UnityEngine.AI.NavMesh.CalculatePath(pt, castedPosition, int.MaxValue, locPath))
						{
							if(locPath.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
							{
								retreatWaypoints.Add(pt);
							}
						}
					}
					
					if(NavUtils.Cast(new Vector3(screenBounds.y, transform.position.y + 5f, z), new Vector3(screenBounds.y, transform.position.y - 5f, z), int.MaxValue, 1f, out pt))
					{
						locPath.ClearCorners();
						if(UnityEngine.AI.NavMesh.CalculatePath(pt, castedPosition, int.MaxValue, locPath))
						{
							if(locPath.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
							{
								retreatWaypoints.Add(pt);
							}
						}
					}
				}

				if(retreatWaypoints.Count > 0)
				{
					// The random start is always replaced, because bestDist starts at
					// float.MaxValue. So the nearest candidate wins, and the first one found wins
					// a tie.
					Vector3 bestPos = retreatWaypoints[Random.Range(0, retreatWaypoints.Count)];
					
					float bestDist = float.MaxValue;
					
					for(int i = 0; i < retreatWaypoints.Count; i++)
					{
						float locDist = Vector3.Distance(transform.position, retreatWaypoints[i]);
						
						if(locDist < bestDist)
						{
							bestPos = retreatWaypoints[i];
							bestDist = locDist;
						}
					}
					
					UnityEngine.AI.NavMeshPath bestPath = new UnityEngine.AI.NavMeshPath();
					navWaypoints.Clear();
					// If no path is found, the corner list is empty and the wolf does not move
					// until the next refresh.
					UnityEngine.AI.NavMesh.CalculatePath(transform.position, bestPos, int.MaxValue, bestPath);
					
					if(bestPath.corners.Length > 0)
					{
						for(int i = 0; i < bestPath.corners.Length; i++)
						{
							navWaypoints.Add(bestPath.corners[i]);
						}
					}
				}
				else
				{
					Debug.LogWarning("There is literally nowhere for the wolf to run!");
				}
			}
		}
		else if(wolfState == WolfState.Attacking)
		{
			if(!animController.IsPlaying(attackAnimName))
			{
				if(target != null)
				{
					// Hands the target back to the enemy time scale, which StartAttack may have
					// switched to the wolf's.
					target.CurrentTimeScaleType = TimeScaleType.Enemy;
					target.enemyAnimation.timeScaleType = TimeScaleType.Enemy;
				}
				
				enemyDied = true;
				
				isRunning = true;
				animController.enabled = true;
				animController.ForceLooped();
				
				wolfState = WolfState.Retreating;
			}
		}
		else if(wolfState == WolfState.Waiting)
		{
			// Holds until the target has landed and finished getting up. It then retreats if the
			// target died meanwhile, or tries StartAttack again.
			if(!target.IsAirborn && !target.IsGettingUp)
			{
				if(target.Vitals.IsDead)
				{
					isRunning = true;
					
					wolfState = WolfState.Retreating;
				}
				else
				{
					target.CurrentTimeScaleType = TimeScaleType.Enemy;
					target.enemyAnimation.timeScaleType = TimeScaleType.Enemy;
					
					StartAttack();
				}
			}
		}
		
		// The over skeleton renders only while leaping, killing or dismounting.
		if(wolfState == WolfState.Leaping || wolfState == WolfState.Killing || wolfState == WolfState.Dismounting)
		{
			if(overSkeleton != null && !overSkeleton.enabled)
			{
				overSkeleton.enabled = true;
			}
		}
		else
		{
			if(overSkeleton != null && overSkeleton.enabled)
			{
				overSkeleton.enabled = false;
			}
		}
		
		if(moveLockTime > 0f)
		{
			moveLockTime = Mathf.Max(0f, moveLockTime - dt);
		}
		
		if(needsNav && moveLockTime > 0f)
		{
			needsNav = false;
		}
		
		if(needsNav && navWaypoints.Count > 0)
		{
			Vector3 pos = navWaypoints[0];
			
			float dist = Vector3.Distance(currentPos, pos);
			
			// Drops every waypoint already within destinationFudgeDistance. If all of them go, pos
			// and dist keep the last waypoint's values.
			while(dist < destinationFudgeDistance && navWaypoints.Count > 0)
			{
				navWaypoints.RemoveAt(0);
				
				if(navWaypoints.Count > 0)
				{
					// Check if destination is 'close enough' to the position
					pos = navWaypoints[0];
					dist = Vector3.Distance(currentPos, pos);
				}
			}
			
			float speed = (isRunning ? runSpeed : walkSpeed);

			// Make sure enemy doesn't overshoot their destination
			if((speed * dt) > dist)
			{
				// For example, at runSpeed 8 and dt 0.02 the step is 0.16. With 0.1 left to go,
				// speed becomes 5, so the step ends exactly on the waypoint.
				speed = dist / dt;
			}
			
			Vector3 direction = (pos - currentPos).normalized;
			Vector3 delta = direction * speed * dt;
			
			transform.Translate(delta);
		}

		lastVel = deltaVel;
	}

	void LateUpdate()
	{
		// Facing is frozen while killing. Otherwise it flips only when horizontal speed exceeds
		// restingSpeedLimit, and within that limit the previous facing stays.
		if(wolfState != WolfState.Killing)
		{
			int newDirection = direction;

			if(lastVel.x < -animController.restingSpeedLimit)
			{
				lastRotation = Quaternion.Euler(0f, 180f, 0f);
				newDirection = -1;
			}
			else if(lastVel.x > animController.restingSpeedLimit)
			{
				lastRotation = Quaternion.Euler(0f, 0f, 0f);
				newDirection = 1;
			}

			if(newDirection != direction)
			{
				direction = newDirection;
			}
		}

		float dt = TimeUtils.GetDeltaTime(TimeScaleType.Wolf);
		if(lungeTime > 0f)
		{
			transform.Translate(Vector3.right * lungeVelocity * dt);
			lungeTime -= dt;
		}

		// The facing rotation goes on the animated child, not on the root the movement code
		// translates.
		animatedObject.rotation = lastRotation;
	}

	public float Speed
	{
		get { return lastVel.magnitude; }
	}

	public bool TargetDead
	{
		// True only after the target has died and targetDeadCooldown unscaled seconds have passed.
		get { return enemyDied && targetDeadTime >= targetDeadCooldown; }
	}

	public float MoveLockTime
	{
		get { return moveLockTime; }
		set { moveLockTime = value; }
	}

	/// <summary>
	/// Returns false only when no path to the target can be found. In that case navWaypoints is
	/// left empty and the state is unchanged.
	/// </summary>
	public bool StartAttack()
	{
		if(target.IsAirborn || target.IsGettingUp)
		{
			target.CurrentTimeScaleType = TimeScaleType.Wolf;
			target.enemyAnimation.timeScaleType = TimeScaleType.Wolf;

			wolfState = WolfState.Waiting;
		}
		else
		{
			UnityEngine.AI.NavMeshPath locPath = new UnityEngine.AI.NavMeshPath();
			navWaypoints.Clear();

			// Aims at a point half of leapDistance from the target, on the wolf's side. With
			// leapDistance 1, a wolf at x = 5 and a target at x = 0 give x = 0.5.
			Vector3 pos = target.CachedTransform.position + (transform.position - target.CachedTransform.position).normalized * leapDistance * 0.5f;

			UnityEngine.AI.NavMesh.CalculatePath(transform.position, pos, int.MaxValue, locPath);

			if(locPath.corners.Length > 0)
			{
				for(int i = 0; i < locPath.corners.Length; i++)
				{
					navWaypoints.Add(locPath.corners[i]);
				}

				wolfState = WolfState.Running;
			}
			else
			{
				Debug.LogError("Could not find a way to attack the target!");
				return false;
			}
		}

		return true;
	}

	public void OnAttackSuccess(AttackZone attackZone, GameObject source)
	{
	}

	public void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		// Animation events act only in the matching state: pounce and attack while leaping, attack
		// while attacking, killsound and killeffect while killing.
		if(arg == "pounce" && wolfState == WolfState.Leaping)
		{
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Jump, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero, true);
			
			source.characterInput.Sensor.PlayVibration(VibrationType.HeavySwing);
		}
		else if(arg == "attack" && wolfState == WolfState.Leaping)
		{
			for(int i = 0; i < hitSoundNames.Length; i++)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(hitSoundNames[i], animatedObject);
			}

			NamedActionData.CreateAllActionEffects(gameObject, "kill", ActionEffectData.TriggerTime.Start, animatedObject, false, Vector3.zero, Vector3.zero, true);

			// The knock force is 2.5 in the facing direction.
			killDamageData.force = ((direction > 0) ? Vector3.right : -Vector3.right) * 2.5f;

			// Only a target with damage zones is killed. Its health is zeroed, its timing moves to
			// the wolf time scale, and the kill damage goes through its first zone.
			if(target.damageZones.Length > 0)
			{
				target.Vitals.Health = 0f;
                target.canDoubleBounce = false;

                target.extraDeathTime = 2f;

				target.CurrentTimeScaleType = TimeScaleType.Wolf;
				target.enemyAnimation.timeScaleType = TimeScaleType.Wolf;
				target.colorController.timeScaleType = TimeScaleType.Wolf;

				target.damageZones[0].NotifyDamage(gameObject, killDamageData, true);

				enemyDied = true;
			}
			
		}
		else if(arg == "attack" && wolfState == WolfState.Attacking)
		{
			for(int i = 0; i < hitSoundNames.Length; i++)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(hitSoundNames[i], animatedObject);
			}

			NamedActionData.CreateAllActionEffects(gameObject, "kill", ActionEffectData.TriggerTime.Start, animatedObject, false, Vector3.zero, Vector3.zero, true);
			
			ShakeEffect.Shake(target.animatedObject.gameObject, Vector3.right * 0.5f, 12f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(source.characterInput.playerNum);
			
			// The attack force is 3.5 in the facing direction, applied through the target's first
			// damage zone when it has one.
			attackDamageData.force = ((direction > 0) ? Vector3.right : -Vector3.right) * 3.5f;
			
			if(target.damageZones.Length > 0)
			{
				target.damageZones[0].NotifyDamage(gameObject, attackDamageData, true);
				
				ShakeEffect.Shake(target.gameObject, Vector3.right * 0.5f, 12f, 0.4f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(source.characterInput.playerNum);

				target.SendMessage("OnPostWolfAttack", source, SendMessageOptions.DontRequireReceiver);
			}
		}
		else if(arg == "killsound" && wolfState == WolfState.Killing)
		{
			for(int i = 0; i < killSoundNames.Length; i++)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(killSoundNames[i], animatedObject);
			}
			
			// Time-gated through the shared static timestamp.
			if(!string.IsNullOrEmpty(maulSoundName) && (Time.time - lastMaulSoundTime) >= 0.3f)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(maulSoundName, animatedObject);
				lastMaulSoundTime = Time.time;
			}
		}
		else if(arg == "killeffect" && wolfState == WolfState.Killing)
		{
			NamedActionData.CreateAllActionEffects(gameObject, "blood", ActionEffectData.TriggerTime.Start, attackEffectTarget, false, Vector3.zero, Vector3.zero, true);
			
			ShakeEffect.Shake(target.animatedObject.gameObject, Vector3.right * 0.3f, 12f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(source.characterInput.playerNum);
			
			ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.3f, 12f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position).SetVibrationMask(source.characterInput.playerNum);
		}
		else if(arg == "walksound" && !string.IsNullOrEmpty(footstepSoundName))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(footstepSoundName, transform);
		}
	}
}
