using UnityEngine;

/// <summary>
/// Simulates social media user like Twitter and Facebook SDKs so that users can
/// be checked for login status, usernames and such
/// 
/// </summary>

public class SimulatedUserProfile : UserProfile
{	
	public bool mIsUserSignedIn;
	
	///////////////////
	public SimulatedUserProfile(string id)
	{
		userID = id;
		SetUser();
	}
	
	///////////////////
	public override bool IsUserSignedIn()
	{
		return mIsUserSignedIn;
	}
	
	///////////////////
	public void SetUser()
	{
		mIsUserSignedIn = true;
		
		prefs.ID = UserID;
	}
}
