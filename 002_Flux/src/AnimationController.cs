using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A simple interface for animation controllers
/// Animation controllers are responsible for playing animations at an appropriate speed
/// </summary>
public class AnimationController : MonoBehaviour
{
    #region Enums

    /// <summary>
    /// Looped means the idle/movement loop is driving the animation. Queued means a one-shot is
    /// active, and new requests wait in animQueue.
    /// </summary>
    protected enum AnimState
    {
        Queued,
        Looped,
    };

    #endregion

    #region Structs

    /// <summary>
    /// Holds the PlayOnce arguments so a queued one-shot can be replayed later exactly as
    /// requested.
    /// </summary>
    protected struct QueuedAnim
    {
        public string name;
        public float blendTime;
        public float speedFactor;
        public float delay;
        public float startTime;
    };

    #endregion

    #region Public Vars

    [HideInInspector]
    public float movementSpeedFactor;

    #endregion

    #region Protected Vars

    /// <summary>
    /// A multiplier that subclasses apply to track time scales. Setting it through AnimSpeedFactor
    /// notifies the subclass.
    /// </summary>
    protected float animSpeedFactor = 1.0f;

    protected AnimState currentState = AnimState.Looped;                            // The current state of the animation controller
    protected List<QueuedAnim> animQueue = new List<QueuedAnim>();                  // A queue of animations that will player whenever possible

    #endregion

    #region Properties

    public float AnimSpeedFactor
    {
        get { return animSpeedFactor; }
        set 
        {
            animSpeedFactor = value;
            OnAnimSpeedFactorChanged();
        }
    }

    /// <summary>
    /// The base class has no real time scale, so it returns 1 and ignores writes.
    /// </summary>
    public virtual float TimeScale
    {
        get { return 1.0f; }
        set { }
    }

    public virtual string LoopedAnimName
    {
        get { return string.Empty; }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Called when an animation starts playing. Only called if the animation actually plays,
    /// so it gets called once the animation is enqueued and no earlier
    /// </summary>
    public event Action<string> OnAnimationStart;

    /// <summary>
    /// Called when a one-time animation completes playing
    /// </summary>
    public event Action<string> OnAnimationComplete;

    /// <summary>
    /// Called when there's an event fired during an animation play
    /// </summary>
    public event Action<string, string, int, float> OnAnimationEvent;

    #endregion

    #region Public Animation Controller Methods

    /// <summary>
    /// Enqueue an one-time animation to play
    /// </summary>
    /// <param name="name"></param>
    /// <param name="blendTime"></param>
    /// <param name="speedFactor"></param>
    /// <param name="delay"></param>
    /// <param name="startTime"></param>
    public virtual void PlayOnce(string name, float blendTime = 0f, float speedFactor = 1.0f, float delay = 0.0f, float startTime = 0.0f)     { }
    /// <summary>
    /// The base versions do nothing, and subclasses give them meaning.
    /// </summary>
    public virtual void Stop()                                  { }
    public virtual void Stop(string name)                       { }
    public virtual void SetAnimationSpeed(string name, float speed) { }

    /// <summary>
    /// Manually set the current animation time. Only does anything for one-time animations
    /// </summary>
    public virtual float CurrentAnimationTime
    {
        get { return 0f; }
        set { }
    }

    public virtual float CurrentAnimationDuration
    {
        get { return 0f; }
    }

    public virtual float CurrentAnimationTimeScale
    {
        get { return 0f; }
    }

    /// <summary>
    /// The name of the current animation
    /// </summary>
    public virtual string CurrentAnimationName
    {
        get { return string.Empty; }
    }
    
    /// <summary>
    /// Forcibly switch between animation and idle
    /// </summary>
    public virtual void ForceLooped()                           { }

    /// <summary>
    /// Cancels all animations
    /// </summary>
    public virtual void CancelAll()                             { }

    /// <summary>
    /// Whether or not there is an animation currently playing
    /// </summary>
    /// <returns></returns>
    public virtual bool IsPlaying()                             { return false; }

    /// <summary>
    /// Whether or not a specific animation is playing right now
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public virtual bool IsPlaying(string name)                  { return false; }

    /// <summary>
    /// Whether or not either this animation is queued or playing right now
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public virtual bool IsQueuedOrPlaying(string name)          { return IsQueued(name) || IsPlaying(name); }

    /// <summary>
    /// Queue an animation to be played once after the current one is finished
    /// </summary>
    /// <param name="name"></param>
    /// <param name="blendTime"></param>
    /// <param name="speedFactor"></param>
    /// <param name="delay"></param>
    /// <param name="startTime"></param>
    /// <returns></returns>
    public void QueueOnce(string name, float blendTime, float speedFactor = 1.0f, float delay = 0.0f, float startTime = 0.0f)
    {
        // In the looped state a one-shot plays at once. Otherwise it is appended and played in
        // order once the current one-shot ends.
        if (currentState == AnimState.Looped)
        {
            PlayOnce(name, blendTime, speedFactor, delay, startTime);
        }
        else
        {
            QueuedAnim a = new QueuedAnim();
            a.name = name;
            a.blendTime = blendTime;
            a.speedFactor = speedFactor;
            a.delay = delay;
            a.startTime = startTime;
            animQueue.Add(a);
        }
    }

    /// <summary>
    /// Whether or not a specific animation is queued
    /// </summary>
    /// <returns></returns>
    public bool IsQueued(string name)
    {
        // Matches by exact name, and duplicates are allowed.
        for(int i = 0; i < animQueue.Count; ++i)
        {
            if(animQueue[i].name == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Whether or not the queue has any queued animations
    /// </summary>
    /// <returns></returns>
    public bool HasQueued
    {
        get { return animQueue.Count > 0; }
    }

    /// <summary>
    /// Remove an animation that might be in the queue
    /// </summary>
    /// <param name="name"></param>
    public void RemoveQueued(string name)
    {
        // Removes only the first queued entry with this name.
        for(int i = 0; i < animQueue.Count; ++i)
        {
            if(animQueue[i].name == name)
            {
                animQueue.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Clears the queue
    /// </summary>
    public void ClearQueued()
    {
        animQueue.Clear();
    }

    public virtual void CrossFade(bool fadeIn, float time)      { }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Called when animSpeedFactor is changed via the property
    /// Here you can modify the internal time scale, if applicable
    /// </summary>
    protected virtual void OnAnimSpeedFactorChanged()           { }

    /// <summary>
    /// Trigger the OnAnimationStart event
    /// </summary>
    protected void FireAnimationStart(string name)
    {
        // Firing stays a no-op while nothing is subscribed.
        if(OnAnimationStart != null)
        {
            OnAnimationStart(name);
        }
    }
    
    /// <summary>
    /// Trigger the OnAnimationComplete event
    /// </summary>
    protected void FireAnimationComplete(string name)
    {
        if (OnAnimationComplete != null)
        {
            OnAnimationComplete(name);
        }
    }

    /// <summary>
    /// Trigger the OnAnimationEvent event
    /// </summary>
    protected void FireAnimationEvent(string name, string arg, int intArg, float floatArg)
    {
        if (OnAnimationEvent != null)
        {
            OnAnimationEvent(name, arg, intArg, floatArg);
        }
    }

    #endregion
}
