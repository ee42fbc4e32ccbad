/*
 * Represents one player's profile, keeping settings in a PlayerPrefs2 object tied to the user ID,
 * which is saved to or loaded from file. Every typed get, set, has and delete call adds a fixed
 * profile prefix to the name before reaching prefs. The helper properties for character, levels,
 * kills and deaths are built on GetInt and SetInt. Save and Load run synchronously here and raise
 * their completion events before clearing the busy flags. Subclasses may override them, along with
 * sign-in and image loading.
 */
using UnityEngine;
using System;
using Steamworks;

/// <summary>
/// This class represents a user profile -- what is displayed in the UI and saved to a file
/// </summary>

public class UserProfile
{
	// Permanent state
	protected bool isGuest = false;	
	/// <summary>
	/// These are reset to false at the end of Load and Save respectively.
	/// </summary>
	protected bool isLoading = false;
	protected bool isSaving = false;
	
	/// <summary>
	/// IsDownloadingProfileImage reports true while this is non-null.
	/// </summary>
	protected ProfileImageMemento profileImageMemento = null; // Remembers image if it is currently being downloaded
	public GameObject mainHero;
	
	// User info
	protected string userID = string.Empty;
	protected string displayName = string.Empty;
	
	// User prefs are stored in the profile file
	protected PlayerPrefs2 prefs = new PlayerPrefs2();
	
	/// <summary>
	/// This is prepended to every key name, so SetInt("LastLevel", 3) stores under
	/// "__USER_PROFILE_LastLevel".
	/// </summary>
	const string ProfilePrefix = "__USER_PROFILE_";	
	public const string DefaultUserID = "0000";

	// Constructor Functions
	
	///////////////////////////////////////
	///////////////////////////////////////
	protected UserProfile()
	{		
		// Until a subclass assigns a real ID, both the profile and its prefs use the default ID,
		// so prefs load and save under that ID.
		userID = DefaultUserID;
		prefs.ID = DefaultUserID;
	}

	///////////////////////////////////////
	///////////////////////////////////////	
	public static UserProfile CreateUser(int index)
	{
		// Returns a Steam-backed profile for every slot index.
		return new SteamUserProfile();
	}
	
	// Accessor Functions
	
	///////////////////////////////////////
	///////////////////////////////////////
	public string DisplayName
	{
		get { return displayName; }
	}
	
	///////////////////////////////////////
	///////////////////////////////////////
	public String UserID
	{
		get { return userID; }
	}
	
	///////////////////////////////////////
	///////////////////////////////////////
	public bool IsGuest
	{
		get { return isGuest; }
	}
	
	///////////////////////////////////////
	///////////////////////////////////////
	public bool IsLoading
	{
		get { return isLoading; }
	}
	
	///////////////////////////////////////
	///////////////////////////////////////
	public bool IsSaving
	{
		get { return isSaving; }
	}
	
	///////////////////////////////////////
	///////////////////////////////////////
	public PlayerPrefs2 Pref
	{
		get { return prefs; }
	}
	
	/////////////////////////////////////////
	/////////////////////////////////////////
	// Image Loading Functions

	public bool IsDownloadingProfileImage
	{		
		get { return profileImageMemento != null; }
	}
	
	public event Action<bool> OnSaveComplete;
	public event Action OnCharacterChanged;

	///////////////////////////////////////
	///////////////////////////////////////
	public void LoadProfileImage(UserProfile profile, ProfileImageMemento memento)
	{
		// Forwards to the ID-based overload, so subclasses only need to override that one.
		LoadProfileImage(profile.UserID, memento);
	}

	///////////////////////////////////////
	///////////////////////////////////////
	public virtual void LoadProfileImage(string userId, ProfileImageMemento memento)
	{
		// Base behaviour records an error on the memento and sets no image, so IsComplete stays
		// false while HasError becomes true.
		memento._SetError("LoadProfileImage not implemented");
	}

	///////////////////////////////////////
	///////////////////////////////////////
	public virtual void FireOnSaveComplete(bool success)
	{
		if( OnSaveComplete != null )
		{
			OnSaveComplete(success);
		}
	}

	///////////////////////////////////////
	///////////////////////////////////////
	public virtual void Save()
	{
		// Syncs the prefs ID with the current user ID before writing, so the write targets
		// whatever userID holds at save time.
		prefs.ID = UserID;
		prefs.Flush();    // writes to file on disk

		// Reports success unconditionally; listeners run before isSaving is cleared.
		FireOnSaveComplete(true);
		
		isSaving = false;	
	}
	
