/*
 * Runs the root of a StateManager menu where toggles open sub-states 0, 1 and 2, and
 * HandleOnStateChanged restores toggle focus and button prompts when a sub-state closes. Start
 * prepares profiles, unlocks, time scales, cursor and achievement popups. OnEnable and
 * DelayedSetInitialSelection open sub-state 0 two frames after enabling. Update resets the menu
 * while the idle video plays and shows the gamepad prompts only when player 0's sensor has a
 * gamepad.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Steamworks;
using Rewired.Data;

public class DemoMenu : StateManager {

    public RectTransform contentHeightTransform;

    public ToggleGroup groupToggle;
    public GameObject initialSelection;
    public GameObject[] toggles;
    public GameObject exitButton;

    public GameObject singleButtonPrompt;
    public GameObject doubleButtonPrompt;
    public GameObject buttonPromptParent;

    public MainMenuIdleVideo idleVideo;

    IEnumerator Start() {

		InputManager.Instance.MouseEnabled = false;

        // Instance is read only for its effect, and the local is unused. This happens only after
        // engagement and only when no music manager exists.
        if (GlobalVariables.hasEngaged && !MenuMusicManager.Exists)
        {
            MenuMusicManager mmm = MenuMusicManager.Instance;
        }

        Singleton<UserProfilesManager>.Instance.LoadAll();
        UnlockManager.Instance.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0));
		ModelessPopup.Instance.ClearMessages (true);
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		GlobalVariables.menuScene = "DemoMenuUGUI";
        TimeUtils.SetTimeScale(TimeScaleType.Enemy, 1f);
        TimeUtils.SetTimeScale(TimeScaleType.Player, 1f);
        TimeUtils.SetTimeScale(TimeScaleType.World, 1f);

        singleButtonPrompt.SetActive(true);
        doubleButtonPrompt.SetActive(false);

        base.Show();

        OnStateChanged += HandleOnStateChanged;

        EventSystem.current.SetSelectedGameObject(initialSelection);

		GameObject cursorData = Resources.Load<GameObject> ("CursorPrefabData");
		if (cursorData != null) {
			Cursor.SetCursor (cursorData.GetComponent<CursorPrefabData> ().mainMenuCursor, Vector2.zero, CursorMode.Auto);
		}
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;

        Singleton<UserProfilesManager>.Instance.SaveAll();
        // Removing the handler before adding it keeps it subscribed at most once from this
        // instance. OnDestroy removes it again.
        AchievementManager.OnComplete -= OnAchievementComplete;
        AchievementManager.OnComplete += OnAchievementComplete;

        Debug.Log("Waiting for transition...");
        while (IsTransitioning)
        {
            yield return null;
        }
    }

    void OnDestroy()
    {
        AchievementManager.OnComplete -= OnAchievementComplete;
    }

    void OnEnable()
    {
        UserProfile mainProfile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
        // Volumes are read from profile 0 only when its user is signed in, with 1 as the default.
        // Otherwise the current global values are kept.
        if (mainProfile.IsUserSignedIn())
        {
            GlobalVariables.musicVolume = mainProfile.GetFloat("Audio_Music_Volume", 1f);
            GlobalVariables.sfxVolume = mainProfile.GetFloat("Audio_SFX_Volume", 1f);
            GlobalVariables.voiceVolume = mainProfile.GetFloat("Audio_Voice_Volume", 1f);
        }
        // OnEnable runs before Start, so the coroutine's one-frame waits let Start's Show and
        // first selection happen first.
        StartCoroutine(DelayedSetInitialSelection());
    }

    void OnAchievementComplete(UserProfile profile, Achievement achievement)
    {
        Debug.Log("Achievement unlocked: " + achievement.id);
		ModelessPopup.Instance.QueueMessage ("Achievement unlocked: \"" + achievement.id + "\"", string.Empty);
    }

    void HandleOnStateChanged(UIState lastState, UIState nextState)
    {
        Debug.Log("HandleOnStateChanged");
        MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        // A null next state means a sub-state closed back to the root. The toggles are cleared,
        // and focus returns to the toggle whose index matches the closed state in states, so
        // leaving state 1 selects toggles[1].
        if(nextState == null)
        {
            groupToggle.SetAllTogglesOff();
            if(lastState != null && toggles.Length > states.IndexOf(lastState))
            {
                initialSelection = toggles[states.IndexOf(lastState)];
            }
            if(EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(initialSelection);

            }
            ShowTransition();
            singleButtonPrompt.SetActive(true);
            doubleButtonPrompt.SetActive(false);
            // Leaving state 1 also reruns DelayedSetInitialSelection, which reopens state 0 and
            // turns toggles[0] on two frames later.
            if (lastState == states[1])
            {
                StartCoroutine(DelayedSetInitialSelection());
            }
        }
        else
        {
            nextState.ShowTransition();
        }
    }

    public void OnDemoBtnClick(bool val)
    {
		// A toggle in a ToggleGroup also fires with false when it switches off, so only the true
		// call opens a state.
		if (val) {
            MainMenuSoundManager.Instance.PlayAccept();
            GotoState(0);
            singleButtonPrompt.SetActive(false);
            doubleButtonPrompt.SetActive(true);
		}
    }

    public void OnArenasBtnClick(bool val)
    {
		if (val) {
            MainMenuSoundManager.Instance.PlayAccept();
            GotoState(1);
            singleButtonPrompt.SetActive(false);
            doubleButtonPrompt.SetActive(true);
		}
    }

    public void OnOptionsBtnClick(bool val)
    {
        if (!GlobalVariables.disableOptions)
        {
            if (val)
            {
                MainMenuSoundManager.Instance.PlayAccept();
                GotoState(2);
                singleButtonPrompt.SetActive(false);
                doubleButtonPrompt.SetActive(true);
            }
        }
        else
        {
            // With options disabled, the toggle is made non-interactable and forced off instead of
            // opening state 2.
            toggles[2].GetComponent<Toggle>().interactable = false;
            toggles[2].GetComponent<Toggle>().isOn = false;
        }
    }

    public void OnExitBtnClick()
    {
        Application.Quit();
    }

    public void ClearSelectedState()
    {
    }


    void Update()
    {
        Shader.SetGlobalFloat("_GlobalTime", Time.time);
        // While the idle video plays, the menu is cleared and focus is reset every frame, and no
        // other input handling runs.
        if (idleVideo != null && idleVideo.videoPlayer.gameObject.activeSelf)
        {
            ClearState();
            EventSystem.current.SetSelectedGameObject(initialSelection);
            return;
        }
        if (InputManager.Instance.GetSensor(0).GamepadNum >= 0)
        {
            if (!buttonPromptParent.activeSelf)
            {
                buttonPromptParent.SetActive(true);
            }
        }
        else
        {
            if (buttonPromptParent.activeSelf)
            {
                buttonPromptParent.SetActive(false);
            }
        }

        // With a gamepad on sensor 0 and nothing selected, Left or Right puts focus back on
        // initialSelection, except during a transition.
        if(InputManager.Instance.GetSensor(0).GamepadNum >= 0)
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null && !IsTransitioning)
            {
                if (InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Left) || InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Right))
                {
                    EventSystem.current.SetSelectedGameObject(initialSelection);
                }
            }
        }
        if (IsTransitioning)
        {
            MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        }
    }

    public override void ShowTransition()
    {

    }

    public override void OnShowTransitionComplete()
    {

    }

    /// <summary>
    /// Selection is set to null before each assignment because EventSystem.SetSelectedGameObject
    /// returns early when that object is already selected, so the null step makes the new selection
    /// register afresh. The second frame opens state 0, turns its toggle on and gives focus to that
    /// sub-menu's own initialSelection, which requires states[0] to be a MainMenuSubMenu.
    /// </summary>
    IEnumerator DelayedSetInitialSelection()
    {
        yield return null;
        MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(initialSelection);
        yield return null;
        MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        GotoState(0);
        toggles[0].GetComponent<Toggle>().isOn = true;
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject((states[0] as MainMenuSubMenu).initialSelection.gameObject);
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // On regaining focus after a lost graphics device, rendering is reset at once and sprites
        // are rebuilt one frame later by DelayedForceRebuild.
        if (hasFocus && GlobalUtils.IsDeviceLost())
        {
            Debug.Log("Rebuilding sprites...");
            if(CameraSystem.Instance != null)
            {
                CameraSystem.Instance.ForceResetRendering();
            }
            StartCoroutine(DelayedForceRebuild());
        }
    }

    IEnumerator DelayedForceRebuild()
    {
        yield return null;
        GlobalUtils.ForceRebuildSprites();
    }
}
