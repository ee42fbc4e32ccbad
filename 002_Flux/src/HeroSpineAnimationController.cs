/*
 * Drives a Spine skeleton on track 0 in two states. In Looped, UpdateLooped picks a locomotion
 * clip on each pass from the brain's control state, the character controller's state, the input
 * and the overrides. In Queued, a one-shot clip started by PlayOnce runs; once track 0 is empty,
 * Update plays the next queued clip or returns to Looped. loopedAnim holds the current looped
 * entry and is nulled when a one-shot starts or tracks are cleared, so the next looped pass
 * rebuilds from the idle clip. Clip starts, completions and Spine events are passed on through the
 * base class's Fire methods.
 */
using UnityEngine;

public class HeroSpineAnimationController : AnimationController
{
	public RaycastCharacterController 	characterController;
	public Vitals 						vitals;
	public HeroBrain 					brain;
	public Spine.Unity.SkeletonAnimation spineAnimation;
	public TimeScaleType 				timeScaleType;
	
	[HideInInspector]
	public float                        movementSpeedOverride;
	[HideInInspector]
	public int                          forcedLoopedFrameWait;
	
	public float 						walkSpeedMultiplier = 1;
	public float 						runSpeedMultiplier = 1;
	public float 						grappleAnimSpeed = 1;
	
	public string 						walkAnimName = "Walk";
	public string 						runAnimName = "Run";
	public string 						idleAnimName = "Idle";
	public string 						jumpingAnimName = "Jumping";
	public string 						fallingAnimName = "Falling";
	public string 						landedAnimName = "Land";
	public string 						landedHardAnimName = string.Empty;
	public string 						grappleAnimName = string.Empty;
	public string 						grappleGroundAnimName = string.Empty;
	public string 						blockAnimName = string.Empty;
	
	public string                       rageWalkAnimName = string.Empty;
	public string                       rageRunAnimName = string.Empty;
	public string                       rageIdleAnimName = string.Empty;
	public string                       rageJumpingAnimName = string.Empty;
	public string                       rageFallingAnimName = string.Empty;
	public string                       rageLandedAnimName = string.Empty;
	
	public string                       weaponIdleAnimName = string.Empty;
	public string                       weaponWalkAnimName = string.Empty;
	public string                       weaponJumpAnimName = string.Empty;
	public string                       weaponFallingAnimName = string.Empty;
	public string                       weaponLandedAnimName = string.Empty;
	
	public string                       overheadIdleAnimName = string.Empty;
	public string                       overheadWalkAnimName = string.Empty;
	
	/// <summary>
	/// Entry on track 0 for the current looped clip; null means the next looped pass starts from
	/// the idle clip.
	/// </summary>
	protected Spine.TrackEntry 			loopedAnim;
	private float 						walkSpeed = 1;
	private int                         idleFrameCount = 0;
	private int                         jitterCount = 0;
	private bool                        isIdle = false;
	private bool                        wasIdle = false;
	
	/// <summary>
	/// Stored once in Start, so every subscription and removal in PlayOnce and UpdateLooped uses
	/// these fields.
	/// </summary>
	private Spine.AnimationState.CompleteDelegate	completeDelegate;
	private Spine.AnimationState.EventDelegate		eventDelegate;
	
	public virtual void Start()
	{
		completeDelegate = OnComplete;
		eventDelegate = OnEvent;
	}
	
	public override float TimeScale
	{
		get
		{
			return spineAnimation.state.TimeScale;
		}
		set
		{
			// Writes only when the value changes.
			if (value != spineAnimation.state.TimeScale)
				spineAnimation.state.TimeScale = value;
		}
	}

	public int IdleFrameCount
	{
		get
		{
			return idleFrameCount;
		}
	}

	public int JitterFrameCount
	{
		get
		{
			return jitterCount;
		}
	}
	
