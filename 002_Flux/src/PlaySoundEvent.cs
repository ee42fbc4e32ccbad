/*
 * When the animation controller raises the event named eventName, plays soundName in 3D at this
 * transform. The handler subscribes in Awake, unsubscribes in OnDestroy and ignores the event
 * arguments.
 */
using UnityEngine;

public class PlaySoundEvent : MonoBehaviour
{
	public AnimationController animController;

	public string eventName = string.Empty;

	public string soundName = string.Empty;

	public float soundVolume = 1f;

	private void Awake()
	{
		if (animController == null)
		{
			animController = GetComponent<AnimationController>();
		}
		if (animController != null)
		{
			animController.OnAnimationEvent += OnAnimationEvent;
		}
	}

	private void OnDestroy()
	{
		if (animController != null)
		{
			animController.OnAnimationEvent -= OnAnimationEvent;
		}
	}

	private void OnAnimationEvent(string name, string stringArg, int intArg, float floatArg)
	{
		if (!string.IsNullOrEmpty(soundName) && name == eventName)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(soundName, base.transform, false, soundVolume);
		}
	}
}
