using UnityEngine;

/// <summary>
/// Moves a character from its RaycastCharacterInput: walks and runs in x and z, jumps, falls under
/// gravity down to the terminal velocity and lands on what a ray cast down from each foot finds in
/// the background layers. The brains stun it, pause it (hit-stop), push it with LungeVelocity and
/// read back its State, Velocity, facing and ground.
/// </summary>
public class RaycastCharacterController : MonoBehaviour
{
	// Rays start this far above each foot, so ground a little above the feet is still found.
	private const float RayStartHeight = 0.5f;

	public MovementDetails movement = new MovementDetails();
	public JumpDetails jump = new JumpDetails();
	public RaycastCharacterInput characterInput;
	public DirectionChecker directionChecker;
	public Transform[] feetColliders = new Transform[0];			// Rays are cast down from each foot; with none, from the transform
	public string[] backgroundLayerNames = new string[] { "Default" };	// The layers the character stands on
	public int passThroughLayer;
	public int climableLayer;
	public float gravityFactor = 1f;
	[HideInInspector]
	public bool controllerActive = true;							// While false the controller leaves the transform to others (tweens, grapples)

	private Vector3 velocity;
	private Vector3 lungeVelocity;
	private CharacterState state = CharacterState.IDLE;
	private bool grounded;
	private float stunTime;
	private float pauseTime;
	private float jumpHeldTime;
	private float lastJumpTime = -100f;
	private int jumpCount;
	private bool doubleJumpLocked;
	private Vector3[] lastFootHits = new Vector3[0];
	private bool[] lastFootHitValid = new bool[0];

	public Vector3 Velocity
	{
		get { return velocity; }
		set { velocity = value; }
	}

	/// <summary>
	/// Extra velocity the brains push the character with (knockbacks, knockdowns); it is added to the
	/// movement and ends when the character lands.
	/// </summary>
	public Vector3 LungeVelocity
	{
		get { return lungeVelocity; }
		set { lungeVelocity = value; }
	}

	public CharacterState State
	{
		get { return state; }
	}

	public int CurrentDirection
	{
		get { return directionChecker.CurrentDirection; }
	}

	public int BackgroundLayerMask
	{
		get { return LayerMask.GetMask(backgroundLayerNames); }
	}

	private void Awake()
	{
		if (characterInput == null)
		{
			characterInput = GetComponent<RaycastCharacterInput>();
		}
		if (directionChecker == null)
		{
			directionChecker = GetComponent<DirectionChecker>();
			if (directionChecker == null)
			{
				directionChecker = gameObject.AddComponent<DirectionChecker>();
			}
		}
	}

	private void Update()
	{
		float deltaTime = TimeUtils.GetDeltaTime(movement.timeScaleType);
		// A pause (hit-stop) freezes the character where it is, velocity and all.
		if (pauseTime > 0f)
		{
			pauseTime -= deltaTime;
			return;
		}
		if (!controllerActive)
		{
			return;
		}
		if (stunTime > 0f)
		{
			stunTime -= deltaTime;
		}

		bool hasInput = stunTime <= 0f && characterInput != null && characterInput.enabled;
		float x = hasInput ? characterInput.x : 0f;
		float z = hasInput ? characterInput.z : 0f;
		directionChecker.UpdateDirection(x);

		// Half input walks, full input (a dash) runs; without input the drag slows the character,
		// more on the ground than in the air.
		float drag = grounded ? movement.drag : jump.drag;
		float speed = (Mathf.Abs(x) >= 0.9f) ? movement.runSpeed : movement.walkSpeed;
		velocity.x = (x != 0f) ? Mathf.MoveTowards(velocity.x, Mathf.Sign(x) * speed, movement.acceleration * deltaTime) : velocity.x / drag;
		velocity.z = (z != 0f) ? Mathf.MoveTowards(velocity.z, Mathf.Sign(z) * movement.walkSpeed, movement.acceleration * deltaTime) : velocity.z / drag;

		if (hasInput && characterInput.jumpButtonDown && Time.time - lastJumpTime >= jump.jumpTimer)
		{
			int jumpsBefore = jumpCount;
			if (grounded)
			{
				velocity.y = jump.jumpVelocity;
				jumpCount = 1;
			}
			else if (jump.canDoubleJump && jumpCount < 2 && !doubleJumpLocked)
			{
				velocity.y = jump.doubleJumpVelocity;
				jumpCount = 2;
			}
			if (jumpCount != jumpsBefore || grounded)
			{
				grounded = false;
				lastJumpTime = Time.time;
				jumpHeldTime = jump.jumpHeldTime;
			}
		}
		// Holding the button keeps lifting the character for jumpHeldTime after the jump.
		if (jumpHeldTime > 0f && hasInput && characterInput.jumpButtonHeld)
		{
			velocity.y += jump.jumpFrameVelocity * deltaTime;
			jumpHeldTime -= deltaTime;
		}
		else
		{
			jumpHeldTime = 0f;
		}

		MoveInXZDirection(grounded);
		MoveInYDirection(grounded);

		if (!grounded)
		{
			state = (velocity.y <= 0f) ? CharacterState.FALLING : ((jumpCount == 2) ? CharacterState.DOUBLE_JUMPING : ((jumpCount == 1) ? CharacterState.JUMPING : CharacterState.AIRBORNE));
		}
		else if (stunTime > 0f)
		{
			state = CharacterState.STUNNED;
		}
		else if (x != 0f || z != 0f)
		{
			state = (Mathf.Abs(x) >= 0.9f) ? CharacterState.RUNNING : CharacterState.WALKING;
		}
		else
		{
			state = CharacterState.IDLE;
		}
	}