	public virtual void Update()
	{
		// Nothing advances while the player time scale is zero or below.
		if (TimeUtils.GetTimeScale(TimeScaleType.Player) <= 0)
			return;
		// Any state other than running or walking counts as stationary for clip selection.
		if (characterController.State == CharacterState.RUNNING || characterController.State == CharacterState.WALKING)
			movementSpeedFactor = 1;
		else
			movementSpeedFactor = 0;
		if (currentState == AnimState.Looped)
		{
			UpdateLooped(Time.deltaTime);
		}
		else
		{
			// In Queued, an empty track 0 marks the end of the one-shot: the queue is drained
			// first in, first out, one clip per empty frame, and Looped resumes once the queue is
			// empty.
			if (spineAnimation.state.GetCurrent(0) == null)
			{
				idleFrameCount = 0;
				if (animQueue.Count == 0)
				{
					currentState = AnimState.Looped;
				}
				else
				{
					QueuedAnim queuedAnim = animQueue[0];
					animQueue.RemoveAt(0);
					PlayOnce(queuedAnim.name, queuedAnim.blendTime, queuedAnim.speedFactor, queuedAnim.delay, queuedAnim.startTime);
				}
			}
		}
	}
	
	protected virtual void UpdateLooped(float dt)
	{
		// With Vitals missing or health at zero or below, no selection runs and the last pose
		// stays.
		if (vitals == null || vitals.Health <= 0)
			return;
		if (forcedLoopedFrameWait > 0)
		{
			--forcedLoopedFrameWait;
			return;
		}
			
		bool backToFir = false;
		bool createEvent = false;
		string eventAnimName = string.Empty;
		
		// wasIdle keeps the last pass's value so the idle and jitter counters below can detect a
		// change.
		wasIdle = isIdle;
		isIdle = false;
		
		// A freshly created idle entry counts as idle for this pass, even if a later branch
		// replaces it.
		if (loopedAnim == null)
		{
			loopedAnim = spineAnimation.state.SetAnimation(0, idleAnimName, true);
			loopedAnim.TimeScale = animSpeedFactor;
			createEvent = true;
			isIdle = true;
			eventAnimName = loopedAnim.Animation.Name;
		}
		else
		{
			loopedAnim.TimeScaleType = timeScaleType;
		}
		
		float movementFactor = movementSpeedFactor;
		// Branches are tried in priority order: grounded grapple, grapple, block, then airborne or
		// jumping, falling, run, walk and idle; a branch whose clip name is empty is skipped and
		// the next one is tried.
		if (brain.CurrentState == HeroBrain.ControlState.GrapplingGround && !string.IsNullOrEmpty(grappleGroundAnimName))
		{
			if (loopedAnim.Animation.Name != grappleGroundAnimName)
			{
				loopedAnim = spineAnimation.state.SetAnimation(0, grappleGroundAnimName, true);
				loopedAnim.TimeScale = animSpeedFactor;
				createEvent = true;
				eventAnimName = loopedAnim.Animation.Name;
			}
			else
			{
			}
		}
		else if (brain.CurrentState == HeroBrain.ControlState.Grappling && !string.IsNullOrEmpty(grappleAnimName))
		{
			if (loopedAnim.Animation.Name != grappleAnimName)
			{
				loopedAnim = spineAnimation.state.SetAnimation(0, grappleAnimName, true);
				// The grapple clip's rate is animSpeedFactor scaled by grappleAnimSpeed, set on
				// the switch and kept current on every later pass.
				loopedAnim.TimeScale = animSpeedFactor  * grappleAnimSpeed;
				createEvent = true;
				eventAnimName = loopedAnim.Animation.Name;
			}
			else
			{
				loopedAnim.TimeScale = animSpeedFactor * grappleAnimSpeed;
			}
		}
		else if (brain.CurrentState == HeroBrain.ControlState.Blocking && !string.IsNullOrEmpty(blockAnimName))
		{
			if (loopedAnim.Animation.Name != blockAnimName)
			{
				loopedAnim = spineAnimation.state.SetAnimation(0, blockAnimName, true);
				loopedAnim.TimeScale = animSpeedFactor;
				// Only a newly started block clip takes the jump to its end below.
				backToFir = true;
				createEvent = true;
				eventAnimName = loopedAnim.Animation.Name;
			}
		}
		else
		{
			// Rage variants replace the base clip when set, and a held weapon's clip, when set,
			// wins over both.
			if (
				(characterController.State == CharacterState.AIRBORNE
				|| characterController.State == CharacterState.JUMPING
				|| characterController.State == CharacterState.DOUBLE_JUMPING)
				&& !string.IsNullOrEmpty(jumpingAnimName))
			{
				// In rage, jumping uses rageJumpingAnimName when it is set; otherwise it uses
				// jumpingAnimName.
				string animName = brain.IsRage && !string.IsNullOrEmpty(rageJumpingAnimName) ? rageJumpingAnimName : jumpingAnimName;
				if (brain.HeldWeapon != null && !string.IsNullOrEmpty(weaponJumpAnimName))
					animName = weaponJumpAnimName;
				if (loopedAnim.Animation.Name != animName)
				{
					// Jump and fall clips are set without looping, so they play through once
					// instead of repeating.
					loopedAnim = spineAnimation.state.SetAnimation(0, animName, false);
					loopedAnim.TimeScale = animSpeedFactor;
					createEvent = true;
					eventAnimName = loopedAnim.Animation.Name;
				}
			}
			else if (characterController.State == CharacterState.FALLING
				&& !string.IsNullOrEmpty(fallingAnimName))
			{
				string animName = brain.IsRage && !string.IsNullOrEmpty(rageFallingAnimName) ? rageFallingAnimName : fallingAnimName;
				if (brain.HeldWeapon != null && !string.IsNullOrEmpty(weaponFallingAnimName))
					animName = weaponFallingAnimName;
				if (loopedAnim.Animation.Name != animName)
				{
					loopedAnim = spineAnimation.state.SetAnimation(0, animName, false);
					loopedAnim.TimeScale = animSpeedFactor;
					createEvent = true;
					eventAnimName = loopedAnim.Animation.Name;
				}
			}
			else if (
				(characterController.State == CharacterState.RUNNING || movementSpeedOverride > 0.5f || Mathf.Abs(brain.characterInput.x) >= 0.9f)
				&& !string.IsNullOrEmpty(runAnimName))
			{
				string animName = brain.IsRage && !string.IsNullOrEmpty(rageRunAnimName) ? rageRunAnimName : runAnimName;
				// A held weapon uses the walk clip for running too, when its name is set.
				if (brain.HeldWeapon != null && !string.IsNullOrEmpty(weaponWalkAnimName))
					animName = weaponWalkAnimName;
				if (loopedAnim.Animation.Name != animName)
				{
					loopedAnim = spineAnimation.state.SetAnimation(0, animName, true);
					// Removing before adding keeps a single subscription, so each Spine event on
					// this entry reaches OnEvent once.
					loopedAnim.Event -= eventDelegate;
					loopedAnim.Event += eventDelegate;
					createEvent = true;
					eventAnimName = loopedAnim.Animation.Name;
				}
				else
				{
					// On the frame the run clip is switched, no rate is set here; the scaled rate
					// is applied from the next pass.
					loopedAnim.TimeScale = runSpeedMultiplier * animSpeedFactor;
				}
			}
			else if (
				(characterController.State == CharacterState.WALKING || (movementSpeedOverride > 0.0f && movementSpeedOverride <= 0.5f) || (Mathf.Abs(brain.characterInput.x) > 0.1f && Mathf.Abs(brain.characterInput.x) < 0.9f))
				&& !string.IsNullOrEmpty(walkAnimName))
			{
				string animName = brain.IsRage && !string.IsNullOrEmpty(rageWalkAnimName) ? rageWalkAnimName : walkAnimName;
				if (brain.HeldWeapon != null && !string.IsNullOrEmpty(weaponWalkAnimName))
					animName = weaponWalkAnimName;
				else if (brain.IsProjectileOverhead)
                    animName = overheadWalkAnimName;
				if (loopedAnim.Animation.Name != animName)
				{
					loopedAnim = spineAnimation.state.SetAnimation(0, animName, true);
					loopedAnim.Event -= eventDelegate;
					loopedAnim.Event += eventDelegate;
					createEvent = true;
					eventAnimName = loopedAnim.Animation.Name;
				}
				else
				{
					// Mathf.Lerp clamps its factor to [0, 1]; with override 0.25 and
					// movementFactor 0 the factor is 0.5, so walkSpeed 1 and walkSpeedMultiplier 1
					// give a rate of 0.5 times animSpeedFactor.
					loopedAnim.TimeScale = Mathf.Lerp(0, walkSpeed * walkSpeedMultiplier, Mathf.Max(movementSpeedOverride*2, movementFactor)) * animSpeedFactor;
				}
			}
			else if (movementFactor == 0 && movementSpeedOverride == 0)
			{
                string animName = brain.IsRage && !string.IsNullOrEmpty(rageIdleAnimName) ? rageIdleAnimName : idleAnimName;
                if (brain.HeldWeapon != null)
                    animName = weaponIdleAnimName;
                else if (brain.IsProjectileOverhead)
                    animName = overheadIdleAnimName;
                if (loopedAnim.Animation.Name != animName)
				{
					loopedAnim = spineAnimation.state.SetAnimation(0, animName, true);
					loopedAnim.TimeScale = animSpeedFactor;
					createEvent = true;
					eventAnimName = loopedAnim.Animation.Name;
				}
				isIdle = true;
			}
		}
		
		if (backToFir)
		{
			// Places the block clip 0.016 s before its end and advances the skeleton by two 0.008
			// s steps, so its last pose shows within this frame.
			loopedAnim.Time = loopedAnim.EndTime - 0.016f;
			spineAnimation.UpdateSkeleton(0.008f);
			spineAnimation.UpdateSkeleton(0.008f);
		}
		// Fires once at most, for the clip started on this pass.
		if (createEvent)
			FireAnimationStart(eventAnimName);
		// idleFrameCount counts consecutive idle passes; jitterCount counts consecutive passes on
		// which idle changed, so idle, moving, idle after a stable pass gives 1, 2, 3, and the
		// next unchanged pass resets it to 0.
		if (isIdle)
			idleFrameCount++;
		else
			idleFrameCount = 0;
		if (isIdle != wasIdle)
			jitterCount++;
		else
			jitterCount = 0;
	}
	
