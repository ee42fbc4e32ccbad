/*
 * Starts the song layer with the given tag on the shared audio stream manager, fading it in over
 * fadeInTime.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Audio/Play Song Layer")]
public class PlaySongLayer : TriggerHandler
{
    public string layerTag;
    public float fadeInTime;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        SingletonResource<AudioStreamManager>.Instance.PlayLayer(layerTag, fadeInTime);
    }
}
