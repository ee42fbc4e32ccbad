/*
 * Drives a Spine skeleton from a wolf brain's speed. In looped mode it keeps a walk, run or idle
 * loop on track 0. PlayOnce, either called directly or fed from the queue, switches to queued mode
 * until track 0 empties; the queue then plays the next entry or, when empty, returns the
 * controller to looped mode. Spine complete and event callbacks are forwarded through the base
 * class's Fire methods, using delegates cached in Start so the same instances can be removed and
 * re-added.
 */
using UnityEngine;

public class WolfSpineAnimationController : AnimationController
{
	public WolfBrain brain;
	public SkeletonAnimation spineAnimation;
	[HideInInspector]
	public float updateLockTime;

	public float walkSpeedMultiplier = 1.0f;
	public float runSpeedMultiplier = 1.0f;

	public string walkAnimName = "Walk";
	public string runAnimName = "Run";
	public string idleAnimName = "Idle";

	public TimeScaleType timeScaleType = TimeScaleType.Wolf;

	protected Spine.TrackEntry loopedAnim = null;

	private Spine.AnimationState.CompleteDelegate completeDelegate;
	private Spine.AnimationState.EventDelegate eventDelegate;

	public float restingSpeedLimit = 0.01f;

	public virtual void Start()
	{
		completeDelegate = new Spine.AnimationState.CompleteDelegate(OnComplete);
		eventDelegate = new Spine.AnimationState.EventDelegate(OnEvent);
	}

	public override float TimeScale 
	{
		set { if(value != spineAnimation.state.TimeScale){ spineAnimation.state.TimeScale = value; } }
		get { return spineAnimation.state.TimeScale; }
	}

	public virtual void Update()
	{
		// Looping time lock
		if(updateLockTime > 0)
		{
			updateLockTime = Mathf.Max(0, updateLockTime - TimeUtils.GetDeltaTime(timeScaleType));
			return;
		}

		if(brain != null)
		{
			float speed = brain.Speed;
			// The reference is runSpeed once speed passes walkSpeed, so the factor is a fraction
			// of the current gait; for example, walkSpeed 2, runSpeed 6 and speed 3 give 0.5.
			float maxSpeed = speed > brain.walkSpeed ? brain.runSpeed : brain.walkSpeed;
			if(speed > restingSpeedLimit)
			{
				movementSpeedFactor = speed / maxSpeed;
			}
			else
			{
				movementSpeedFactor = 0.0f;
			}
		}

		if(currentState == AnimState.Looped)
		{
			UpdateLooped(Time.deltaTime);
		}
		else
		{
			// An empty track 0 means the one-shot has ended.
			if(spineAnimation.state.GetCurrent(0) == null)
			{
				if(animQueue.Count == 0)
				{
					currentState = AnimState.Looped;
				}
				else
				{
					QueuedAnim queued = animQueue[0];
					animQueue.RemoveAt(0);
					PlayOnce(queued.name, queued.blendTime, queued.speedFactor, queued.delay, queued.startTime);
				}
			}
		}
	}

	protected virtual void UpdateLooped(float dt)
	{
		if(!spineAnimation.valid)
		{
			return;
		}

		float speed = brain == null ? 0.0f : brain.Speed;
		float dir = movementSpeedFactor;
		// Walk is chosen when speed is nearer walkSpeed than runSpeed. For example, with walkSpeed
		// 2 and runSpeed 6, speed 3.9 walks and speed 4.1 falls through to the run branch.
		if(brain != null && speed > restingSpeedLimit && Mathf.Abs(speed - brain.runSpeed) > Mathf.Abs(speed - brain.walkSpeed))
		{
			string walkAnim0 = walkAnimName;
			
			if(!string.IsNullOrEmpty(walkAnim0))
			{
				// The loop is set only when the clip changes, so a running loop is not restarted
				// every frame; removing before adding keeps a single event subscription.
				if(loopedAnim == null || loopedAnim.Animation.Name != walkAnim0)
				{
					loopedAnim = spineAnimation.state.SetAnimation(0, walkAnim0, true);
					loopedAnim.Event -= eventDelegate;
					loopedAnim.Event += eventDelegate;
				}
			}
			
			if(loopedAnim != null)
			{
				loopedAnim.TimeScale = walkSpeedMultiplier * animSpeedFactor;
			}
		}
		else if(brain != null && speed > brain.walkSpeed && !string.IsNullOrEmpty(runAnimName))
		{
			if(loopedAnim == null || loopedAnim.Animation.Name != runAnimName)
			{
				loopedAnim = spineAnimation.state.SetAnimation(0, runAnimName, true);
				loopedAnim.Event -= eventDelegate;
				loopedAnim.Event += eventDelegate;
			}

			if(loopedAnim != null)
			{
				loopedAnim.TimeScale = runSpeedMultiplier * animSpeedFactor;
			}
		}
		else
		{
			if(!string.IsNullOrEmpty(idleAnimName))
			{
				if(loopedAnim == null || loopedAnim.Animation.Name != idleAnimName)
				{
					loopedAnim = spineAnimation.state.SetAnimation(0, idleAnimName, true);
					loopedAnim.TimeScale = animSpeedFactor;
				}
				else
				{
					loopedAnim.TimeScale = animSpeedFactor;
				}
			}
		}

		// Falls back to idle when no branch left a loop, for example when the walk name is empty.
		if(loopedAnim == null && !string.IsNullOrEmpty(idleAnimName))
		{
			loopedAnim = spineAnimation.state.SetAnimation(0, idleAnimName, true);
			loopedAnim.TimeScale = animSpeedFactor;
		}
		else if(loopedAnim != null)
		{
			loopedAnim.TimeScaleType = timeScaleType;
		}
	}
	
