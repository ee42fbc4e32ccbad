/*
 * Crossfades the audio stream manager to the named song over fadeTime when triggered.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Audio/Crossfade Song")]
public class CrossfadeSong : TriggerHandler
{
	public string songName;

	public float fadeTime;
	
	public override void HandleTrigger(GameObject other, object[] args)
	{
        SingletonResource<AudioStreamManager>.Instance.CrossFade(songName, fadeTime);
	}
}
