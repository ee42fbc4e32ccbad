using System.Collections.Generic;
using UnityEngine;

// Special controller for idle-state enemies.

public class EnemyIdleBrain : TriggerBase {
	// The EnemyBrain that will actually control the enemy in all other situations.
	public EnemyBrain parentBrain;
	
	// Used when this enemy is dormant and requires a trigger volume to wake up.
	public TriggerBase awakeTrigger;
	
	// Idle animations picked at random while waiting.
	public string[] idleAnimNames;
	
	// Animations picked at random when woken up by a trigger or a linked enemy.
	public string[] triggeredAnimNames;
	
	// List of enemy idle brains to wake up as part of a group.
	public EnemyIdleBrain[] linkedIdles;
	
	// Possible states an idle enemy can be in.
	public enum IdleState {
		Waiting,
		Reacting
	}
	
	/// <summary>
	/// Starts as Waiting; WakeUp destroys this component, so there is never a transition back from
	/// Reacting.
	/// </summary>
	private IdleState currentState = IdleState.Waiting;
	
	// Parent brain will be disabled when these are set.
	public bool disableBrainOnStart = true;
	/// <summary>
	/// When false, damage never wakes this enemy; only the awake trigger or a linked ally can.
	/// </summary>
	public bool enableBrainOnDamage = true;
	
	// Animation currently being played.
	private string currentAnimName = string.Empty;
	
	/// <summary>
	/// Disabling the parent brain and its animation hands control of the enemy to this component
	/// until WakeUp re-enables both.
	/// </summary>
	void Start () {
		// Control the awake brain instead.
		if (this.disableBrainOnStart) {
			this.parentBrain.enabled = false;
			this.parentBrain.enemyAnimation.enabled = false;
		}
		
		// Add damage detection.
		for (int i=0; i<this.parentBrain.damageZones.Length; i++) {
			this.parentBrain.damageZones[i].OnDamaged += OnDamaged;
		}
		
		// Listen for trigger if enabled.
		if (this.awakeTrigger!=null) {
			this.awakeTrigger.OnTriggered += OnAwakeTriggered;
		}
	}
	
	void OnDestroy() {
		if (this.awakeTrigger!=null) {
			this.awakeTrigger.OnTriggered -= OnAwakeTriggered;
		}
	}
	
	void Update() {
		// No logic when dead.
		if (!this.parentBrain.enemyAnimation.spineAnimation.valid) {
			return;
		}
		
		// Waiting for player to reach sleep area.
		if (this.currentState==IdleState.Waiting) {
			if (this.idleAnimNames.Length>0) {
				// A new random idle is chosen only once the previous one has finished, so idles
				// chain without cutting each other off.
				if (string.IsNullOrEmpty(this.currentAnimName) || !this.parentBrain.enemyAnimation.IsPlaying(this.currentAnimName)) {
					this.currentAnimName = this.idleAnimNames[Random.Range(0, this.idleAnimNames.Length)];
					this.parentBrain.enemyAnimation.PlayOnce(this.currentAnimName);
				}
			}
		}
		// Do special logic if triggered somehow.
		else if (this.currentState==IdleState.Reacting) {
			// Wait for animation to finish.
			if (!this.parentBrain.enemyAnimation.IsPlaying(this.currentAnimName)) {
				// The triggered animation must finish before the parent brain takes over,
				// otherwise it would be cut off by combat animations.
				this.WakeUp();
			}
		}
	}
	
