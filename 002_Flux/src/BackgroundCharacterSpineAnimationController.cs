using UnityEngine;
using Spine;

/// <summary>
/// Picks walk, run or idle loops from the brain's speed. It also plays queued one-shots on Spine
/// track 0.
/// </summary>
public class BackgroundCharacterSpineAnimationController : AnimationController
{
    #region Public Vars

    public BackgroundCharacterBrain brain; // need this to determine movement speed
    public SkeletonAnimation spineAnimation;

    public float walkSpeedMultiplier = 1.0f;
    public float runSpeedMultiplier = 1.0f;

    public float restingSpeedLimit = 0.01f;
    public string walkAnimName = "Walk";
    public string runAnimName = "Run";
    public string idleAnimName = "Idle";
    public TimeScaleType timeScaleType = TimeScaleType.World;                   // The time scale to use for animations

    [HideInInspector]
    public float updateLockTime;                                                // This tells us how long to skip updates

    #endregion

    #region Protected Vars

    protected Spine.TrackEntry loopedAnim;                  // The looped animation track entry if we're in the looped state
    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Initialization
    /// </summary>
    public virtual void Start()
    {

    }

    #endregion

    #region AnimationController Overrides

    /// <summary>
    /// Get or set the time scale via the animation state
    /// </summary>
    public override float TimeScale
    {
        get { return spineAnimation.state.TimeScale; }
        set 
        {
            // Writes only on a real change.
            if(value != spineAnimation.state.TimeScale)
            {
                spineAnimation.state.TimeScale = value; 
            }
            
        }
    }

    /// <summary>
    /// Update the controller
    /// </summary>
    public virtual void Update()
    {
        // While locked, the whole update is skipped, including queue handling. The lock counts
        // down in the configured time scale.
        if (updateLockTime > 0.0f)
        {
            updateLockTime = Mathf.Max(0.0f, updateLockTime - TimeUtils.GetDeltaTime(timeScaleType));
            return;
        }

        if (brain != null)
        {
            float speed = brain.Speed;
            // Speed is normalised against run speed above walking pace. For example, walkSpeed 2,
            // runSpeed 5 and speed 4 gives 4/5 = 0.8.
            float baseSpeed = speed > brain.walkSpeed ? brain.runSpeed : brain.walkSpeed;
            if (speed > restingSpeedLimit)
            {
                movementSpeedFactor = speed / baseSpeed;
            }
            else
            {
                movementSpeedFactor = 0.0f;
            }
        }

        // When the state is looped, flipbook the looped animation
        if (currentState == AnimState.Looped)
        {
            UpdateLooped(Time.deltaTime);
        }

        // When the state is queued, and there is no animation playing, swap to the looped state
        // If there are animations queued, play the first one
        else if (spineAnimation.state.GetCurrent(0) == null)
        {
            if (animQueue.Count == 0)
            {
                currentState = AnimState.Looped;
            }
            else
            {
                QueuedAnim anim = animQueue[0];
                animQueue.RemoveAt(0);
                PlayOnce(anim.name, anim.blendTime, anim.speedFactor, anim.delay, anim.startTime);
            }
        }
    }

