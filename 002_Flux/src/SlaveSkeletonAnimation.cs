/*
 * A SkeletonAnimation that follows a parent animation: each update it mirrors the parent's tracks
 * 0 to 9, renames their animations through animationOverrides, and matches their times. It then
 * advances and applies its own skeleton using the parent's time scale. Without a valid parent it
 * updates as a normal SkeletonAnimation.
 */
using System;
using System.Collections.Generic;
using Spine;
using UnityEngine;
using Event = Spine.Event;

/// <summary>Controls animated behaviours of a skeleton with other <seealso cref="SkeletonAnimation"/>.</summary>
public class SlaveSkeletonAnimation : SkeletonAnimation {
	[Serializable]
	public struct AnimationOverride
	{
		public string oldAnimName;
		public string newAnimName;
	}

	public SkeletonAnimation parentAnimation;
	public List<AnimationOverride> animationOverrides = new List<AnimationOverride>();
	public Renderer renderer;
	public float timeCorrectionFactor = 0;
	bool hasPlayError = false;

	string lastErrorAnimName = string.Empty;

	public override void Update()
	{
		base.Update();
	}

	public override void UpdateSkeleton(float deltaTime)
	{
		// Nothing updates while the object is inactive or the assigned renderer is missing or
		// disabled.
		if (!valid || !base.gameObject.activeSelf || renderer == null || !renderer.enabled)
			return;

        if (parentAnimation != null && parentAnimation.valid && parentAnimation.state != null)
        {
            SkeletonAnimation anim = parentAnimation;
            // Scaling by the parent's timeScale keeps this step equal to the parent's step.
            deltaTime *= anim.timeScale;
            hasPlayError = false;
            // Only the first ten tracks are mirrored.
            for (int i = 0; i < 10; i++)
            {
                TrackEntry te = anim.state.GetCurrent(i);
                TrackEntry ste = state.GetCurrent(i);
                if (te == null)
                {
                    // A track the parent has cleared is cleared here too.
                    if (ste != null)
                    {
                        state.ClearTrack(i);
                    }
                }
                else
                {
                    if (ste == null)
                    {
                        // If the override name is not an animation of this skeleton, the track
                        // stays empty and is tried again on the next update.
                        string anim_name = GetAnimationOverride(te.Animation.Name);
                        Spine.Animation anim_slave = skeleton.Data.FindAnimation(anim_name);
                        if (anim_slave != null)
                        {
                            ste = state.SetAnimation(i, anim_slave, te.Loop);
                            // The parent's time plus a correction: parent time 1.0, deltaTime 0.02
                            // and timeCorrectionFactor 0.5 set this track to 1.01.
                            ste.Time = te.Time + deltaTime * timeCorrectionFactor;
                            ste.TimeScaleType = te.TimeScaleType;
                        }
                    }
                    else
                    {
                        // The same animation is already playing, so only its time and time-scale
                        // type are synced and the track is not restarted.
                        if (GetAnimationOverride(te.Animation.Name) == ste.Animation.Name)
                        {
                            ste.Time = te.Time + deltaTime * timeCorrectionFactor;
                            ste.TimeScaleType = te.TimeScaleType;
                        }
                        else
                        {
                            // The parent has switched animation, so the matching one is set again;
                            // if it is not found, the old one keeps playing.
                            string anim_name = GetAnimationOverride(te.Animation.Name);
                            Spine.Animation anim_slave = skeleton.Data.FindAnimation(anim_name);
                            if (anim_slave != null)
                            {
                                ste = state.SetAnimation(i, anim_slave, te.Loop);
                                ste.Time = te.Time + deltaTime * timeCorrectionFactor;
                                ste.TimeScaleType = te.TimeScaleType;
                            }
                        }
                    }
                }
            }

            state.TimeScale = anim.state.TimeScale;
            skeleton.Update(deltaTime);
            state.Update(deltaTime);
            state.Apply(skeleton);
            skeleton.UpdateWorldTransform();
        }
        else
        {
            base.UpdateSkeleton(deltaTime);
        }
    }

	public bool HasPlayError
	{
		get { return hasPlayError; }
	}

	public void ClearPlayError()
	{
		hasPlayError = false;
	}

	/// <summary>
	/// Returns the newAnimName of the first entry whose oldAnimName equals name, or name itself
	/// when none match.
	/// </summary>
	public string GetAnimationOverride(string name)
	{
		for (int i = 0; i < animationOverrides.Count; i++)
		{
			if(name == animationOverrides[i].oldAnimName)
			{
				return animationOverrides[i].newAnimName;
			}
		}

		return name;
	}
}
