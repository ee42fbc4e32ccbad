/*
 * Defines inspector-editable descriptions of arenas and media items, and components that hold
 * lists of them. Each description can report whether it is unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UIDescription
{
	public enum UnlockRequirement
	{
		None,
		CompleteLevel,
		ClassicTotalScore
	}

	public string id;
	
	public string uiName;
	
	public UnlockRequirement unlockRequirement;
	
	/// <summary>
	/// The threshold that profile LastLevel is compared against for CompleteLevel.
	/// </summary>
	public int UnlockRequirementValue;

	/// <summary>
	/// None always unlocks. CompleteLevel unlocks when any user profile's LastLevel is at least
	/// UnlockRequirementValue, e.g. value 3 is met by a profile at 3 or 5. ClassicTotalScore and
	/// unlisted values return false.
	/// </summary>
	public bool IsUnlocked()
	{
		bool retVal = false;
		
		switch (unlockRequirement)
		{
		case UnlockRequirement.None:
			retVal = true;
			break;
			
		case UnlockRequirement.CompleteLevel:
			// Iterate through each profile and determine if any of the levels are available
			List<UserProfile> profiles = Singleton<UserProfilesManager>.Instance.GetAllUsers();
			
			foreach(UserProfile profile in profiles)
			{
				if (profile.LastLevel >= UnlockRequirementValue)
				{
					retVal = true;
					break;
				}
			}
			break;

		case UnlockRequirement.ClassicTotalScore:
			break;
			
		default:
			break;
		}
		
		return retVal;
	}
}

[Serializable]
public class ArenaDescription : UIDescription
{
	public string sceneName;

	public string uiDesc;
}

public class ArenaManifest : MonoBehaviour
{
	public List<ArenaDescription> arenas;
}

// Describe a media for the game
[Serializable]
public class MediaDescription : UIDescription
{
	public enum MediaType
	{
		ConceptArt,
		Video,
		LocationShot
	}

	public MediaType mediaType;

	public string location;

	public GameObject Media { get; private set; }

	public void Load()
	{
		
	}
}

// UI Manifest that stores the list of media
public class MediaManifest : MonoBehaviour
{
	public List<MediaDescription> list;
}
