/*
 * Holds the fixed set of player profiles, creating MaxUsers of them in the singleton's
 * constructor. It offers bulk save and load, plus lookups by index, user ID or selected character.
 * DespawnUser is static and instead trims the session's and local player character lists when a
 * player leaves.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserProfilesManager : Singleton<UserProfilesManager>
{	
	public List<UserProfile> users;
	
	// For the gameplay environment, we only support two players
	public const int MaxUsers = 2;

	const int primaryUserIndex = 0;    // This is the first user who is playing the game

	///////////////////////////////////////
	///////////////////////////////////////	
	protected UserProfilesManager()
	{
		users = new List<UserProfile>();		
		// Slots are filled in order, so index 0 is the first player and the list starts with
		// MaxUsers entries.
		for( var i=0;i < MaxUsers; i++ )
		{
			users.Add(UserProfile.CreateUser(i));
		}
	}
	
	///////////////////////////////////////
	///////////////////////////////////////	
	public List<UserProfile> GetAllUsers()
	{		
		return users;
	}
	
	/////////////////////////////////////////
	///////////////////////////////////////	
	public List<UserProfile> GetAllOnlineUsers()
	{
		// Filters with IsSignedOn and returns a new list holding only the profiles whose
		// IsUserSignedIn is true.
		return users.FindAll( IsSignedOn );
	}
	
	///////////////////////////////////////
	///////////////////////////////////////	
	public void SaveAll()
	{		
		for( var i=0; i < users.Count; i++ )
		{
			users[i].Save();
		}
	}

	///////////////////////////////////////
	///////////////////////////////////////	
	public void LoadAll()
	{		
		for( var i=0; i < users.Count; i++ )
		{
			users[i].Load();
		}
	}

	///////////////////////////////////////
	///////////////////////////////////////	
	public int ProfileCount
	{
		get
		{
			return users.Count;
		}
	}
	
	///////////////////////////////////////
	///////////////////////////////////////	
	public UserProfile GetProfile(PlayerCharacter character)
	{
		// Returns the first profile whose stored character matches. If two profiles share a
		// character, the later one is not found, and null means none matched.
		for( var i=0;i < users.Count; i++ )
		{
			if( users[i].CurrentCharacter == character )
			{
				return users[i];
			}
		}
		return null;
	}
	
	///////////////////////////////////////
	///////////////////////////////////////	
	public UserProfile GetProfile(string id)
	{
		for( var i=0;i < users.Count; i++ )
		{
			if( users[i].UserID == id )
			{
				return users[i];
			}	
		}
		return null;
	}
		
	///////////////////////////////////////
	///////////////////////////////////////	
	public UserProfile GetProfile(int index)
	{
		// There is no bounds check, so an index outside 0..Count-1 throws
		// ArgumentOutOfRangeException.
		return users[index];
	}
	
	///////////////////////////////////////
	///////////////////////////////////////	
	private bool IsSignedOn(UserProfile profile)
	{			
		return profile.IsUserSignedIn();
	}

    public static void DespawnUser(int slot)
    {
        // Removes only while more than one entry remains, so the last player is kept. numPlayers
        // is resynced from the list count after removal.
        if (GlobalVariables.gameSession != null &&
            GlobalVariables.gameSession.playerCharacters.Count > 1)
        {
            GlobalVariables.gameSession.playerCharacters.RemoveAt(slot);
            GlobalVariables.gameSession.numPlayers = GlobalVariables.gameSession.playerCharacters.Count;            
        }

        if (GlobalVariables.localPlayerCharacters.Count > 1)
        {
            GlobalVariables.localPlayerCharacters.RemoveAt(slot);
        }
    }
}
