/*
 * A modal viewer for one note's image or video, with its title and description in a bottom bar.
 * OpenMedia fills the popup and then either loads the image asynchronously or starts the platform
 * player, mutes menu music, and plays the video's dialog once playback begins. SkipToMedia swaps
 * to another note in place. Next and previous input only raises OnNextMedia or OnPreviousMedia
 * with the current note id. Closing passes through DelayedClose and OnClose, which release the
 * texture, stop video and dialog, restore music volume, raise OnClosed and destroy the popup.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System.Collections;

public class MediaPopup : SceneManagerResource<MediaPopup>
{
    public System.Action<string> OnNextMedia;
    public System.Action<string> OnPreviousMedia;
    public System.Action<string> OnClosed;
    public System.Action OnVideoStart;
    public System.Action OnVideoEnd;

    //leave this empty to keep whatever was set on the play audio source
    public string closeSound = string.Empty;

    /// <summary>
    /// Canvas sorting order used when no LevelController exists; pauseMenuSortOrder applies during
    /// a level.
    /// </summary>
    public int mainMenuSortOrder = 1;
    public int pauseMenuSortOrder = 1;

    public Text titleTxt;
    public Text descriptionTxt;
    public Graphic bottomBarBackground;
    public RawImage mediaImage;
    public Image faderImage;
    public GameObject closeButton;
    public GameObject leftButton;
    public GameObject rightButton;

    public FullscreenVideoPlayer windowsPlayer;
    public FullscreenVideoPlayer windowsEditorPlayer;
    public FullscreenVideoPlayer osxPlayer;
    public FullscreenVideoPlayer osxEditorPlayer;
    public FullscreenVideoPlayer xboxPlayer;
    public FullscreenVideoPlayer ps4Player;
    public FullscreenVideoPlayer switchPlayer;

    public ButtonFlash closeButtonFlash;
    public ButtonFlash nextButtonFlash;
    public ButtonFlash prevButtonFlash;

    private int currentIndex = -1;
    private bool isPlaying;
    private bool isClosing;
    private string noteId = string.Empty;
    private float startingVolume = 1.0f;
    private bool canSkip;
    /// <summary>
    /// Seconds left before a stopped video may auto-close. It is reset to 0.5 on each open or skip,
    /// so the player has time to report that it is playing.
    /// </summary>
    private float canCloseCooldown;
    private Canvas _canvas;
    /// <summary>
    /// Looks up the Canvas on first use and caches it.
    /// </summary>
    protected Canvas canvas
    {
        get
        {
            if (_canvas == null)
                _canvas = GetComponent<Canvas>();

            return _canvas;
        }
    }

    /// <summary>
    /// False while an image is loading, which blocks OnNext and OnPrevious.
    /// </summary>
    protected bool canTurnPage = true;

    const float defaultCanCloseCooldown = 0.5f;

    private FullscreenVideoPlayer currentPlayer;

    public void OnEnable()
    {
        TriggerTranslationUpdate();
    }

    public void TriggerTranslationUpdate()
    {
        LanguageUtils.ApplyOverrideFont(titleTxt, descriptionTxt);
    }

    public void OpenMedia(Note note)
    {
        isClosing = false;

        if (LevelController.Instance == null)
            canvas.sortingOrder = mainMenuSortOrder;
        else
            canvas.sortingOrder = pauseMenuSortOrder;

        titleTxt.text = note.title;

        string desc = note.LoadDescription();
        descriptionTxt.text = desc;
        noteId = note.id;

        canCloseCooldown = defaultCanCloseCooldown;

        // The bar, title and description are hidden for an empty description, a lone asterisk, or
        // text beginning with the untranslated marker. SkipToMedia uses the same test.
        if (string.IsNullOrEmpty(desc) || (desc.Length==1 && desc[0] == '*') || desc.StartsWith("!!No Translation!!"))
        {
            bottomBarBackground.SetAlpha(0);
            descriptionTxt.gameObject.SetActive(false);
            titleTxt.gameObject.SetActive(false);
        }
        else
        {
            bottomBarBackground.SetAlpha(1.0f);
            descriptionTxt.gameObject.SetActive(true);
            titleTxt.gameObject.SetActive(true);
        }

        if (SingletonResource<MenuMusicManager>.Exists)
        {
            // Captured before video playback zeroes the music, so OnClose can restore it.
            startingVolume = SingletonResource<MenuMusicManager>.Instance.baseVolume;
        }

        if (Note.IsVideo(note.noteType))
        {
            // Videos opened here cannot be paged with next or previous; images set canSkip to
            // true.
            canSkip = false;
            // Only the Windows standalone player picks windowsPlayer. Every other platform,
            // editors included, gets osxPlayer.
            currentPlayer = Application.platform == RuntimePlatform.WindowsPlayer ? windowsPlayer : osxPlayer;
            if (currentPlayer != null)
            {
                if (!currentPlayer.gameObject.activeSelf)
                    currentPlayer.gameObject.SetActive(true);

                // The fader starts opaque and fades out over 0.5 s of unscaled time only after
                // PlayVideo succeeds.
                faderImage.SetAlpha(1.0f);
                faderImage.gameObject.SetActive(true);

                string videoName = note.mediaName;
                string videoPath = videoName;

                Debug.Log("Trying to play \"" + videoPath + "\"");

                if (currentPlayer.PlayVideo(videoPath))
                {
                    isPlaying = true;
                    if (OnVideoStart != null)
                        OnVideoStart();

                    StartCoroutine(TriggerDialog("Video_" + videoName));
                    //fade out fader image
                    LeanTween.value(this.gameObject, (val) =>
                    {
                        faderImage.SetAlpha(val);
                    }, 1.0f, 0.0f, 0.5f).setIgnoreTimeScale(true);
                }
                // Focus goes to the close button whether or not the video started.
                EventSystem.current.SetSelectedGameObject(closeButton);

                if (SingletonResource<MenuMusicManager>.Exists)
                {
                    SingletonResource<MenuMusicManager>.Instance.baseVolume = 0;
                }
            }
        }
        else
        {
            //hide brefore loading to stop it from flashing while changing alpha on graphic color
            canSkip = true;

            // The image starts transparent, and LoadImage sets its color to white once the texture
            // is in place.
            mediaImage.SetAlpha(0f);
            if (!string.IsNullOrEmpty(note.mediaName))
                StartCoroutine(LoadImage(note.mediaName));
        }
    }

    public void OpenMedia(string id)
    {
        Note note = NoteManager.Instance.GetNote(id);

        OpenMedia(note);
    }

    public void SkipToMedia(string id)
    {
        Note note = NoteManager.Instance.GetNote(id);

        titleTxt.text = note.title;

        string desc = note.LoadDescription();

        descriptionTxt.text = desc;

        noteId = id;
        canCloseCooldown = defaultCanCloseCooldown;

        if (string.IsNullOrEmpty(desc) || (desc.Length == 1 && desc[0] == '*') || desc.StartsWith("!!No Translation!!"))
        {
            bottomBarBackground.SetAlpha(0);
            descriptionTxt.gameObject.SetActive(false);
            titleTxt.gameObject.SetActive(false);
        }
        else
        {
            bottomBarBackground.SetAlpha(1.0f);
            descriptionTxt.gameObject.SetActive(true);
            titleTxt.gameObject.SetActive(true);
        }

        //clear out old player as it sticks around
        if (currentPlayer != null && currentPlayer.IsPlaying)
        {
            currentPlayer.Stop();
        }

        //clear out any video dialog being played
        if (SceneManagerResource<DialogSystem>.Exists)
        {
            SceneManagerResource<DialogSystem>.Instance.StopDialog();
        }

        Resources.UnloadUnusedAssets();

        if (Note.IsVideo(note.noteType))
        {
            // The new video starts after a two-frame wait in DelayedStartVideo, following the Stop
            // above.
            StartCoroutine(DelayedStartVideo(note));
        }
        else
        {
            // Cancels any pending video start, dialog trigger or image load from the previous note
            // before the image is loaded.
            StopAllCoroutines();
            if (currentPlayer != null && OnVideoEnd != null)
                OnVideoEnd();
            // With no player assigned, Update no longer closes the popup on a finished video.
            currentPlayer = null;
            if (!string.IsNullOrEmpty(note.mediaName))
                StartCoroutine(LoadImage(note.mediaName));
        }
    }

    public void SetArrowsVisible(bool visible)
    {
        leftButton.SetActive(visible);
        rightButton.SetActive(visible);
    }

    void Update()
    {
        if (isClosing)
            return;

        // Counts down in unscaled time, so it keeps running while the game is paused.
        canCloseCooldown -= Time.unscaledDeltaTime;

        // The branches are exclusive, so one frame acts on at most one of close, auto-close,
        // previous and next, and cancel takes priority.
        if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, false) || Input.GetKeyDown(KeyCode.Escape))
        {
            StartCoroutine(DelayedClose());
        }
        else if (currentPlayer != null && canCloseCooldown <= 0 && !currentPlayer.IsPlaying)
        {
            // A video that has stopped after the cooldown closes the popup without the close
            // sound.
            StartCoroutine(DelayedClose(false));
        }
        else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Left, false) ||
            SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Previous, false))
        {
            OnPrevious();
        }
        else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Right, false) ||
            SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Next, false))
        {
            OnNext();
        }
    }

    public void OnStartClose()
    {
        // Ignores repeated requests once a close is under way.
        if (isClosing)
            return;

        StartCoroutine(DelayedClose());
    }

    public void OnClose()
    {
        canTurnPage = true;

        // OnVideoEnd fires only when a video player is still assigned.
        if (currentPlayer != null && OnVideoEnd != null)
            OnVideoEnd();

        Texture oldTex = mediaImage.texture;
        if (oldTex != null)
        {
            mediaImage.texture = null;
            // The texture is cleared from the RawImage before unloading, so the image never draws
            // an unloaded texture.
            Resources.UnloadAsset(oldTex);
        }

        //do this after null out of texture so that the texture doesn't get set while destroying and shoot back up
        if (currentPlayer != null && currentPlayer.IsPlaying)
        {
            currentPlayer.Stop();
        }

        //clear out any video dialog being played
        if (SceneManagerResource<DialogSystem>.Exists)
        {
            SceneManagerResource<DialogSystem>.Instance.StopDialog();
        }

        Resources.UnloadUnusedAssets();

        // Volume is restored only outside the pause menu; while PauseMenu exists the music stays
        // at its current level.
        if (SingletonResource<MenuMusicManager>.Exists && !SceneManagerAssetBundle<PauseMenu>.Exists)
        {
            SingletonResource<MenuMusicManager>.Instance.baseVolume = startingVolume;
        }

        if(OnClosed!=null)
        {
            OnClosed(noteId);
        }
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Next and previous only report the current note id. The owner decides which note follows and
    /// may call SkipToMedia.
    /// </summary>
    public void OnNext()
    {
        if (canTurnPage && canSkip && OnNextMedia != null)
            OnNextMedia(noteId);
    }

    public void OnPrevious()
    {
        if (canTurnPage && canSkip && OnPreviousMedia != null)
            OnPreviousMedia(noteId);
    }

    public void OnMouseOverBottomBar()
    {
    }

    IEnumerator LoadImage(string resourceName)
    {
        yield return null;
        // Waits a frame before requesting the texture, and canTurnPage stays false until it
        // arrives.
        ResourceRequest request = Resources.LoadAsync<Texture>(resourceName);
        if (request != null)
        {
            canTurnPage = false;

            while (!request.isDone)
                yield return null;

            mediaImage.gameObject.SetActive(true);

            mediaImage.texture = request.asset as Texture;
            // White restores full alpha after OpenMedia set it to 0.
            mediaImage.color = Color.white;
        }
        canTurnPage = true;
    }

    IEnumerator DelayedClose(bool playSound = true)
    {
        // Set at once, so Update and OnStartClose ignore input during the 0.25 s delay before
        // OnClose.
        isClosing = true;
        closeButtonFlash.Flash();
        if (playSound && !string.IsNullOrEmpty(closeSound))
        {
            MasterAudio.PlaySound(closeSound);
            Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
        }
        // Real time is used, so the delay runs even when timeScale is zero.
        float startTime = Time.realtimeSinceStartup;
        while(Time.realtimeSinceStartup - startTime < 0.25f)
        {
            yield return null;
        }
        OnClose();
    }

    IEnumerator DelayedStartVideo(Note note)
    {
        // Two frames pass between the previous player's Stop in SkipToMedia and the new PlayVideo.
        yield return null;
        yield return null;

        currentPlayer = Application.platform == RuntimePlatform.WindowsPlayer ? windowsPlayer : osxPlayer;

        if (currentPlayer != null)
        {
            string videoName = note.mediaName;
            string videoPath = videoName;

            Debug.Log("Trying to play \"" + videoPath + "\"");
            
            if (currentPlayer.PlayVideo(videoPath))
            {
                isPlaying = true;
                if (OnVideoStart != null)
                    OnVideoStart();

                StartCoroutine(TriggerDialog("Video_" + videoName));
            }
            EventSystem.current.SetSelectedGameObject(closeButton);
            
            if (SingletonResource<MenuMusicManager>.Exists)
            {
                SingletonResource<MenuMusicManager>.Instance.baseVolume = 0;
            }
        }
    }

    IEnumerator TriggerDialog(string dialogName)
    {
        // Polls every frame until the current player reports playing, then waits one more frame.
        // For a mediaName of intro, the dialog played is Video_intro.
        while( currentPlayer == null || !currentPlayer.IsPlaying)
        {
            yield return null;
        }
        yield return null;
        SceneManagerResource<DialogSystem>.Instance.PlayDialog(dialogName, null, false);
    }
}
