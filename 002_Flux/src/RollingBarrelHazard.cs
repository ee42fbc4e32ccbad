/*
 * Drives a thrown hazard through three states: Throw moves it from Idle to Falling, where gravity
 * pulls it down and each landing reflects part of its vertical speed, and after maxBounces
 * landings it switches to Rolling, moving horizontally while snapping to the ground. In either
 * moving state a near-vertical surface ahead destroys it; so do falling below the death floor,
 * outliving maxLifetime and, per the destroyOn flags, the hit callbacks. Hit-stop time set in
 * OnHit freezes the whole update, and the base hazard update is held back until spawnCooldown runs
 * out.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class RollingBarrelHazard : Hazard
{
	enum State
	{
		Idle,
		Falling,
		Rolling
	}

	private State currentState = State.Idle;
	public tk2dSpriteAnimator animator = null; 
	public TimeScaleType timeScaleType = TimeScaleType.Global;
	public Vector3 gravity = Vector3.zero;
	public Vector3 sensorOffset = Vector3.zero;
	public float sensorDownDistance = 0.5f;
	public float sensorForwardDistance = 0.5f;
	public float terminalVelocity = -20.0f;
	public float maxRollingSpeed = 1.0f;
	public float maxRollingFPS = 30.0f;
	public float maxLifetime = 100;
	public int maxBounces = 1;
	public bool destroyOnHit = true;
	public bool destroyOnDestructibles = true;
	public bool destroyOnIndestructibles = true;
	public string bounceSoundName = string.Empty;

	private Vector3 velocity = Vector3.zero;
	private int hitLayerMask = -1;
	private int currentBounces = 0; 
	private float pauseTime = 0;
	private float currentLifetime = 0;
	/// <summary>
	/// Counted down only on unpaused frames.
	/// </summary>
	private float spawnCooldown = 0.5f;

	/// <summary>
	/// Calling again restarts falling with the new velocity but keeps the bounce count.
	/// </summary>
	public void Throw(Vector3 vel) {
		velocity = vel;
		currentState = State.Falling;
	} 

	protected override void Awake()
	{
		base.Awake();
		hitLayerMask = 1 << LayerMask.NameToLayer("Default");
		if(animator == null) animator = GetComponent<tk2dSpriteAnimator>(); 
		spawnCooldown = 0.5f;
	} 

	/// <summary>
	/// Points along horizontal travel; with no horizontal speed Normalize yields a zero vector.
	/// </summary>
	protected override Vector3 GetDamageForceVector3(DamageZone damageZone) {
		Vector3 dir = velocity;
		dir.y = 0;
		dir.Normalize();
		return dir;
	}

	protected override void OnHit(DamageZone damageZone)
	{
		// Hit stop applies even when the barrel survives the hit.
		pauseTime = hitStopDuration;
		if(destroyOnHit) {
			AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Death);
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
			GameObject.Destroy(gameObject);
		}
	} 
	
	protected override void OnDestructibleHit (DamageZone damageZone)
	{
		if(destroyOnDestructibles) {
			AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Death);
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
			GameObject.Destroy(gameObject);
		}
	}
	
	protected override void OnIndestructibleHit (DamageZone damageZone)
	{
		if(destroyOnIndestructibles) {
			AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Death);
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
			GameObject.Destroy(gameObject);
		}
	}

	protected override void Update()
	{
		if(transform.position.y <= -250.0f) {
			Debug.Log("Projectile fallen below death floor; DIE!!!!!!");
			GameObject.Destroy(gameObject);
			return;
		}
		// While paused the animation is frozen and lifetime, movement and the base update all
		// stop.
		pauseTime -= TimeUtils.GetDeltaTime(timeScaleType);
		if(pauseTime > 0) {
			if(animator != null) animator.ClipFps = 0; 
			return;
		}

		spawnCooldown -= TimeUtils.GetDeltaTime(timeScaleType);
		currentLifetime += TimeUtils.GetDeltaTime(timeScaleType);
		if(currentLifetime >= maxLifetime) {
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
			GameObject.Destroy(gameObject);
			return;
		} 
		if(currentState != State.Idle) {
			// With maxRollingSpeed 1 and maxRollingFPS 30, a horizontal speed of 0.5 plays at 15
			// fps and anything above 1 is clamped to 30.
			float vel = Mathf.Abs(velocity.x);
			animator.ClipFps = maxRollingFPS * Mathf.Clamp01(vel / maxRollingSpeed);
		}
		if(currentState == State.Falling) {
			float deltaTime = TimeUtils.GetDeltaTime(timeScaleType);
			Vector3 newVel = velocity + gravity * deltaTime;
			// Only downward speed is clamped, at -20 by default.
			if(newVel.y < terminalVelocity) newVel.y = terminalVelocity;
			velocity = newVel;
			Vector3 projectedVelocity = velocity;
			transform.Translate(projectedVelocity * deltaTime, Space.World);
			if(velocity.y < 0) {
				RaycastHit[] hits;
				// The ray starts 2·|vy| above the sensor point and is lengthened by the same
				// amount, so its end stays sensorDownDistance below while fast falls still find
				// ground they sank into. At vy = -10 it starts 20 units up and is 20.5 long.
				float casterRadius = Mathf.Abs(velocity.y) * 2;
				hits = Physics.RaycastAll(transform.position + sensorOffset + Vector3.up * casterRadius, -Vector3.up, sensorDownDistance + casterRadius, hitLayerMask);
				for(int i = 0; i < hits.Length; i++) {
					// RaycastAll returns hits unordered, so the first hit passing this filter in
					// array order is used.
					if(hits[i].transform != transform && Vector3.Dot(velocity, hits[i].normal) < 0.5f && hits[i].transform.gameObject.layer != LayerMask.NameToLayer("DamageTrigger")  && hits[i].collider.GetComponent<IgnoreProjectile>() == null && hits[i].collider.GetComponent<Projectile>() == null && hits[i].collider.GetComponent<Weapon>() == null) {
						transform.position = new Vector3(transform.position.x, hits[i].point.y + sensorDownDistance, transform.position.z);
						if(velocity.y < 0) {
							// Each landing reverses the downward speed and keeps three quarters of
							// it: -8 becomes 6.
							velocity.y = -velocity.y * 0.75f;
							currentBounces ++;
						}
						// With the default maxBounces of 1 the first landing ends falling;
						// horizontal speed carries into rolling.
						if(currentBounces >= maxBounces) {
							velocity.y = 0;
							currentState = State.Rolling;
						}
						CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Land, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
						if(!string.IsNullOrEmpty(bounceSoundName)) {
							// Volume is full inside the camera's x bounds and fades linearly
							// outside: with bounds 0 to 20, x = 30 is 10 past, half the width,
							// giving 0.5; 20 or more past gives 0.
							float distanceMult = 1;
							Vector2 camBounds = CameraSystem.Instance.GetCameraBounds(1);
							if(transform.position.x < camBounds.x || transform.position.x > camBounds.y) {
								float dist = Mathf.Min(Mathf.Abs(transform.position.x - camBounds.x), Mathf.Abs(transform.position.x - camBounds.y));
								distanceMult = Mathf.Lerp(1, 0, Mathf.Clamp01(dist / (camBounds.y - camBounds.x)));
							}
							DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(bounceSoundName, transform, false, distanceMult);
						}
						break;
					}
				}
			}
		} else if(currentState == State.Rolling) {
			float deltaTime = TimeUtils.GetDeltaTime(timeScaleType);
			transform.Translate(velocity * deltaTime, Space.World);
			RaycastHit[] hits;
			// If no ground is found the barrel keeps its height and stays in Rolling.
			hits = Physics.RaycastAll(transform.position + sensorOffset, -Vector3.up, sensorDownDistance, hitLayerMask);
			for(int i = 0; i < hits.Length; i++) {
				if(hits[i].transform != transform && Vector3.Dot(velocity, hits[i].normal) < 0.5f && hits[i].transform.gameObject.layer != LayerMask.NameToLayer("DamageTrigger")  && hits[i].collider.GetComponent<IgnoreProjectile>() == null && hits[i].collider.GetComponent<Projectile>() == null && hits[i].collider.GetComponent<Weapon>() == null) {
					transform.position = new Vector3(transform.position.x, hits[i].point.y + sensorDownDistance, transform.position.z);
					break;
				}
			}
		}
		if(currentState == State.Rolling || currentState == State.Falling) {
			RaycastHit[] hits;
			// Faces left when x velocity is zero. A near-vertical surface ahead destroys the
			// barrel whatever the destroyOn flags are, and this filter skips fewer colliders than
			// the ground checks.
			hits = Physics.RaycastAll(transform.position + sensorOffset, velocity.x > 0 ? Vector3.right : -Vector3.right, sensorForwardDistance, hitLayerMask);
			for(int i = 0; i < hits.Length; i++) {
				if(hits[i].transform != transform && Mathf.Abs(Vector3.Dot(Vector3.right, hits[i].normal)) > 0.75f && hits[i].collider.GetComponent<Projectile>() == null && hits[i].collider.GetComponent<Weapon>() == null) {
					AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Death);
					CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
					GameObject.Destroy(gameObject);
					break;
				}
			}
		}

		if(spawnCooldown <= 0) base.Update(); 
	}
	
	
	/// <summary>
	/// The forward line is always drawn to the right, whatever the travel direction.
	/// </summary>
	protected override void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position + sensorOffset, transform.position + sensorOffset - Vector3.up * sensorDownDistance);
		Gizmos.DrawLine(transform.position + sensorOffset, transform.position + sensorOffset + Vector3.right * sensorForwardDistance);
		base.OnDrawGizmosSelected();
	}
} 
