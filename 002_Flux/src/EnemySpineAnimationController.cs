/*
 * Drives an enemy's Spine skeleton from its brain and state flags. Each frame it derives a
 * movement speed factor from the brain. In the looped state it picks one looping animation on
 * track 0. Otherwise it waits for track 0 to empty, then plays the next queued one-shot, or
 * returns to the looped state once the queue is empty. PlayOnce switches to the queued state and
 * drops the stored loop, so the next looped pass sets a fresh one. The complete and event
 * delegates built in Start are the handlers PlayOnce attaches, and they pass Spine callbacks on
 * through the base class's Fire methods.
 */
using UnityEngine;
using System;

using Spine;
using AnimationState = Spine.AnimationState;

public class EnemySpineAnimationController : AnimationController {
	[HideInInspector]
	public bool grappling;
	[HideInInspector]
	public bool blocking;
	[HideInInspector]
	public bool sitting;
	[HideInInspector]
	public bool dazed;
	[HideInInspector]
	public bool kneeling;
	public float walkSpeedMultiplier = 1;
	public float runSpeedMultiplier = 1;
	public float chargeSpeedMultiplier = 1;
	/// <summary>
	/// Brain speeds at or below this count as standing still, so a tiny drift leaves the speed
	/// factor at zero.
	/// </summary>
	public float restingSpeedLimit = 0.01f;
	public float grappleAnimSpeed = 1;
	public string walkAnimName = "Walk";
	public string runAnimName = "Run";
	public string idleAnimName = "Idle";
	public string grappleAnimName = string.Empty;
	public string blockAnimName = string.Empty;
	public string sittingAnimName = string.Empty;
	public string fallingAnimName = string.Empty;
	public string dazedAnimName = string.Empty;
	public string blockWalkAnimName = "BlockWalk";
	public string kneelingAnimName = string.Empty;
	public TimeScaleType timeScaleType = TimeScaleType.Enemy;

	public bool playGrappleAnimation;

	public EnemyBrain brain;
	public Vitals vitals;
	public SkeletonAnimation spineAnimation;
	public EnemySpineAnimationController () {}

	[HideInInspector]
	public float updateLockTime;

	/// <summary>
	/// The looping track 0 entry chosen by UpdateLooped; null after PlayOnce, ForceLooped or
	/// CancelAll, which makes the next looped pass set a new loop.
	/// </summary>
	protected TrackEntry loopedAnim;
	
	/// <summary>
	/// Kept as fields so the same delegate instances can be removed before being added, keeping one
	/// subscription per entry.
	/// </summary>
	private AnimationState.CompleteDelegate completeDelegate;
	private AnimationState.EventDelegate eventDelegate;

	public virtual void Start () {
		completeDelegate = new AnimationState.CompleteDelegate (OnComplete);
		eventDelegate = new AnimationState.EventDelegate (OnEvent);
	}

	public override float TimeScale {
		get {
			return spineAnimation.state.TimeScale;
		} set {
			// Writes only on a real change.
			if (value != spineAnimation.state.TimeScale) {
				spineAnimation.state.TimeScale = value;
			}
		}
	}

	public virtual void Update () {
		if (updateLockTime > 0) {
			updateLockTime = Mathf.Max (0, updateLockTime - TimeUtils.GetDeltaTime(timeScaleType));
			return;
		}
	
		if (brain != null) {
			float speed = brain.Speed;
			// The cruise reference is run speed once the brain passes walk speed, scaled by the
			// boost. With walk 2, run 5, boost 1 and speed 4, cruise is 5 and the factor becomes
			// 0.8.
			float cruiseSpeed = brain.speedBoost * ((speed > brain.walkSpeed) ? brain.runSpeed : brain.walkSpeed);
			if (speed > restingSpeedLimit) {
				movementSpeedFactor = speed / cruiseSpeed;
			} else {
				movementSpeedFactor = 0;
			}
			if (!brain.IsMoving) {
				movementSpeedFactor = 0;
			}
		}

		if (currentState == AnimState.Looped) {
			UpdateLooped (Time.deltaTime);
		} else if (spineAnimation.state.GetCurrent (0) == null) {
			// Track 0 is empty while one-shots were in progress: play the next queued entry in
			// order, or fall back to looping when none remain.
			if (animQueue.Count == 0) {
				currentState = AnimState.Looped;
			} else {
				QueuedAnim queued = animQueue[0];
				animQueue.RemoveAt (0);
				PlayOnce(queued.name, queued.blendTime, queued.speedFactor, queued.delay, queued.startTime);
			}
		}
	}

