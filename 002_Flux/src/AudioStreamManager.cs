/*
 * Plays layered songs through two LayeredAudioStream references and keeps a pool of 2D
 * AudioSources on its own GameObject. Sources handed out by GetSource wait in standby until they
 * start playing, move to current while playing, and return to the pool when they stop or on Stop
 * and Reset. Volume requests add to, scale or cap a base volume per target (music or SFX); they
 * are either timed, kept until removed by id, or dropped at the next LateUpdate.
 * ProcessVolumeRequests combines them on demand, and Update and LateUpdate age and expire them
 * each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioStreamManager : SingletonResource<AudioStreamManager> 
{
	[Header("Song Defintions")]
	public LayeredAudioObject[] audioObjects;

	[Header("Internal References")]
	public LayeredAudioStream currentStream;
	public LayeredAudioStream nextStream;

	[Header("Settings")]
	public int defaultPooledSourceCount = 4;
	private float volume = 1.0f;
	
	/// <summary>
	/// Idle sources ready for reuse.
	/// </summary>
	private List<AudioSource> pooledSources = new List<AudioSource>();
	/// <summary>
	/// Sources handed out that have not yet been seen playing; Update promotes them once they play.
	/// </summary>
	private List<AudioSource> standbySources = new List<AudioSource>();
	/// <summary>
	/// Sources seen playing; Update returns them to the pool when they stop.
	/// </summary>
	private List<AudioSource> currentSources = new List<AudioSource>();

	private bool isPaused = false;

	private int nextRequestId = 0;

	public enum VolumeOperation
	{
		Add = 0,
		Modulate,
		Threshold
	}

	public enum VolumeTargetType
	{
		Music = 0,
		SFX
	}

	/// <summary>
	/// Reuses the first pooled source, or adds a new non-spatial component when the pool is empty;
	/// either way the source is tracked as standby so Update can follow its lifecycle.
	/// </summary>
	public AudioSource GetSource()
	{
		AudioSource source = null;
		if(pooledSources.Count > 0)
		{
			source = pooledSources[0];
			pooledSources.RemoveAt(0);
		}
		else
		{
			source = gameObject.AddComponent<AudioSource>();
			source.spatialBlend = 0.0f;
			source.playOnAwake = false;
		}
		standbySources.Add(source);
		return source;
	}

	//////////////////////////////////////////////////////////////////
	/// Publically Accessible
	//////////////////////////////////////////////////////////////////
	public float MasterVolume
	{
		set
		{
			volume = value;
		}
		get
		{
			return volume;
		}
	}

	/// <summary>
	/// The master volume after all music-targeted requests, and zero while the application is
	/// paused.
	/// </summary>
	public float TotalVolume
	{
		get
		{
			return ProcessVolumeRequests(volume, VolumeTargetType.Music);
		}
	}

	public void UpdateVolumeOnPlayingStreams()
	{
		if(currentStream != null)
		{
			currentStream.UpdateVolume();
		}
	}

	/// <summary>
	/// Waits one frame before refreshing, for use as a coroutine.
	/// </summary>
	public IEnumerator DelayedUpdateVolumeOnPlayingStreams()
	{
		yield return null;
		UpdateVolumeOnPlayingStreams();
	}

	/// <summary>
	/// Stored as a struct in a list, so changing a field means copying it out, editing, and writing
	/// it back by index.
	/// </summary>
	private struct VolumeRequest
	{
		public int id;
		public VolumeTargetType targetType;
		public float val;
		public float cooldown;
		public float time;
		public VolumeOperation op;
		public VolumeRequestTimeout timeoutType;
	}

	/// <summary>
	/// Timed requests expire once time reaches cooldown; Indefinite ones last until
	/// RemoveVolumeRequest; EndOfFrame ones are removed at the next LateUpdate.
	/// </summary>
	private enum VolumeRequestTimeout
	{
		Timed = 0,
		Indefinite,
		EndOfFrame
	}

	private List<VolumeRequest> volumeRequests = new List<VolumeRequest>();

	/// <summary>
	/// Does not return the id, so a timed request can only end by timing out or through Reset.
	/// </summary>
	public void AddTimedVolumeRequest(float val, float timeout, VolumeOperation op, VolumeTargetType targetType)
	{
		VolumeRequest request = new VolumeRequest();
		request.id = nextRequestId;
		++nextRequestId;
		request.val = val;
		request.time = 0.0f;
		request.cooldown = timeout;
		request.op = op;
		request.timeoutType = VolumeRequestTimeout.Timed;
		request.targetType = targetType;
		volumeRequests.Add(request);
	}
	
	/// <summary>
	/// Returns the id needed to change or remove this request later.
	/// </summary>
	public int AddVolumeRequest(float val, VolumeOperation op, VolumeTargetType targetType)
	{
		VolumeRequest request = new VolumeRequest();
		request.id = nextRequestId;
		++nextRequestId;
		request.val = val;
		request.time = 0.0f;
		request.cooldown = 0.0f;
		request.op = op;
		request.timeoutType = VolumeRequestTimeout.Indefinite;
		request.targetType = targetType;
		volumeRequests.Add(request);
		return request.id;
	}

	public void AddSingleFrameVolumeRequest(float val, VolumeOperation op, VolumeTargetType targetType)
	{
		VolumeRequest request = new VolumeRequest();
		request.id = nextRequestId;
		++nextRequestId;
		request.val = val;
		request.time = 0.0f;
		request.cooldown = 0.0f;
		request.op = op;
		request.timeoutType = VolumeRequestTimeout.EndOfFrame;
		request.targetType = targetType;
		volumeRequests.Add(request);
	}

	public void UpdateVolumeRequest(int id, float val)
	{
		for(int i = 0; i < volumeRequests.Count; ++i)
		{
			if(volumeRequests[i].id == id)
			{
				// Copy, edit and write back, because indexing a List of structs returns a copy.
				VolumeRequest request = volumeRequests[i];
				request.val = val;
				volumeRequests[i] = request;
				break;
			}
		}
	}

	public void RemoveVolumeRequest(int id)
	{
		for(int i = 0; i < volumeRequests.Count; ++i)
		{
			if(volumeRequests[i].id == id)
			{
				volumeRequests.RemoveAt(i);
				break;
			}
		}
	}

	public bool HasVolumeRequest(int id)
	{
		for(int i = 0; i < volumeRequests.Count; ++i)
		{
			if(volumeRequests[i].id == id)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Applies all Add requests first, then all Modulate, then all Threshold, whatever order they
	/// were added in. For example, base 1.0 with Add 0.2, Modulate 0.5 and Threshold 0.4 gives (1.0
	/// + 0.2) × 0.5 = 0.6, capped to 0.4.
	/// </summary>
	public float ProcessVolumeRequests(float volume, VolumeTargetType targetType)
	{
		float v = volume;
		for(int i = 0; i < volumeRequests.Count; ++i)
		{
			if(volumeRequests[i].targetType == targetType)
			{
				if(volumeRequests[i].op == VolumeOperation.Add)
				{
					v += volumeRequests[i].val;
				}
			}
		}
		for(int i = 0; i < volumeRequests.Count; ++i)
		{
			if(volumeRequests[i].targetType == targetType)
			{
				if(volumeRequests[i].op == VolumeOperation.Modulate)
				{
					v *= volumeRequests[i].val;
				}
			}
		}
		for(int i = 0; i < volumeRequests.Count; ++i)
		{
			if(volumeRequests[i].targetType == targetType)
			{
				if(volumeRequests[i].op == VolumeOperation.Threshold)
				{
					v = Mathf.Min(volumeRequests[i].val, v);
				}
			}
		}
		if(isPaused) v = 0;
		return v;
	}

	/// <summary>
	/// Restarts the current stream with the named song; if no song has that name, nothing changes.
	/// </summary>
	public void Play(string name, float fadeTime = 0.0f)
	{
		for(int i = 0; i < audioObjects.Length; ++i)
		{
			if(audioObjects[i].name == name)
			{
				currentStream.Stop();
				currentStream.Play(audioObjects[i], fadeTime);
				break;
			}
		}
	}

	/// <summary>
	/// Starts the song on the spare stream, fades the current one out over the same time, then
	/// swaps the references so currentStream always names the stream that is fading in.
	/// </summary>
	public void CrossFade(string name, float fadeTime)
	{
		for(int i = 0; i < audioObjects.Length; ++i)
		{
			if(audioObjects[i].name == name)
			{
				nextStream.Stop();
				nextStream.Play(audioObjects[i], fadeTime);
				currentStream.Stop(fadeTime);

				LayeredAudioStream temp = nextStream;
				nextStream = currentStream;
				currentStream = temp;
				break;
			}
		}
	}

	/// <summary>
	/// Sent to both streams so a layer also starts on a stream that is still fading.
	/// </summary>
	public void PlayLayer(string layerTag, float fadeTime = 0.0f)
	{
		currentStream.StartLayer(layerTag, fadeTime);
		nextStream.StartLayer(layerTag, fadeTime);
	}

	/// <summary>
	/// Stops every handed-out source and returns it to the pool, resets both streams, discards all
	/// volume requests and restarts request ids at zero.
	/// </summary>
	public void Reset()
	{
		for(int i = standbySources.Count - 1; i >= 0; --i)
		{
			standbySources[i].Stop();
			AudioSource s = standbySources[i];
			standbySources.RemoveAt(i);
			pooledSources.Add(s);
		}
		for(int i = currentSources.Count - 1; i >= 0; --i)
		{
			currentSources[i].Stop();
			AudioSource s = currentSources[i];
			currentSources.RemoveAt(i);
			pooledSources.Add(s);
		}
		if(currentStream != null)
		{
			currentStream.Reset();
		}
		if(nextStream != null)
		{
			nextStream.Reset();
		}
		volumeRequests.Clear();
		nextRequestId = 0;
	}

	public void Stop(float fadeTime = 0.0f)
	{
		currentStream.Stop(fadeTime);
	}

	/// <summary>
	/// Releases at most one standby and one current source playing the clip.
	/// </summary>
	public void Stop(AudioClip clip)
	{
		for(int i = 0; i < standbySources.Count; ++i)
		{
			if(standbySources[i].clip == clip)
			{
				standbySources[i].Stop();
				AudioSource source = standbySources[i];
				standbySources.RemoveAt(i);
				pooledSources.Add(source);
				break;
			}
		}
		for(int i = 0; i < currentSources.Count; ++i)
		{
			if(currentSources[i].clip == clip)
			{
				currentSources[i].Stop();
				AudioSource source = currentSources[i];
				currentSources.RemoveAt(i);
				pooledSources.Add(source);
				break;
			}
		}
	}

	public void Stop(LayeredAudioObject.Layer[] layers)
	{
		for(int i = 0; i < layers.Length; ++i)
		{
			Stop(layers[i].clip);
		}
	}

	public void StopLayer(string layerTag, float fadeTime = 0.0f)
	{
		currentStream.StopLayer(layerTag, fadeTime);
		nextStream.StopLayer(layerTag, fadeTime);
	}

	/// <summary>
	/// A standby source counts as playing even before it has started.
	/// </summary>
	public bool IsPlaying(AudioClip clip)
	{
		for(int i = 0; i < standbySources.Count; ++i)
		{
			if(standbySources[i].clip == clip)
			{
				return true;
			}
		}
		for(int i = 0; i < currentSources.Count; ++i)
		{
			if(currentSources[i].clip == clip && currentSources[i].isPlaying)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsPlaying(LayeredAudioObject.Layer[] layers)
	{
		for(int i = 0; i < layers.Length; ++i)
		{
			if(IsPlaying(layers[i].clip))
			{
				return true;
			}
		}
		return false;
	}

	//////////////////////////////////////////////////////////////////
	/// MonoBehaviour Overrides
	//////////////////////////////////////////////////////////////////

	private void Awake()
	{
		// Pre-creates the pool so the first GetSource calls do not add components.
		for(int i = 0; i < defaultPooledSourceCount; ++i)
		{
			AudioSource source = gameObject.AddComponent<AudioSource>();
			source.spatialBlend = 0.0f;
			source.playOnAwake = false;
			pooledSources.Add(source);
		}
	}

	private void Update()
	{
		if(CameraSystem.Instance != null && CameraSystem.Instance.obliqueCamera != null)
		{
			// Keeps the 2D sources positioned with the oblique camera.
			transform.position = CameraSystem.Instance.obliqueCamera.transform.position;
		}

		// Index advances only when nothing is removed, so the element that shifts into slot i is
		// still checked.
		int i = 0;
		while(i < standbySources.Count)
		{
			if(standbySources[i].isPlaying)
			{
				AudioSource s = standbySources[i];
				standbySources.RemoveAt(i);
				currentSources.Add(s);
			}
			else
			{
				++i;
			}
		}
		i = 0;
		while(i < currentSources.Count)
		{
			if(!currentSources[i].isPlaying)
			{
				AudioSource s = currentSources[i];
				currentSources.RemoveAt(i);
				pooledSources.Add(s);
			}
			else
			{
				++i;
			}
		}

		// Only timed requests age, using the global time scale; LateUpdate removes them once time
		// reaches cooldown.
		for(i = 0; i < volumeRequests.Count; ++i)
		{
			if(volumeRequests[i].timeoutType == VolumeRequestTimeout.Timed)
			{
				VolumeRequest request = volumeRequests[i];
				request.time += TimeUtils.GetDeltaTime(TimeScaleType.Global);
				volumeRequests[i] = request;
			}
		}
	}

	/// <summary>
	/// Runs after every Update, so an EndOfFrame request affects volume reads made in the same
	/// frame before it is dropped.
	/// </summary>
	private void LateUpdate()
	{
		int i = 0;
		while(i < volumeRequests.Count)
		{
			if(volumeRequests[i].timeoutType == VolumeRequestTimeout.Timed && volumeRequests[i].time >= volumeRequests[i].cooldown)
			{
				volumeRequests.RemoveAt(i);
			}
			else if(volumeRequests[i].timeoutType == VolumeRequestTimeout.EndOfFrame)
			{
				volumeRequests.RemoveAt(i);
			}
			else
			{
				++i;
			}
		}
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		isPaused = !hasFocus;
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		isPaused = pauseStatus;
	}
}
