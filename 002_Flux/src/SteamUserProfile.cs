/*
 * Represents a Steam user: SetPrimaryUser fills the name, ID and avatar from the signed-in
 * account, and IsUserSignedIn depends on that ID being valid. Save writes serialized prefs to the
 * remote storage file "UserData" asynchronously, ending in FireOnSaveComplete. Load reads the same
 * file synchronously. LoadProfileImage keeps one pending memento and completes it either at once
 * or from the persona-state callback, through GetUserImage.
 */
using UnityEngine;
using Steamworks;

public class SteamUserProfile : UserProfile
{
    private CSteamID steamId;

    private Texture2D gamerPic;
    private bool gamerPicLoaded;
	
	/// <summary>
	/// Load reads at most this many bytes (102,400) of saved data.
	/// </summary>
	private byte[] dataBuffer = new byte[1024 * 100];

    public SteamUserProfile()
    {
        // Both handlers are registered here for the object's lifetime; the persona callback fires
        // for every persona change and is filtered in OnPersonaStateChange.
        fileWriteCallback = CallResult<RemoteStorageFileWriteAsyncComplete_t>.Create(OnFileWriteComplete);
        personaStateChange = Callback<PersonaStateChange_t>.Create(OnPersonaStateChange);
    }

    public void SetPrimaryUser()
    {
        steamId = SteamUser.GetSteamID();
        gamerPicLoaded = false;

        // With an invalid ID the name and user ID are left unchanged and gamerPicLoaded stays
        // false.
        if(steamId.IsValid())
        {
            displayName = SteamFriends.GetPersonaName();
            userID = steamId.ToString();

            // Medium gets us a 64x64 image, which is just what we ever want anyway
            int image = SteamFriends.GetMediumFriendAvatar(steamId);
            if(image > 0)
            {
                // 64 × 64 pixels × 4 bytes RGBA = 16,384 bytes.
                byte[] buffer = new byte[64 * 64 * 4];
                if(SteamUtils.GetImageRGBA(image, buffer, buffer.Length))
                {
                    gamerPic = new Texture2D(64, 64, TextureFormat.ARGB32, false);
                    for(int i = 0; i < buffer.Length; i+= 4) {
                        // Steam rows run top-down while Texture2D rows start at the bottom, so y
                        // is flipped. For example, byte offset 260 is pixel 65, which lands at x
                        // 1, y 62.
                        gamerPic.SetPixel((i/4) % 64, 63 - (i/4)/64, new Color(buffer[i]/255.0f, buffer[i+1]/255.0f, buffer[i+2]/255.0f, buffer[i+3]/255.0f));
                    }
                    gamerPic.Apply();
                    gamerPicLoaded = true;
                }
            }
            else
            {
                Debug.LogError("Unable to get avator for primary user");
            }
        }
        else
        {
            Debug.LogError("Current Steam user is invalid");
        }
    }

    public Texture2D GamerPic
    {
        get
        {
            return gamerPic;
        }
    }

    public bool GamerPicLoaded
    {
        get
        {
            return gamerPicLoaded;
        }
    }

    public CSteamID SteamID
    {
        get
        {
            return steamId;
        }
    }

    /// <summary>
    /// True only after SetPrimaryUser has stored a valid Steam ID.
    /// </summary>
    public override bool IsUserSignedIn()
    { 
        return steamId.IsValid();
    }

    /// <summary>
    /// The ID must parse as a 64-bit Steam ID, or the memento fails at once. A new call replaces
    /// any pending memento. Passing false asks Steam for the avatar as well as the name.
    /// </summary>
    public override void LoadProfileImage (string userId, ProfileImageMemento memento)
	{
        ulong idLong = 0;
        if(ulong.TryParse(userId, out idLong)) {
            CSteamID id = new CSteamID(idLong);
            profileImageMemento = memento;
            profileImageMemento._SetUserID(userId);
            if(!SteamFriends.RequestUserInformation(id, false)) {
                // If we were able to find the user, great, otherwise we will wait for the callback from Steam
                GetUserImage();
            }
        }
        else {
            memento._SetError("Could not parse steam user id " + userId);
        }
    }
	
