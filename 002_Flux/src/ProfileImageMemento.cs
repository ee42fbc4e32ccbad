/*
 * Holds the result of a profile image load. An implementation fills it through the underscore
 * setters, and callers poll IsComplete and HasError to learn whether a texture arrived or an error
 * string was set.
 */
using UnityEngine;

/// <summary>
/// This class contains information about loading a user profile image
/// </summary>

public class ProfileImageMemento
{
	// Internal State
    Texture2D profileImage;
    string error = string.Empty;
	string userId = string.Empty;

	public ProfileImageMemento()
	{		
	}

    // Accessors and Queries

	///////////////////////////////////////
	///////////////////////////////////////
    public bool IsComplete()
    {
        // Completion means only that a texture has been set; an error alone leaves the load
        // incomplete.
        return (profileImage != null);
    }

    public bool HasError()
    {
        // Both null and the empty default count as no error.
        return (!string.IsNullOrEmpty(error));
    }

    public string GetError()
    {
        return error;
    }

	///////////////////////////////////////
	///////////////////////////////////////
    public string UserID
    {
        get { return userId; }
    }

    public Texture2D ProfileImage
    {
        get { return profileImage; }
    }

    // Setters -- used by UserProfile implementations to update state

	///////////////////////////////////////
	///////////////////////////////////////	
    public void _SetError(string s)
    {
        error = s;
    }
		
	///////////////////////////////////////
	///////////////////////////////////////
    public void _SetUserID(string id)
    {
        userId = id;
    }

	///////////////////////////////////////
	///////////////////////////////////////	
    public void _SetProfileImage(Texture2D tex)
    {
        profileImage = tex;
    }
}
