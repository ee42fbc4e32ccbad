/*
 * Plays one-shot clips at random intervals, picking a clip, stereo pan and pitch at random each
 * time. The cooldown counts down in unscaled time only while nothing is playing, so each gap
 * starts after a clip ends. The cooldown starts at 0, so the first clip plays on the first idle
 * frame.
 */
using UnityEngine;

public class RandomAmbientAudioSource : AmbientAudioSource
{
	public AudioClip[] clips;

	public float minSteroPan;

	public float maxStereoPan;

	public float minCooldown = 1f;

	public float maxCooldown = 1f;

	public float minPitch = 1f;

	public float maxPitch = 1f;

	private float cooldown;

	protected override void OnEnable()
	{
		// Looping is turned off before the base setup runs.
		source.loop = false;
		base.OnEnable();
	}

	protected override void Update()
	{
		base.Update();
		if (clips.Length <= 0 || source.isPlaying)
		{
			return;
		}
		cooldown -= Time.unscaledDeltaTime;
		if (cooldown <= 0f)
		{
			source.clip = clips[Random.Range(0, clips.Length)];
			source.Play();
			source.panStereo = Random.Range(minSteroPan, maxStereoPan);
			source.pitch = Random.Range(minPitch, maxPitch);
			cooldown = Random.Range(minCooldown, maxCooldown);
		}
	}
}
