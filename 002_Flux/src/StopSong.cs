using UnityEngine;

/// <summary>
/// Stop Listener.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Audio/Stop Song")]
public class StopSong : TriggerHandler
{
	/// <summary>
	/// Fade out time for stopping this song.
	/// </summary>
	public float fadeOutTime;

	/// <summary>
	/// Override this method to process the trigger.
	/// </summary>
	public override void HandleTrigger(GameObject other, object[] args)
	{
		// Stops whatever the stream manager is playing, fading over fadeOutTime seconds.
		AudioStreamManager.Instance.Stop(fadeOutTime);
	}
}
