/*
 * Fades a MasterAudio group volume from fromVolume to toVolume over time seconds in a coroutine,
 * and keeps the sequencer's Duration equal to time every frame.
 */
using UnityEngine;
using System.Collections;
using WellFired;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

[USequencerFriendlyName("Fade Master Audio Volume")]
[USequencerEvent("Audio/Fade Master Audio Volume")]
public class FadeMasterAudioVolumeSequenceEvent : USEventBase
{
    public float fromVolume = 1.0f;
    public float toVolume;
    public string soundName;
    public float time = 1.0f;

    public void Update()
    {
        Duration = time;
    }

    public override void FireEvent()
    {
        // Started by name so StopEvent can stop the same coroutine by name.
        StartCoroutine("DuckMasterAudio");
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
        StopCoroutine("DuckMasterAudio");
    }

    private IEnumerator DuckMasterAudio()
    {
        var targetTime = Time.time + time;
        while (Time.time < targetTime)
        {
            yield return null;
            // The elapsed fraction is 1 minus remaining over time: with time 2 and 1.5 s left it
            // is 0.25.
            var vol = Mathf.Lerp(fromVolume, toVolume, 1f - Mathf.Clamp01((targetTime - Time.time) / time));
            MasterAudio.SetGroupVolume(soundName, vol);
        }
        // Also covers a non-positive time, where the loop body never runs.
        MasterAudio.SetGroupVolume(soundName, toVolume);
    }
}
