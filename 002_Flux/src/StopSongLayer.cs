using UnityEngine;

/// <summary>
/// Stop Listener.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Audio/Stop Song Layer")]
public class StopSongLayer : TriggerHandler
{
	/// <summary>
	/// Fade out time for stopping this song.
	/// </summary>
	public float fadeOutTime;

	/// <summary>
	/// Layer tag associated with this.
	/// </summary>
	public string layerTag = string.Empty;

	/// <summary>
	/// Override this method to process the trigger.
	/// </summary>
	public override void HandleTrigger(GameObject other, object[] args)
	{
		// Only the layer matching layerTag is stopped, leaving other layers playing.
		AudioStreamManager.Instance.StopLayer(layerTag, fadeOutTime);
	}
}
