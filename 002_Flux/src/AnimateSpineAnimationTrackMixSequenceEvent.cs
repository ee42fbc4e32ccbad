/*
 * Sequencer event that drives the mix value of one Spine track over the event's length. On fire it
 * captures the track's current entry, but only if that entry plays the named animation; each
 * process step sets the mix from the curve; on stop it clears whichever track, if any, still holds
 * that entry. With no SkeletonAnimation, a negative index or a name mismatch, the captured entry
 * stays null and the later steps do nothing.
 */
using UnityEngine;
using WellFired;
using Spine;

[USequencerFriendlyName("Animate Spine Track Mix")]
[USequencerEvent("Animation/Animate Spine Track Mix")]
public class AnimateSpineAnimationTrackMixSequenceEvent : USEventBase {

    public int trackIndex;

    [TooltipAttribute("Only affect the track if it is playing the animation named")]
    public string animationName = string.Empty;
    
    public AnimationCurve mixCurve;
    
    TrackEntry trackEntry;

    public override void FireEvent()
    {
        var spine = AffectedObject.GetComponent<SkeletonAnimation>();
        if (spine != null)
        {
            if(spine.state == null)
            {
                spine.Reset();
            }
            trackEntry = null;
            if(trackIndex >= 0)
            {
                TrackEntry entry = spine.state.GetCurrent(trackIndex);
                if(entry != null && entry.Animation.Name == animationName)
                {
                    trackEntry = entry;
                }
            }

        }
    }

    public override void ProcessEvent(float deltaTime)
    {
        if(trackEntry != null)
        {
            // For example, deltaTime 0.5 with Duration 2 gives t 0.25, and the mix becomes the
            // curve's value at 0.25.
            float t = deltaTime / Duration;
            trackEntry.Mix = mixCurve.Evaluate(t);
        }
    }

    public override void StopEvent()
    {
        if(trackEntry != null)
        {
            var spine = AffectedObject.GetComponent<SkeletonAnimation>();
            
            if (spine != null)
            {
                //track track entries don't stay around after the animation ends, so have to see if its the same one as the tracks still contain previous entries for track indexes
                int track = 0;
                // Scans track indexes upward from 0 and stops at the first index with no current
                // entry, so only an unbroken run of tracks starting at 0 is searched.
                TrackEntry entry = spine.state.GetCurrent(track);
                while(entry != null){
                    if(entry == trackEntry) {
                        spine.state.ClearTrack(track);
                        return;
                    }
                    track++;
                    entry = spine.state.GetCurrent(track);
                }
            }
        }
    }
}
