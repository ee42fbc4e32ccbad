/*
 * Plays a voice-over on the chosen channel, by resource name when loadFromResources is set and
 * clipName is non-empty, otherwise from the assigned clip. It does nothing when neither is
 * available.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Audio/Play Voice Over")]
public class PlayVoiceOver : TriggerHandler 
{
    public AudioClip clip;
    public VoiceOverChannelType channelType;

    [Tooltip("If true then this sound fades out the further from the edge of the camera bounds.")]
    public bool fadeOutOfBounds = false;

    [Tooltip("Explicitely set an out of bounds target object or set to null if it should be the trigger object.")]
    public Transform fadeTarget;

    public bool loadFromResources = true;
    public string clipName = string.Empty;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        // Fade tracking uses fadeTarget, or else the triggering object's transform, and is cleared
        // entirely when fadeOutOfBounds is off.
        Transform fadeOOB = (fadeTarget == null) ? (other == null ? null : other.transform) : fadeTarget;
        if (!fadeOutOfBounds)
        {
            fadeOOB = null;
        }
        if (loadFromResources && !string.IsNullOrEmpty(clipName))
        {
            VoiceOverPlayer.Instance.Play(clipName, channelType, 1f, true, true, fadeOOB);
        }
        else if (clip != null)
        {
            VoiceOverPlayer.Instance.Play(clip, channelType, 1f, true, true, fadeOOB);
        }
    }
}
