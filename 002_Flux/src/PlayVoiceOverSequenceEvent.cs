/*
 * Plays a voice-over clip through VoiceOverPlayer on the chosen channel when fired, first stopping
 * that channel if interruptChannel is set and it is already playing. With loadFromResources the
 * clip is played by clipName, otherwise by the assigned clip reference. In the editor while not
 * playing, Update loads a clip from Resources under the object's name if none is set, then sets
 * Duration from it.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Play Voice Over")]
[USequencerEvent("Audio/Play Voice Over")]
public class PlayVoiceOverSequenceEvent : USEventBase {
    public AudioClip clip;
    public VoiceOverChannelType channelType;
    public bool interruptChannel;
    public bool loadFromResources = true;
    public string clipName = "";

    public void Update() {
        if (Application.isEditor && !Application.isPlaying) {
            if (clip == null && loadFromResources) {
                var res = Resources.Load(this.name);
                if (res != null) {
                    clip = (AudioClip)res;
                }
            }
            // Duration becomes -1 when no clip is found; otherwise the event spans the clip's
            // length in seconds.
            Duration = clip == null ? -1f : clip.length;
        }
    }

    public override void FireEvent() {
        if (VoiceOverPlayer.Instance != null) {
            // Stops what already plays on this event's channel.
            if (interruptChannel && VoiceOverPlayer.Instance.IsPlaying(channelType)) {
                VoiceOverPlayer.Instance.Stop(channelType);
            }
            if (loadFromResources) {
                VoiceOverPlayer.Instance.Play(clipName, channelType);
            } else {
                VoiceOverPlayer.Instance.Play(clip, channelType);
            }
        }
    }
                
    public override void ProcessEvent(float deltaTime) {

    }
                
    public override void StopEvent() {
        if (VoiceOverPlayer.Instance != null) {
            // The playing check uses a name, clipName or the clip's own name, but the stop call
            // takes no channel.
            if (VoiceOverPlayer.Instance.IsPlaying(loadFromResources ? clipName : clip.name)) {
                VoiceOverPlayer.Instance.Stop();
            }
        }
    }
}
