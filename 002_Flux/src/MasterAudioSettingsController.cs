/*
 * Waits one frame, then waits while an existing level is initializing or loading, then applies the
 * settings from profile 0.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

[RequireComponent(typeof(MasterAudio))]
public class MasterAudioSettingsController : MonoBehaviour
{
	private IEnumerator Start()
	{
		yield return null;
		if (LevelController.Instance != null)
		{
			while (LevelController.Instance.CurrentState == LevelController.State.Initializing || LevelController.Instance.CurrentState == LevelController.State.Loading)
			{
				yield return null;
			}
		}
		if (Singleton<UserProfilesManager>.Exists)
		{
			if (LevelController.Instance == null)
			{
				// Without a level, no profiles have been loaded yet, so all of them are loaded
				// first.
				Singleton<UserProfilesManager>.Instance.LoadAll();
			}
			UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
			GlobalUtils.LoadSettingsFromProfile(profile);
		}
	}
}
