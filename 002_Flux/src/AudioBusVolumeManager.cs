/*
 * Every updateRate unscaled seconds, computes the SFX volume from the AudioStreamManager's SFX
 * volume requests, the global SFX volume and baseVolumeFactor, then sets it on each named
 * MasterAudio bus when it has changed. Losing focus or pausing the application forces the volume
 * to zero.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class AudioBusVolumeManager : MonoBehaviour 
{
	public string[] managedBusNames;
	public float updateRate;
	private float currentTime;
	/// <summary>
	/// Starting at float.MinValue means the first computed volume always differs by more than 0.05,
	/// so the buses are set on the first update.
	/// </summary>
	private float lastVolume = float.MinValue;
	private bool isPaused = false;
	public float baseVolumeFactor = 1.0f;

	private void Update() 
	{
		if(SceneManagerResource<LoadingScreen>.Exists) return;
		
		currentTime += Time.unscaledDeltaTime;
		if(SingletonResource<AudioStreamManager>.Exists && managedBusNames != null && managedBusNames.Length > 0)
		{
			if(currentTime >= updateRate || updateRate <= 0.0f)
			{
				currentTime = 0.0f;
				float volume = SingletonResource<AudioStreamManager>.Instance.ProcessVolumeRequests(1.0f, AudioStreamManager.VolumeTargetType.SFX) * GlobalVariables.sfxVolume * baseVolumeFactor;
				if(isPaused) volume = 0;
				if(Mathf.Abs(volume - lastVolume) > 0.05f)
				{
					for(int i = 0; i < managedBusNames.Length; ++i)
					{
						MasterAudio.SetBusVolumeByName(managedBusNames[i], volume);
					}
					lastVolume = volume;
				}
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
