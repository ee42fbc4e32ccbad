/*
 * Each frame moves the mixer's "Pitch" toward the slowest listed time scale, limited by ragePitch
 * while raging and by 1 otherwise, and never below minPitch. When pitch sounds are disabled the
 * target is 1.
 */
using UnityEngine;
using UnityEngine.Audio;

public class PitchSyncManager : MonoBehaviour
{
	public TimeScaleType[] timeScaleTypes;

	public AudioMixer mixer;

	public float minPitch;

	public float ragePitch = 0.5f;

	private float targetPitch = 1f;

	private float currentPitch = 1f;

	private void Update()
	{
		if (GlobalVariables.pitchSoundsEnabled)
		{
			// With no time scale types and no level, slowestScale stays at float.MaxValue, so the target
			// becomes float.MaxValue as well.
			float slowestScale = float.MaxValue;
			for (int i = 0; i < timeScaleTypes.Length; i++)
			{
				slowestScale = Mathf.Min(slowestScale, TimeUtils.GetTimeScale(timeScaleTypes[i]));
			}
			if (LevelController.Instance != null)
			{
				slowestScale = Mathf.Min(slowestScale, LevelController.Instance.IsRaging ? ragePitch : 1f);
			}
			// For example, scales of 0.3 with no rage and minPitch 0.4 give max(0.4, 0.3) = 0.4.
			targetPitch = Mathf.Max(minPitch, slowestScale);
		}
		else
		{
			targetPitch = 1f;
		}
		currentPitch = Mathf.Lerp(currentPitch, targetPitch, Mathf.Clamp01(Time.deltaTime * 10f));
		mixer.SetFloat("Pitch", currentPitch);
	}
}