    /// <summary>
    /// Update the looped part of the animation controller
    /// </summary>
    /// <param name="dt"></param>
    protected virtual void UpdateLooped(float dt)
    {
        if (!spineAnimation.valid)
        {
            return;
        }
        
        // To figure out the proper animation, first use brain target speed to see if we're walking or running
        float speed = brain == null ? 0.0f : brain.Speed;

        // Next, use movement factor to determine the play speed.
        // Walking forwards, we'll set it to 1.0
        float playSpeed = movementSpeedFactor;

        // Walk is chosen when speed is nearer walkSpeed than runSpeed. The resting check comes
        // first, which keeps brain non-null when it is dereferenced.
        if (speed > restingSpeedLimit && Mathf.Abs(speed - brain.runSpeed) > Mathf.Abs(speed - brain.walkSpeed))
        {
            string animName = walkAnimName;
            if (!string.IsNullOrEmpty(animName))
            {
                if (loopedAnim == null || loopedAnim.Animation.Name != animName)
                {
                    loopedAnim = spineAnimation.state.SetAnimation(0, animName, true);
                    // Removing before adding makes sure the handler is attached only once.
                    loopedAnim.Event -= this.OnEvent;
                    loopedAnim.Event += this.OnEvent;
                }
            }

            if (loopedAnim != null)
            {
                loopedAnim.TimeScale = walkSpeedMultiplier * animSpeedFactor * playSpeed;
            }
        }
        else if (brain != null && speed > brain.walkSpeed && !string.IsNullOrEmpty(runAnimName))
        {
            if (loopedAnim == null || loopedAnim.Animation.Name != runAnimName)
            {
                loopedAnim = spineAnimation.state.SetAnimation(0, runAnimName, true);
                loopedAnim.Event -= this.OnEvent;
                loopedAnim.Event += this.OnEvent;
            }

            if (loopedAnim != null)
            {
                loopedAnim.TimeScale = runSpeedMultiplier * animSpeedFactor * playSpeed;
            }
        }
        else if (!string.IsNullOrEmpty(idleAnimName))
        {
            if (loopedAnim == null || loopedAnim.Animation.Name != idleAnimName)
            {
                loopedAnim = spineAnimation.state.SetAnimation(0, idleAnimName, true);
                loopedAnim.TimeScale = animSpeedFactor;
            }
            else
            {
                loopedAnim.TimeScale = animSpeedFactor;
            }
        }

        // If no walk or run animation applied, this falls back to idle. Otherwise the configured
        // time scale is reapplied every frame.
        if (loopedAnim == null && !string.IsNullOrEmpty(idleAnimName))
        {
            loopedAnim = spineAnimation.state.SetAnimation(0, idleAnimName, true);
            loopedAnim.TimeScale = animSpeedFactor;
        }
        else if (loopedAnim != null)
        {
            loopedAnim.TimeScaleType = timeScaleType;
        }
    }

    /// <summary>
    /// Play 1 animation
    /// </summary>
    /// <param name="name"></param>
    /// <param name="blendTime"></param>
    /// <param name="speedFactor"></param>
    /// <param name="delay"></param>
    /// <param name="startTime"></param>
    public override void PlayOnce(string name, float blendTime = 0f, float speedFactor = 1.0f, float delay = 0.0f, float startTime = 0.0f)
    {
        // The blend time is not applied
        Spine.TrackEntry existingAnim = spineAnimation.state.SetAnimation(0, name, false);
        // Playback speed is speedFactor as given; animSpeedFactor is not applied here.
        existingAnim.Delay = delay;
        existingAnim.Time = startTime;
        existingAnim.TimeScaleType = timeScaleType;
        existingAnim.TimeScale = speedFactor;

        // Setup callbacks
        existingAnim.Complete -= this.OnComplete;
        existingAnim.Complete += this.OnComplete;

        existingAnim.Event -= this.OnEvent;
        existingAnim.Event += this.OnEvent;

        // A zero-time update applies the new entry now, so the start time and pose take effect
        // this frame.
        spineAnimation.state.Update(0.0f);

        currentState = AnimState.Queued;
        // Clearing loopedAnim makes the loop re-set its animation when control returns.
        loopedAnim = null;
        FireAnimationStart(name);
    }

    /// <summary>
    /// Stop the animation controller from playing anything
    /// </summary>
    public override void Stop()
    {
        // Clear the animation tracks. Stops every already started animation immediately
        spineAnimation.state.ClearTracks();
    }

    /// <summary>
    /// Stop the animation controller if it's playing a specific animation name
    /// </summary>
    /// <param name="name"></param>
    public override void Stop(string name)
    {
        // Iterate all animations in spineAnimation. I don't really see any way of doing this differently...
        int trackIndex = 0;
        Spine.TrackEntry currentAnim = spineAnimation.state.GetCurrent(trackIndex);
        while (currentAnim != null)
        {
            if (currentAnim.Animation.Name == name)
            {
                spineAnimation.state.ClearTrack(trackIndex);
                break;
            }
            ++trackIndex;
            currentAnim = spineAnimation.state.GetCurrent(trackIndex);
        }
    }

