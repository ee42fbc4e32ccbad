/*
 * Shows a note as a popup in one of two layouts: a timed tutorial card chosen by the note id, or a
 * scrollable article built from the note's parsed description, with an optional header image.
 * OpenTabletIndex picks the layout, starts the LeanTween animations and the image and description
 * loads, and sets canCloseDelay. Update counts that delay down in unscaled time, then accepts
 * Cancel/Menu to close and Up/Down to scroll. Input or OnClose starts DelayedForceClose, which
 * disables the close button, waits a quarter second, raises OnClosed with the note id and
 * deactivates the object. Deactivating runs OnDisable, which unloads the textures the content and
 * header images still hold.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System;

public class TabletPopup : SceneManagerAssetBundle<TabletPopup>
{
    #region Data Structures

    /// <summary>
    /// Serializable so the inspector can fill these references as one block. OpenTabletIndex
    /// animates the background, divider, prompt and labels, and fades in the one content group that
    /// matches the tutorial id.
    /// </summary>
    [Serializable]
    public class TutorialPanels
    {
        public Image background;
        public Image actionPromptCircle;

        public Image dividerGlow;
        public Image dividerShadow;
        /// <summary>
        /// The mask starts narrower than dividerMaskTarget by the target's full width and is
        /// tweened out to the target's right offset. dividerLine's right offset shrinks as the mask
        /// widens.
        /// </summary>
        public RectTransform dividerMask;
        public RectTransform dividerMaskTarget;
        public RectTransform dividerLine;
        public RectTransform dividerGlowTarget;

        public RawImage actionPrompt;

        public Text titleText;
        public Text subtitleText;
        public Text closeText;

        public CanvasGroup callWolvesGroup;
        public CanvasGroup jumpAttackGroup;
        public CanvasGroup rageGroup;
        public CanvasGroup executionsGroup;
        public CanvasGroup heavyAttackGroup;
        public CanvasGroup powerAttackGroup;
        public CanvasGroup shieldBreakGroup;
    }

    #endregion

    /// <summary>
    /// Invoked by DelayedForceClose with the current noteId just before the object is deactivated.
    /// It may be left null.
    /// </summary>
    public System.Action<string> OnClosed;

    [Header("Edit instance variable")]

    [SerializeField] public string backSoundName = string.Empty;
    /// <summary>
    /// Measured in the content rect's height units per unscaled second. With content 2000 units
    /// tall and speed 1, the normalized position moves 0.0005 per second.
    /// </summary>
    [SerializeField] public float scrollSpeed =  1f;

    [Header("Object Reference")]
    [SerializeField] public CanvasGroup fadeGroup;

    [SerializeField] public CanvasGroup tutorialGroup;

    [SerializeField] public RectTransform headerGroup;
    [SerializeField] public RectTransform noHeaderGroup;

    [SerializeField] public RectTransform closePromptGroup;

    [SerializeField] public RawImage topImg;
    [SerializeField] public Image topFadeImg;
    [SerializeField] public LayoutElement topHeaderLayoutElement;

    [SerializeField] public Text headerTitleTxt;
    [SerializeField] public Text headerNoteTypeTxt;
    [SerializeField] public Text headerSubTitleTxt;
    [SerializeField] public Text noHeaderTitleTxt;
    [SerializeField] public Text noHeaderNoteTypeTxt;
    [SerializeField] public Text noHeaderSubTitleTxt;

    [SerializeField] public ButtonFlash closeButton;
    [SerializeField] public ScrollRect contentScrollRect;

    [SerializeField] public RectTransform parentContent;
    [SerializeField] public RectTransform textContentTemplate;
    [SerializeField] public RectTransform imageListContentTemplate;
    [SerializeField] public RectTransform imageContentTemplate;
    [SerializeField] public RectTransform dividerContentTemplate;

    [SerializeField] public GameObject loadingObject;
    [SerializeField] public TutorialPanels tutorialPanels;

    private int currentIndex = -1;

    /// <summary>
    /// Set by OpenTabletIndex and passed to OnClosed when the popup closes.
    /// </summary>
    private string noteId = string.Empty;

    /// <summary>
    /// Set by DelayedForceClose and cleared only by the next OpenTabletIndex. While it is true,
    /// Update ignores close and scroll input.
    /// </summary>
    private bool isClosing = false;

    /// <summary>
    /// Written by OpenTabletIndex from the note's tags and read later by LoadDescription. When the
    /// description loads through the coroutine, LoadDescription reads whatever value the field
    /// holds at that moment.
    /// </summary>
    private bool addDisclaimer = false;

    /// <summary>
    /// Seconds of unscaled time before Update accepts input: 1.5 for tutorials and 0.25 for
    /// articles. Update keeps subtracting every frame, so the value goes negative once the wait is
    /// over.
    /// </summary>
    private float canCloseDelay = 0f;

    /// <summary>
    /// Taken from the first text section LoadDescription instantiates, so it stays null until a
    /// description containing text has been built.
    /// </summary>
    private Font defaultContentFont;

    /// <summary>
    /// Prefers the language override font and falls back to the template font. It can return null
    /// before any text section has been created.
    /// </summary>
    protected Font ContentOverrideFont {
        get {
            if (LanguageUtils.FontOverride != null)
                return LanguageUtils.FontOverride;
            return defaultContentFont;
        }
    }

    /// <summary>
    /// Remaining wait before input is accepted. It can be negative once the wait has passed.
    /// </summary>
    public float CloseDelay {
        get {
            return canCloseDelay;
        }
    }

    /// <summary>
    /// Activating the object in OpenTabletIndex runs this before any label text is set.
    /// </summary>
    void OnEnable()
    {
        TriggerTranslationUpdate();
    }

    /// <summary>
    /// Applies the language override font to the four header title and type labels, and to the
    /// tutorial title and subtitle when tutorialPanels is assigned.
    /// </summary>
    public void TriggerTranslationUpdate ()
    {
        LanguageUtils.ApplyOverrideFont(new Text[] { headerTitleTxt, headerNoteTypeTxt, noHeaderTitleTxt, noHeaderNoteTypeTxt });
        if (tutorialPanels != null)
            LanguageUtils.ApplyOverrideFont(new Text[] { tutorialPanels.titleText, tutorialPanels.subtitleText });
    }

    /// <summary>
    /// The id must name a note known to NoteManager. The object is activated before anything else,
    /// so OnEnable's font update runs first. The method ends by re-enabling the close button and
    /// clearing isClosing left over from a previous close.
    /// </summary>
    public void OpenTabletIndex(string id)
    {
        Note nd = NoteManager.Instance.GetNote(id);

        noteId = id;

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        // Tutorial layout. Hiding fadeGroup matters later, because the close path checks
        // fadeGroup's active state to decide which close control to flash.
        if (nd.HasTag("tutorial"))
        {
            fadeGroup.gameObject.SetActive(false);

            tutorialPanels.background.gameObject.SetActive(true);
            tutorialGroup.alpha = 1f;

            // The background must carry a ScreenAlphaReveal. It starts transparent and tinted
            // white.
            var tutorialBackgroundAlpha = tutorialPanels.background.GetComponent<ScreenAlphaReveal>();
            tutorialBackgroundAlpha.SetAlpha(0f);
            tutorialBackgroundAlpha.SetColor(Color.white);

            // All seven groups are made transparent. Only the one matched below is faded back in.
            tutorialPanels.callWolvesGroup.alpha = 0f;
            tutorialPanels.jumpAttackGroup.alpha = 0f;
            tutorialPanels.rageGroup.alpha = 0f;
            tutorialPanels.executionsGroup.alpha = 0f;
            tutorialPanels.heavyAttackGroup.alpha = 0f;
            tutorialPanels.powerAttackGroup.alpha = 0f;
            tutorialPanels.shieldBreakGroup.alpha = 0f;

            // The background fades in over 0.75 s. Meanwhile, from 0.2 s, its white tint eases to
            // transparent white over 0.3 s.
            LeanTween.value(gameObject, (float val) => {
                tutorialBackgroundAlpha.SetAlpha(val);
            }, 0f, 1f, 0.25f * 3f).setIgnoreTimeScale(true);

            LeanTween.value(gameObject, (float val) => {
                tutorialBackgroundAlpha.SetColor(Color.Lerp(Color.white, new Color(1f, 1f, 1f, 0f), val));
            }, 0f, 1f, 0.1f * 3f).setIgnoreTimeScale(true).setDelay(0.2f).setEase(LeanTweenType.easeOutQuint);

            // Finds the target width as the spread of x across the four local corners, because
            // GetLocalCorners returns the corners in a fixed order rather than sorted by x.
            Vector3[] maskCorners = new Vector3[4];
            Vector3[] dividerCorners = new Vector3[4];

            tutorialPanels.dividerMaskTarget.GetLocalCorners(maskCorners);

            float minDividerX = Mathf.Min(maskCorners[0].x, Mathf.Min(maskCorners[1].x, Mathf.Min(maskCorners[2].x, maskCorners[3].x)));
            float maxDividerX = Mathf.Max(maskCorners[0].x, Mathf.Max(maskCorners[1].x, Mathf.Max(maskCorners[2].x, maskCorners[3].x)));

            // The mask starts with its right edge pulled in by the full target width. For example,
            // a 400-wide target with offsetMax.x 0 starts the mask at -400 and tweens it to 0 from
            // 0.4 s.
            tutorialPanels.dividerMask.offsetMax = new Vector2(tutorialPanels.dividerMaskTarget.offsetMax.x - (maxDividerX - minDividerX), tutorialPanels.dividerMaskTarget.offsetMax.y);

            // Each tick measures the mask's current width and pushes dividerLine's right offset in
            // by the width still missing. With a 400 target and a 100-wide mask the offset is 300,
            // reaching 0 at the end. The glow is snapped to its target each tick.
            LeanTween.value(gameObject, (float val) => {
                tutorialPanels.dividerMask.offsetMax = new Vector2(val, tutorialPanels.dividerMaskTarget.offsetMax.y);

                tutorialPanels.dividerMask.GetLocalCorners(dividerCorners);

                float dividerMinX = Mathf.Min(dividerCorners[0].x, Mathf.Min(dividerCorners[1].x, Mathf.Min(dividerCorners[2].x, dividerCorners[3].x)));
                float dividerMaxX = Mathf.Max(dividerCorners[0].x, Mathf.Max(dividerCorners[1].x, Mathf.Max(dividerCorners[2].x, dividerCorners[3].x)));

                float dividerWidth = dividerMaxX - dividerMinX;
                float dividerTargetWidth = maxDividerX - minDividerX;

                tutorialPanels.dividerLine.offsetMax = new Vector2(dividerTargetWidth - dividerWidth, tutorialPanels.dividerLine.offsetMax.y);

                tutorialPanels.dividerGlow.rectTransform.position = tutorialPanels.dividerGlowTarget.position;
            }, tutorialPanels.dividerMaskTarget.offsetMax.x - (maxDividerX - minDividerX), tutorialPanels.dividerMaskTarget.offsetMax.x, 0.76666665f).setIgnoreTimeScale(true).setDelay(0.4f).setEase(LeanTweenType.easeInOutQuad);

            // The shadow fades in over about 0.77 s, starting at 0.6 s.
            tutorialPanels.dividerShadow.SetAlpha(0f);
            LeanTween.value(gameObject, (float val) => {
                tutorialPanels.dividerShadow.SetAlpha(val);
            }, 0f, 1f, 0.76666665f).setIgnoreTimeScale(true).setDelay(0.6f);

            // The glow flashes: it fades in over 0.1 s at 0.4 s and back out over 0.1 s at about
            // 1.07 s, so both tweens write the same alpha at different times.
            tutorialPanels.dividerGlow.SetAlpha(0f);
            LeanTween.value(gameObject, (float val) => {
                tutorialPanels.dividerGlow.SetAlpha(val);
            }, 0f, 1f, 0.25f * 0.4f).setIgnoreTimeScale(true).setDelay(0.4f);
            LeanTween.value(gameObject, (float val) => {
                tutorialPanels.dividerGlow.SetAlpha(val);
            }, 1f, 0f, 0.25f * 0.4f).setIgnoreTimeScale(true).setDelay(1.0666667f);

            // Only exact id matches choose a group. For any other tutorial id, no content group is
            // shown, and the title and subtitle keep whatever they held before.
            CanvasGroup contentGroup = null;

            if (id == "tutorial_jump_attacking")
            {
                tutorialPanels.titleText.text = LanguageUtils.GetTranslation("TUTORIAL_JUMP_ATTACKING", "Jump Attacking");
                // This is the only tutorial without a subtitle. Every other branch shows the
                // shared "All Characters" line.
                tutorialPanels.subtitleText.gameObject.SetActive(false);

                contentGroup = tutorialPanels.jumpAttackGroup;
            }
            else if (id == "tutorial_executions")
            {
                tutorialPanels.titleText.text = LanguageUtils.GetTranslation("TUTORIAL_EXECUTIONS", "Executions");
                tutorialPanels.subtitleText.gameObject.SetActive(true);
                tutorialPanels.subtitleText.text = LanguageUtils.GetTranslation("TUTORIAL_ALL_CHARACTERS", "All Characters");

                contentGroup = tutorialPanels.executionsGroup;
            }
            else if (id == "tutorial_rage")
            {
                tutorialPanels.titleText.text = LanguageUtils.GetTranslation("TUTORIAL_RAGE", "Rage");
                tutorialPanels.subtitleText.gameObject.SetActive(true);
                tutorialPanels.subtitleText.text = LanguageUtils.GetTranslation("TUTORIAL_ALL_CHARACTERS", "All Characters");

                contentGroup = tutorialPanels.rageGroup;
            }
            else if (id == "tutorial_heavy_attacks")
            {
                tutorialPanels.titleText.text = LanguageUtils.GetTranslation("TUTORIAL_HEAVY_ATTACKS", "Heavy Attacks");
                tutorialPanels.subtitleText.gameObject.SetActive(true);
                tutorialPanels.subtitleText.text = LanguageUtils.GetTranslation("TUTORIAL_ALL_CHARACTERS", "All Characters");

                contentGroup = tutorialPanels.heavyAttackGroup;
            }
            else if (id == "tutorial_wolf_call")
            {
                tutorialPanels.titleText.text = LanguageUtils.GetTranslation("TUTORIAL_WOLF_CALLS", "Call Wolves");
                tutorialPanels.subtitleText.gameObject.SetActive(true);
                tutorialPanels.subtitleText.text = LanguageUtils.GetTranslation("TUTORIAL_ALL_CHARACTERS", "All Characters");

                contentGroup = tutorialPanels.callWolvesGroup;
            }
            else if (id == "tutorial_power_attacks")
            {
                tutorialPanels.titleText.text = LanguageUtils.GetTranslation("TUTORIAL_POWER_ATTACKS", "Power Attacks");
                tutorialPanels.subtitleText.gameObject.SetActive(true);
                tutorialPanels.subtitleText.text = LanguageUtils.GetTranslation("TUTORIAL_ALL_CHARACTERS", "All Characters");

                contentGroup = tutorialPanels.powerAttackGroup;
            }
            else if (id == "tutorial_shield_breaking")
            {
                tutorialPanels.titleText.text = LanguageUtils.GetTranslation("TUTORIAL_SHIELD_BREAKING", "Shield Breaking");
                tutorialPanels.subtitleText.gameObject.SetActive(true);
                tutorialPanels.subtitleText.text = LanguageUtils.GetTranslation("TUTORIAL_ALL_CHARACTERS", "All Characters");

                contentGroup = tutorialPanels.shieldBreakGroup;
            }

            // The chosen group is activated and fades in over 0.5 s after a 1 s delay.
            if (contentGroup != null)
            {
                contentGroup.gameObject.SetActive(true);
                contentGroup.alpha = 0f;

                LeanTween.value(gameObject, (float val) => {
                    contentGroup.alpha = val;
                }, 0f, 1f, 0.25f * 2f).setIgnoreTimeScale(true).setDelay(0.25f * 4f);
            }

            // The prompt circle starts at scale 0. From 0.5 s, the circle and the prompt scale
            // from 0.1 to 1. From 1 s, the circle fades out over about 0.27 s while the prompt
            // fades in.
            tutorialPanels.actionPrompt.SetAlpha(0f);
            tutorialPanels.actionPromptCircle.SetAlpha(1f);

            tutorialPanels.actionPromptCircle.transform.localScale = new Vector3(0f, 0f, 1f);

            LeanTween.value(gameObject, (float val) => {
                float t = Mathf.Lerp(0.1f, 1f, val);
                tutorialPanels.actionPromptCircle.transform.localScale = new Vector3(t, t, 1f);
                tutorialPanels.actionPrompt.transform.localScale = new Vector3(t, t, 1f);
            }, 0f, 1f, 0.76666665f).setIgnoreTimeScale(true).setDelay(0.25f * 2f);

            LeanTween.value(gameObject, (float val) => {
                tutorialPanels.actionPromptCircle.SetAlpha(1f - val);
                tutorialPanels.actionPrompt.SetAlpha(val);
            }, 0f, 1f, 0.26666668f).setIgnoreTimeScale(true).setDelay(0.25f * 4f);

            // The close text and title need ScreenAlphaReveal components. Both fade in from 0.5 s.
            var closeTextAlpha = tutorialPanels.closeText.GetComponent<ScreenAlphaReveal>();
            closeTextAlpha.SetAlpha(0f);
            LeanTween.value(gameObject, (float val) => {
                closeTextAlpha.SetAlpha(val);
            }, 0f, 1f, 0.76666665f).setIgnoreTimeScale(true).setDelay(0.25f * 2f);

            var titleTextAlpha = tutorialPanels.titleText.GetComponent<ScreenAlphaReveal>();
            titleTextAlpha.SetAlpha(0f);
            LeanTween.value(gameObject, (float val) => {
                titleTextAlpha.SetAlpha(val);
            }, 0f, 1f, 0.76666665f).setIgnoreTimeScale(true).setDelay(0.25f * 2f);

            // Because of the activeSelf check, the jump-attack tutorial, which hid the subtitle,
            // gets no subtitle tween.
            if (tutorialPanels.subtitleText != null && tutorialPanels.subtitleText.gameObject.activeSelf)
            {
                var subtitleTextAlpha = tutorialPanels.subtitleText.GetComponent<ScreenAlphaReveal>();
                subtitleTextAlpha.SetAlpha(0f);
                LeanTween.value(gameObject, (float val) => {
                    subtitleTextAlpha.SetAlpha(val);
                }, 0f, 1f, 0.76666665f).setIgnoreTimeScale(true).setDelay(0.25f * 2f);
            }

            // Input is ignored for 1.5 s, so a close cannot start during the intro animation.
            canCloseDelay = 0.25f * 6f;
        }
        else
        {
            // Article layout. fadeGroup starts fully transparent and the tutorial group is hidden
            // by alpha.
            tutorialPanels.background.gameObject.SetActive(false);

            fadeGroup.gameObject.SetActive(true);
            fadeGroup.alpha = 0f;

            tutorialGroup.alpha = 0f;

            closePromptGroup.anchoredPosition = new Vector2(closePromptGroup.anchoredPosition.x, -100f);

            bool hasHeader = false;

            // Without a header image, the no-header layout is used and no loading indicator
            // appears.
            if (string.IsNullOrEmpty(nd.headerImageName))
            {
                headerGroup.gameObject.SetActive(false);
                noHeaderGroup.gameObject.SetActive(true);

                loadingObject.SetActive(false);
            }
            else
            {
                hasHeader = true;

                headerGroup.gameObject.SetActive(true);
                noHeaderGroup.gameObject.SetActive(false);

                loadingObject.SetActive(true);

                // The header starts black. When the texture arrives, the image takes its native
                // size, the header's preferred height becomes the texture height (0 if none
                // loaded), and the color tweens to white over 0.2 s.
                topImg.color = Color.black;

                StartCoroutine(LoadImageAsync(topImg, nd.headerImageName, (RawImage imgObj, Texture tex) => {
                    imgObj.SetNativeSize();

                    loadingObject.SetActive(false);

                    topHeaderLayoutElement.preferredHeight = tex == null ? 0f : tex.height;

                    LeanTween.value(gameObject, (Color val) => {
                        imgObj.color = val;
                    }, Color.black, Color.white, 0.2f).setIgnoreTimeScale(true);
                }));
            }

            // The title, type and subtitle labels come from whichever layout was activated above.
            Text headerTitle = hasHeader ? headerTitleTxt : noHeaderTitleTxt;
            Text headerNoteType = hasHeader ? headerNoteTypeTxt : noHeaderNoteTypeTxt;
            Text headerSubTitle = hasHeader ? headerSubTitleTxt : noHeaderSubTitleTxt;

            headerTitle.text = nd.title;

            headerSubTitle.gameObject.SetActive(true);
            headerSubTitle.text = nd.author;

            // Reset on each open. Only field_trip notes and the fallback branch turn the
            // disclaimer on.
            addDisclaimer = false;

            // Tags are checked in this order and the first match wins. A note tagged both letter
            // and diary shows "Letter".
            if (nd.HasTag("field_trip"))
            {
                headerNoteType.gameObject.SetActive(true);
                headerNoteType.text = LanguageUtils.GetTranslation("NOTE_TYPE_RESEARCH", "Research Location trip");
                addDisclaimer = true;
            }
            else if (nd.HasTag("letter"))
            {
                headerNoteType.gameObject.SetActive(true);
                headerNoteType.text = LanguageUtils.GetTranslation("NOTE_TYPE_LETTER", "Letter");
            }
            else if (nd.HasTag("diary"))
            {
                headerNoteType.gameObject.SetActive(true);
                // Diary notes show the note's own unlockedSubTitle as-is, with no translation
                // lookup.
                headerNoteType.text = nd.unlockedSubTitle;
            }
            else if (nd.HasTag("notice"))
            {
                headerNoteType.gameObject.SetActive(false);
            }
            else if (nd.HasTag("folklore"))
            {
                headerNoteType.gameObject.SetActive(true);
                headerNoteType.text = LanguageUtils.GetTranslation("NOTE_TYPE_FOLKLORE", "Folklore");
            }
            else if (nd.HasTag("bio"))
            {
                headerNoteType.gameObject.SetActive(true);
                headerNoteType.text = LanguageUtils.GetTranslation("NOTE_TYPE_BIO", "Character Bio");
            }
            else if (nd.noteType == NoteType.Weapon)
            {
                headerNoteType.gameObject.SetActive(false);
            }
            else
            {
                headerNoteType.gameObject.SetActive(true);
                headerNoteType.text = LanguageUtils.GetTranslation("NOTE_TYPE_TABLET", "History Note");
                addDisclaimer = true;
            }

            // A finished operation is built at once, and an unfinished one is polled by a
            // coroutine. When the operation is null, LoadDescription is not called and
            // parentContent keeps its current children.
            NoteLoadAsyncOperation loadOp = nd.LoadDescriptionAsync();
            if (loadOp != null) {
                if (loadOp.IsDone) {
                    LoadDescription(loadOp);
                } else {
                    StartCoroutine(WaitForDescriptionLoad(loadOp));
                }
            }

            canCloseDelay = 0.25f;
        }

        // Re-enabled here because DelayedForceClose turned it off. Selecting it gives controller
        // navigation a starting point.
        closeButton.GetComponent<Button>().interactable = true;

        isClosing = false;

        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(closeButton.gameObject);
    }

    /// <summary>
    /// Unloads the textures held by raw images under every content child and by the header. Each
    /// reference is cleared before unloading, so no RawImage is left pointing at an unloaded asset.
    /// </summary>
    void OnDisable()
    {
        if (parentContent != null && parentContent.childCount > 0)
        {
            for(int i = 0; i < parentContent.childCount; ++i)
            {
                RawImage[] rawImgs = parentContent.GetChild(i).GetComponentsInChildren<RawImage>();
                for(int j = 0; j < rawImgs.Length; ++j)
                {
                    if(rawImgs[j].texture != null)
                    {
                        var tex = rawImgs[j].texture;
                        rawImgs[j].texture = null;

                        Resources.UnloadAsset(tex);
                    }
                }
            }
        }

        if(topImg.texture != null)
        {
            var tex = topImg.texture;
            topImg.texture = null;

            Resources.UnloadAsset(tex);
        }
    }
    
    void Update()
    {
        // Runs every frame, even while closing, so the delay keeps falling below zero.
        canCloseDelay = canCloseDelay - Time.unscaledDeltaTime;

        if (!isClosing && canCloseDelay <= 0f)
        {
            // Cancel or Menu closes the popup once per open, because isClosing then blocks this
            // block. The sound and vibration play only when backSoundName is set.
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Menu))
            {
                if (!string.IsNullOrEmpty(backSoundName))
                {
                    MasterAudio.PlaySound(backSoundName);

                    Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick);
                }

                // An active fadeGroup means the article layout, so its close button flashes.
                // Otherwise the tutorial close text must carry a ButtonFlash.
                if (fadeGroup.gameObject.activeSelf)
                {
                    closeButton.Flash();
                }
                else
                {
                    tutorialPanels.closeText.GetComponent<ButtonFlash>().Flash();
                }

                StartCoroutine(DelayedForceClose());
            }

            // Converts the normalized position into content units, moves it by scrollSpeed times
            // delta, and converts back, clamped to 0..1. For example, at height 1000 and position
            // 0.5, speed 1 and a delta of 0.016 give 499.984, which is 0.499984. Down lowers the
            // value, and 1 is the top.
            if(SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Down))
            {
                float absPos = contentScrollRect.verticalNormalizedPosition * contentScrollRect.content.rect.height;

                absPos -= (scrollSpeed * Time.unscaledDeltaTime);

                contentScrollRect.verticalNormalizedPosition = Mathf.Clamp01(absPos / contentScrollRect.content.rect.height);
            }
            else if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Up))
            {
                float absPos = contentScrollRect.verticalNormalizedPosition * contentScrollRect.content.rect.height;

                absPos += (scrollSpeed * Time.unscaledDeltaTime);

                contentScrollRect.verticalNormalizedPosition = Mathf.Clamp01(absPos / contentScrollRect.content.rect.height);
            }
        }
    }

    /// <summary>
    /// Same sound, flash and close sequence as the input path in Update. It has no isClosing check
    /// of its own; it relies on the close button becoming non-interactable.
    /// </summary>
    public void OnClose()
    {
        if(!string.IsNullOrEmpty(backSoundName))
        {
            MasterAudio.PlaySound(backSoundName);

            Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick);
        }

        if (fadeGroup.gameObject.activeSelf)
        {
            closeButton.Flash();
        }
        else
        {
            tutorialPanels.closeText.GetComponent<ButtonFlash>().Flash();
        }

        StartCoroutine(DelayedForceClose());
    }

    /// <summary>
    /// Waits on realtimeSinceStartup, so the close completes even when timeScale is 0. Deactivating
    /// the object stops its running coroutines and triggers OnDisable's texture unloading.
    /// </summary>
    IEnumerator DelayedForceClose()
    {
        closeButton.GetComponent<Button>().interactable = false;

        isClosing = true;

        var startTime = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup - startTime < 0.25f)
        {
            yield return null;
        }

        if (OnClosed != null)
            OnClosed(noteId);

        gameObject.SetActive(false);
    }

    IEnumerator LoadImageAsync(RawImage targetImage, string resourceName, System.Action<RawImage, Texture> onComplete)
    {
        // A missing resource yields a null asset, so onComplete then receives a null texture. The
        // texture is assigned to the image before the callback runs.
        ResourceRequest rr = Resources.LoadAsync<Texture>(resourceName);

        while (rr != null && !rr.isDone)
        {
            yield return null;
        }

        if (rr != null)
        {
            Texture result = rr.asset as Texture;

            targetImage.texture = result;

            if (onComplete != null)
                onComplete(targetImage, result);
        }
        else
        {
            if (onComplete != null)
                onComplete(targetImage, null);
        }
    }

    /// <summary>
    /// Polls once per frame until the operation reports done, then builds the content.
    /// </summary>
    IEnumerator WaitForDescriptionLoad(NoteLoadAsyncOperation loadOp) {
        while (!loadOp.IsDone) {
            yield return null;
        }
        LoadDescription(loadOp);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old children stay under parentContent
    /// alongside the new ones for that frame. New sections are appended after them with SetParent.
    /// </summary>
    void LoadDescription(NoteLoadAsyncOperation loadOp) {
        #region Remove Template Clones

        if (parentContent != null && parentContent.childCount > 0)
        {
            List<GameObject> removeNodes = new List<GameObject>();

            for (int i = 0; i < parentContent.childCount; ++i)
            {
                removeNodes.Add(parentContent.GetChild(i).gameObject);
            }

            for(int i = 0; i < removeNodes.Count; ++i)
            {
                GameObject.Destroy(removeNodes[i]);
            }
        }

        #endregion

        #region Parse Note Description

        // If the parser returns no sections, the error is logged with the note id and nothing is
        // built, but the scroll position is still reset below.
        NoteParser parser = new NoteParser();

        NoteParser.RootNode root = parser.ParseNote(loadOp.GetDescription());

        if (root.innerSections == null || root.innerSections.Count == 0)
        {
            Debug.LogError("Error parsing note " + loadOp.ParentNode.id);
        }
        else
        {

            for(int i = 0; i < root.innerSections.Count; ++i)
            {
                // Each text section clones the template. The first clone records the template font
                // for ContentOverrideFont. Scale is reset after parenting because SetParent keeps
                // world scale by default.
                if (root.innerSections[i].sectionType == NoteParser.SectionType.Text)
                {
                    RectTransform newObj = Instantiate(textContentTemplate);

                    Text newText = newObj.GetComponent<Text>();

                    if (defaultContentFont == null)
                        defaultContentFont = newText.font;

                    LanguageUtils.ApplyOverrideFont(ContentOverrideFont, new Text[] { newText });

                    newText.text = root.innerSections[i].innerText;

                    newObj.SetParent(parentContent);

                    newObj.gameObject.SetActive(true);
                    newObj.localScale = Vector3.one;
                }
                else if(root.innerSections[i].sectionType == NoteParser.SectionType.ImageList)
                {
                    RectTransform newObj = Instantiate(imageListContentTemplate);
                    NoteParser.SectionNode imageListGroup = root.innerSections[i];

                    newObj.SetParent(parentContent);

                    newObj.gameObject.SetActive(true);
                    newObj.localScale = Vector3.one;

                    if (imageListGroup.innerSections != null)
                    {
                        for (int j = 0; j < imageListGroup.innerSections.Count; ++j)
                        {
                            if (imageListGroup.innerSections[j].sectionType == NoteParser.SectionType.Image)
                            {
                                string resourceName = imageListGroup.innerSections[j].innerText;

                                if(!string.IsNullOrEmpty(resourceName))
                                {
                                    // Declared inside the loop, so each load callback captures its
                                    // own section rather than the last one.
                                    NoteParser.SectionNode imageSection = imageListGroup.innerSections[j];

                                    RectTransform imgObj = Instantiate(imageContentTemplate);

                                    RawImage rawImg = imgObj.GetComponent<RawImage>();

                                    // A negative section width or height means "use the
                                    // texture's". The placeholder uses 100 until the load
                                    // finishes. After loading, width 300 and height -1 with a
                                    // 512×256 texture give 300×256, and with no texture the
                                    // missing sides become 0.
                                    imgObj.sizeDelta = new Vector2(imageSection.imageWidth >= 0 ? imageSection.imageWidth : 100f, imageSection.imageHeight >= 0 ? imageSection.imageHeight : 100f);
                                    rawImg.color = Color.black;

                                    StartCoroutine(LoadImageAsync(rawImg, resourceName, (RawImage imgTarget, Texture tex) => {
                                        imgTarget.rectTransform.sizeDelta = new Vector2(imageSection.imageWidth >= 0 ? imageSection.imageWidth : (tex == null ? 0f : tex.width), imageSection.imageHeight >= 0 ? imageSection.imageHeight : (tex == null ? 0f : tex.height));

                                        LeanTween.value(gameObject, (Color val) => {
                                            imgTarget.color = val;
                                        }, Color.black, Color.white, 0.2f).setIgnoreTimeScale(true);
                                    }));

                                    // The image is parented under its list object after its load
                                    // has started. Its callback only touches the image's own rect
                                    // and color.
                                    imgObj.SetParent(newObj);

                                    imgObj.gameObject.SetActive(true);
                                    imgObj.localScale = Vector3.one;
                                }
                            }
                        }
                    }
                }
                else if (root.innerSections[i].sectionType == NoteParser.SectionType.Divider)
                {
                    // Dividers are plain template clones with no data from the section.
                    RectTransform newObj = GameObject.Instantiate(dividerContentTemplate);

                    newObj.SetParent(parentContent);

                    newObj.gameObject.SetActive(true);
                    newObj.localScale = Vector3.one;
                }
            }

            // The disclaimer goes last, after every section. It uses the translated text with a
            // built-in fallback and the same content font as the text sections.
            if (addDisclaimer)
            {
                var newObj = Instantiate(textContentTemplate);

                var newText = newObj.GetComponent<Text>();

                LanguageUtils.ApplyOverrideFont(ContentOverrideFont, new Text[] { newText });
                newText.text = LanguageUtils.GetTranslation("COMMON_NOTE_DISCLAIMER", "<color=#3C2A19><size=24>Note:</size>\n<size=24>The historical research conducted for Wulverblade has been done by Daniel Ashford, the game’s Creative Director, over a 5 year period.Daniel is highly passionate about ancient British history and has made every effort to ensure that the information provided is accurate.Daniel, nor any of the Wulverblade team are qualified historians so please do excuse any inaccuracies, if any, that you may find.</size></color>");

                newObj.SetParent(parentContent);

                newObj.gameObject.SetActive(true);
                newObj.localScale = Vector3.one;
            }
        }

        #endregion

        // A vertical normalized position of 1 shows the top of the newly built content.
        contentScrollRect.verticalNormalizedPosition = 1f;
    }
}
