/*
 * Fades every AudioSource under an ambient sound zone from its own starting volume toward one
 * shared target, after switching the zone component off. ProcessEvent works only from the snapshot
 * FireEvent takes, so nothing moves until a play-mode fire finds a zone.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Fade Ambient Sound Zone")]
[USequencerEvent("Audio/Fade Ambient Sound Zone")]
public class FadeAmbientSoundZoneSequenceEvent : USEventBase
{
    public float volume;
    private AudioSource[] audioSources;
    private float[] origVolumes;

    public override void FireEvent()
    {
        if (!Application.isPlaying)
            return;

        var ambientZone = AffectedObject.GetComponent<AmbientSoundZone>();
        if (ambientZone != null)
        {
            audioSources = ambientZone.GetComponentsInChildren<AudioSource>();
            origVolumes = new float[audioSources.Length];
            for (var i = 0; i < audioSources.Length; i++)
                origVolumes[i] = audioSources[i].volume;

            ambientZone.enabled = false;
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
        if (!Application.isPlaying)
            return;

        if (audioSources == null)
            return;

        // Example: elapsed 1 of a Duration of 4 gives t 0.25, so a source that started at 0.8 with
        // volume 0 moves to 0.6.
        var t = Mathf.Clamp01(deltaTime / Duration);
        for (var i = 0; i < audioSources.Length; i++)
            audioSources[i].volume = Mathf.Lerp(origVolumes[i], volume, t);
    }

    public override void StopEvent()
    {
        UndoEvent();
    }

    public override void UndoEvent()
    {
    }
}
