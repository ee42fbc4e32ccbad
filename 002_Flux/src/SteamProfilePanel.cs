/*
 * Every frame, shows the first profile's Steam name and avatar, or hides them when the user is not
 * signed in or has no name. The panel also hides itself whenever extrasParent has an active state.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamProfilePanel : MonoBehaviour
{
    public RawImage icon;
    public Text displayNameText;
    public StateManager extrasParent;
    private bool iconNeedsRefresh;

    private void Update()
    {
        // Scaling to zero hides the panel while this component keeps running; deactivating the
        // GameObject would stop Update, so the panel could never show itself again.
        if(extrasParent != null && extrasParent.ActiveState != null)
            transform.localScale = Vector3.zero;
        else
            transform.localScale = Vector3.one;

        if(UserProfilesManager.Exists)
        {
            UserProfile userProfile = UserProfilesManager.Instance.GetProfile(0);
            if(userProfile != null && userProfile is SteamUserProfile)
            {
                SteamUserProfile profile = userProfile as SteamUserProfile;
                if(!userProfile.IsUserSignedIn() || string.IsNullOrEmpty(profile.DisplayName))
                {
                    // The activeSelf checks mean SetActive is only called when visibility actually
                    // has to change.
                    if (displayNameText.gameObject.activeSelf)
                    {
                        displayNameText.gameObject.SetActive(false);
                        icon.gameObject.SetActive(false);
                    }
                }
                else if(userProfile.IsUserSignedIn() && !string.IsNullOrEmpty(profile.DisplayName) && !displayNameText.gameObject.activeSelf)
                {
                    displayNameText.gameObject.SetActive(true);
                    icon.gameObject.SetActive(true);
                }
                if (profile.DisplayName != displayNameText.text)
                {
                    displayNameText.text = profile.DisplayName;
                }
                // The avatar is assigned only once loaded and only when it differs from the
                // current texture.
                if(profile.GamerPicLoaded && profile.GamerPic != null && icon.texture != profile.GamerPic)
                {
                    icon.texture = profile.GamerPic;
                }
            }
        }
    }
}