    /// <summary>
    /// Set the animation speed for a specific animation
    /// </summary>
    /// <param name="name"></param>
    /// <param name="speed"></param>
    public override void SetAnimationSpeed(string name, float speed)
    {
        // Iterate all animations in spineAnimation. I don't really see any way of doing this differently...
        int trackIndex = 0;
        Spine.TrackEntry currentAnim = spineAnimation.state.GetCurrent(trackIndex);
        while (currentAnim != null)
        {
            if (currentAnim.Animation.Name == name)
            {
                currentAnim.TimeScale = speed;
                break;
            }
            ++trackIndex;
            currentAnim = spineAnimation.state.GetCurrent(trackIndex);
        }
    }

    /// <summary>
    /// Forcibly switch to idle animation
    /// </summary>
    public override void ForceLooped()
    {
        // Unlike CancelAll, this also resets the state, so the loop takes over on the next Update.
        spineAnimation.state.ClearTracks();
        animQueue.Clear();

        loopedAnim = null;
        currentState = AnimState.Looped;
    }

    /// <summary>
    /// Clear all animations and empty the queue
    /// </summary>
    public override void CancelAll()
    {
        spineAnimation.state.ClearTracks();
        animQueue.Clear();
        loopedAnim = null;
    }

    /// <summary>
    /// Return whether or not any animation is playing
    /// </summary>
    /// <returns></returns>
    public override bool IsPlaying()
    {
        // Reports the controller state rather than checking Spine tracks.
        return currentState == AnimState.Queued;
    }

    /// <summary>
    /// Returns whether or not a specific animation is playing right now
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public override bool IsPlaying(string name)
    {
        int trackIndex = 0;
        Spine.TrackEntry currentAnim = spineAnimation.state.GetCurrent(trackIndex);
        while(currentAnim != null)
        {
            if(currentAnim.Animation.Name == name)
            {
                return true;
            }
            ++trackIndex;
            currentAnim = spineAnimation.state.GetCurrent(trackIndex);
        }
        return false;
    }

    /// <summary>
    /// Handle when the rate animations should play back at gets changed
    /// </summary>
    protected override void OnAnimSpeedFactorChanged()
    {
        if(spineAnimation.state != null)
        {
            int trackIndex = 0;
            Spine.TrackEntry currentAnim = spineAnimation.state.GetCurrent(trackIndex);
            while (currentAnim != null)
            {
                // Apply the animSpeedFactor, but keep in mind any variable speeds that may have been set
                if(currentAnim.Animation.Name == name)
                {
                    currentAnim.TimeScale = animSpeedFactor;
                }
                ++trackIndex;
                currentAnim = spineAnimation.state.GetCurrent(trackIndex);
            }
        }
    }

    #endregion

    #region Spine Callbacks

    /// <summary>
    /// Fire the AnimationComplete event when an animation ends
    /// </summary>
    /// <param name="state">An AnimationState playing the animation</param>
    /// <param name="trackIndex">The track of the AnimationState.SetAnimation animation</param>
    /// <param name="loopCount">The amount of loops before giving up</param>
    public void OnComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        // Looks the name up through the track's current entry when the event fires.
        FireAnimationComplete(state.GetCurrent(trackIndex).Animation.Name);
    }

    /// <summary>
    /// Fire the AnimationEvent event when an animation passes an event keyframe
    /// </summary>
    /// <param name="state">An AnimationState playing the animation</param>
    /// <param name="trackIndex">The track of the AnimationState.SetAnimation animation</param>
    /// <param name="e">An Event in the Animation</param> 
    public void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        FireAnimationEvent(e.Data.Name, e.String, e.Int, e.Float);
    }
    #endregion
}
