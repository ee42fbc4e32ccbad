using UnityEngine;
using WellFired;
using Spine;

/// <summary>
/// NOTE: This is only supported for objects that are animated using spine's SkeletonAnimation!
/// </summary>
[USequencerFriendlyName("Player Play Spine Track")]
[USequencerEvent("Animation/Player Play Spine Track")]
public class PlayerPlaySpineTrackSequenceEvent : PlayerTargetSequenceEvent
{
	public string animationName = "";
	
	/// <summary>
	/// If set >= 0 then this is the explicit track index to mix the animation. -1 means use
	/// the next available track.
	/// </summary>
	[Tooltip("If set >= 0 then this is the explicit track index to mix the animation. -1 means use the next available track.")]
	public int trackIndex = -1;
	public bool loop;
	public float speed = 1.0f;
	public float mix = 1.0f;
	
	private SkeletonAnimation skeletonAnimation;
	
	
	/// <summary>
	/// The skeleton is resolved once and cached, so later changes to the target are not picked up.
	/// </summary>
	public override void FireEvent()
	{
		if(skeletonAnimation == null) {
			GameObject targetObj = GetTarget();
			if(targetObj != null) {
				// Tries HeroBrain first, then EnemyBrain; a target with neither is ignored.
				HeroBrain hb = targetObj.GetComponent<HeroBrain>();
				if(hb != null) {
					skeletonAnimation = hb.heroAnimation.spineAnimation;
				}
				else {
					EnemyBrain eb = targetObj.GetComponent<EnemyBrain>();
					if(eb != null) {
						skeletonAnimation = eb.enemyAnimation.spineAnimation;
					}
				}
			}
		}

		if(skeletonAnimation != null)
		{
			// Reset builds the animation state when it has not been created yet, for example in
			// the editor.
			if (skeletonAnimation.state == null) {
				skeletonAnimation.Reset();
			}
			TrackEntry track = null;

			if(trackIndex >= 0)
			{
				track = skeletonAnimation.state.SetAnimation(trackIndex, animationName, loop);
			}
			else
			{
				// Scans up from track 0 to the first empty slot. Example: tracks 0 and 1 busy, so
				// the animation goes on track 2.
				int nextTrack = 0;
				track = skeletonAnimation.state.GetCurrent(nextTrack);
				while(track != null)
				{
					++nextTrack;
					track = skeletonAnimation.state.GetCurrent(nextTrack);
				}

				track = skeletonAnimation.state.SetAnimation(nextTrack, animationName, loop);
			}

			// Mix and speed apply to whichever track was chosen.
			track.Mix = mix;
			track.TimeScale = speed;
		}
	}


	public override void ProcessEvent(float deltaTime)
	{
		// Only scrubs in the editor; during play the game loop advances the skeleton.
		if(skeletonAnimation != null && !Application.isPlaying) {
			// Animations are otherwise automatically updated by the game loop
			// Walk all the tracks looking for the one with the animation we created, then manually advance the time of it
			int i = 0;
			TrackEntry track = skeletonAnimation.state.GetCurrent(i);
			while(track != null)
			{
				if(track.Animation.Name == animationName)
				{
					// deltaTime is treated as time since the event started, so the track time
					// becomes elapsed × speed.
					track.Time = deltaTime * speed;
					break;
				}
				++i;
				track = skeletonAnimation.state.GetCurrent(i);
			}

			skeletonAnimation.state.Apply(skeletonAnimation.skeleton);
		}
	}


	public override void StopEvent()
	{
		if(skeletonAnimation != null)
		{
			// Walk all the tracks looking for the one with the animation we created, and clear it
			int i = 0;
			TrackEntry track = skeletonAnimation.state.GetCurrent(i);
			while(track != null)
			{
				// Clears the first track playing an animation with this name, which may not be the
				// track this event set.
				if(track.Animation.Name == animationName)
				{
					skeletonAnimation.state.ClearTrack(i);
					break;
				}
				++i;
				track = skeletonAnimation.state.GetCurrent(i);
			}
		}
	}
}