	public override void PlayOnce(string name, float blendTime = 0f, float speedFactor = 1.0f, float delay = 0.0f, float startTime = 0.0f)
	{
		// Replaces whatever is on track 0, including the current loop.
		Spine.TrackEntry track = spineAnimation.state.SetAnimation(0, name, false);
		track.Delay = delay;
		track.Time = startTime;
		track.TimeScaleType = timeScaleType;
		track.TimeScale = speedFactor;
		track.Complete -= completeDelegate;
		track.Complete += completeDelegate;
		track.Event -= eventDelegate;
		track.Event += eventDelegate;

		spineAnimation.state.Update(0);

		currentState = AnimState.Queued;
		// Cleared so the next looped update sets a fresh loop instead of assuming the old entry is
		// still on the track.
		loopedAnim = null;

		FireAnimationStart(name);
	}
	public override void Stop()
	{
		spineAnimation.state.ClearTracks();
	}
	/// <summary>
	/// Scans tracks upward from 0 and stops at the first empty one, clearing only the first match;
	/// tracks past a gap are not searched.
	/// </summary>
	public override void Stop(string name)
	{
		int track = 0;
		Spine.TrackEntry current = spineAnimation.state.GetCurrent(track);
		while(current != null)
		{
			if(current.Animation.Name == name)
			{
				spineAnimation.state.ClearTrack(track);
				return;
			}
			else
			{
				++track;
				current = spineAnimation.state.GetCurrent(track);
			}
		}
	}

	public override void SetAnimationSpeed(string name, float speed)
	{
		int track = 0;
		Spine.TrackEntry current = spineAnimation.state.GetCurrent(track);
		while(current != null)
		{
			if(current.Animation.Name == name)
			{
				current.TimeScale = speed;
				return;
			}
			else
			{
				++track;
				current = spineAnimation.state.GetCurrent(track);
			}
		}
	}

	/// <summary>
	/// Unlike CancelAll, this also switches back to looped mode.
	/// </summary>
	public override void ForceLooped()
	{
		spineAnimation.state.ClearTracks();
		animQueue.Clear();
		loopedAnim = null;
		currentState = AnimState.Looped;
	}

	public override void CancelAll()
	{
		spineAnimation.state.ClearTracks();
		animQueue.Clear();
		loopedAnim = null;
	}

	/// <summary>
	/// True while one-shots are in progress, not tied to any track's actual content.
	/// </summary>
	public override bool IsPlaying()
	{
		return currentState == AnimState.Queued;
	}

	public override bool IsPlaying(string name)
	{
		int track = 0;
		Spine.TrackEntry current = spineAnimation.state.GetCurrent(track);
		while(current != null)
		{
			if(current.Animation.Name == name)
			{
				return true;
			}
			else
			{
				++track;
				current = spineAnimation.state.GetCurrent(track);
			}
		}
		return false;
	}

	protected override void OnAnimSpeedFactorChanged()
	{
		if(spineAnimation.state != null)
		{
			int track = 0;
			Spine.TrackEntry current = spineAnimation.state.GetCurrent(track);
			while(current != null)
			{
				if(current.Animation.Name == name)
				{
					current.TimeScale = animSpeedFactor;
				}
				++track;
				current = spineAnimation.state.GetCurrent(track);
			}
		}
	}
	
	public void OnComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		// Reads the name from whatever entry is current on the completing track.
		FireAnimationComplete(state.GetCurrent(trackIndex).Animation.Name);
	}
	
	public void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		FireAnimationEvent(e.Data.Name, e.String, e.Int, e.Float);
	}
}
