/*
 * Builds and applies the video options screen: it fills the resolution, quality and toggle widgets
 * from the current screen and global settings, then writes the user's choices back to the screen,
 * quality settings, global variables and the first user profile. Show and ShowPanel are the two
 * entry points (sub-menu and pause panel); each calls SetInitialValues before wiring its own
 * widget navigation. SetInitialValues builds the resolutions list that ApplySettings later indexes
 * by the resolution spinner's position, so it must run before Apply can be pressed. The change
 * handlers only play feedback and relabel toggles; nothing takes effect until ApplySettings runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class SubMenuOptionsVideo : MainMenuSubMenu, IPausePanel
{
    public Spinner ddResolution;
    public Spinner ddTextureQuality;
    public Spinner ddEnvironmentDetail;
    public Spinner ddAntiAliasing;
    public Toggle togVsyncOn;
    public Text vsyncLabel;
    public Toggle togFullScreenOn;
    public Text fullScreenLabel;

    public Button btnApply;
    public Button btnClose;

    public LabeledSpinner saveSpinner;

    /// <summary>
    /// Kept index-aligned with each other and with the resolution spinner's items, so
    /// ddResolution.CurrentIndex picks the matching Resolution in ApplySettings.
    /// </summary>
    private List<string> resolutionStrings;
    private List<Resolution> resolutions;

    /// <summary>
    /// Frame on which ShowPanel last ran; CanHide compares against it.
    /// </summary>
    private int lastOpenFrame;

    /// <summary>
    /// Sub-menu entry point; links a left column (resolution, fullscreen, vsync, apply) with a
    /// right column (anti-aliasing, texture quality, environment detail) so every widget is
    /// reachable.
    /// </summary>
    public override void Show()
    {
        base.Show();

        SetInitialValues();

        //Set up navigation
        ddResolution.SetNavigation(null, togFullScreenOn, null, ddAntiAliasing);
        togFullScreenOn.SetNavigation(ddResolution, togVsyncOn, null, ddTextureQuality);
        togVsyncOn.SetNavigation(togFullScreenOn, btnApply, null, ddEnvironmentDetail);
        btnApply.SetNavigation(togVsyncOn, btnClose, null, null);

        ddAntiAliasing.SetNavigation(null, ddTextureQuality, ddResolution, null);
        ddTextureQuality.SetNavigation(ddAntiAliasing, ddEnvironmentDetail, togFullScreenOn, null);
        ddEnvironmentDetail.SetNavigation(ddTextureQuality, null, togVsyncOn, null);

        if (btnClose != null)
        {
            btnClose.SetNavigation(btnApply, null, null, null);
        }
    }

    public override void Hide()
    {
        base.Hide();
    }

    /// <summary>
    /// Pause-panel entry point; uses a single chain that leaves out the texture and environment
    /// spinners, and selects initialSelection itself before starting the transition.
    /// </summary>
    public void ShowPanel()
    {
        lastOpenFrame = Time.frameCount;
        gameObject.SetActive(true);
        SetInitialValues();
        EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);

        //Set up navigation
        ddResolution.SetNavigation(null, togFullScreenOn, null, null);
        togFullScreenOn.SetNavigation(ddResolution, togVsyncOn, null, null);
        togVsyncOn.SetNavigation(togFullScreenOn, ddAntiAliasing, null, null);
        ddAntiAliasing.SetNavigation(togVsyncOn, btnApply, null, null);
        btnApply.SetNavigation(ddAntiAliasing, btnClose, null, null);

        if (btnClose != null)
        {
            btnClose.SetNavigation(btnApply, null, null, null);
        }

        ShowTransition();
    }

    public void HidePanel()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns false during the frame the panel was opened, so the same input that opened it cannot
    /// also close it.
    /// </summary>
    public bool CanHide()
    {
        return lastOpenFrame != Time.frameCount;
    }

    protected override void Update()
    {
        base.Update();

        if (parent != null)
        {
            // Cancel is handled only when this screen is the parent's active state and no
            // transition is running, so a press during a menu change is ignored.
            if (!parent.IsTransitioning && parent.ActiveState == this)
            {
                if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
                {
                    StartCoroutine(DelayedClearParentState());
                }
            }
        }
        else
        {
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
            {
            }
        }
    }

    /// <summary>
    /// Rebuilds the resolution list from Screen.resolutions on every open and copies the stored
    /// quality, vsync and fullscreen values into the widgets.
    /// </summary>
    private void SetInitialValues()
    {
        //Resolution (and fullscreen)
        Resolution startingResolution = Screen.currentResolution;

        //Note:
        //If fullscreen is false, we don't want to set a resolution, if it's set to native,
        //as this will just error out (currentResolution is the desktop resolution when fullscreen is false).
        //This is a bug in Unity 5.
        //See: https://issuetracker.unity3d.com/issues/pc-fullscreen-mode-flag-does-not-save-when-giving-native-resolution-from-desktop-mode-to-windowed-mode
        if (!Screen.fullScreen)
        {
            // if we're running in windowed mode, find the resolution that matches the game's width/height as we know that resolution must exist
            startingResolution.width = Screen.width;
            // These are the only fields replaced; the refresh rate stays as reported by
            // Screen.currentResolution.
            startingResolution.height = Screen.height;
        }

        // get all currently available resolutions, sorted, without duplicate entries
        resolutions = new List<Resolution>(Screen.resolutions);
        // Orders by width, then height, then refresh rate, all ascending, so equal resolutions sit
        // together and a higher refresh rate of the same size comes later.
        resolutions.Sort(delegate (Resolution r1, Resolution r2)
        {
            if (r1.width == r2.width)
            {
                if (r1.height == r2.height)
                {
                    // order these by refresh rate
                    return r1.refreshRate - r2.refreshRate;
                }
                else
                {
                    return r1.height - r2.height;
                }
            }
            else
            {
                return r1.width - r2.width;
            }
        });

        // Stays 0 (the smallest resolution) if no entry matches the starting width and height.
        int currentIndex = 0;
        resolutionStrings = new List<string>();
        for (int i = 0; i < resolutions.Count; i++)
        {
            string resolution = resolutions[i].ToString();

            // A repeated string form is removed from resolutions as well, keeping both lists the
            // same length and order.
            if (!resolutionStrings.Contains(resolution))
            {
                resolutionStrings.Add(resolution);
                if (resolutions[i].width == startingResolution.width && resolutions[i].height == startingResolution.height)
                {
                    // when the current refresh rate is 0, which it is on demo builds
                    // this is usual behavior because at 0, Unity picks the current monitors refreshrate
                    // so this works (picks the last, which is highest)
                    if (startingResolution.refreshRate == 0 || resolutions[i].refreshRate == startingResolution.refreshRate)
                    {
                        // i is a valid index into resolutionStrings because removals only happen
                        // at i; later matches overwrite earlier ones, e.g. sorted 1280x720@60,
                        // 1920x1080@60, 1920x1080@144 with a starting 1920x1080 at refresh 0 ends
                        // at index 2.
                        currentIndex = i;
                    }
                }
            }
            else
            {
                resolutions.RemoveAt(i);
                // decrement i since the list is now 1 shorter
                i--;
            }
        }

        if (ddResolution != null)
        {
            ddResolution.SetItems(resolutionStrings);
            ddResolution.CurrentIndex = currentIndex;
        }

        //Texture Quality
        if (ddTextureQuality != null)
        {
            // The texture spinner has two positions: 1 is High and 0 covers every other value.
            if (GlobalVariables.textureQuality == GameOption.High)
            {
                ddTextureQuality.CurrentIndex = 1;
            }
            else
            {
                ddTextureQuality.CurrentIndex = 0;
            }
        }

        //Environment Quality
        if (ddEnvironmentDetail != null)
        {
            // Three positions, 0 Low, 1 Medium, 2 High; any other stored value falls back to 0,
            // and anti-aliasing below uses the same mapping.
            if (GlobalVariables.environmentDetail == GameOption.High)
            {
                ddEnvironmentDetail.CurrentIndex = 2;
            }
            else if (GlobalVariables.environmentDetail == GameOption.Medium)
            {
                ddEnvironmentDetail.CurrentIndex = 1;
            }
            else
            {
                ddEnvironmentDetail.CurrentIndex = 0;
            }
        }

        //Anti Aliasing
        if (ddAntiAliasing != null)
        {
            if (GlobalVariables.antiAliasing == GameOption.High)
            {
                ddAntiAliasing.CurrentIndex = 2;
            }
            else if (GlobalVariables.antiAliasing == GameOption.Medium)
            {
                ddAntiAliasing.CurrentIndex = 1;
            }
            else
            {
                ddAntiAliasing.CurrentIndex = 0;
            }
        }

        //Vsync
        if (togVsyncOn != null)
        {
            // Any non-zero vSyncCount counts as on; ApplySettings writes back only 0 or 1.
            togVsyncOn.isOn = QualitySettings.vSyncCount != 0;
        }
        vsyncLabel.text = togVsyncOn.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");

        //Fullscreen
        if (togFullScreenOn != null)
        {
            togFullScreenOn.isOn = Screen.fullScreen;
        }
        fullScreenLabel.text = togFullScreenOn.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");

        EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);
    }

    /// <summary>
    /// Plays the error sound and a hard vibration on the last active device.
    /// </summary>
    public void OnSelectError()
    {
        MasterAudio.PlaySound("Error", 1f, null, 0f, null, false, false);

        Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
    }

    /// <summary>
    /// Relabels with the translated On/Off text, falling back to the English word when no
    /// translation exists.
    /// </summary>
    public void OnVSyncToggled(bool val)
    {
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }

        vsyncLabel.text = val ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
    }

    public void OnFullscreenToggled(bool val)
    {
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }

        fullScreenLabel.text = val ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
    }

    public void OnResolutionChanged()
    {
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }
    }

    public void OnAntiAliasingChanged()
    {
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }
    }

    public void OnTextureQualityChanged()
    {
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }
    }

    public void OnEnvironmentDetailChanged()
    {
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }
    }

    /// <summary>
    /// Applies the chosen resolution and vsync at once, updates global quality options, saves them
    /// all to profile 0 and then triggers the feedback and rendering resets.
    /// </summary>
    public void ApplySettings()
    {
        Resolution selectedResolution = resolutions[ddResolution.CurrentIndex];
        // A stored refresh rate of 0 uses the overload without a refresh rate.
        if (selectedResolution.refreshRate == 0)
        {
            Screen.SetResolution(selectedResolution.width, selectedResolution.height, togFullScreenOn.isOn);
        }
        else
        {
            Screen.SetResolution(selectedResolution.width, selectedResolution.height, togFullScreenOn.isOn, selectedResolution.refreshRate);
        }

        //Change VSync state immediately
        QualitySettings.vSyncCount = togVsyncOn.isOn ? 1 : 0;

        //Some global settings
        GameOption textureQuality = GameOption.High;
        // Mirrors the two-position mapping in SetInitialValues; the High initialiser is always
        // overwritten.
        if (ddTextureQuality.CurrentIndex == 1)
        {
            textureQuality = GameOption.High;
        }
        else
        {
            textureQuality = GameOption.Low;
        }

        //If this is different than last time, we need to restart
        if (textureQuality != GlobalVariables.textureQuality)
        {
            // Only a changed value is stored and announced, so re-applying the same texture
            // quality shows no popup.
            GlobalVariables.textureQuality = textureQuality;
            SceneManagerResource<MessagePopup>.Instance.Show(LanguageUtils.GetTranslation("MAIN_TEXTURE_QUALITY_MESSAGE", "Changing the texture quality option requires the game to restart to take effect."), MessagePopup.MessageType.OK);
        }

        GameOption environmentQuality = GameOption.High;
        if (ddEnvironmentDetail.CurrentIndex == 2)
        {
            environmentQuality = GameOption.High;
        }
        else if (ddEnvironmentDetail.CurrentIndex == 1)
        {
            environmentQuality = GameOption.Medium;
        }
        else
        {
            environmentQuality = GameOption.Low;
        }

        // Environment detail is pushed to the scene immediately through UpdateEnvironmentDetail,
        // unlike texture quality.
        GlobalVariables.environmentDetail = environmentQuality;
        GlobalUtils.UpdateEnvironmentDetail();

        GameOption antiAliasingQuality = GameOption.High;
        if (ddAntiAliasing.CurrentIndex == 2)
        {
            antiAliasingQuality = GameOption.High;
        }
        else if (ddAntiAliasing.CurrentIndex == 1)
        {
            antiAliasingQuality = GameOption.Medium;
        }
        else
        {
            antiAliasingQuality = GameOption.Low;
        }

        // Anti-aliasing is only stored here; nothing in this method applies it further.
        GlobalVariables.antiAliasing = antiAliasingQuality;

        //Save video settings out to the profile.
        UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
        // The quality options are saved as the integer value of their GameOption, and the
        // resolution as its separate width, height and refresh parts.
        profile.SetBool("Video_VSync_Enabled", togVsyncOn.isOn);
        profile.SetInt("Video_Res_Width", selectedResolution.width);
        profile.SetInt("Video_Res_Height", selectedResolution.height);
        profile.SetInt("Video_Res_Refresh", selectedResolution.refreshRate);
        profile.SetInt("Video_Texture_Quality", (int)textureQuality);
        profile.SetInt("Video_Environment_Quality", (int)environmentQuality);
        profile.SetInt("Video_Anti_Aliasing", (int)antiAliasingQuality);
        profile.SetBool("Video_Res_Fullscreen", togFullScreenOn.isOn);
        Singleton<UserProfilesManager>.Instance.SaveAll();

        MasterAudio.PlaySound("Bong 1", 1f, null, 0f, null, false, false);

        //Fancypants animations
        iTween.PunchScale(btnApply.gameObject, iTween.Hash("amount", -Vector3.one * 0.15f, "time", 0.3f, "ignoretimescale", true));
        if (saveSpinner != null)
        {
            saveSpinner.ShowSpinner("Saving", 2.0f);
        }

        if (CameraSystem.Instance != null)
        {
            CameraSystem.Instance.ForceResetRendering();
        }

        // Runs the sprite rebuild on the next frame, after Screen.SetResolution, which takes
        // effect at the end of the current frame.
        StartCoroutine(DelayedForceRebuild());
    }

    public override void ShowTransition()
    {
        base.ShowTransition();
    }

    public override void OnShowTransitionComplete()
    {
        base.OnShowTransitionComplete();
    }

    /// <summary>
    /// yield return null resumes on the following frame.
    /// </summary>
    private IEnumerator DelayedForceRebuild()
    {
        yield return null;

        GlobalUtils.ForceRebuildSprites();
    }
}
