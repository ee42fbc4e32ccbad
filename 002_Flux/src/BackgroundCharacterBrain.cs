/*
 * Controls a scenery character that idles with random animations, walks or runs along NavMesh
 * paths, and dies from a single qualifying hit. MoveTo builds a path to the nearest walkable point
 * and switches to Moving. Update steps along the waypoints and returns to Idle on arrival, and
 * LateUpdate turns the body toward its x velocity and applies any lunge. The child DamageZones
 * registered in Awake report hits to OnDamaged. A floor-capable player hit spawns effects, sound,
 * gore chunks and a blood decal, then destroys the object 0.1 s later. The Custom state has no
 * per-frame behaviour here.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class BackgroundCharacterBrain : MonoBehaviour
{
	public enum BrainState
	{
		Idle,
		Moving,
		Custom
	}

	public BackgroundCharacterSpineAnimationController animController;
	public Transform animatedObject;

	public float walkSpeed = 3.0f;
	public float runSpeed = 5.0f;
	/// <summary>
	/// Distance at which a waypoint counts as reached.
	/// </summary>
	public float destinationFudgeDistance = 0.1f;
	/// <summary>
	/// Idle seconds between random idle animations. Awake and OnMoveComplete start the timer at a
	/// random point in 0..cooldown.
	/// </summary>
	public float idleAnimationCooldown = 8f;

	public GameObject[] bloodSplatterPrefabs;

	public GameObject stateLabelParent;
	public Text stateLabel;

	/// <summary>
	/// With no names, no idle animation is ever played.
	/// </summary>
	public string[] idleAnimNames;

	protected BrainState currentState;
	protected Vector3 moveTarget = Vector3.zero;

	protected NavMeshAgent navAgent;
	protected Transform myTransform;
	protected float idleAnimationTime = 0;

	protected float lungeVelocity;
	/// <summary>
	/// Lunge state applied in LateUpdate. A non-positive lungeTime means no lunge, and nothing in
	/// this class sets it.
	/// </summary>
	protected float lungeTime = -1.0f;

	protected string currentIdleAnimName = string.Empty;
	protected bool isRunning = false;
	/// <summary>
	/// Facing, -1 or 1 after the first turn and 0 until then.
	/// </summary>
	protected int direction;

	protected Vector3 lastPos = Vector3.zero;
	protected Vector3 lastVel = Vector3.zero;

	private List<Vector3> navWaypoints = new List<Vector3>();
	private NavMeshPath navPath;

	private List<GameObject> chunkPrefabs;
	/// <summary>
	/// Static, so all characters share it and deaths within 0.1 s of each other play one sound.
	/// </summary>
	private static float lastDeathSoundTime = 0;

	protected virtual void Awake()
	{
		navAgent = GetComponent<NavMeshAgent>();
		myTransform = GetComponent<Transform>();
		navPath = new NavMeshPath();
		idleAnimationTime = UnityEngine.Random.Range(0, idleAnimationCooldown);

		DamageZone[] damageZones = GetComponentsInChildren<DamageZone>();
		for (int i = 0; i < damageZones.Length; i++)
		{
			// Each child zone reports hits to OnDamaged and names this character as its source.
			damageZones[i].OnDamaged += new DamageZone.DamagedDelegate(OnDamaged);
			damageZones[i].source = myTransform;
		}

		chunkPrefabs = GlobalUtils.LoadChunkPrefabs(ChunkType.GoreMedium);
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		float deltaTime = TimeUtils.GetDeltaTime(TimeScaleType.World);

		// Velocity is displacement over frame time: moving 0.05 in a 0.01 s frame gives 5 units
		// per second.
		Vector3 newVel = (myTransform.position - lastPos) / deltaTime;
		lastPos = myTransform.position;
		lastVel = Vector3.zero;

		if (currentState == BrainState.Idle)
		{
			// The idle timer runs only while no idle animation is playing, and a playing one
			// resets it to 0. When the timer reaches the cooldown, a random name is played.
			if (string.IsNullOrEmpty(currentIdleAnimName) || !animController.IsPlaying(currentIdleAnimName))
			{
				if (idleAnimNames.Length > 0)
				{
					idleAnimationTime += deltaTime;
					if (idleAnimationTime >= idleAnimationCooldown)
					{
						currentIdleAnimName = idleAnimNames[UnityEngine.Random.Range(0, idleAnimNames.Length)];
						animController.PlayOnce(currentIdleAnimName);
					}
				}
				else
					idleAnimationTime = 0;
			}
			else
				idleAnimationTime = 0;
		}
		else if (currentState == BrainState.Moving)
		{
			if (navWaypoints.Count > 0)
			{
				Vector3 nextPoint = navWaypoints[0];
				float remainingDistanceToStep = Vector3.Distance(myTransform.position, nextPoint);
				// Drops every waypoint already within the fudge distance, so several close corners
				// can be passed in one frame.
				while (remainingDistanceToStep < destinationFudgeDistance && navWaypoints.Count > 0)
				{
					navWaypoints.RemoveAt(0);
					if (navWaypoints.Count > 0)
					{
						nextPoint = navWaypoints[0];
						remainingDistanceToStep = Vector3.Distance(myTransform.position, nextPoint);
					}
				}

				float moveDistance = isRunning ? runSpeed : walkSpeed;
				// Stops at the corner instead of overshooting it.
				if (moveDistance * deltaTime > remainingDistanceToStep)
					moveDistance = remainingDistanceToStep / deltaTime;
				Vector3 direction = (nextPoint - transform.position).normalized;
				Vector3 frameDistance = direction * moveDistance * deltaTime;

				// Without an enabled NavMeshAgent, the move is a Translate along the object's own
				// axes. Otherwise the agent applies the move.
				if (navAgent == null || !navAgent.enabled)
					transform.Translate(frameDistance);
				else
					navAgent.Move(frameDistance);

				// Completes only after the last waypoint is consumed and the character is within
				// the fudge distance of it.
				if (Vector3.Distance(transform.position, nextPoint) <= destinationFudgeDistance && navWaypoints.Count == 0)
					OnMoveComplete();
			}
		}
		else if (currentState == BrainState.Custom)
		{
		}

		lastVel = newVel;

		if (stateLabelParent != null)
		{
			// Shows the state label only in developer mode and keeps it unrotated.
			if (stateLabelParent.activeSelf && !GlobalVariables.developerMode)
				stateLabelParent.SetActive(false);
			else if (!stateLabelParent.activeSelf && GlobalVariables.developerMode)
				stateLabelParent.SetActive(true);

			if (GlobalVariables.developerMode)
				stateLabelParent.transform.rotation = Quaternion.identity;
		}
	}

	private void LateUpdate()
	{
		// determine rotation of body
		if (currentState == BrainState.Moving || currentState == BrainState.Custom)
		{
			Quaternion newRot = animatedObject.rotation;
			int newDir = direction;
			// Speeds within restingSpeedLimit keep the current facing. Beyond it, the body turns
			// to 180 or 0 degrees about y, and only on a change.
			if (lastVel.x < -animController.restingSpeedLimit)
			{
				newRot = Quaternion.Euler(0, 180, 0);
				newDir = -1;
			}
			else if (lastVel.x > animController.restingSpeedLimit)
			{
				newRot = Quaternion.Euler(0, 0, 0);
				newDir = 1;
			}

			if (newDir != direction)
			{
				direction = newDir;
				animatedObject.rotation = newRot;
			}
		}

		float deltaTime = TimeUtils.GetDeltaTime(TimeScaleType.World);
		// The lunge moves along local x until lungeTime runs out, whatever the state.
		if (lungeTime > 0.0f)
		{
			transform.Translate(Vector3.right * lungeVelocity * deltaTime);
			lungeTime -= deltaTime;
		}
	}

	protected virtual void OnMoveComplete()
	{
		// Clearing the name lets the idle branch pick a new animation.
		currentIdleAnimName = string.Empty;
		currentState = BrainState.Idle;
		idleAnimationTime = UnityEngine.Random.Range(0, idleAnimationCooldown);
	}

	protected void OnDamaged(GameObject source, DamageData damageData)
	{
		// Only a hit from a Player-tagged source that can hit floored targets kills. Other damage
		// is ignored.
		if (source.CompareTag("Player") && damageData.CanHitFloored)
		{
			CustomActionData.CreateAllActionEffects(gameObject, 
			                                        CustomActionData.ActionDataType.Death, 
			                                        ActionEffectData.TriggerTime.Start, 
			                                        animatedObject);
			if (Time.realtimeSinceStartup - lastDeathSoundTime > 0.1f)
			{
				AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Death);
				lastDeathSoundTime = Time.realtimeSinceStartup;
			}
			// Spawns three to five chunks, since the int overload of Random.Range excludes its
			// upper bound.
			SpawnGoreChunks(6, 8, UnityEngine.Random.Range(3, 6), myTransform.position + Vector3.up);

			RaycastHit hit;
			// Casts down up to 5 units from one unit above the character, on the Default layer and
			// ignoring triggers, to find ground for the decal.
			if (bloodSplatterPrefabs.Length > 0 && Physics.Raycast(myTransform.position + Vector3.up, -Vector3.up, out hit, 5.0f, 1 << LayerMask.NameToLayer("Default"), QueryTriggerInteraction.Ignore))
			{
				bool blockedBlood = false;
				// A BlockBloodEffectsZone trigger within 0.5 of the hit point suppresses the
				// decal.
				Collider[] checkColliders = Physics.OverlapSphere(hit.point, 0.5f, 1 << LayerMask.NameToLayer("Trigger"));
				for (int i = 0; i < checkColliders.Length; i++)
				{
					if (checkColliders[i].GetComponent<BlockBloodEffectsZone>() != null)
					{
						blockedBlood = true;
						break;
					}
				}

				if (!blockedBlood)
				{
					GameObject bloodPrefab = bloodSplatterPrefabs[UnityEngine.Random.Range(0, bloodSplatterPrefabs.Length)];
					// The decal is spawned flat, spun randomly about world y, tilted 25 degrees
					// about world x, and scaled 0.75 to 1.25.
					Transform effect = PathologicalGames.PoolManager.Pools["Blood"].Spawn(bloodPrefab, hit.point, Quaternion.Euler(90, 0, 0));
					effect.Rotate(0, UnityEngine.Random.Range(0f, 359f), 0, Space.World);
					effect.Rotate(25, 0, 0, Space.World);
					effect.localScale = Vector3.one * UnityEngine.Random.Range(0.75f, 1.25f);
				}
			}

			ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.75f, 12.0f, 0.1f, 0.0f, ShakeEffect.ShakeTarget.Position);
			Destroy(gameObject, 0.1f);
		}
	}

	protected void SpawnGoreChunks(float minForce, float maxForce, int chunkCount, Vector3 startPos)
	{
		for (int i = 0; i < chunkCount; i++)
		{
			// An upward speed in min..max is tilted up to 60 degrees either way, then more upward
			// speed is added according to its y part. Speed 7 tilted 60 degrees has y 3.5, which
			// clamps to 1, adding the full maxForce of 8.
			Vector3 force = Vector3.up * UnityEngine.Random.Range(minForce, maxForce);
			force = (Quaternion.Euler(0, 0, UnityEngine.Random.Range(-60.0f, 60))) * force;
			force += Vector3.up * maxForce * Mathf.Clamp01(Vector3.Dot(Vector3.up, force));

			GameObject chunk = chunkPrefabs[UnityEngine.Random.Range(0, chunkPrefabs.Count)];
			if (chunk != null)
			{
				GameObject inst = PathologicalGames.PoolManager.Pools["Dismembers"].Spawn(chunk, startPos + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f), Quaternion.identity).gameObject;

				Rigidbody rigidBody = inst.GetComponent<Rigidbody>();
				Quaternion rotMod = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-30f, 30f));
				// Tilts up to 30 degrees more and sets a random z speed in -1..1.
				force = rotMod * force;
				force.z = UnityEngine.Random.Range(-1f, 1f);
				rigidBody.velocity = force;
				// Spins about z at a high random rate in a random direction.
				rigidBody.angularVelocity = new Vector3(0, 0, (UnityEngine.Random.value < 0.5f ? UnityEngine.Random.Range(-900f, -700f) : UnityEngine.Random.Range(900f, 720f)));

				//Variables
				tk2dSprite chunkSprite = inst.GetComponentInChildren<tk2dSprite>();
				float scaleMod = UnityEngine.Random.Range(0.75f, 1.1f);
				Vector3 changeScale = Vector3.one;
				changeScale.x *= scaleMod;
				changeScale.y *= scaleMod;
				chunkSprite.transform.localScale = changeScale;
			}
		}
	}

	public virtual float Speed
	{
		get
		{
			return lastVel.magnitude;
		}
	}

	/// <summary>
	/// Replaces any current path. If the nearest walkable point within 0.25 or the complete path
	/// cannot be found, the waypoints stay empty and the state is unchanged.
	/// </summary>
	public void MoveTo(Vector3 pos, bool run = false)
	{
		navWaypoints.Clear();

		// calculate target position so that character is as close as possible to the desired position without colliding with any props
		Vector3 targetPos = Vector3.zero;
		
		if (NavUtils.GetNearestPosition(pos, 0.25f, 1 << NavMesh.GetAreaFromName("Walkable"), out targetPos))
		{
			navPath.ClearCorners();
			if (NavMesh.CalculatePath(myTransform.position, targetPos, int.MaxValue, navPath) && navPath.status == NavMeshPathStatus.PathComplete)
			{
				for (int i = 0; i < navPath.corners.Length; i++)
				{
					// The first corner is dropped when it lies within 0.25 of the character.
					if (i > 0 || Vector3.Distance(navPath.corners[i], myTransform.position) > 0.25f)
						navWaypoints.Add(navPath.corners[i]);
				}
				currentState = BrainState.Moving;
				isRunning = run;

				// When the requested gait has no animation name, the other gait is used instead.
				if (isRunning && string.IsNullOrEmpty(animController.runAnimName))
					isRunning = false;
				else if (!isRunning && string.IsNullOrEmpty(animController.walkAnimName))
					isRunning = true;
			}
		}
	}

	protected virtual void OnDrawGizmosSelected()
	{}
}
