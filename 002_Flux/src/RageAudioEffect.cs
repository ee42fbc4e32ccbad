/*
 * Plays the start sounds on the frame raging turns on and the end sounds on the frame it turns
 * off.
 */
using UnityEngine;

public class RageAudioEffect : MonoBehaviour
{
	public string[] startRageSoundNames;

	public string[] endRageSoundNames;

	private bool wasRaging;

	private void Update()
	{
		// wasRaging is not updated during the first 0.5 s, so rage that is already on then plays
		// the start sounds once that time has passed.
		if (LevelController.Instance != null && LevelController.Instance.LevelTime > 0.5f)
		{
			if (LevelController.Instance.IsRaging && !wasRaging)
			{
				for (int i = 0; i < startRageSoundNames.Length; i++)
				{
					DarkTonic.MasterAudio.MasterAudio.PlaySound(startRageSoundNames[i]);
				}
			}
			else if (!LevelController.Instance.IsRaging && wasRaging)
			{
				for (int j = 0; j < endRageSoundNames.Length; j++)
				{
					DarkTonic.MasterAudio.MasterAudio.PlaySound(endRageSoundNames[j]);
				}
			}
			wasRaging = LevelController.Instance.IsRaging;
		}
	}
}
