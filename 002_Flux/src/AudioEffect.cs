using UnityEngine;

/// <summary>
/// Plays one or more Master Audio sound groups for an effect type; Deferred entries forward any
/// requested type to a handler instead.
/// </summary>
public class AudioEffect : MonoBehaviour 
{
	public enum AudioEffectType
	{
		SwordStrike = 0,
		ShieldStrike,
		SpearStrike,
		DaggerStrike,
		HammerStrike,
		AxeStrike,
		Jump,
		JumpLand,
		Dash,
		ThrowHit,
		Thud,
		Death,
		Impale,
		Spawn,
		Rage,
		Block,
		Punch,
		Zinger,
		Deferred,
		Ram,
		
		LastAudioEffectType
	}

	public AudioEffectType effectType;

	public System.Action<AudioEffectType, float?> OnPlayEffect;//For effects triggered by external forces

	[System.Serializable]
	public class SoundGroup
	{
		public string soundGroupName = string.Empty;
		public Transform soundParent;
		public float volume = 1.0f;
		public bool followParent;
		public float delay;
	}

	public SoundGroup[] soundGroups;

	//////////////////////////////////////////////////////////////////
	/// Publically Accessible
	//////////////////////////////////////////////////////////////////


	public void PlaySound(float? pitchOverride = null)
	{
		for(int i = 0; i < soundGroups.Length; ++i)
		{
			// Following groups use the tracking call so the sound moves with its parent; others
			// are fire-and-forget at the given transform.
			if(soundGroups[i].soundParent != null && soundGroups[i].followParent)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(soundGroups[i].soundGroupName, soundGroups[i].soundParent == null ? transform : soundGroups[i].soundParent, soundGroups[i].volume, pitchOverride, soundGroups[i].delay);
			}
			else
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(soundGroups[i].soundGroupName, soundGroups[i].soundParent == null ? transform : soundGroups[i].soundParent, soundGroups[i].volume, pitchOverride, soundGroups[i].delay);
			}
		}
	}

	//////////////////////////////////////////////////////////////////
	/// Static Helpers
	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Plays each AudioEffect of go and its children whose type is effectType, and hands the type to
	/// Deferred ones; the child search runs on every call so added or destroyed effects are seen.
	/// </summary>
	public static void PlaySound(GameObject go, AudioEffectType effectType, float? pitchOverride = null)
	{
		AudioEffect[] effects = go.GetComponentsInChildren<AudioEffect>();

		for(int i = 0; i < effects.Length; ++i)
		{
			if(effects[i].effectType == effectType)
			{
				effects[i].PlaySound(pitchOverride);
			}
			// Deferred components receive every requested type, letting an external handler decide
			// what to play.
			if(effects[i].effectType == AudioEffectType.Deferred && effects[i].OnPlayEffect != null)
			{
				effects[i].OnPlayEffect(effectType, pitchOverride);
			}
		}
	}
}
