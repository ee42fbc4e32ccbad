/*
 * Plays a MasterAudio sound group after an optional delay. The sound is placed at the triggering
 * object when there is one, and its volume is scaled down the farther that object lies outside the
 * camera's horizontal bounds.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[AddComponentMenu("Melroto/Handlers/Audio/Play Sound")]
public class PlaySound : TriggerHandler 
{
    public float delay = 0f;
    public string soundGroupName = string.Empty;
    public float volume = 1f;

    [Tooltip("If true then this sound fades out the further from the edge of the camera bounds.")]
    public bool fadeOutOfBounds = true;

    [Tooltip("How quickly sounds fade beyond the camera bounds. 1 means the sound is silent 1 camera width away.")]
    public float fadeBoundsFactor = 1f;

    public override void HandleTrigger (GameObject other, object[] args)
    {
        float trueVolume = this.volume;
        if (this.fadeOutOfBounds && other != null)
        {
            Vector2 bounds = CameraSystem.Instance.GetCameraBounds();
            float width = bounds.y - bounds.x;
            if (other.transform.position.x < bounds.x)
            {
                // The distance past the edge is divided by the width times fadeBoundsFactor. With
                // bounds 0 to 10, a factor of 2 and the object at x = 16, t is 6/20 = 0.3, so a
                // volume of 1 becomes 0.7.
                trueVolume = Mathf.Lerp(trueVolume, 0f, Mathf.Clamp01((bounds.x - other.transform.position.x) / (width * this.fadeBoundsFactor)));
            }
            else if (other.transform.position.x > bounds.y)
            {
                trueVolume = Mathf.Lerp(trueVolume, 0f, Mathf.Clamp01((other.transform.position.x - bounds.y) / (width * this.fadeBoundsFactor)));
            }            
        }
        // Sounds faded below 0.1 are not played at all, so at x = 29 (t = 0.95, volume 0.05)
        // nothing plays.
        if (trueVolume >= 0.1f)
        {
            if (other == null)
            {
                MasterAudio.PlaySoundAndForget(soundGroupName, trueVolume, 1f, delay);
            }
            else
            {
                MasterAudio.PlaySound3DAndForget(soundGroupName, other.transform, false, trueVolume, 1f, delay);
            }
        }
    }
}
