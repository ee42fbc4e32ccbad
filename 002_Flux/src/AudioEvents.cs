/*
 * Sequencer events that start audio. Two of them hand a song name or a layer tag to
 * AudioStreamManager, fading over the event's Duration when fadeIn is set and Duration is
 * positive. Three play MasterAudio sounds fire-and-forget. One plays at an owner, with its volume
 * lowered by how far the owner is outside the camera bounds. The other two play at the main
 * camera: one picks a single random name and one plays every name. Nothing is stopped when the
 * events end.
 */
using WellFired;
using System;
using UnityEngine;
using DarkTonic.MasterAudio;

[USequencerEvent("Audio/Play Song"), USequencerFriendlyName("Play Song")]
public class PlaySongSequenceEvent : USEventBase
{
	public string songName;
	public bool fadeIn;
	
	public void Update()
	{
		// A negative Duration is replaced with 2 seconds, and that value then becomes the fade
		// time when fadeIn is set.
		if (Duration < 0)
		{
			Duration = 2.0f;
		}
	}
	
	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			AudioStreamManager manager = AudioStreamManager.Instance;
			// The song starts only when there is no stream object, the current stream has a
			// different name, or it has stopped. The same song that is already playing is left
			// running and is not restarted.
			if (manager.currentStream.audioObject == null ||
			    manager.currentStream.audioObject.name != songName || 
			    !manager.currentStream.IsPlaying)
			{
				manager.Play(songName, fadeIn && Duration > 0 ? Duration : 0f);
			}
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
	
	public override void StopEvent()
	{
	}
}
	
[USequencerEvent("Audio/Play Song Layer"), USequencerFriendlyName("Play Song Layer")]
public class PlaySongLayerSequenceEvent : USEventBase
{
	public string layerTag;
	public bool fadeIn;
	
	public void Update()
	{
		if (Duration < 0)
		{
			Duration = 2.0f;
		}
	}
	
	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			AudioStreamManager.Instance.PlayLayer(layerTag, fadeIn && Duration > 0 ? Duration : 0f);
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}

[USequencerEvent("Audio/Play MasterAudio"), USequencerFriendlyName("Play MasterAudio")]
public class PlayMasterAudioSequenceEvent : USEventBase
{
	public string audioName;
	public Transform owner;
	public bool attachToOwner;
	public float volume = 1.0f;
	public bool fadeOutOfBounds = true;
	
	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			float vol = volume;
			if (fadeOutOfBounds && owner != null)
			{
				Vector2 bounds = CameraSystem.Instance.GetCameraBounds();
				float boundDist = bounds.y - bounds.x;
				if (owner.position.x < bounds.x)
				{
					vol = Mathf.Lerp(vol, 0, (bounds.x - owner.position.x) / boundDist);
				}
				else if (owner.position.x > bounds.y)
				{
					vol = Mathf.Lerp(vol, 0, (owner.position.x - bounds.y) / boundDist);
				}
			}

			if (owner == null)
			{
				MasterAudio.PlaySoundAndForget(audioName, volume); 
			}
			else
			{
				MasterAudio.PlaySound3DAndForget(audioName, owner, attachToOwner, vol); 
			}
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
	
	public override void StopEvent()
	{
	}
}

[USequencerEvent("Audio/Play Random Ambient Sound"), USequencerFriendlyName("Play Random Ambient Sound")]
public class PlayRandomAmbientSoundSequenceEvent : USEventBase
{
	public string[] soundNames;
	public bool attachToSource = true;
	
	public override void FireEvent()
	{
		// Integer Range excludes its upper bound, so index is always below Length. The exception
		// is an empty array, where index is 0 and the check below plays nothing.
		int index = UnityEngine.Random.Range(0, soundNames.Length);
		if (index < soundNames.Length)
		{
			// With attachToSource set, the sound follows the main camera. Otherwise it plays at
			// the camera's transform without following it.
			if (attachToSource)
			{
				MasterAudio.PlaySound3DFollowTransformAndForget(soundNames[index], LevelController.Instance.mainCamera.transform);
			}
			else
			{
				MasterAudio.PlaySound3DAtTransformAndForget(soundNames[index], LevelController.Instance.mainCamera.transform);
			}
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
	
	public override void StopEvent()
	{
	}
}

[USequencerEvent("Audio/Play Ambient Sounds"), USequencerFriendlyName("Play Ambient Sounds")]
public class PlayAmbientSoundsSequenceEvent : USEventBase
{
	public string[] soundNames;
	public bool attachToSource = true;
	
	public override void FireEvent()
	{
		for (int i = 0; i < soundNames.Length; i++)
		{
			if (attachToSource)
			{
				MasterAudio.PlaySound3DFollowTransformAndForget(soundNames[i], LevelController.Instance.mainCamera.transform);
			}
			else
			{
				MasterAudio.PlaySound3DAtTransformAndForget(soundNames[i], LevelController.Instance.mainCamera.transform);
			}
		}
	}
	
	public override void ProcessEvent(float deltaTime)
	{
	}
	
	public override void StopEvent()
	{
	}
}