	/// <summary>
	/// Moves the transform one frame along x and z by the velocity and the lunge; in the air with
	/// lockZInAir only the lunge moves it along z.
	/// </summary>
	public void MoveInXZDirection(bool grounded)
	{
		float deltaTime = TimeUtils.GetDeltaTime(movement.timeScaleType);
		float z = (!grounded && movement.lockZInAir) ? lungeVelocity.z : velocity.z + lungeVelocity.z;
		transform.position += new Vector3(velocity.x + lungeVelocity.x, 0f, z) * deltaTime;
	}

	/// <summary>
	/// Moves the transform one frame along y: a grounded character stays on the ground (or starts
	/// falling when it has walked off it); otherwise gravity pulls it down to the terminal velocity
	/// until a foot ray finds ground within this frame's fall, where it lands.
	/// </summary>
	public void MoveInYDirection(bool grounded)
	{
		float deltaTime = TimeUtils.GetDeltaTime(movement.timeScaleType);
		float groundOffset;
		if (grounded && velocity.y <= 0f)
		{
			if (CastGround(movement.skinSize, out groundOffset))
			{
				transform.position += Vector3.up * groundOffset;
				velocity.y = 0f;
				return;
			}
			velocity.y = jump.fallVelocity;
		}

		velocity.y = Mathf.Max(velocity.y + Physics.gravity.y * gravityFactor * deltaTime, movement.terminalVelocity);
		float fall = velocity.y * deltaTime;
		if (fall <= 0f && CastGround(movement.skinSize - fall, out groundOffset))
		{
			transform.position += Vector3.up * groundOffset;
			velocity.y = 0f;
			lungeVelocity = Vector3.zero;
			jumpCount = 0;
			doubleJumpLocked = false;
			this.grounded = true;
			return;
		}
		transform.position += Vector3.up * fall;
		this.grounded = false;
	}

	/// <summary>
	/// True when a foot has ground within the skin (plus extraDistance) below it; a character moving
	/// up is not grounded unless ignoreVelocity is set.
	/// </summary>
	public bool IsGrounded(float extraDistance = 0f, bool ignoreVelocity = false)
	{
		float groundOffset;
		return (ignoreVelocity || velocity.y <= 0f) && CastGround(movement.skinSize + extraDistance, out groundOffset);
	}

	/// <summary>
	/// Stops the movement from input for the time given; Stun(0) just stops it now.
	/// </summary>
	public void Stun(float time)
	{
		stunTime = time;
		velocity.x = 0f;
		velocity.z = 0f;
	}

	/// <summary>
	/// Freezes the character for the time given (a hit-stop); Pause(0) lets it go again.
	/// </summary>
	public void Pause(float time)
	{
		pauseTime = time;
	}

	/// <summary>
	/// Sets the state now, before the next frame works it out again; stopMovement also ends the
	/// movement from input.
	/// </summary>
	public void ForceSetCharacterState(CharacterState newState, bool stopMovement)
	{
		state = newState;
		if (stopMovement)
		{
			velocity.x = 0f;
			velocity.z = 0f;
		}
	}

	/// <summary>
	/// No double jump until the character lands again.
	/// </summary>
	public void LockDoubleJumpCount()
	{
		doubleJumpLocked = true;
	}

	/// <summary>
	/// Where foot i last found ground, kept while the character is in the air.
	/// </summary>
	public bool GetLastFootCollision(int i, out Vector3 point)
	{
		point = (i < lastFootHits.Length) ? lastFootHits[i] : Vector3.zero;
		return i < lastFootHitValid.Length && lastFootHitValid[i];
	}

	/// <summary>
	/// Casts down from each foot; true when one finds ground within distance below it, with
	/// groundOffset the rise from that foot to the highest ground found.
	/// </summary>
	private bool CastGround(float distance, out float groundOffset)
	{
		if (lastFootHits.Length != feetColliders.Length)
		{
			lastFootHits = new Vector3[feetColliders.Length];
			lastFootHitValid = new bool[feetColliders.Length];
		}
		groundOffset = float.MinValue;
		int mask = BackgroundLayerMask;
		for (int i = 0; i < Mathf.Max(feetColliders.Length, 1); i++)
		{
			Vector3 foot = (feetColliders.Length > 0) ? feetColliders[i].position : transform.position;
			RaycastHit hit;
			if (Physics.Raycast(foot + Vector3.up * RayStartHeight, -Vector3.up, out hit, RayStartHeight + distance, mask, QueryTriggerInteraction.Ignore))
			{
				groundOffset = Mathf.Max(groundOffset, hit.point.y - foot.y);
				if (i < feetColliders.Length)
				{
					lastFootHits[i] = hit.point;
					lastFootHitValid[i] = true;
				}
			}
		}
		return groundOffset > float.MinValue;
	}
}