    private CallResult<RemoteStorageFileWriteAsyncComplete_t> fileWriteCallback;
    
	/// <summary>
	/// Does nothing without a valid ID. isSaving stays true until OnFileWriteComplete reports back.
	/// </summary>
	public override void Save ()
	{
        if(steamId.IsValid())
		{
			Debug.Log("Saving profile on steam");
			isSaving = true;
			
		    byte[] buffer = prefs.Serialize();
            SteamAPICall_t handle = SteamRemoteStorage.FileWriteAsync("UserData", buffer, (uint)buffer.Length);
            fileWriteCallback.Set(handle);
		}
	}

    public override void FireOnSaveComplete(bool success)
    {
        isSaving = false;
        base.FireOnSaveComplete(success);
    }
    
	/// <summary>
	/// Reads synchronously; a length of zero counts as failure, and prefs are only replaced when
	/// bytes were read.
	/// </summary>
	public override void Load()
	{
		if(steamId.IsValid())
		{
			int length = SteamRemoteStorage.FileRead("UserData", dataBuffer, dataBuffer.Length);
            Debug.Log("SteamRemoteStorage.FileRead: " + length);

            if(length > 0) {
                prefs.LoadFromBytes(dataBuffer, length);
            }
            FireOnLoadComplete(length > 0);
		}
    }

    public override void FireOnLoadComplete(bool success)
    {
        isLoading = false;
        base.FireOnLoadComplete(success);
    }

    private void OnFileWriteComplete(RemoteStorageFileWriteAsyncComplete_t param, bool bIOFailure)
    {
        if (param.m_eResult == EResult.k_EResultOK)
        {
            Debug.Log("Cloud save complete");
        }
        else
        {
            Debug.LogError("Error during cloud save: " + param.m_eResult);
        }

        // Success means only an OK result code.
        FireOnSaveComplete(param.m_eResult == EResult.k_EResultOK);
    }

    private Callback<PersonaStateChange_t> personaStateChange;
    /// <summary>
    /// Compares the changed user's decimal ID with the pending request. A change for any other user
    /// ends the pending request with an error.
    /// </summary>
    void OnPersonaStateChange(PersonaStateChange_t param)
    {
        if(profileImageMemento != null)
        {
            if(param.m_ulSteamID.ToString() == profileImageMemento.UserID) {
                GetUserImage();
            }
            else
            {
                profileImageMemento._SetError("Wrong persona state change callback for user " + param.m_ulSteamID.ToString() + " vs " + profileImageMemento.UserID);
                profileImageMemento = null;
            }
        }
    }

    private void GetUserImage()
    {
        ulong idLong = 0;
        // The parse result is ignored because LoadProfileImage already parsed this ID before
        // storing it.
        ulong.TryParse(profileImageMemento.UserID, out idLong);
        CSteamID id = new CSteamID(idLong);

        // Medium gets us a 64x64 image, which is just what we ever want anyway
    	int image = SteamFriends.GetMediumFriendAvatar(id);
        if(image > 0)
    	{
    	    byte[] buffer = new byte[64 * 64 * 4];
    	    if(SteamUtils.GetImageRGBA(image, buffer, buffer.Length))
    	    {
                Texture2D profileImage = new Texture2D(64, 64, TextureFormat.ARGB32, false);
                for(int i = 0; i < buffer.Length; i+= 4) {
                    profileImage.SetPixel((i/4) % 64, 63 - (i/4)/64, new Color(buffer[i]/255.0f, buffer[i+1]/255.0f, buffer[i+2]/255.0f, buffer[i+3]/255.0f));
                }
                profileImage.Apply();
                profileImageMemento._SetProfileImage(profileImage);
                profileImageMemento = null;
    	    }
        }
        // A memento still pending here means the avatar was unavailable or its pixels could not be
        // read. Either way the memento is cleared, so each request ends exactly once.
        if(profileImageMemento != null) {
            profileImageMemento._SetError("Failed to download steam image for user " + profileImageMemento.UserID);
            profileImageMemento = null;
        }
    }
}