	public override void PlayOnce(string name, float blendTime = 0f, float speedFactor = 1, float delay = 0, float startTime = 0)
	{
		// Replaces whatever plays on track 0; delay, start time and speed are applied to the new
		// entry.
		Spine.TrackEntry track = spineAnimation.state.SetAnimation(0, name, false);
		track.Delay = delay;
		track.Time = startTime;
		track.TimeScaleType = timeScaleType;
		track.TimeScale = speedFactor;
		
		// Removing before adding keeps one subscription per delegate on the entry.
		track.Complete -= completeDelegate;
		track.Complete += completeDelegate;
		track.Event -= eventDelegate;
		track.Event += eventDelegate;
				
		// A zero-time state update applies the new entry right away without advancing it.
		spineAnimation.state.Update(0);
		currentState = AnimState.Queued;
		// Clearing loopedAnim makes the next looped pass start from the idle clip.
		loopedAnim = null;
		FireAnimationStart(name);
	}
	
	public override void Stop()
	{
		spineAnimation.state.ClearTracks();
	}
	
	public override void Stop(string name)
	{
		// Scans track indices from 0 upward and clears the first track whose clip matches; the
		// scan ends at the first empty index.
		int trackIndex = 0;
		Spine.TrackEntry track = spineAnimation.state.GetCurrent(trackIndex);
		while (track != null)
		{
			if (track.Animation.Name == name)
			{
				spineAnimation.state.ClearTrack(trackIndex);
				return;
			}
			
			trackIndex++;
			track = spineAnimation.state.GetCurrent(trackIndex);
		}
	}
		
