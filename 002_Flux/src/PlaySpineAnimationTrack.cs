/*
 * Plays a named animation on the assigned skeleton, on either a fixed track or the first free
 * track, then sets the new entry's speed and mix.
 */
using UnityEngine;
using Spine;

[AddComponentMenu("Melroto/Handlers/Animation/Play Spine Animation Track")]
public class PlaySpineAnimationTrack : TriggerHandler
{
    public SkeletonAnimation skeletonAnimation;
    public bool loop = false;
    public string animationName = string.Empty;
    public int trackIndex = -1;
    public float speed = 1f;
    public float mix = 1f;

	public override void HandleTrigger(GameObject other, object[] args)
    {
        if (skeletonAnimation != null)
        {
            if (skeletonAnimation.state == null)
            {
	            skeletonAnimation.Reset();
            }
			TrackEntry entry = null;
            if (this.trackIndex >= 0)
            {
			    entry = skeletonAnimation.state.SetAnimation(this.trackIndex, this.animationName, this.loop);
            }
            else
            {
                // A negative trackIndex scans up from track 0 until GetCurrent returns nothing.
                // With tracks 0 and 1 playing and track 2 empty, the animation goes on track 2. A
                // gap is filled first: with track 1 empty and track 2 busy, track 1 is used.
                int i = 0;
                entry = skeletonAnimation.state.GetCurrent(i);
                while (entry != null)
                {
                    i++;
                    entry = skeletonAnimation.state.GetCurrent(i);
                }
                entry = skeletonAnimation.state.SetAnimation(i, this.animationName, this.loop);
            }
			entry.TimeScale = speed;
            entry.Mix = mix;
        }
    }
}
