/*
 * Each frame moves the mixer's "MasterLowpassCutoffFreq" toward rageCutoff while the level is
 * raging, and toward maxCutoff otherwise.
 */
using UnityEngine;
using UnityEngine.Audio;

public class LowpassSyncManager : MonoBehaviour
{
	public AudioMixer mixer;

	public float rageCutoff;

	private float targetCutoff;

	private float currentCutoff;

	public float maxCutoff = 22000f;

	private void Update()
	{
		float cutoff = maxCutoff;
		if (LevelController.Instance != null && LevelController.Instance.IsRaging)
		{
			cutoff = rageCutoff;
		}
		targetCutoff = cutoff;
		// At 60 fps about 1/6 of the gap closes each frame; at 10 fps or lower the factor clamps
		// to 1 and the value jumps to the target.
		currentCutoff = Mathf.Lerp(currentCutoff, targetCutoff, Mathf.Clamp01(Time.deltaTime * 10f));
		mixer.SetFloat("MasterLowpassCutoffFreq", currentCutoff);
	}
}
