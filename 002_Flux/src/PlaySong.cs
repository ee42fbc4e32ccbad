/*
 * Starts the named song on the shared audio stream manager, fading it in over fadeInTime.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Audio/Play Song")]
public class PlaySong : TriggerHandler
{
    public string songName;
    public float fadeInTime;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        SingletonResource<AudioStreamManager>.Instance.Play(songName, fadeInTime);
    }
}
