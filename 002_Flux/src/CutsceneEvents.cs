/*
 * Two sequencer events for cutscene flow. One shows a level message through the scene's
 * LevelMessage resource, and refuses while a message is already playing. The other can stop
 * voice-over first, then asks LevelController to play a named cutscene.
 */
using WellFired;
using UnityEngine;

[USequencerEvent("GUI/Level Message"), USequencerFriendlyName("Level Message")]
public class LevelMessageSequenceEvent : USEventBase
{
	public string message = string.Empty;
	public float messageSpeed = 1f;

	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			if (SceneManagerResource<LevelMessage>.Exists && SceneManagerResource<LevelMessage>.Instance.sequence.IsPlaying)
			{
				Debug.LogError("LevelMessage: already playing a message");
			}
			else
			{
				// Existence is read before Instance is touched below. So only a LevelMessage that
				// already existed has its sequence restarted from frame 0; any other case is left
				// to the autoPlay flag set next.
				bool alreadyExists = SceneManagerResource<LevelMessage>.Exists;
				SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = true;
				SceneManagerResource<LevelMessage>.Instance.Message = message;
				SceneManagerResource<LevelMessage>.Instance.messageSpeed = messageSpeed;
				if (alreadyExists)
				{
					SceneManagerResource<LevelMessage>.Instance.sequence.Stop();
					SceneManagerResource<LevelMessage>.Instance.sequence.SetCurrentFrame(0);
					SceneManagerResource<LevelMessage>.Instance.sequence.Play();
				}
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

[USequencerEvent("Cutscene/Play Cutscene"), USequencerFriendlyName("Play Cutscene")]
public class PlayCutsceneSequenceEvent : USEventBase
{
	public string cutsceneName;
	public bool interruptVoiceovers = true;

	public override void FireEvent()
	{
		if (Application.isPlaying && LevelController.Instance != null)
		{
			if (interruptVoiceovers && VoiceOverPlayer.Instance != null)
			{
				// Voice-over is stopped before the cutscene is requested, so the two do not
				// overlap.
				VoiceOverPlayer.Instance.Stop();
			}
			LevelController.Instance.PlayCutscene(cutsceneName);
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}

	public override void StopEvent()
	{
	}
}
