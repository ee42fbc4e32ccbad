/*
 * Runs the game-over menu. Show reveals the arcade or normal button set, depending on the campaign
 * session, staggers their divider animations, plays an optional sound, disables the mouse and
 * selects the first visible button one frame later. While enabled, Update applies a 0.2 volume
 * threshold to music and SFX every frame and restores the last selection when nothing is selected.
 * Each button handler flashes the prompt, disables the event system and, after 0.25 real seconds,
 * reloads the level or loads the map or menu scene. Restart, map and exit also clear the
 * checkpoint. OnDisable undoes the input and audio changes.
 */
using UnityEngine;
using System.Collections;

using DarkTonic.MasterAudio;

public class GameOverPopup : SceneManagerResource<GameOverPopup>
{
    #region Exposed to Inspector
    public PauseMenuButton[] arcadeButtons;
    public PauseMenuButton[] normalButtons;
    public PauseMenuButton checkpointButton;
    public UnityEngine.EventSystems.EventSystem eventSystem;
    public ButtonFlash buttonPromptFlash;
    #endregion
    #region Unity Lifecycle
    /// <summary>
    /// The last button that held the selection, used by Update to restore focus after it is lost.
    /// </summary>
    private UnityEngine.GameObject lastSelected;

    void Start()
    { }

    /// <summary>
    /// Stopping coroutines here cancels any pending reload or load if the popup is disabled within
    /// the 0.25 s delay. The volume restore runs as a coroutine on the audio manager.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        iTween.Stop(gameObject);

        SingletonResource<InputManager>.Instance.MouseEnabled = true;
        if (SingletonResource<AudioStreamManager>.Exists)
        {
            SingletonResource<AudioStreamManager>.Instance.StartCoroutine(SingletonResource<AudioStreamManager>.Instance.DelayedUpdateVolumeOnPlayingStreams());
        }
    }