	protected virtual void UpdateLooped (float dt) {
		// Nothing is chosen for a dead or unset enemy, so whatever track 0 holds keeps playing.
		if (vitals == null || vitals.Health <= 0 || spineAnimation.state == null) {
			return;
		}

		// A disabled brain counts as standing, which steers the chain below to idle.
		float speed = (brain == null || !brain.enabled) ? 0 : brain.Speed;
		float velocityAmplitude = movementSpeedFactor;
		bool changed = false;
		string changedTo = string.Empty;

        // The branches are checked in priority order: grapple, kneel, still block, sit, dazed,
        // fall, idle at rest, walk, run, then idle. Only the first match acts, and a branch
        // re-sets the animation only when the name differs from the current loop.
        if (grappling && !string.IsNullOrEmpty(grappleAnimName))
        {
            if (loopedAnim == null || loopedAnim.Animation.Name != grappleAnimName)
            {
                loopedAnim = spineAnimation.state.SetAnimation(0, grappleAnimName, /* loop */ true);
                changed = true;
                changedTo = loopedAnim.Animation.Name;
				
				// The grapple loop can be held frozen on its pose with a zero time scale, or run
				// at the grapple speed.
				if (playGrappleAnimation) {
					loopedAnim.TimeScale = animSpeedFactor * grappleAnimSpeed;
				} else {
					loopedAnim.TimeScale = 0;
				}
            } else {
				if (playGrappleAnimation) {
					loopedAnim.TimeScale = animSpeedFactor * grappleAnimSpeed;
				} else {
					loopedAnim.TimeScale = 0;
				}
			}
        } 
		else if (kneeling && !string.IsNullOrEmpty(kneelingAnimName)) {
			if (loopedAnim == null || loopedAnim.Animation.Name != kneelingAnimName) {
				loopedAnim = spineAnimation.state.SetAnimation (0, kneelingAnimName, /* loop */ true);
				loopedAnim.Event -= OnEvent;
				loopedAnim.Event += OnEvent;
				changed = true;
				changedTo = loopedAnim.Animation.Name;
			}
			if (loopedAnim != null) {
				// Kneeling always holds its pose.
				loopedAnim.TimeScale = 0;
			}
		}
		else if (blocking && speed == 0 && !string.IsNullOrEmpty(blockAnimName)) {
			if (loopedAnim == null || loopedAnim.Animation.Name != blockAnimName) {
				loopedAnim = spineAnimation.state.SetAnimation (0, blockAnimName, /* loop */ true);
				loopedAnim.TimeScale = animSpeedFactor;
				changed = true;
				changedTo = loopedAnim.Animation.Name;
			}
		} 
		else if (sitting && !string.IsNullOrEmpty(sittingAnimName)) {
			if (loopedAnim == null || loopedAnim.Animation.Name != sittingAnimName) {
				loopedAnim = spineAnimation.state.SetAnimation (0, sittingAnimName, /* loop */ true);
				loopedAnim.TimeScale = animSpeedFactor;
				changed = true;
				changedTo = loopedAnim.Animation.Name;
			}
		}
		else if (dazed) {
			if (!string.IsNullOrEmpty (dazedAnimName)) {
				if (loopedAnim == null || loopedAnim.Animation.Name != dazedAnimName) {
					loopedAnim = spineAnimation.state.SetAnimation (0, dazedAnimName, /* loop */ true);
					loopedAnim.TimeScale = animSpeedFactor;
					changed = true;
					changedTo = loopedAnim.Animation.Name;
				}
			}
		} else if (brain != null && brain.IsFalling && !string.IsNullOrEmpty(fallingAnimName)) {
			if (loopedAnim == null || loopedAnim.Animation.Name != fallingAnimName) {
				loopedAnim = spineAnimation.state.SetAnimation (0, fallingAnimName, /* loop */ true);
				loopedAnim.TimeScale = animSpeedFactor;
				changed = true;
				changedTo = loopedAnim.Animation.Name;
			}
		}
		else if (speed == 0 && !string.IsNullOrEmpty(idleAnimName)) {
			if (loopedAnim == null || loopedAnim.Animation.Name != idleAnimName)
            {
                loopedAnim = spineAnimation.state.SetAnimation(0, idleAnimName, /* loop */ true);
                loopedAnim.TimeScale = animSpeedFactor;
                changed = true;
                changedTo = loopedAnim.Animation.Name;
            }
			else
			{
				loopedAnim.TimeScale = animSpeedFactor;
			}
        } 
		else if (brain != null && Mathf.Abs(speed - (brain.speedBoost * brain.runSpeed)) > Mathf.Abs(speed - (brain.speedBoost * brain.walkSpeed))) {
			string anim = walkAnimName;
			if (blocking && !string.IsNullOrEmpty(blockWalkAnimName)) {
				anim = blockWalkAnimName;
			}
            if (!string.IsNullOrEmpty(anim))
            {
                if (loopedAnim == null || loopedAnim.Animation.Name != anim)
                {
                    loopedAnim = spineAnimation.state.SetAnimation(0, anim, /* loop */ true);
                    loopedAnim.Event -= eventDelegate;
                    loopedAnim.Event += eventDelegate;
                    changed = true;
                    changedTo = loopedAnim.Animation.Name;
                }
            }
            if (loopedAnim != null) {
				// Playback rate scales with how far speed is from walk speed: speed 3 at walk 2
				// gives frac 1.5, so the loop plays 1.5 times faster, times the boost and
				// multipliers.
				float frac = speed / (brain.speedBoost * brain.walkSpeed);
                loopedAnim.TimeScale = brain.speedBoost * walkSpeedMultiplier * animSpeedFactor * frac;
            }
        } 
		else if (brain != null && speed > brain.speedBoost * brain.walkSpeed && !string.IsNullOrEmpty(runAnimName)) {
			if (loopedAnim == null || loopedAnim.Animation.Name != runAnimName)
            {
                loopedAnim = spineAnimation.state.SetAnimation(0, runAnimName, /* loop */ true);
                loopedAnim.Event -= eventDelegate;
                loopedAnim.Event += eventDelegate;
                changed = true;
                changedTo = loopedAnim.Animation.Name;
            }
            if (loopedAnim != null) {
				// Same scaling against run speed: speed 4 at run 5 gives frac 0.8.
				float frac = speed / (brain.speedBoost * brain.runSpeed);
                loopedAnim.TimeScale = brain.speedBoost * runSpeedMultiplier * animSpeedFactor * frac;
            }
        }
		else if (!string.IsNullOrEmpty(idleAnimName))
		{
            if (loopedAnim == null || loopedAnim.Animation.Name != idleAnimName)
            {
                loopedAnim = spineAnimation.state.SetAnimation(0, idleAnimName, /* loop */ true);
                loopedAnim.TimeScale = animSpeedFactor;
                changed = true;
                changedTo = loopedAnim.Animation.Name;
            }
			else
			{
				loopedAnim.TimeScale = animSpeedFactor;
			}
		}

		// If no branch produced a loop, idle is the fallback.
		if (loopedAnim == null && !string.IsNullOrEmpty (idleAnimName)) {
			loopedAnim = spineAnimation.state.SetAnimation (0, idleAnimName, /* loop */ true);
			loopedAnim.TimeScale = animSpeedFactor;
			changed = true;
			changedTo = loopedAnim.Animation.Name;
		} else if (loopedAnim != null) {
			loopedAnim.TimeScaleType = this.timeScaleType;
		}

		// Listeners hear about a loop only when it was newly set this pass.
		if (changed) {
			FireAnimationStart(changedTo);
		}
		
	}

