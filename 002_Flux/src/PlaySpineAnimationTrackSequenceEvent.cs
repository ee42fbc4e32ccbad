/*
 * Plays a named Spine animation on the affected object's own SkeletonAnimation, on an explicit
 * track or on the first empty one, with a mix value and a speed. Stopping clears the first track
 * found playing that name.
 */
using UnityEngine;
using WellFired;
using Spine;

[USequencerEvent("Animation/Play Spine Track"), USequencerFriendlyName("Play Spine Track")]
public class PlaySpineAnimationTrackSequenceEvent : USEventBase
{
	public bool loop;
	
	public string animationName = string.Empty;
	[Tooltip("If set >= 0 then this is the explicit track index to mix the animation. -1 means use the next available track.")]
	public int trackIndex = -1;
	
	public float speed = 1.0f;
	public float mix = 1.0f;
	
	SkeletonAnimation skeletonAnimation;
	Spine.Animation animation;

	public override void FireEvent()
	{
		SkeletonAnimation skeletonAnim = AffectedObject.GetComponent<SkeletonAnimation>();
		if (skeletonAnim != null)
		{
			if (skeletonAnim.state == null)
			{
				skeletonAnim.Reset();
			}

			Spine.TrackEntry entry = null;
			if (trackIndex >= 0)
			{
				entry = skeletonAnim.state.SetAnimation(trackIndex, animationName, loop);
			}
			else
			{
				// With a trackIndex of -1, tracks are probed from 0 until one has no entry. With
				// tracks 0 and 1 busy, the animation goes on track 2.
				int i = 0;
				entry = skeletonAnim.state.GetCurrent(i);
				while (entry != null)
				{
					i++;
					entry = skeletonAnim.state.GetCurrent(i);
				}
				entry = skeletonAnim.state.SetAnimation(i, animationName, loop);
			}

			entry.Mix = mix;
			entry.TimeScale = speed;
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
		if (skeletonAnimation != null && !Application.isPlaying)
		{
			int i = 0;
			TrackEntry entry = skeletonAnimation.state.GetCurrent(i);
			while (entry != null)
			{
				if (entry.Animation.Name == animationName)
				{
					entry.Time = deltaTime * speed;
					break;
				}
				i++;
				entry = skeletonAnimation.state.GetCurrent(i);
			}
			skeletonAnimation.state.Apply(skeletonAnimation.skeleton);
		}
	}

	public override void StopEvent()
	{
		if (skeletonAnimation == null)
		{
			// The component is taken from AffectedObject itself, not from its children, and is
			// kept for later calls.
			skeletonAnimation = AffectedObject.GetComponent<SkeletonAnimation>();
		}
		if (skeletonAnimation != null)
		{
			int i = 0;
			TrackEntry entry = skeletonAnimation.state.GetCurrent(i);
			while (entry != null)
			{
				if (entry.Animation.Name == animationName)
				{
					skeletonAnimation.state.ClearTrack(i);				
					break;
				}
				i++;
				entry = skeletonAnimation.state.GetCurrent(i);
			}
		}
	}
}
