/*
 * Drives the mix weight of one Spine track across the event's span from an AnimationCurve.
 * FireEvent finds a SkeletonAnimation under the target, resetting it if it has no state, and keeps
 * the track entry at trackIndex only if it currently plays animationName. ProcessEvent then sets
 * that entry's Mix each tick, and StopEvent clears the same entry from its track.
 */
using UnityEngine;
using WellFired;
using Spine;

/// <summary>
/// NOTE: This is only supported for objects that are animated using spine's SkeletonAnimation!
/// </summary>
[USequencerFriendlyName("Player Spine Track Mix")]
[USequencerEvent("Animation/Player Spine Track Mix")]
public class PlayerSpineTrackMixSequenceEvent : PlayerTargetSequenceEvent
{
	public int trackIndex;
	
	/// <summary>
	/// Only affect the track if it is playing the animation named
	/// </summary>
	[Tooltip("Only affect the track if it is playing the animation named")]
	public string animationName = "";
	
	public AnimationCurve mixCurve;


	/// <summary>
	/// Stays null if trackIndex is negative, the track is empty or it plays another animation;
	/// ProcessEvent and StopEvent then do nothing.
	/// </summary>
	private TrackEntry trackEntry;



	public override void FireEvent()
	{
		GameObject target = GetTarget();
		SkeletonAnimation skeletonAnimation = target != null ? target.GetComponentInChildren<SkeletonAnimation>() : null;
		if(skeletonAnimation != null)
		{
			if (skeletonAnimation.state == null) {
				skeletonAnimation.Reset();
			}

			trackEntry = null;
			if(trackIndex >= 0)
			{
				TrackEntry track = skeletonAnimation.state.GetCurrent(trackIndex);
				if(track != null && track.Animation.Name == animationName)
				{
					trackEntry = track;
				}
			}
		}
	}


	public override void ProcessEvent(float deltaTime)
	{
		if(trackEntry != null) {
			// The curve is sampled at deltaTime divided by Duration, e.g. deltaTime 0.5 with
			// Duration 2 samples it at 0.25.
			float timeRatio = deltaTime / Duration;

			trackEntry.Mix = mixCurve.Evaluate(timeRatio);
		}
	}


	public override void StopEvent()
	{
		if(trackEntry != null)
		{
			GameObject target = GetTarget();
			SkeletonAnimation skeletonAnimation = target != null ? target.GetComponentInChildren<SkeletonAnimation>() : null;
			if(skeletonAnimation != null)
			{
				int i = 0;
				TrackEntry track = skeletonAnimation.state.GetCurrent(i);
				while(track != null)
				{
					// Compared by reference, so a track is cleared only if the stored entry is
					// still current there.
					if(track == trackEntry) {
						skeletonAnimation.state.ClearTrack(i);
						break;
					}
					++i;
					track = skeletonAnimation.state.GetCurrent(i);
				}
			}
		}
	}
}
