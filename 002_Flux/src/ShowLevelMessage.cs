/*
 * When triggered, sets up the scene's level message with its text and speed and plays it, refusing
 * with an error if one is already playing.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Show Level Message")]
public class ShowLevelMessage : TriggerHandler {
	public string message = string.Empty;
	public float messageSpeed = 1.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(SceneManagerResource<LevelMessage>.Exists && SceneManagerResource<LevelMessage>.Instance.sequence.IsPlaying) {
			Debug.LogError("LevelMessage: already playing a message");
			return;
		}

		// Read before Instance is used below; when no message existed yet, the sequence is not
		// started here and only the autoPlay and autoDestroy flags are set.
		bool mustActivateNow = SceneManagerResource<LevelMessage>.Exists;

		SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = true;
		SceneManagerResource<LevelMessage>.Instance.Message = message;
		SceneManagerResource<LevelMessage>.Instance.messageSpeed = messageSpeed;

		if(mustActivateNow) {
			// Need to activate, but the message must be initialized first
			SceneManagerResource<LevelMessage>.Instance.sequence.Stop();
			SceneManagerResource<LevelMessage>.Instance.sequence.SetCurrentFrame(0);
			SceneManagerResource<LevelMessage>.Instance.sequence.Play();
		}
	}
}