#endregion
#region Popup
    /// <summary>
    /// When empty, Show plays no sound.
    /// </summary>
    [HideInInspector]
    public string startSoundName = string.Empty;
    public void Show()
    {
        for (int i = 0; i < arcadeButtons.Length; i++)
        {
            arcadeButtons[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < normalButtons.Length; i++)
        {
            normalButtons[i].gameObject.SetActive(false);
        }

        PauseMenuButton[] btns = normalButtons;

        if (GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isArcade)
        {
            btns = arcadeButtons;
        }

        for (int i = 0; i < btns.Length; i++)
        {
            btns[i].gameObject.SetActive(true);
            // Staggers the divider animations: button i starts after 0.1 + 0.03i seconds, so the
            // third button starts at 0.16.
            btns[i].AnimateDivider(0.1f + (0.03f * i));
        }

        if (checkpointButton.gameObject.activeSelf && !(GlobalVariables.gameSession as CampaignSession).CheckpointActive)
        {
            checkpointButton.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(startSoundName))
        {
            MasterAudio.PlaySound(startSoundName);
        }

        SingletonResource<InputManager>.Instance.MouseEnabled = false;
        // Falls back to the second button when the first one is inactive, such as a hidden
        // checkpoint button, so the set needs at least two buttons in that case.
        StartCoroutine(DelayedSetInitialSelection(btns[0].gameObject.activeSelf ? btns[0].gameObject : btns[1].gameObject));
    }

    void Update()
    {
        if (SingletonResource<AudioStreamManager>.Exists)
        {
            // Both requests are repeated every frame while the popup updates, keeping music and
            // SFX under the 0.2 threshold only for as long as the popup is active.
            SingletonResource<AudioStreamManager>.Instance.AddSingleFrameVolumeRequest(
                0.2f, AudioStreamManager.VolumeOperation.Threshold, AudioStreamManager.VolumeTargetType.Music);

            SingletonResource<AudioStreamManager>.Instance.AddSingleFrameVolumeRequest(
                0.2f, AudioStreamManager.VolumeOperation.Threshold, AudioStreamManager.VolumeTargetType.SFX);

            SingletonResource<AudioStreamManager>.Instance.UpdateVolumeOnPlayingStreams();
        }

        if (eventSystem.currentSelectedGameObject != null && eventSystem.currentSelectedGameObject != lastSelected)
        {
            lastSelected = eventSystem.currentSelectedGameObject;
        }

        // Restores focus after the selection is cleared, for example by clicking empty space, but
        // leaves it alone while the pointer is over a UI object.
        if (eventSystem.currentSelectedGameObject == null && !eventSystem.IsPointerOverGameObject())
        {
            eventSystem.SetSelectedGameObject(lastSelected);
        }
    }

    public void OnCheckpointBtnClick()
    {
        // Each handler ignores clicks once the popup component is disabled.
        if (!enabled) { return; }

        if (GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession)
        {
            CampaignSession session = (GlobalVariables.gameSession as CampaignSession);
            // In a non-arcade campaign without an active checkpoint, the click only plays the
            // error sound. Arcade sessions always proceed.
            if (!session.isArcade && !session.CheckpointActive)
            {
                MasterAudio.PlaySoundAndForget("Error");
                return;
            }
        }

        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }

        if (buttonPromptFlash != null)
        {
            buttonPromptFlash.Flash();
        }

        // Disabling the event system blocks further button presses during the delay before the
        // reload.
        eventSystem.enabled = false;
        StartCoroutine(DelayedReload());
    }
    public void OnRestartBtnClick()
    {
        if (!enabled) { return; }

        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }

        if (buttonPromptFlash != null)
        {
            buttonPromptFlash.Flash();
        }

        ClearCheckpoint();
        eventSystem.enabled = false;
        StartCoroutine(DelayedReload());
    }

    IEnumerator DelayedReload()
    {
        float startTime = Time.realtimeSinceStartup;
        // Uses real time, so the 0.25 s wait still ends when the game's time scale is zero.
        while (Time.realtimeSinceStartup - startTime < 0.25f) { yield return null; }

        if (LevelController.Instance != null)
        {
            LevelController.Instance.OnReload();
        }
    }

    public void OnMapBtnClick()
    {
        if (!enabled) { return; }

        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }

        if (buttonPromptFlash != null)
        {
            buttonPromptFlash.Flash();
        }

        ClearCheckpoint();
        eventSystem.enabled = false;
        StartCoroutine(DelayedLoad(GlobalConstants.MapScene, false));
    }

    public void OnExitBtnClick()
    {
        if (!enabled) { return; }

        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.PlayAccept(false);
        }

        if (buttonPromptFlash != null)
        {
            buttonPromptFlash.Flash();
        }

        ClearCheckpoint();
        eventSystem.enabled = false;
        StartCoroutine(DelayedLoad(GlobalVariables.menuScene, true));
    }

    IEnumerator DelayedLoad(string levelName, bool showLoadScreen)
    {
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < 0.25f) { yield return null; }

        // The scene load happens only when a LevelController exists, and otherwise the click has
        // no effect beyond its sound and flash.
        if (LevelController.Instance != null)
        {
            // Only the main menu exit shows the loading screen; the map load only fades through
            // black.
            SceneManagerResource<LoadingScreen>.Instance.LoadLevel(levelName, showLoadScreen ? LoadingScreen.Style.FadeToLoadScreen : LoadingScreen.Style.OnlyFadeBlack);
        }
    }

    private void ClearCheckpoint()
    {
        if (GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession)
        {
            (GlobalVariables.gameSession as CampaignSession).ClearCheckpoint();
        }
    }

    /// <summary>
    /// Waits one frame before selecting. Clearing the selection first makes the new selection
    /// register even if that button was already selected.
    /// </summary>
    IEnumerator DelayedSetInitialSelection(GameObject selection)
    {
        yield return null;

        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        }

        eventSystem.SetSelectedGameObject(null);
        eventSystem.SetSelectedGameObject(selection);

        lastSelected = selection;
    }
#endregion
}