	public event Action<bool> OnLoadComplete;

	///////////////////////////////////////
	///////////////////////////////////////
	public virtual void FireOnLoadComplete(bool success)
	{
		if( OnLoadComplete != null )
		{
			OnLoadComplete(success);
		}
	}

	///////////////////////////////////////
	///////////////////////////////////////
	public virtual void Load()
	{
		// Reads the prefs stored for the current user ID, then raises OnLoadComplete with true
		// before clearing isLoading.
		prefs.LoadFromFile(UserID);
		FireOnLoadComplete(true);
		
		isLoading = false;
	}

	///////////////////////////////////////
	///////////////////////////////////////	
	public virtual bool IsUserSignedIn()
	{
		// The base profile always counts as signed in; subclasses may override this.
		return true;
	}

	///////////////////////////////////////
	///////////////////////////////////////	
	public virtual bool HasKey(string name)
	{
		// Each key wrapper adds ProfilePrefix, so callers pass bare names and the prefix is
		// applied in one place per call.
		return prefs.HasKey(ProfilePrefix + name);
	}
	
	///////////////////////////////////////
	///////////////////////////////////////	
	public virtual void DeleteKey(string name)
	{
		prefs.DeleteKey(ProfilePrefix + name);
	}

	///////////////////////////////////////
	///////////////////////////////////////		
	public virtual void SetInt(string name, int val)
	{
		prefs.SetInt(ProfilePrefix + name, val);
	}

	///////////////////////////////////////
	///////////////////////////////////////			
	public virtual void SetFloat(string name, float val)
	{
		prefs.SetFloat(ProfilePrefix + name, val);
	}
			
	///////////////////////////////////////
	///////////////////////////////////////					
	public virtual void SetString(string name, string val)
	{
		prefs.SetString(ProfilePrefix + name, val);
	}
		
	///////////////////////////////////////
	///////////////////////////////////////							
	public virtual void SetBool(string name, bool val)
	{
		prefs.SetBool(ProfilePrefix + name, val);
	}

	///////////////////////////////////////
	///////////////////////////////////////			
	public virtual int GetInt(string name, int defVal = 0)
	{
		// defVal is passed straight through to prefs for use when the key is missing.
		return prefs.GetInt(ProfilePrefix + name, defVal);
	}

	///////////////////////////////////////
	///////////////////////////////////////			
	public virtual float GetFloat(string name, float defVal = 0)
	{
		return prefs.GetFloat(ProfilePrefix + name, defVal);
	}
			
	///////////////////////////////////////
	///////////////////////////////////////					
	public virtual string GetString(string name, string defVal = "")
	{
		return prefs.GetString(ProfilePrefix + name, defVal);
	}
		
	///////////////////////////////////////
	///////////////////////////////////////							
	public virtual bool GetBool(string name, bool defVal = false)
	{
		return prefs.GetBool(ProfilePrefix + name, defVal);
	}
	
	///////////////////////////////////////
	///////////////////////////////////////
	/// Some Helper functions

	///////////////////////////////////////
	///////////////////////////////////////	
	public virtual PlayerCharacter CurrentCharacter
	{
		get { 
            // Stored as an int under "Character" and cast back to the PlayerCharacter enum,
            // reading with a default of 0.
            return (PlayerCharacter)GetInt("Character", 0); 
        }
		
		set {
            SetInt("Character", (int)value);
        }
	}

	///////////////////////////////////////
	///////////////////////////////////////
	public int LastLevel
	{
		get
		{
			// LastLevel and CurrentLevel are separate int prefs with default 0; setting one does
			// not change the other.
			return GetInt("LastLevel", 0);
		}
		
		set
		{
			SetInt("LastLevel", value);
		}		
	}
	
	public int CurrentLevel
	{
		get
		{
			return GetInt("CurrentLevel", 0);
		}
		
		set
		{
			SetInt("CurrentLevel", value);
		}		
	}
	
	///////////////////////////////////////
	///////////////////////////////////////	
	public int TotalKills
	{
		get
		{
			// TotalKills++ performs a GetInt followed by a SetInt of the incremented value.
			return GetInt("TotalKills", 0);
		}
		
		set
		{
			SetInt("TotalKills", value);
		}
	}

	///////////////////////////////////////
	///////////////////////////////////////	
	public int TotalDeaths
	{
		get
		{
			return GetInt("TotalDeaths", 0);
		}
		
		set
		{
			SetInt("TotalDeaths", value);
		}
	}
}
