/*
 * Shows a stage-clear message with the given text and speed when fired during play. It refuses if
 * a level message or a stage-clear message is already playing. An existing StageClearMessage is
 * reused by restarting its sequence from frame 0; otherwise the first access to Instance creates
 * it.
 */
using UnityEngine;

[WellFired.USequencerEvent("GUI/Stage Clear Message")]
[WellFired.USequencerFriendlyName("Stage Clear Message")]
public class StageClearMessageSequenceEvent : WellFired.USEventBase
{
	public string levelNumber = string.Empty;
	public float messageSpeed = 1f;

	public override void FireEvent()
	{
		if (Application.isPlaying)
		{
			if (SceneManagerResource<LevelMessage>.Exists && SceneManagerResource<LevelMessage>.Instance.sequence.IsPlaying)
			{
				Debug.LogError("LevelMessage: already playing a message");
				return;
			}

			if (SceneManagerResource<StageClearMessage>.Exists && SceneManagerResource<StageClearMessage>.Instance.sequence.IsPlaying)
			{
				Debug.LogError("LevelMessage: already playing a message");
				return;
			}

			// Existence is read before Instance is touched, because touching Instance creates the
			// object and would make this check true.
			bool instanceExists = SceneManagerResource<StageClearMessage>.Exists;
			// will cause awake and create the instance, and only create the game object ONCE!
			SceneManagerResource<StageClearMessage>.Instance.autoPlay = SceneManagerResource<StageClearMessage>.Instance.autoDestroy = true;
			SceneManagerResource<StageClearMessage>.Instance.Message = levelNumber;
			SceneManagerResource<StageClearMessage>.Instance.messageSpeed = messageSpeed;

			// A newly created instance starts on its own through autoPlay, so only a reused one
			// needs an explicit stop, rewind and play.
			if (instanceExists)
			{
				SceneManagerResource<StageClearMessage>.Instance.sequence.Stop();
				SceneManagerResource<StageClearMessage>.Instance.sequence.SetCurrentFrame(0);
				SceneManagerResource<StageClearMessage>.Instance.sequence.Play();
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