	public override void SetAnimationSpeed(string name, float speed)
	{
		// Same scan as Stop(name): only the first matching track gets the new speed.
		int trackIndex = 0;
		Spine.TrackEntry track = spineAnimation.state.GetCurrent(trackIndex);
		while (track != null)
		{
			if (track.Animation.Name == name)
			{
				track.TimeScale = speed;
				return;
			}
			
			trackIndex++;
			track = spineAnimation.state.GetCurrent(trackIndex);
		}		
	}
	
	public override string LoopedAnimName
	{
		get
		{
			if (loopedAnim == null)
				return string.Empty;
			return loopedAnim.Animation.Name;
		}
	}
	
	public override float CurrentAnimationTime
	{
		get
		{
			// These Current properties describe only a one-shot clip: in Looped, or with track 0
			// empty, they report 0 or an empty name.
			if (currentState == AnimState.Looped)
				return 0;
			Spine.TrackEntry track = spineAnimation.state.GetCurrent(0);
			if (track == null)
				return 0;
			
			return track.Time;
		}
		
		set
		{
			// Seeking is ignored in Looped or when track 0 is empty.
			if (currentState != AnimState.Looped)
			{
				Spine.TrackEntry track = spineAnimation.state.GetCurrent(0);
				if (track != null)
				{
					track.Time = value;
				}
			}
		}
	}
	
