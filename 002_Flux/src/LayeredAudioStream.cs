/*
 * Plays a LayeredAudioObject as several AudioSources at once, with sources taken from
 * AudioStreamManager, and moves from an intro set to a looped set. Play checks that every layer
 * has a clip. If any clip is missing, LoadAndPlay loads them all first; either way PlayReady
 * assigns sources and starts the first set. While the intro plays, Update switches to the looped
 * set by time or when the intro ends, and SkipIntro forces the same switch. StartLayer and
 * StopLayer fade tagged layers in and out, using activeLayerTags, layerFades and fadingOutLayers
 * as shared state. Stop cancels every coroutine, and StopAll stops the sources and unloads the
 * clips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LayeredAudioStream : MonoBehaviour
{
	/// <summary>
	/// Set by PlayReady and cleared only by Reset; CurrentTime, StartLayer, StopLayer and
	/// UpdateVolume do nothing useful while it is null.
	/// </summary>
	public LayeredAudioObject audioObject;

	/// <summary>
	/// Update only checks the intro while this is Playing, and SkipIntro also requires Playing;
	/// Loading covers the time LoadAndPlay is waiting for clips.
	/// </summary>
	private StreamState currentState;

	/// <summary>
	/// Picks the layer array that CurrentTime, StartLayer and StopLayer act on.
	/// </summary>
	private LayerState layerState;

	/// <summary>
	/// Tags started and not yet stopped, with duplicates skipped; the looped set and UpdateVolume
	/// use them to decide which tagged layers get full volume.
	/// </summary>
	private List<string> activeLayerTags = new List<string>();

	/// <summary>
	/// Fade coroutines started by StartLayer, StopLayer and PlayReady, so CancelFade can stop one
	/// before another fade on the same layer begins; fades started by StopAll are not stored here.
	/// </summary>
	private Dictionary<LayeredAudioObject.Layer, Coroutine> layerFades = new Dictionary<LayeredAudioObject.Layer, Coroutine>();

	/// <summary>
	/// Lets StartLayer reverse a running fade-out even when the source volume is still above zero.
	/// </summary>
	private HashSet<LayeredAudioObject.Layer> fadingOutLayers = new HashSet<LayeredAudioObject.Layer>();

	public enum LayerState
	{
		Intro,
		Looping,
		Outro
	}

	public enum StreamState
	{
		Idle,
		Loading,
		Playing,
		Stopping
	}

	/// <summary>
	/// True if the manager reports any source playing in any of the three sets, whichever set is
	/// current.
	/// </summary>
	public bool IsPlaying
	{
		get
		{
			if (audioObject != null)
			{
				return SingletonResource<AudioStreamManager>.Instance.IsPlaying(audioObject.introLayers) || SingletonResource<AudioStreamManager>.Instance.IsPlaying(audioObject.loopedLayers) || SingletonResource<AudioStreamManager>.Instance.IsPlaying(audioObject.outroLayers);
			}
			return false;
		}
	}

	/// <summary>
	/// Returns the time of the first playing source in the current set, or 0 when no object is
	/// assigned or nothing in that set is playing.
	/// </summary>
	public float CurrentTime
	{
		get
		{
			if (audioObject != null)
			{
				LayeredAudioObject.Layer[] layers = audioObject.introLayers;
				if (layerState == LayerState.Looping)
				{
					layers = audioObject.loopedLayers;
				}
				else if (layerState == LayerState.Outro)
				{
					layers = audioObject.outroLayers;
				}
				for (int i = 0; i < layers.Length; i++)
				{
					if (layers[i].source != null && layers[i].source.isPlaying)
					{
						return layers[i].source.time;
					}
				}
			}
			return 0f;
		}
	}

	/// <summary>
	/// A single missing clip in any of the three sets is enough to load every clip asynchronously;
	/// each loop stops at its first missing clip.
	/// </summary>
	public void Play(LayeredAudioObject obj, float fadeTime = 0f)
	{
		bool hasAllClips = true;
		for (int i = 0; i < obj.introLayers.Length; i++)
		{
			if (obj.introLayers[i].clip == null)
			{
				hasAllClips = false;
				break;
			}
		}
		for (int j = 0; j < obj.loopedLayers.Length; j++)
		{
			if (obj.loopedLayers[j].clip == null)
			{
				hasAllClips = false;
				break;
			}
		}
		for (int k = 0; k < obj.outroLayers.Length; k++)
		{
			if (obj.outroLayers[k].clip == null)
			{
				hasAllClips = false;
				break;
			}
		}
		// Clips that are still loaded let playback start on this same frame with no Loading state.
		if (hasAllClips)
		{
			PlayReady(obj, fadeTime);
		}
		else
		{
			StartCoroutine(LoadAndPlay(obj, fadeTime));
		}
	}

	/// <summary>
	/// Brings in layers matching the tag. An empty or null tag selects the untagged layers. A fade
	/// starts only for sources at zero volume or fading out, so calling again during a fade-in does
	/// not restart it; a running fade-out is cancelled.
	/// </summary>
	public void StartLayer(string tag, float fadeTime = 0f)
	{
		if (!(audioObject != null))
		{
			return;
		}
		LayeredAudioObject.Layer[] layers = audioObject.introLayers;
		if (layerState == LayerState.Looping)
		{
			layers = audioObject.loopedLayers;
		}
		else if (layerState == LayerState.Outro)
		{
			layers = audioObject.outroLayers;
		}
		// The tag is recorded before the null check, so the looped set and UpdateVolume still
		// honour it later.
		if (!activeLayerTags.Contains(tag))
		{
			activeLayerTags.Add(tag);
		}
		if (layers == null)
		{
			return;
		}
		for (int i = 0; i < layers.Length; i++)
		{
			// An empty or null tag matches untagged layers; any tag also matches layers whose
			// HasTag accepts it.
			if ((string.IsNullOrEmpty(tag) && layers[i].tags.Length == 0) || layers[i].HasTag(tag))
			{
				if (layers[i].source == null)
				{
					continue;
				}
				if (fadeTime > 0f)
				{
					if (layers[i].source.volume <= 0f || fadingOutLayers.Contains(layers[i]))
					{
						CancelFade(layers[i]);
						layerFades[layers[i]] = StartCoroutine(FadeLayer(layers[i], true, fadeTime));
					}
				}
				else
				{
					CancelFade(layers[i]);
					// An immediate start goes straight to full volume, for example 0.8 × 0.5 × 1 ×
					// 0.5 = 0.2 for object volume 0.8, layer volume 0.5, total volume 1 and music
					// volume 0.5.
					layers[i].source.volume = audioObject.defaultVolume * layers[i].defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume;
				}
			}
		}
	}

	/// <summary>
	/// Only clears fields; playing sources, running coroutines and loaded clips are left as they
	/// are.
	/// </summary>
	public void Reset()
	{
		currentState = StreamState.Idle;
		layerState = LayerState.Intro;
		activeLayerTags.Clear();
		audioObject = null;
	}

	public void Stop(float fadeTime = 0f)
	{
		// This also ends a pending LoadAndPlay and every fade, so the tracking collections are
		// cleared to match.
		StopAllCoroutines();
		layerFades.Clear();
		fadingOutLayers.Clear();
		activeLayerTags.Clear();
		if (audioObject != null)
		{
			StartCoroutine(StopAll(fadeTime));
		}
	}

	/// <summary>
	/// Inverse of StartLayer's tag match. An immediate stop cancels a running fade and clears
	/// isFading, so UpdateVolume can manage the layer again.
	/// </summary>
	public void StopLayer(string tag, float fadeTime = 0f)
	{
		// Removed even when no object is assigned, so a later Play does not bring the layer back.
		activeLayerTags.Remove(tag);
		if (!(audioObject != null))
		{
			return;
		}
		LayeredAudioObject.Layer[] layers = audioObject.introLayers;
		if (layerState == LayerState.Looping)
		{
			layers = audioObject.loopedLayers;
		}
		else if (layerState == LayerState.Outro)
		{
			layers = audioObject.outroLayers;
		}
		if (layers == null)
		{
			return;
		}
		for (int i = 0; i < layers.Length; i++)
		{
			// Keeps layers that StartLayer would match with the same tag and skips the rest.
			if ((!string.IsNullOrEmpty(tag) || layers[i].tags.Length != 0) && !layers[i].HasTag(tag))
			{
				continue;
			}
			LayeredAudioObject.Layer layer = layers[i];
			if (!(layer.source != null))
			{
				continue;
			}
			if (fadeTime > 0f)
			{
				CancelFade(layer);
				// The layer is marked before its fade starts, so a StartLayer during the fade
				// restarts it as a fade-in.
				fadingOutLayers.Add(layer);
				layerFades[layer] = StartCoroutine(FadeLayer(layer, false, fadeTime));
				continue;
			}
			CancelFade(layer);
			layer.source.volume = 0f;
			layer.isFading = false;
		}
	}

	/// <summary>
	/// Runs the same intro-to-loop switch as Update, on demand. It does nothing unless the intro is
	/// playing and there is at least one looped layer.
	/// </summary>
	public void SkipIntro()
	{
		if (currentState != StreamState.Playing || layerState != LayerState.Intro || !(audioObject != null) || audioObject.loopedLayers.Length <= 0)
		{
			return;
		}
		Debug.Log("Transitioning to looped");
		// Intro sources are stopped through the manager and their references cleared, so this
		// stream no longer reaches them.
		SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.introLayers);
		for (int i = 0; i < audioObject.introLayers.Length; i++)
		{
			audioObject.introLayers[i].source = null;
		}
		for (int j = 0; j < audioObject.loopedLayers.Length; j++)
		{
			AudioSource source = SingletonResource<AudioStreamManager>.Instance.GetSource();
			audioObject.loopedLayers[j].source = source;
			source.clip = audioObject.loopedLayers[j].clip;
			source.loop = true;
			source.volume = 0f;
			// Each looped source starts at loopTransitionStartTime and muted. It goes straight to
			// full volume, with no fade, only if it is untagged, tagged "base" or has an active
			// tag; any other layer stays silent until StartLayer brings it in.
			source.time = audioObject.loopTransitionStartTime;
			source.Play();
			bool hasActiveTag = false;
			for (int k = 0; k < activeLayerTags.Count; k++)
			{
				if (audioObject.loopedLayers[j].HasTag(activeLayerTags[k]))
				{
					hasActiveTag = true;
					break;
				}
			}
			if (audioObject.loopedLayers[j].tags.Length == 0 || audioObject.loopedLayers[j].HasTag("base") || hasActiveTag)
			{
				source.volume = audioObject.defaultVolume * audioObject.loopedLayers[j].defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume;
			}
		}
		layerState = LayerState.Looping;
		currentState = StreamState.Playing;
	}

	/// <summary>
	/// Fades in from 0 or out from the source's current volume, using real time so Time.timeScale
	/// has no effect. The fade-in target is recomputed each frame so volume changes during a fade
	/// are followed. For example, with fadeTime 2, after 0.5 s the volume is a quarter of the way
	/// to the target. With fadeTime 0 or less the loop is skipped and the target is set at once.
	/// </summary>
	private IEnumerator FadeLayer(LayeredAudioObject.Layer layer, bool fadeIn, float fadeTime)
	{
		float startVolume = ((!fadeIn) ? layer.source.volume : 0f);
		float targetVolume = (fadeIn ? (audioObject.defaultVolume * layer.defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume) : 0f);
		float currentTime = 0f;
		float lastTime = Time.realtimeSinceStartup;
		// The source captured here is the one faded, even if the layer gets a new one later.
		AudioSource source = layer.source;
		layer.isFading = true;
		while (currentTime < fadeTime)
		{
			yield return null;
			currentTime += Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
			targetVolume = (fadeIn ? (audioObject.defaultVolume * layer.defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume) : 0f);
			source.volume = Mathf.Lerp(startVolume, targetVolume, Mathf.Clamp01(currentTime / fadeTime));
		}
		// Ends at the exact target and drops its tracking entries, which lets UpdateVolume manage
		// the layer again.
		layer.isFading = false;
		source.volume = targetVolume;
		layerFades.Remove(layer);
		fadingOutLayers.Remove(layer);
	}

	/// <summary>
	/// Clears the fading-out mark and isFading even when no fade coroutine is stored.
	/// </summary>
	private void CancelFade(LayeredAudioObject.Layer layer)
	{
		Coroutine fade;
		if (layerFades.TryGetValue(layer, out fade))
		{
			StopCoroutine(fade);
			layerFades.Remove(layer);
		}
		fadingOutLayers.Remove(layer);
		layer.isFading = false;
	}

	/// <summary>
	/// With no fade time every set stops at once; otherwise each playing source fades to zero
	/// before the sets stop. Afterwards every layer's clip is unloaded and its clip, source and
	/// isFading are reset, so the next Play loads the clips again.
	/// </summary>
	private IEnumerator StopAll(float fadeTime)
	{
		if (fadeTime <= 0f)
		{
			SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.introLayers);
			SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.loopedLayers);
			SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.outroLayers);
		}
		else
		{
			currentState = StreamState.Stopping;
			for (int i = 0; i < audioObject.introLayers.Length; i++)
			{
				if (audioObject.introLayers[i].source != null && audioObject.introLayers[i].source.isPlaying)
				{
					StartCoroutine(FadeLayer(audioObject.introLayers[i], false, fadeTime));
				}
			}
			for (int j = 0; j < audioObject.loopedLayers.Length; j++)
			{
				if (audioObject.loopedLayers[j].source != null && audioObject.loopedLayers[j].source.isPlaying)
				{
					StartCoroutine(FadeLayer(audioObject.loopedLayers[j], false, fadeTime));
				}
			}
			for (int k = 0; k < audioObject.outroLayers.Length; k++)
			{
				if (audioObject.outroLayers[k].source != null && audioObject.outroLayers[k].source.isPlaying)
				{
					StartCoroutine(FadeLayer(audioObject.outroLayers[k], false, fadeTime));
				}
			}
			// WaitForSeconds counts scaled game time, while FadeLayer counts real time.
			yield return new WaitForSeconds(fadeTime);
			SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.introLayers);
			SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.loopedLayers);
			SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.outroLayers);
		}
		currentState = StreamState.Idle;
		for (int l = 0; l < audioObject.introLayers.Length; l++)
		{
			if (audioObject.introLayers[l].clip != null)
			{
				Resources.UnloadAsset(audioObject.introLayers[l].clip);
			}
			audioObject.introLayers[l].clip = null;
			audioObject.introLayers[l].source = null;
			audioObject.introLayers[l].isFading = false;
		}
		for (int m = 0; m < audioObject.loopedLayers.Length; m++)
		{
			if (audioObject.loopedLayers[m].clip != null)
			{
				Resources.UnloadAsset(audioObject.loopedLayers[m].clip);
			}
			audioObject.loopedLayers[m].clip = null;
			audioObject.loopedLayers[m].source = null;
			audioObject.loopedLayers[m].isFading = false;
		}
		for (int n = 0; n < audioObject.outroLayers.Length; n++)
		{
			if (audioObject.outroLayers[n].clip != null)
			{
				Resources.UnloadAsset(audioObject.outroLayers[n].clip);
			}
			audioObject.outroLayers[n].clip = null;
			audioObject.outroLayers[n].source = null;
			audioObject.outroLayers[n].isFading = false;
		}
	}

	/// <summary>
	/// Reapplies the volume formula to playing, non-fading layers that are untagged, tagged "base"
	/// or have an active tag. Call it after a music or total volume change.
	/// </summary>
	public void UpdateVolume()
	{
		if (!(audioObject != null))
		{
			return;
		}
		for (int i = 0; i < audioObject.introLayers.Length; i++)
		{
			if (audioObject.introLayers[i].source != null && audioObject.introLayers[i].source.isPlaying && !audioObject.introLayers[i].isFading && (audioObject.introLayers[i].tags.Length == 0 || audioObject.introLayers[i].HasTag("base") || audioObject.introLayers[i].HasTag(activeLayerTags)))
			{
				audioObject.introLayers[i].source.volume = audioObject.defaultVolume * audioObject.introLayers[i].defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume;
			}
		}
		for (int j = 0; j < audioObject.loopedLayers.Length; j++)
		{
			if (audioObject.loopedLayers[j].source != null && audioObject.loopedLayers[j].source.isPlaying && !audioObject.loopedLayers[j].isFading && (audioObject.loopedLayers[j].tags.Length == 0 || audioObject.loopedLayers[j].HasTag("base") || audioObject.loopedLayers[j].HasTag(activeLayerTags)))
			{
				audioObject.loopedLayers[j].source.volume = audioObject.defaultVolume * audioObject.loopedLayers[j].defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume;
			}
		}
		for (int k = 0; k < audioObject.outroLayers.Length; k++)
		{
			if (audioObject.outroLayers[k].source != null && audioObject.outroLayers[k].source.isPlaying && !audioObject.outroLayers[k].isFading && (audioObject.outroLayers[k].tags.Length == 0 || audioObject.outroLayers[k].HasTag("base") || audioObject.outroLayers[k].HasTag(activeLayerTags)))
			{
				audioObject.outroLayers[k].source.volume = audioObject.defaultVolume * audioObject.outroLayers[k].defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume;
			}
		}
	}

	/// <summary>
	/// Only the intro state has per-frame work; looping and outro states do nothing here.
	/// </summary>
	private void Update()
	{
		if (currentState != StreamState.Playing)
		{
			return;
		}
		switch (layerState)
		{
		case LayerState.Intro:
		{
			bool shouldTransition = false;
			// In FixedTime mode the switch happens once any intro source reaches
			// introTransitionTime; otherwise it happens when the manager reports that no intro
			// source is playing.
			if (audioObject.introTransitionMode == LayeredAudioObject.IntroTransitionMode.FixedTime)
			{
				int i;
				for (i = 0; i < audioObject.introLayers.Length; i++)
				{
					if (!(audioObject.introLayers[i].source != null) || !(audioObject.introLayers[i].source.time >= audioObject.introTransitionTime))
					{
						continue;
					}
					shouldTransition = true;
					break;
				}
			}
			else if (!SingletonResource<AudioStreamManager>.Instance.IsPlaying(audioObject.introLayers))
			{
				shouldTransition = true;
			}
			// Same switch as SkipIntro.
			if (shouldTransition && audioObject.loopedLayers.Length > 0)
			{
				SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.introLayers);
				for (int j = 0; j < audioObject.introLayers.Length; j++)
				{
					audioObject.introLayers[j].source = null;
				}
				for (int k = 0; k < audioObject.loopedLayers.Length; k++)
				{
					AudioSource source = SingletonResource<AudioStreamManager>.Instance.GetSource();
					audioObject.loopedLayers[k].source = source;
					source.clip = audioObject.loopedLayers[k].clip;
					source.loop = true;
					source.volume = 0f;
					source.time = audioObject.loopTransitionStartTime;
					source.Play();
					bool hasActiveTag = false;
					for (int l = 0; l < activeLayerTags.Count; l++)
					{
						if (audioObject.loopedLayers[k].HasTag(activeLayerTags[l]))
						{
							hasActiveTag = true;
							break;
						}
					}
					if (audioObject.loopedLayers[k].tags.Length == 0 || audioObject.loopedLayers[k].HasTag("base") || hasActiveTag)
					{
						source.volume = audioObject.defaultVolume * audioObject.loopedLayers[k].defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume;
					}
				}
				layerState = LayerState.Looping;
				currentState = StreamState.Playing;
			}
			else if (shouldTransition && audioObject.loopedLayers.Length == 0)
			{
				Debug.Log("No looping layers to transition to");
				SingletonResource<AudioStreamManager>.Instance.Stop(audioObject.introLayers);
				for (int m = 0; m < audioObject.introLayers.Length; m++)
				{
					audioObject.introLayers[m].source = null;
				}
				currentState = StreamState.Idle;
			}
			break;
		}
		}
	}

	/// <summary>
	/// Starts the intro set, or the looped set when the intro array is null or empty; sources loop
	/// only for the looped set.
	/// </summary>
	private void PlayReady(LayeredAudioObject obj, float fadeTime)
	{
		audioObject = obj;
		LayeredAudioObject.Layer[] layers = obj.introLayers;
		if (layers == null || layers.Length == 0)
		{
			layers = obj.loopedLayers;
		}
		if (layers.Length > 0)
		{
			for (int i = 0; i < layers.Length; i++)
			{
				AudioSource source = SingletonResource<AudioStreamManager>.Instance.GetSource();
				layers[i].source = source;
				source.clip = layers[i].clip;
				source.loop = layers == obj.loopedLayers;
				source.volume = 0f;
				source.Play();
				// Untagged and "base" layers get full volume, or fade in from 0 when fadeTime is
				// above 0; other layers play silently until StartLayer brings them in.
				if (layers[i].tags.Length == 0 || layers[i].HasTag("base"))
				{
					source.volume = ((fadeTime > 0f) ? 0f : (obj.defaultVolume * layers[i].defaultVolume * SingletonResource<AudioStreamManager>.Instance.TotalVolume * GlobalVariables.musicVolume));
					if (fadeTime > 0f)
					{
						layerFades[layers[i]] = StartCoroutine(FadeLayer(layers[i], true, fadeTime));
					}
				}
			}
			if (layers == obj.introLayers)
			{
				layerState = LayerState.Intro;
			}
			else if (layers == obj.loopedLayers)
			{
				layerState = LayerState.Looping;
			}
			else if (layers == obj.outroLayers)
			{
				layerState = LayerState.Outro;
			}
			currentState = StreamState.Playing;
		}
		else
		{
			// With no intro or looped layers, only an error is logged and the state is left
			// unchanged.
			Debug.LogError("No intro or loop layers defined for \"" + obj.name + "\"");
		}
	}

	/// <summary>
	/// Requests every clip in all three sets at once, then checks once per frame until every
	/// request reports IsDone. Clips are assigned only after all requests finish, then the requests
	/// are dropped and PlayReady starts playback.
	/// </summary>
	private IEnumerator LoadAndPlay(LayeredAudioObject obj, float fadeTime)
	{
		currentState = StreamState.Loading;
		for (int i = 0; i < obj.introLayers.Length; i++)
		{
			obj.introLayers[i].loadingRequest = AssetBundleUtils.LoadAssetAsync<AudioClip>(obj.introLayers[i].resourceName, AssetBundleUtils.GetAssetExtension(obj.introLayers[i].resourceName));
		}
		for (int j = 0; j < obj.loopedLayers.Length; j++)
		{
			obj.loopedLayers[j].loadingRequest = AssetBundleUtils.LoadAssetAsync<AudioClip>(obj.loopedLayers[j].resourceName, AssetBundleUtils.GetAssetExtension(obj.loopedLayers[j].resourceName));
		}
		for (int k = 0; k < obj.outroLayers.Length; k++)
		{
			obj.outroLayers[k].loadingRequest = AssetBundleUtils.LoadAssetAsync<AudioClip>(obj.outroLayers[k].resourceName, AssetBundleUtils.GetAssetExtension(obj.outroLayers[k].resourceName));
		}
		bool allLoaded = false;
		while (!allLoaded)
		{
			yield return null;
			allLoaded = true;
			for (int l = 0; l < obj.introLayers.Length; l++)
			{
				if (!obj.introLayers[l].loadingRequest.IsDone)
				{
					allLoaded = false;
				}
			}
			for (int m = 0; m < obj.loopedLayers.Length; m++)
			{
				if (!obj.loopedLayers[m].loadingRequest.IsDone)
				{
					allLoaded = false;
				}
			}
			for (int n = 0; n < obj.outroLayers.Length; n++)
			{
				if (!obj.outroLayers[n].loadingRequest.IsDone)
				{
					allLoaded = false;
				}
			}
		}
		for (int i = 0; i < obj.introLayers.Length; i++)
		{
			obj.introLayers[i].clip = obj.introLayers[i].loadingRequest.GetAsset<AudioClip>();
			obj.introLayers[i].loadingRequest = null;
		}
		for (int j = 0; j < obj.loopedLayers.Length; j++)
		{
			obj.loopedLayers[j].clip = obj.loopedLayers[j].loadingRequest.GetAsset<AudioClip>();
			obj.loopedLayers[j].loadingRequest = null;
		}
		for (int k = 0; k < obj.outroLayers.Length; k++)
		{
			obj.outroLayers[k].clip = obj.outroLayers[k].loadingRequest.GetAsset<AudioClip>();
			obj.outroLayers[k].loadingRequest = null;
		}
		PlayReady(obj, fadeTime);
	}
}
