/*
 * Describes a song as ScriptableObject data: intro, looped and outro layer lists with tags and
 * default volumes, how the intro hands over to the loop, and loop points. Each Layer also carries
 * its runtime clip, source, loading request and fade flag, which are not serialized.
 */
using UnityEngine;
using System.Collections.Generic;

public class LayeredAudioObject : ScriptableObject 
{
	[System.Serializable]
	public enum IntroTransitionMode
	{
		FullLength,
		FixedTime
	}
	[System.Serializable]
	public class Layer
	{
		public string resourceName = string.Empty;
		public string[] tags;
		public float defaultVolume = 1.0f;
		[System.NonSerialized]
		public AudioClip clip;
		[System.NonSerialized]
		public AudioSource source;
		[System.NonSerialized]
		public AssetBundleUtils.AssetBundleAsyncOperation loadingRequest;
		[System.NonSerialized]
		public bool isFading;

		/// <summary>
		/// Exact string comparison against each of the layer's tags.
		/// </summary>
		public bool HasTag(string tag)
		{
			for(int i = 0; i < tags.Length; ++i)
			{
				if(tags[i] == tag)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// True when any active tag equals any of the layer's tags; an empty list gives false.
		/// </summary>
		public bool HasTag(List<string> activeTags)
		{
			for(int aT = 0; aT < activeTags.Count; ++aT)
			{
				for(int t = 0; t < tags.Length; ++t)
				{
					if(tags[t] == activeTags[aT])
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public string name;

	[Header("Layer Definitions")]
	public Layer[] introLayers;
	public Layer[] loopedLayers;
	public Layer[] outroLayers;

	[Header("Intro to looping transition")]
	public IntroTransitionMode introTransitionMode;
	public float introTransitionTime;
	public float loopTransitionStartTime;

	[Header("Loop points")]
	public float loopPointStart = -1.0f;
	public float loopPointEnd = -1.0f;

	public float defaultVolume = 1.0f;
}
