/*
 * Fires arcing projectiles at a chosen target, preceded by an optional ground highlight where the
 * shot is predicted to land. Update counts down the startup delay, then calls TriggerFire once the
 * randomized interval elapses; TriggerFire picks and jitters an aim point and starts FireVolley,
 * which waits a frame, chooses the spawn offset nearest the aim point, and simulates the arc. From
 * that simulation it schedules DelayedShoot, which spawns the projectile shootDelay seconds later,
 * and positions a pooled highlight. The chosen offset is shared with ShootArrow through
 * selectedSpawnOffset, and listeners learn of each shot through OnArrowFired.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProjectileSpawner : MonoBehaviour 
{
	// Callback with no params. Called after arrow has been fired.
	public event System.Action OnArrowFired;

	/// <summary>
	/// Pool entry for one highlight instance, caching its transform, the TimedSetActive that hides
	/// it again, and its animators so reuse needs no component lookups.
	/// </summary>
	public struct HazardHighlight {
		public GameObject inst;
		public Transform trans;
		public TimedSetActive setActiveComp;
		public tk2dSpriteAnimator[] spriteAnimators;
	}
	
	public enum TargetType {
		RandomPlayer,
		Explicit
	}

	public bool breakOnShoot;

	// Display a danger prompt when arrows spawn.
	public bool showDangerPrompt;

	// Instantiate and enable the arrow highlight prefabs at the start of gameplay.
	public bool preloadHighlight;

	public TargetType targetType;
	public Vector3 targetAimOffset = Vector3.up;
	public Vector3 highlightTargetOffset = -Vector3.up;
	public Vector3 highlightSpawnOffset = Vector3.zero;

	// Explicit target to fire arrow at, if target type is explicit.
	public GameObject target;

	/// <summary>
	/// Candidate launch points relative to this transform; FireVolley uses whichever lies closest
	/// to the aim point, and an empty array launches from the transform itself.
	/// </summary>
	public Vector3[] spawnOffsets;
	
	/// <summary>
	/// Each interval is drawn from [minInterval, maxInterval] on Awake, OnEnable and after every
	/// accepted shot.
	/// </summary>
	public float maxInterval = 1.0f;
	public float minInterval = 1.0f;
	
	// Delay on startup before first firing.
	public float delay;
	
	/// <summary>
	/// Targets whose horizontal x distance exceeds the absolute value of this are ignored entirely.
	/// </summary>
	public float maxAggroRange;	
	/// <summary>
	/// Aim points farther than this along x are pulled in to exactly this distance, keeping the
	/// side the target is on.
	/// </summary>
	public float maxShootRange = 10;
	
	public float arrowSpeed = 30;

	// How much extra time before an arrow actually fires after the highlight appears
	public float shootDelay = 0.5f;
	public float varianceX = 3.0f;
	public float varianceZ = 3.0f;
	
	/// <summary>
	/// Positive values cap the downward speed in the flight simulation and are passed to the
	/// projectile; zero or negative disables the cap.
	/// </summary>
	public float terminalVelocity = -1;
	
	// The usual way to compensate for enemies targeting horizontally is to scale the highlight
	// difference by this amount.
	public float highlightDistanceFudgeFactor;
	
	public GameObject arrowPrefab;
	public GameObject highlightPrefab;

	public TimeScaleType timeScaleType = TimeScaleType.World;

	public float highlightPrefabDuration = 1;

	// List of tags to which damages are dispatched.
	public string[] damageTags;

	// Control override source for damages.
	[HideInInspector]
	public GameObject overrideSource;
	
	/// <summary>
	/// Written by FireVolley and read by ShootArrow, so a shot uses whatever offset was selected
	/// most recently when it actually spawns.
	/// </summary>
	protected Vector3 selectedSpawnOffset = Vector3.zero;
	
	/// <summary>
	/// Time since the last accepted shot; starts equal to the interval so the first shot comes as
	/// soon as the delay ends.
	/// </summary>
	float currentTime = 0;
	float currentInterval = 1.0f;
	private GameObject lastSelectedTarget;

	public GameObject LastSelectedTarget {
		get { return lastSelectedTarget; }
	}

	/// <summary>
	/// Highlight instances owned by this spawner; inactive entries are reused and all are destroyed
	/// with the spawner.
	/// </summary>
	List<HazardHighlight> hazardHighlights = new List<HazardHighlight>();
	
	void Awake() {
		currentInterval = Random.Range(minInterval, maxInterval);
		currentTime = currentInterval;

		
		// Building one highlight up front and deactivating it means the first volley reuses it
		// instead of instantiating mid-game.
		if (preloadHighlight && highlightPrefab) {
			HazardHighlight hazardHighlight = new HazardHighlight();
			GameObject inst = (GameObject)Instantiate(highlightPrefab, Vector3.zero, Quaternion.identity);
			
			hazardHighlight.inst = inst;
			hazardHighlight.trans = inst.transform;
			hazardHighlight.setActiveComp = inst.GetComponent<TimedSetActive>();
			
			if (!hazardHighlight.setActiveComp) {
				hazardHighlight.setActiveComp = inst.AddComponent<TimedSetActive>();
			}
			
			// Hides the highlight after highlightPrefabDuration; each later reuse overwrites this
			// with shootDelay plus the predicted flight time.
			hazardHighlight.setActiveComp.delay = highlightPrefabDuration;
			hazardHighlight.setActiveComp.setEnabled = false;
			hazardHighlight.setActiveComp.destroyComponent = false;
			hazardHighlight.setActiveComp.objects = new GameObject[]{inst};
			hazardHighlight.spriteAnimators = inst.GetComponentsInChildren<tk2dSpriteAnimator>();
			inst.SetActive(false);
			hazardHighlights.Add(hazardHighlight);
		}
	}
	
	void OnEnable() {
		currentInterval = Random.Range(minInterval, maxInterval);
	}
	
	void OnDestroy() {
		// Highlights are separate root objects, so they would outlive the spawner without this
		// cleanup.
		for (int i = 0; i < hazardHighlights.Count; i++) {
			if (hazardHighlights[i].inst != null) {
				Destroy(hazardHighlights[i].inst);
			}
		}
	}

	void Update()
	{
		delay -= TimeUtils.GetDeltaTime(timeScaleType);
		if (delay <= 0)
		{
			currentTime += TimeUtils.GetDeltaTime(timeScaleType);
			// If the target stays out of aggro range, TriggerFire does not reset currentTime, so
			// it is retried every frame until someone comes in range.
			if (currentTime >= currentInterval)
			{
				TriggerFire();
			}
		}
	}
	
	public void TriggerFire() {
		GameObject targetObject = null;
		if (targetType == TargetType.RandomPlayer) {
			if(AIBlackboard.Instance.Players.Count > 0) {
				// The int overload excludes the upper bound, so the index is always in [0, Count).
				targetObject = AIBlackboard.Instance.Players[(int)Random.Range(0,AIBlackboard.Instance.Players.Count)];
			}
		} else if (targetType == TargetType.Explicit) {
			targetObject = target;
		}

		lastSelectedTarget = targetObject;

		if (targetObject != null) {
			Vector3 pos = targetObject.transform.position;
			float xDist = pos.x - transform.position.x;
			
			if (Mathf.Abs(xDist) <= Mathf.Abs(maxAggroRange))
			{
				currentTime = 0;
				currentInterval = Random.Range(minInterval, maxInterval);
				
				// Example: spawner at x 0, target at x -14, maxShootRange 10 gives an aim x of
				// -10.
				if (Mathf.Abs(xDist) > maxShootRange)
				{
					pos.x = transform.position.x + maxShootRange*Mathf.Sign(xDist);
				}
				
				pos.x += Random.Range(-varianceX, varianceX);
				pos.z += Random.Range(-varianceZ, varianceZ);
				
				// Snaps the jittered point onto navigable ground by casting from one unit above to
				// five below; on a miss it falls back to the target's raw position, dropping both
				// the clamp and the jitter.
				if (!NavUtils.Cast(pos+Vector3.up, pos-Vector3.up*5, int.MaxValue, 1f, out pos)) {
					pos = targetObject.transform.position;
				}
				
				pos += targetAimOffset;
				StartCoroutine(FireVolley(pos));
			}
		}
	}
	
	IEnumerator FireVolley(Vector3 playerPos) {
		// Waits one frame before computing the volley.
		yield return null;
		
		float dy = Mathf.Abs(transform.position.y-playerPos.y);
		float dx = playerPos.x - transform.position.x;
		
		Vector3 spawnOffset = Vector3.zero;
		if (spawnOffsets.Length > 0 ) {
			spawnOffset = spawnOffsets[0];
		}
		Vector3 spawnPos = transform.position + spawnOffset;
		for (int i = 0; i < spawnOffsets.Length; i++) {
			Vector3 pos = transform.position + spawnOffsets[i];
			if (Vector3.Distance(pos, playerPos) < Vector3.Distance(spawnPos,playerPos)) {
				spawnOffset = spawnOffsets[i];
				spawnPos = pos;
			}
		}
		// Moving the spawn point into the target's z plane makes the aim direction purely in x and
		// y; ShootArrow restores the depth through zoffset.
		spawnPos.z = playerPos.z;
		selectedSpawnOffset = spawnOffset;
		
		Vector3 dir = playerPos-spawnPos;
		
		dir.Normalize();
		if (float.IsNaN(dir.x) || float.IsNaN(dir.y) || float.IsNaN(dir.z)) {
			Debug.Log("Arrow direction is nan "+playerPos+" - "+spawnPos);
		}
		
		// Gravity comes from the projectile prefab so the simulated arc matches what the spawned
		// projectile will fly.
		float ag = 0;
		Projectile projectile = arrowPrefab != null ? arrowPrefab.GetComponent<Projectile>() : null;
		if (projectile != null) {
			ag = projectile.gravity.y;
		}
		if (arrowPrefab != null) {	
			Vector3 vel = dir*arrowSpeed;
			Vector3 spot = Vector3.zero;
			float time = 0;
			
			Vector3 p0 = transform.position+spawnOffset;
			Vector3 vd = vel;
			Vector3 hit = Vector3.zero;
			// Steps the arc in 0.05 s increments for up to 30 s, applying gravity and the terminal
			// velocity cap each step, until a cast hits geometry.
			for (float t = 0; t < 30.0f; t+=0.05f) {
				Vector3 prev = p0-vd*0.05f;
				p0 += vd*0.05f;
				
				Vector3 delta = p0-prev;
				
				if (NavUtils.Cast(prev,p0, int.MaxValue, 0.25f, out hit)) {
					// Interpolates within the step: a hit 40 percent of the way through the step
					// starting at t 1.00 gives a flight time of 1.02.
					float pct = Vector3.Distance(hit,prev)/Vector3.Distance(prev,p0);
					time = t+0.05f*pct;
					spot = prev+delta*pct;
					break;
				}
				vd += Vector3.up*ag*0.05f;
				if (terminalVelocity > 0 && vd.y < -terminalVelocity) {
					vd.y = -terminalVelocity;
				}
			}
			
			// A time of zero means the arc hit nothing within 30 s.
			if (time <= 0) {
				Debug.LogWarning("Flight time calculation error; using 15...");
				time = 15.0f;
			}
			
			StartCoroutine(DelayedShoot(vel,time,playerPos.z-(transform.position+spawnOffset).z));
			
			if (showDangerPrompt) {
				SingletonResource<PromptManager>.Instance.CreateDangerPrompt(spawnPos, null, 1.5f, true);
			}
			
			if (highlightPrefab != null) {
				// The highlight arc aims at the target shifted by highlightTargetOffset, one unit
				// below by default, so it is simulated separately from the shot.
				dir = playerPos+highlightTargetOffset-(transform.position+spawnOffset);
				
				dir.Normalize();
				vel = dir*arrowSpeed;
				
				spot = Vector3.zero;
				time = 0;
				
				p0= transform.position+spawnOffset;
				vd = vel;
				hit = Vector3.zero;
				bool hitSomething = false;
				// Unlike the shot simulation, each step starts from the previous endpoint.
				for (float t = 0; t < 30.0f; t+=0.05f) {
					Vector3 prev = p0;
					p0 += vd*0.05f;
					
					Vector3 delta = p0-prev;
					
					if (NavUtils.Cast(prev,p0, int.MaxValue, 0.25f, out hit)) {
						float pct = Vector3.Distance(hit,prev)/Vector3.Distance(prev,p0);
						time = t+0.05f*pct;
						spot = prev+delta*pct;
						hitSomething = true;
						break;
					}
					vd += Vector3.up*ag*0.05f;
					if (terminalVelocity > 0 && vd.y < -terminalVelocity) {
						vd.y = -terminalVelocity;
					}
				}
				
				// No highlight is shown if this arc never lands.
				if (hitSomething) {
					Vector3 centerHighlightPoint = spot + highlightSpawnOffset;
					
					// This is a guess...try to compensate for vertical offset differences in a general way
					float horizontalFudge = Mathf.Abs(centerHighlightPoint.x-(transform.position+spawnOffset).x);
					// Example: launch x 0, landing x 8, factor 0.1 moves the highlight out to x
					// 8.8, away from the spawner.
					horizontalFudge *= highlightDistanceFudgeFactor;
					if (centerHighlightPoint.x < (transform.position+spawnOffset).x) {
						centerHighlightPoint.x -= horizontalFudge;
					} else {
						centerHighlightPoint.x += horizontalFudge;
					}
					
					int selectedIndex = -1;
					// Picks the last inactive entry; when none is free, a new instance is created
					// and added, so the pool grows with overlapping volleys.
					for (int i = 0; i < hazardHighlights.Count; i++) {
						if (hazardHighlights[i].inst != null) {
							if (!hazardHighlights[i].inst.activeSelf) {
								selectedIndex = i;
							}
						}
					}
					
					GameObject inst = null;
					if (selectedIndex >= 0) {
						inst = hazardHighlights[selectedIndex].inst;
						
						if (inst != null && !inst.activeSelf) {
							inst.SetActive(true);
						}
						if (hazardHighlights[selectedIndex].trans != null) {
							hazardHighlights[selectedIndex].trans.position = centerHighlightPoint;
							// Flips the highlight 180 degrees about y when it lies to the right of
							// the launch point, so it faces away from the spawner.
							hazardHighlights[selectedIndex].trans.rotation = centerHighlightPoint.x > (transform.position+spawnOffset).x ? Quaternion.Euler(0,180,0) : Quaternion.identity;
						}
						if (hazardHighlights[selectedIndex].setActiveComp != null) {
							hazardHighlights[selectedIndex].setActiveComp.enabled = true;
							hazardHighlights[selectedIndex].setActiveComp.OnSpawned();
							// Keeps the highlight visible through the shoot delay and the
							// predicted flight, so it vanishes about when the projectile lands.
							hazardHighlights[selectedIndex].setActiveComp.delay = shootDelay + time;
						}
						
						if (hazardHighlights[selectedIndex].spriteAnimators != null) {
							for (int i = 0; i < hazardHighlights[selectedIndex].spriteAnimators.Length; i++) {
								// Restarts the animations from the first frame so a reused
								// highlight plays like a fresh one.
								hazardHighlights[selectedIndex].spriteAnimators[i].StopAndResetFrame();
								hazardHighlights[selectedIndex].spriteAnimators[i].Play();
							}
						}
					} else {
						HazardHighlight hazardHighlight = new HazardHighlight();
						inst = (GameObject)Instantiate(highlightPrefab, centerHighlightPoint, centerHighlightPoint.x > (transform.position+spawnOffset).x ? Quaternion.Euler(0,180,0) : Quaternion.identity);
						
						hazardHighlight.inst = inst;
						hazardHighlight.trans = inst.transform;
						hazardHighlight.setActiveComp = inst.GetComponent<TimedSetActive>();
						
						if (!hazardHighlight.setActiveComp) {
							hazardHighlight.setActiveComp = inst.AddComponent<TimedSetActive>();
						}
						
						hazardHighlight.setActiveComp.delay = shootDelay + time;
						hazardHighlight.setActiveComp.setEnabled = false;
						hazardHighlight.setActiveComp.destroyComponent = false;
						hazardHighlight.setActiveComp.objects = new GameObject[]{inst};
						hazardHighlight.spriteAnimators = inst.GetComponentsInChildren<tk2dSpriteAnimator>();
						hazardHighlights.Add(hazardHighlight);
					}
				}
			}
		}
	}
	
	IEnumerator DelayedShoot(Vector3 vel, float time, float zoffset) {
		yield return new WaitForSeconds(shootDelay);
		
		ShootArrow(vel, time, zoffset);
	}
	
	protected virtual void ShootArrow(Vector3 vel, float flightTime, float zoffset)
	{
		// The forward offset puts the projectile back into the target's z plane that the aim was
		// computed in.
		GameObject inst = (GameObject)Instantiate(arrowPrefab,transform.position+selectedSpawnOffset+Vector3.forward*zoffset,Quaternion.identity);
		Projectile projectile = inst.GetComponent<Projectile>();
		
		projectile.damageTags = damageTags;
		// Damage is credited to overrideSource when one is set, otherwise to this object.
		projectile.source = overrideSource == null ? gameObject : overrideSource;
		projectile.timeScaleType = timeScaleType;

		projectile.terminalVelocity = terminalVelocity;
		projectile.dropOnStart = false;
		projectile.Toss(vel);
		
		projectile.StartCoroutine(projectile.DelyedEnableRotator());

		NotifyArrowFired(); // Notify event.
	}
	
	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		// White marks the aggro range, red the shoot range drawn slightly higher, and blue spheres
		// each spawn offset.
		Gizmos.DrawLine(transform.position-Vector3.right*maxAggroRange,transform.position+Vector3.right*maxAggroRange);
		
		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position-Vector3.right*maxShootRange+Vector3.up*0.25f,
		                transform.position+Vector3.right*maxShootRange+Vector3.up*0.25f);
		
		Gizmos.color = Color.blue;
		if (spawnOffsets != null && spawnOffsets.Length > 0) {
			for (int i = 0; i < spawnOffsets.Length; i++) {
				Gizmos.DrawWireSphere(transform.position + spawnOffsets[i],0.5f);
			}
		}
	}

	protected void NotifyArrowFired() {
		if (OnArrowFired != null) 
			OnArrowFired();
	}
}
