/*
 * A map marker for one level that finds the level in the manifest by name, shows a localized label
 * and shows one of three icons: locked, completed or normal. UpdateUnlock derives lock and
 * completion from the session and profile, while ForceLock takes both from the caller. Both hide
 * every icon and then enable one, and the locked state wins over completion.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelMapPoint : MapPointOfInterest
{
	public GameObject normalIcon;

	public GameObject lockedIcon;

	public GameObject completedIcon;

	public string levelName = string.Empty;

	public string levelImageName = string.Empty;

	protected override void Awake()
	{
		base.Awake();
		SetSelected(false);
		
		// get localized label text
		LevelManifest.LevelInfo levelInfo = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromName(levelName);
		if (levelInfo != null)
		{
			// The manifest number is zero-based, so the key adds one, e.g. the first level uses
			// LEVEL1_NAME, falling back to the manifest's name.
			int levelNum = SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(levelInfo) + 1;
			label = LanguageUtils.GetTranslation("LEVEL" + levelNum + "_NAME", levelInfo.levelName);
		}
	}
	
	/// <summary>
	/// Repeats the Awake label lookup on every enable and logs an error when the name is not in the
	/// manifest.
	/// </summary>
	void OnEnable() 
	{
		LevelManifest.LevelInfo levelInfo = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromName(levelName);
		if (levelInfo != null)
		{
			int levelNum = SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(levelInfo) + 1;
			label = LanguageUtils.GetTranslation("LEVEL" + levelNum + "_NAME", levelInfo.levelName);
		}
		else
		{
			Debug.LogError("Level \"" + levelName + "\" not in the level manifest");
		}
	}

	public override void UpdateUnlock()
	{
		LevelManifest.LevelInfo info = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromName(levelName);

		bool isComplete = false;

		if (info == null)
		{
			// A name the manifest doesn't know is treated as unlocked.
			unlocked = true;
		}
		else
		{
			CampaignSession currentSession = GlobalVariables.gameSession as CampaignSession;

			if (currentSession.isArcade)
			{
				// In arcade mode, with progress 3, levels 0 to 2 are complete, level 3 is unlocked
				// but not complete, and level 4 is locked.
				unlocked = !info.IsLocked && !(currentSession.progress < SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(info));
			}
			else
			{
				unlocked = !info.IsLocked;
			}

			int levelNum = SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(info);

			if (currentSession.isArcade)
			{
				isComplete = (levelNum < currentSession.progress);
			}
			else if(UnlockManager.Instance.Profile != null)
			{
				// Outside arcade, completion is the profile flag keyed by the one-based number,
				// e.g. level_1_complete for index 0.
				isComplete = UnlockManager.Instance.Profile.GetBool("level_" + (levelNum+1) + "_complete", false);
			}
		}

		normalIcon.SetActive(false);
		lockedIcon.SetActive(false);
		completedIcon.SetActive(false);

		if (IsLocked)
		{
			lockedIcon.SetActive(true);
		}
		else if (isComplete)
		{
			completedIcon.SetActive(true);
		}
		else
		{
			normalIcon.SetActive(true);
		}
	}

	public bool IsCompleted 
	{
		get
		{
			// Reads the profile flag directly, without the arcade rule that UpdateUnlock applies.
			LevelManifest.LevelInfo info = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromName(levelName);
			int levelNum = SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(info);
			bool isComplete = UnlockManager.Instance.Profile.GetBool("level_" + (levelNum + 1) + "_complete", false);
			return isComplete;
		}
	}

	public void ForceLock(bool locked, bool complete)
	{
		unlocked = !locked;
		
		normalIcon.SetActive(false);
		lockedIcon.SetActive(false);
		completedIcon.SetActive(false);
		
		if (IsLocked)
		{
			lockedIcon.SetActive(true);
		}
		else if (complete)
		{
			completedIcon.SetActive(true);
		}
		else
		{
			normalIcon.SetActive(true);
		}
	}

	public override void OnPointerEnter(PointerEventData data)
	{
		base.OnPointerEnter(data);
	}

	public override void OnPointerExit(PointerEventData data)
	{
		base.OnPointerExit(data);
	}

    public override void OnPointerClick(PointerEventData data)
    {
		base.OnPointerClick(data);
    }
}