	void LateUpdate() {
		if (this.parentBrain == null || this.parentBrain.enemyAnimation == null || this.parentBrain.enemyAnimation.spineAnimation == null) {
			// too early / late
			return;
		}
		// Rate limiting is skipped entirely unless the parent brain opts in.
		if (!this.parentBrain.autoManageAnimationRate)
			return;
		// -3.5 seems to be "world proof" outside of camera.
		if (1f*this.parentBrain.enemyAnimation.spineAnimation.limitedUpdateTime <= 0f && !CameraSystem.Instance.InsideCameraBounds(this.parentBrain.CachedTransform, -3.5f)) {
			// Sleep outside camera to save awake CPU
			this.parentBrain.enemyAnimation.spineAnimation.limitedUpdateTime = 0.2f;
		}
		// -2f cuts it closer to the actually visible game area.
		else if (CameraSystem.Instance.InsideCameraBounds(this.parentBrain.CachedTransform, -2f)) {
			// Wakeup inside camera
			if ( 1f*this.parentBrain.enemyAnimation.spineAnimation.limitedUpdateTime>0f )
				this.parentBrain.enemyAnimation.spineAnimation.limitedUpdateTime = -1f;

			// no limit if average frame time is low
			float averageFrameTime = Mathf.Min(0.1f, LevelController.Instance.AverageFrameTime);
			// lowest frame time limit out there
			if (averageFrameTime>0.04f && averageFrameTime<0.2f) {
				// below 25 FPS is lowest rate (40ms per frame)
				const float lowestUpdateTime = 0.1f;
				const float fuzzinessFPS = 5f;
				// Example: an average of 0.05 s gives 20 FPS, minus 5 gives 15 FPS, and 1/15 is
				// about 0.067 s, below the 0.1 s cap.
				float lowerFPS = (1f/averageFrameTime) - fuzzinessFPS;
				// limit potung with fuzzinessFPS
				float upperUpdateTime = Mathf.Min(lowestUpdateTime, 1f/lowerFPS);
				// Only raises the update interval; a longer existing interval is kept.
				if (this.parentBrain.enemyAnimation.spineAnimation.limitedUpdateTime<upperUpdateTime) {
					this.parentBrain.enemyAnimation.spineAnimation.limitedUpdateTime = upperUpdateTime;
				}
			}
			// highest frame time limit
			else if (averageFrameTime>(1f/28f) && averageFrameTime<0.2f) {
				// between 25 and 28 FPS the rate is capped at 40 ms per frame
				const float highestUpdateTime = 0.04f;
				const float fuzzinessFPS = 2f;
				// Example: an average of 0.038 s gives about 26.3 FPS, minus 2 gives 24.3, so
				// 1/24.3 is about 0.041 s, capped to 0.04 s.
				float lowerFPS = (1f/averageFrameTime) - fuzzinessFPS;
				// limit potung with fuzzinessFPS
				float upperUpdateTime = Mathf.Min(highestUpdateTime, 1f/lowerFPS);
				if (this.parentBrain.enemyAnimation.spineAnimation.limitedUpdateTime<upperUpdateTime) {
					this.parentBrain.enemyAnimation.spineAnimation.limitedUpdateTime = upperUpdateTime;
				}
			}
		}
	}
	
	// Enemy damaged.
	public virtual void OnDamaged(GameObject source, DamageData damageData) {
		// Only outside, non-enemy damage wakes the group, so friendly fire or self-damage leaves
		// dormant enemies asleep.
		if (this.enableBrainOnDamage && this.currentState==IdleState.Waiting && source!=null && source!=this.gameObject && !source.CompareTag("Enemy")) {
			// react immediately when damaged
			this.WakeUp();
			// also wakeup any linked group
			for (int i=0; i<this.linkedIdles.Length; i++) {
				if (this.linkedIdles[i]!=null) {
					// Linked allies wake through LinkedWakeUp, which never calls OnDamaged, so the
					// wake chain does not recurse back here.
					this.linkedIdles[i].LinkedWakeUp ();
				}
			}			
		}
	}
	// Wake up triggered.
	public virtual void OnAwakeTriggered(TriggerBase trigger, GameObject other, params object[] args) {
		// Remove wake up collider.
		this.awakeTrigger.OnTriggered -= OnAwakeTriggered;
		
		// Play animation if never played.
		if (this.currentState==IdleState.Waiting) {
			// Do a fun movement or something.
			if (this.triggeredAnimNames.Length>0) {
				this.currentAnimName = this.triggeredAnimNames[Random.Range(0, this.triggeredAnimNames.Length)];
				this.parentBrain.enemyAnimation.PlayOnce(this.currentAnimName);
				
				// Reacting defers WakeUp to Update, which waits for this animation to end.
				this.currentState = IdleState.Reacting;
			}
			// Immediately wake up.
			else {
				this.WakeUp();
				// With no triggered animation, the current idle is switched to looping so the
				// enemy does not freeze on its last frame.
				this.parentBrain.enemyAnimation.ForceLooped();
			}
		}
	}
	// wake up when linked idle is damaged
	public void LinkedWakeUp() {
		// Do a fun movement or something.
		if (this.triggeredAnimNames.Length>0) {
			this.currentAnimName = this.triggeredAnimNames[Random.Range(0, this.triggeredAnimNames.Length)];
			this.parentBrain.enemyAnimation.PlayOnce(this.currentAnimName);
			
			this.currentState = IdleState.Reacting;
		}
		// Immediately wake up.
		else {
			this.WakeUp();
			this.parentBrain.enemyAnimation.ForceLooped();
		}
	}	
		
	// Enemy wakes up.
	private void WakeUp() {
		if (this.awakeTrigger!=null) {
			this.awakeTrigger.OnTriggered -= OnAwakeTriggered;
		}
		
		// Fires this enemy's own trigger event so listeners learn it has woken.
		this.Trigger(this.gameObject);
		
		this.parentBrain.enabled = true;
		this.parentBrain.enemyAnimation.enabled = true;
		this.parentBrain.canMove = true;
		
		for (int i=0; i<this.parentBrain.damageZones.Length; i++) {
			// Unhooks from damage before self-destruction so the zones do not call into a
			// destroyed component.
			this.parentBrain.damageZones[i].OnDamaged -= OnDamaged;
		}

		// Removes only this component; the parent brain runs the enemy from here on.
		UnityEngine.Object.Destroy(this);
	}
}
