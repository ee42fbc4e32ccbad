using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A container for animation information
/// A dumb extension of information to a single animation controller and a spine animation controller
/// </summary>
public class AnimationStateCache
{
    #region Structs

    /// <summary>
    /// A snapshot of one Spine track, enough to restart it at the same point and speed.
    /// </summary>
    public struct TrackCache
    {
        public string animName;
        public float time;
        public float timeScale;
        public TimeScaleType timeScaleType;
        public bool loop;
    }
    #endregion


    #region Public Vars

    /// <summary>
    /// If true, Restore replays the controller's one-shot. Otherwise it rebuilds the cached Spine
    /// tracks.
    /// </summary>
    public bool isPlayingControllerAnimation;
    public float controllerAnimTime;
    public float controllerAnimSpeed;
    public string controllerAnimName = string.Empty;

    public List<TrackCache> trackCache = new List<TrackCache>();

    #endregion

    #region Public Animation State Cache Methods

    /// <summary>
    /// Save a copy of the current animation info. In this case between the animation controller and the skeleton animation
    /// </summary>
    /// <param name="animController"></param>
    /// <param name="skeletonAnimation"></param>
    public void Save(AnimationController animController, SkeletonAnimation skeletonAnimation)
    {
        // If the animController is enabled and playing an animation, get animController info
        if (animController.enabled && animController.IsPlaying())
        {
            // Only the controller fields are refreshed on this branch. trackCache keeps whatever
            // an earlier Save left there.
            isPlayingControllerAnimation = true;
            controllerAnimName = animController.CurrentAnimationName;
            controllerAnimTime = animController.CurrentAnimationTime;
            controllerAnimSpeed = animController.CurrentAnimationTimeScale;
        }
        // Otherwise, get control skeleton animation info
        else
        {
            isPlayingControllerAnimation = false;
            trackCache.Clear();
            if (skeletonAnimation != null && skeletonAnimation.state != null)
            {
                // Walks tracks from 0 upward and stops at the first empty one. Tracks above a gap
                // are not saved.
                int trackIndex = 0;
                Spine.TrackEntry currentAnim = skeletonAnimation.state.GetCurrent(trackIndex);
                while (currentAnim != null)
                {
                    // Cache the track
                    TrackCache newCache = new TrackCache();
                    newCache.animName = currentAnim.Animation.Name;
                    newCache.time = currentAnim.Time;
                    newCache.timeScale = currentAnim.TimeScale;
                    newCache.timeScaleType = currentAnim.TimeScaleType;
                    newCache.loop = currentAnim.Loop;
                    trackCache.Add(newCache);

                    ++trackIndex;
                    currentAnim = skeletonAnimation.state.GetCurrent(trackIndex);
                }
            }
        }
    }

    /// <summary>
    /// Restore animations using the animation controller and skeleton animation
    /// </summary>
    /// <param name="animController"></param>
    /// <param name="skeletonAnimation"></param>
    public void Restore(AnimationController animController, SkeletonAnimation skeletonAnimation)
    {
        if(animController.enabled && isPlayingControllerAnimation)
        {
            // Restarts the saved one-shot with no blend and no delay, from the saved time.
            animController.PlayOnce(controllerAnimName, 0.0f, controllerAnimSpeed, 0.0f, controllerAnimTime);
        }
        else
        {
            // Restore any animations we skipped to before
            for (int i = 0; i < trackCache.Count; ++i)
            {
                // Track indices match the save order, so each entry goes back onto the same track
                // it came from.
                Spine.TrackEntry track = skeletonAnimation.state.SetAnimation(i, trackCache[i].animName, trackCache[i].loop);
                track.Time = trackCache[i].time;
                track.TimeScale = trackCache[i].timeScale;
                track.TimeScaleType = trackCache[i].timeScaleType;
            }
        }
    }

    #endregion
}