	public override float CurrentAnimationDuration
	{
		get
		{
			if (currentState == AnimState.Looped)
				return 0;
			Spine.TrackEntry track = spineAnimation.state.GetCurrent(0);
			if (track == null)
				return 0;
			// The entry's EndTime serves as the clip length.
			return track.EndTime;
		}
	}
	
	public override float CurrentAnimationTimeScale
	{
		get
		{
			if (currentState == AnimState.Looped)
				return 0;
			Spine.TrackEntry track = spineAnimation.state.GetCurrent(0);
			if (track == null)
				return 0;
			return track.TimeScale;
		}
	}
	
	public override string CurrentAnimationName
	{
		get
		{
			if (currentState == AnimState.Looped)
				return string.Empty;
			Spine.TrackEntry track = spineAnimation.state.GetCurrent(0);
			if (track == null)
				return string.Empty;
			return track.Animation.Name;
		}
	}
	
	/// <summary>
	/// Plays a clip on track 0 at once: looped, it becomes the clip the looped pass goes on from;
	/// otherwise it plays once, as PlayOnce.
	/// </summary>
	public void Play(string name, bool loop = false)
	{
		if (!loop)
		{
			PlayOnce(name, 0f);
			return;
		}
		// A looped clip set here becomes loopedAnim; the next looped pass may replace it when the
		// clip its branch picks differs.
		loopedAnim = spineAnimation.state.SetAnimation(0, name, true);
		loopedAnim.TimeScale = animSpeedFactor;
		loopedAnim.TimeScaleType = timeScaleType;
		currentState = AnimState.Looped;
		FireAnimationStart(name);
	}

	public override void ForceLooped()
	{
		spineAnimation.state.ClearTracks();
		loopedAnim = null;
		currentState = AnimState.Looped;
		// Runs a selection pass at once, so the looped clip is set this frame rather than on the
		// next Update; the vitals and frame-wait checks in UpdateLooped still apply.
		UpdateLooped(0.033f);
	}
	
	public override void CancelAll()
	{
		// Leaves currentState unchanged: in Queued, the next Update finds track 0 empty and plays
		// the next queued clip or returns to Looped.
		spineAnimation.state.ClearTracks();
		loopedAnim = null;
	}
	
	public override bool IsPlaying()
	{
		// True only while a one-shot clip started by PlayOnce is running.
		return currentState == AnimState.Queued;
	}
	
	public override bool IsPlaying(string name)
	{
		int trackIndex = 0;
		Spine.TrackEntry track = spineAnimation.state.GetCurrent(trackIndex);
		while (track != null)
		{
			// Comparing lengths first rejects most mismatches cheaply; the result equals an
			// ordinal string equality test.
			if (track.Animation.Name.Length == name.Length && string.CompareOrdinal(track.Animation.Name, name) == 0)
				return true;
			
			trackIndex++;
			track = spineAnimation.state.GetCurrent(trackIndex);
		}
		return false;	
	}
	
	protected override void OnAnimSpeedFactorChanged()
	{
		if (spineAnimation.state != null)
		{
			// Scans every track up to the first empty index and sets animSpeedFactor on each track
			// whose clip name matches name.
			int trackIndex = 0;
			Spine.TrackEntry track = spineAnimation.state.GetCurrent(trackIndex);
			while (track != null)
			{
				if (track.Animation.Name == name)
				{
					track.TimeScale = animSpeedFactor;
				}
				
				trackIndex++;
				track = spineAnimation.state.GetCurrent(trackIndex);
			}
		}
	}
	
	public void OnComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		// Reports the clip now on the completed track, looked up by its index.
		Spine.TrackEntry track = spineAnimation.state.GetCurrent(trackIndex);
		if (track != null)
		{
			FireAnimationComplete(track.Animation.Name);
		}
	}
	
	public void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		// Forwards the event's name and string value, with the int and float taken from the
		// event's data.
		FireAnimationEvent(e.Data.Name, e.String, e.Data.Int, e.Data.Float);
	}
}
