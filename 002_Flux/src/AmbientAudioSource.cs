/*
 * Scales an AudioSource by the global SFX volume, deactivates its GameObject at zero volume, and
 * resumes from the last recorded sample position when the object is re-enabled.
 */
using UnityEngine;

public class AmbientAudioSource : MonoBehaviour 
{
	public AudioSource source;
	
	private int lastTime = 0;
	
	public float Volume
	{
		// Divides the global factor back out to give the unscaled value; when the global volume is
		// zero it returns the raw volume instead of dividing by zero.
		get { return GlobalVariables.sfxVolume > 0.0f ? source.volume / GlobalVariables.sfxVolume : source.volume; }
		set
		{
			source.volume = value * GlobalVariables.sfxVolume;
			if(source.volume <= 0.0f && gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
			else if(source.volume > 0.0f && !gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}
		}
	}

	protected virtual void OnEnable()
	{
		if(source.clip != null && !source.isPlaying)
		{
			source.Play();
			source.timeSamples = lastTime;
		}
	}
	protected virtual void OnDisable()
	{
	}
	protected virtual void Update()
	{
		if(source.isPlaying)
		{
			lastTime = source.timeSamples;
		}
	}
}
