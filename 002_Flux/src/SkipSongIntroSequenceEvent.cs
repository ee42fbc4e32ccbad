/*
 * Sequencer event that, in play mode, tells the audio stream manager's current stream to skip its
 * intro, and does nothing when there is no current stream.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Skip Song Intro")]
[USequencerEvent("Audio/Skip Intro")]
public class SkipSongIntroSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        if (Application.isPlaying) {
            AudioStreamManager manager = SingletonResource<AudioStreamManager>.Instance;
            if (manager.currentStream != null) {
                manager.currentStream.SkipIntro();
            }
        }
    }

    public override void ProcessEvent(float deltaTime) { }
    public override void StopEvent() { }
}
