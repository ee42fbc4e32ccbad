/*
 * Crossfades the AudioStreamManager singleton to the song named songName, using the event's
 * Duration as the fade length. It only acts in play mode.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Audio/Crossfade Song")]
[USequencerFriendlyName("Crossfade Song")]
public class CrossfadeSongSequenceEvent : USEventBase 
{
    public string songName;

    public void Update()
    {
        // Each Update replaces a negative Duration with 2 seconds. That value then becomes the
        // crossfade length.
        if (Duration < 0f)
        {
            Duration = 2f;
        }
    }

    public override void FireEvent()
    {
        if (Application.isPlaying)
        {
            SingletonResource<AudioStreamManager>.Instance.CrossFade(songName, Duration);
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