	public override void PlayOnce (string name, float blendTime = 0f, float speedFactor = 1.0f, float delay = 0, float startTime = 0) {
		// A one-shot replaces whatever is on track 0, including the current loop.
		TrackEntry entry = spineAnimation.state.SetAnimation (0, name, /* loop */ false);
		entry.Delay = delay;
		entry.Time = startTime;
		entry.TimeScaleType = this.timeScaleType;
		entry.TimeScale = speedFactor;
		// Remove-then-add keeps one subscription when the same entry is handled again.
		entry.Complete -= completeDelegate;
		entry.Complete += completeDelegate;
		entry.Event -= eventDelegate;
		entry.Event += eventDelegate;
		// A zero-delta update lets the state take in the new entry at once without advancing its
		// time.
		spineAnimation.state.Update (0);
		// Queued makes Update wait for track 0 to empty. Clearing loopedAnim forces UpdateLooped
		// to set its loop again afterwards.
		currentState = AnimState.Queued;
		loopedAnim = null;

		FireAnimationStart(name);
	}
	
	public override void Stop () {
		spineAnimation.state.ClearTracks ();
	}

	public override void Stop (string name) {
		int i = 0;
		TrackEntry entry = spineAnimation.state.GetCurrent (i);
		// Tracks are scanned from 0 until the first empty index. Only the first track with a
		// matching name is cleared.
		while (entry != null) {
			if (entry.Animation.Name == name) {
				spineAnimation.state.ClearTrack (i);
				break;
			}

			++i;
			entry = spineAnimation.state.GetCurrent (i);
		}
	}

	public override void SetAnimationSpeed (string name, float speed) {
		int i = 0;
		TrackEntry entry = spineAnimation.state.GetCurrent (i);
		while (entry != null) {
			if (entry.Animation.Name == name) {
				entry.TimeScale = speed;
				break;
			}
			
			++i;
			entry = spineAnimation.state.GetCurrent (i);
		}
	}
	
	public override string LoopedAnimName {
		get {
			return (loopedAnim == null) ? string.Empty : loopedAnim.Animation.Name;
		}
	}
	
	public override float CurrentAnimationTime {
		get {
			// In the looped state these properties report nothing, so they only describe a running
			// one-shot.
			if (currentState == AnimState.Looped) {
				return 0;
			}

			TrackEntry entry = spineAnimation.state.GetCurrent (0);
			return (entry == null) ? 0 : entry.Time;
		} set {
			if (currentState == AnimState.Looped) {
				return;
			}
			
			TrackEntry entry = spineAnimation.state.GetCurrent (0);
			if (entry != null) {
				entry.Time = value;
			}
		}
	}
	
	public override float CurrentAnimationDuration {
		get {
			if (currentState == AnimState.Looped) {
				return 0;
			}
			
			TrackEntry entry = spineAnimation.state.GetCurrent (0);
			return (entry == null) ? 0 : entry.EndTime;
		}
	}
	
	public override float CurrentAnimationTimeScale {
		get {
			if (currentState == AnimState.Looped) {
				return 0;
			}
			
			TrackEntry entry = spineAnimation.state.GetCurrent (0);
			return (entry == null) ? 0 : entry.TimeScale;
		}
	}
	
	public override string CurrentAnimationName {
		get {
			if (currentState == AnimState.Looped) {
				return string.Empty;
			}
			
			TrackEntry entry = spineAnimation.state.GetCurrent (0);
			return (entry == null) ? string.Empty : entry.Animation.Name;
		}
	}

	public override void ForceLooped () {
		spineAnimation.state.ClearTracks ();
		animQueue.Clear ();
		loopedAnim = null;
		currentState = AnimState.Looped;
	}

	/// <summary>
	/// Unlike ForceLooped, keeps the state, so Update starts the next state from an empty track.
	/// </summary>
	public override void CancelAll () {
		spineAnimation.state.ClearTracks ();
		animQueue.Clear ();
		loopedAnim = null;
	}

	public override bool IsPlaying () {
		// True while a one-shot is running or queued, not when a loop plays.
		return currentState == AnimState.Queued;
	}

	public override bool IsPlaying (string name) {
		// Also answers false for an invalid skeleton, so callers can ask before the skeleton is
		// ready.
		if (spineAnimation == null || spineAnimation.state == null || !spineAnimation.valid) {
			return false;
		}

		int i = 0;
		TrackEntry entry = spineAnimation.state.GetCurrent (i);
		while (entry != null) {
			if (entry.Animation.Name == name) {
				return true;
			}
			
			++i;
			entry = spineAnimation.state.GetCurrent (i);
		}
		return false;
	}

	protected override void OnAnimSpeedFactorChanged () {
		if (spineAnimation.state != null) {
			int i = 0;
			TrackEntry entry = spineAnimation.state.GetCurrent (i);
			while (entry != null) {
				if (entry.Animation.Name == this.name) {
					entry.TimeScale = animSpeedFactor;
				}
				
				++i;
				entry = spineAnimation.state.GetCurrent (i);
			}
		}
	}

	public void OnComplete (AnimationState state, int trackIndex, int loopCount) {
		// Reports the name of whatever entry is current on the completed track.
		FireAnimationComplete (state.GetCurrent (trackIndex).Animation.Name);
	}

	public void OnEvent (AnimationState state, int trackIndex, Spine.Event e) {
		// Passes the event's name and string value along with the integer and float from its event
		// data.
		FireAnimationEvent (e.Data.Name, e.String, e.Data.Int, e.Data.Float);
	}
}
