/*
 * Runs a scene transition. LoadLevel records the target and the style, and StartLevelLoad fades to
 * black unless the style is NoFade. WaitForLoadSignal then waits for TriggerLevelLoad if asked to.
 * After that it either loads the "Empty" scene and continues in OnEmptyLevelLoaded, which unloads
 * resource bundles, reloads tk2d and then loads the target, or it finishes a scene load the caller
 * already started. When sceneLoaded reports the target scene, OnTargetLevelLoaded fades out
 * according to the style, and ClearLoadScreen fires OnLoadComplete and destroys the object. Static
 * fields keep the shuffled tips, their cursor and a sprite cache filled by
 * LoadAllBackgroundImages.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class LoadingScreen : SceneManagerResource<LoadingScreen>
{
    /// <summary>
    /// FadeToLoadScreen shows the background, title and tips between fades; OnlyFadeBlack only
    /// fades through black; NoFade shows the content at once with no fade.
    /// </summary>
    public enum Style
    {
        FadeToLoadScreen,
        OnlyFadeBlack,
        NoFade,
    }

    private static List<Note> loadingTips = new List<Note>();
    /// <summary>
    /// The language the tips were last fetched in; Awake compares it with the current language.
    /// </summary>
    private static SystemLanguage? loadedLanguage = default(SystemLanguage?);
    /// <summary>
    /// Index of the tip to show next; being static, it survives the destruction of each loading
    /// screen.
    /// </summary>
    private static int nextTip = 0;

    /// <summary>
    /// Sprites keyed by name; LoadBackgroundImage only reads this cache and never loads anything
    /// itself.
    /// </summary>
    private static Dictionary<string, Sprite> loadingBackgrounds = new Dictionary<string, Sprite>();
    private static SpriteReferenceManager spriteReferenceManager = null;

    public string defaultLoadingScreenName = string.Empty;
    public float blackFadeTime = 1f;

    public bool showLoadingTimeWarning = false;

    private string assetPackName = string.Empty;

    private Style _style;
    private float _fadeTime = 1f;
    /// <summary>
    /// LoadLevel overwrites this with its fadeTime, so the fade out lasts as long as the fade in.
    /// </summary>
    public float fadeReturnTime = 1f;
    /// <summary>
    /// When true, FadeToLoadScreen keeps the content up after the target loads, until someone calls
    /// FadeInOutAndActivate.
    /// </summary>
    private bool _waitToContinue = false;
    /// <summary>
    /// While true, WaitForLoadSignal holds the load; TriggerLevelLoad clears it.
    /// </summary>
    private bool _waitToLoad = false;
    private bool _isLoading = false;

    /// <summary>
    /// Compared with each loaded scene's name, so loading the "Empty" scene does not count as
    /// completion.
    /// </summary>
    private string _levelToLoad;

    private bool _isBackgroundLoading;
    /// <summary>
    /// Either handed in by the caller, for a load already running, or created by LoadLevelRte.
    /// </summary>
    private AsyncOperation _asyncOp;
    
    public CanvasGroup groupContent;
    public CanvasGroup groupFade;
    public Image backgroundImage;
    public Image logoImage;
    public Image overlaySpinnerImage;
    public Text levelLabelText;
    public Text titleText;
    public Text tipText;
    public GameObject loadingWarningObject;

    

    public event System.Action OnLoadComplete;

    public void OnEnable()
    {
        TriggerTranslationUpdate();
    }

    /// <summary>
    /// Fetches each tip again by id from NoteManager so the text follows the current language, and
    /// drops any tip whose description is empty.
    /// </summary>
    public void TriggerTranslationUpdate()
    {
        LanguageUtils.ApplyOverrideFont(levelLabelText, titleText, tipText);

        List<Note> trimmedLoadingTips = new List<Note>();

        for(int i = 0; i < loadingTips.Count; i++)
        {
            if(!string.IsNullOrEmpty(loadingTips[i].description))
            {
                trimmedLoadingTips.Add(NoteManager.Instance.GetNote(loadingTips[i].id));
            }
        }

        loadingTips = trimmedLoadingTips;
        if(nextTip >= loadingTips.Count)
        {
            nextTip = 0;
        }

        if(tipText != null && loadingTips.Count > 0)
        {
            // Shows the tip shown last, which is the one just before the cursor: with 5 tips and
            // nextTip 0, index 4 is shown.
            int tipIndex = nextTip != 0 ? nextTip - 1 : loadingTips.Count - 1;
            tipText.text = loadingTips[tipIndex].LoadDescription();
        }
    }

    public void SetAssetPack(string name)
    {
        this.assetPackName = name;
    }

    public bool WaitToContinue
    {
        get { return _waitToContinue; }
    }

    public void TriggerLevelLoad()
    {
        _waitToLoad = false;
    }

    /// <summary>
    /// Ignores a second request while a load is running; _isLoading is cleared only by
    /// ClearLoadScreen.
    /// </summary>
    public void LoadLevel(string levelToLoad, Style style = Style.FadeToLoadScreen, float fadeTime = 1f, bool waitToContinue = false, bool waitToLoad = false, AsyncOperation loadingOp = null)
    {
        Debug.Log("LOAD LEVEL: " + levelToLoad);

        if(_isLoading)
        {
            Debug.LogError("Trying to load: " + levelToLoad + " but we are already loading ...");
            return;
        }

        _isLoading = true;
        _levelToLoad = levelToLoad;
        _asyncOp = loadingOp;
        _style = style;
        _fadeTime = fadeTime;
        _waitToContinue = waitToContinue;
        _waitToLoad = waitToLoad;
        fadeReturnTime = _fadeTime;

        // Keeps this object and its coroutines alive through both the "Empty" scene and the target
        // scene.
        DontDestroyOnLoad(gameObject);
        overlaySpinnerImage.gameObject.SetActive(false);

        StartLevelLoad();
    }

    /// <summary>
    /// Uses unscaled time, so fades run even when timeScale is 0. With fadeTime 1 and isIn true,
    /// alpha is 0.25 after 0.25 s; with isIn false it is 0.75. With fadeTime 0 the loop is skipped
    /// and cb runs at once.
    /// </summary>
    public IEnumerator FadeBlack(bool isIn, float fadeTime, System.Action cb)
    {
        float currentTime = fadeTime;
        while(currentTime > 0f)
        {
            currentTime -= Time.unscaledDeltaTime;
            float alpha = Mathf.Clamp01((fadeTime - currentTime) / fadeTime);

            if(!isIn)
            {
                alpha = 1f - alpha;
            }

            groupFade.alpha = alpha;
            yield return null;
        }

        if(cb != null)
        {
            cb();
        }
    }

    public void SetTitle(string title)
    {
        titleText.gameObject.SetActive(true);
        titleText.text = title;
    }

    public void SetTitleFromLevel(string sceneName)
    {
        for(int i = 0; i < SingletonAssetBundle<LevelManifest>.Instance.LevelList.Count; ++i)
        {
            if(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].sceneName == sceneName)
            {
                // The level number is one more than GetLevelNumber returns; a result of 2 gives
                // the key LEVEL3_NAME and the fallback "Level 3".
                int levelNumber = SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i]) + 1;
                this.SetTitle(LanguageUtils.GetTranslation("LEVEL" + levelNumber + "_NAME", SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].levelName));
                levelLabelText.gameObject.SetActive(true);
                levelLabelText.text = LanguageUtils.GetTranslation("LEVEL" + levelNumber + "_NUMBER", "Level " + levelNumber);
                break;
            }
        }
    }

    public void HideTitle()
    {
        titleText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Replaces the whole cache and skips names already cached. It must run before any
    /// FadeToLoadScreen load, or LoadBackgroundImage logs an error. The default name cached here is
    /// the manifest's, while GetBackgroundImageName falls back to this component's own field.
    /// </summary>
    public static void LoadAllBackgroundImages(SpriteReferenceManager refManager)
    {
        spriteReferenceManager = refManager;

        loadingBackgrounds = new Dictionary<string, Sprite>();

        for(int i = 0; i < SingletonAssetBundle<LevelManifest>.Instance.LevelList.Count; ++i)
        {
            if(!string.IsNullOrEmpty(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].loadingImage) && !loadingBackgrounds.ContainsKey(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].loadingImage))
            {
                CacheBackgroundImage(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].loadingImage);
            }
        }

        for(int i = 0; i < SingletonAssetBundle<LevelManifest>.Instance.ArenaList.Count; ++i)
        {
            if(!string.IsNullOrEmpty(SingletonAssetBundle<LevelManifest>.Instance.ArenaList[i].loadingImage) && !loadingBackgrounds.ContainsKey(SingletonAssetBundle<LevelManifest>.Instance.ArenaList[i].loadingImage))
            {
                CacheBackgroundImage(SingletonAssetBundle<LevelManifest>.Instance.ArenaList[i].loadingImage);
            }
        }

        if(!string.IsNullOrEmpty(SingletonAssetBundle<LevelManifest>.Instance.defaultLoadingScreenName))
        {
            CacheBackgroundImage(SingletonAssetBundle<LevelManifest>.Instance.defaultLoadingScreenName);
        }

        Debug.Log("Loaded " + loadingBackgrounds.Count + " backgrounds");
    }

    private static void CacheBackgroundImage(string spriteName)
    {
        Sprite sprite = spriteReferenceManager.FindSprite(spriteName, true);
        if(sprite != null)
        {
            // Only sprites that are found are stored; a missing name is left out and fails later,
            // at lookup time.
            loadingBackgrounds[spriteName] = sprite;
        }
    }

    /// <summary>
    /// Finishes in the frame it starts, since it only reads the cache.
    /// </summary>
    public IEnumerator LoadBackgroundImage(string spriteName)
    {
        if(loadingBackgrounds != null && loadingBackgrounds.Count > 0)
        {
            Sprite sprite = null;
            if(loadingBackgrounds.TryGetValue(spriteName, out sprite))
            {
                backgroundImage.sprite = sprite;
                yield break;
            }
        }

        Debug.LogError("Failed to find background image in cached sprite list! " + spriteName);
        yield break;
    }

    /// <summary>
    /// Subscribed in Awake; any scene other than the target is ignored.
    /// </summary>
    private void OnSceneWasLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadMode)
    {
        Debug.Log("OnLevelWasLoaded: " + scene.name);

        if(scene.name == _levelToLoad)
        {
            this.OnTargetLevelLoaded();
        }
    }

    /// <summary>
    /// The first instance builds the tip list from Data/tips, a JSON array of note ids, and
    /// shuffles it. Later instances reuse the static list and shuffle it again only when the cursor
    /// wraps.
    /// </summary>
    void Awake()
    {
        if(loadingTips.Count == 0)
        {
            TextAsset textAsset = AssetBundleUtils.LoadAsset<TextAsset>("Data/tips", ".txt");
            if(textAsset != null)
            {
                List<object> loadingTipsEnumerable = Json.Deserialize(textAsset.text) as List<object>;

                // The as-cast yields null if the JSON is not an array; each element is cast to
                // string as a note id.
                foreach(object tip in loadingTipsEnumerable)
                {
                    string tipStr = (string)tip;
                    Note note = NoteManager.Instance.GetNote(tipStr);

                    if(note == null)
                    {
                        Debug.LogError("Could not find note \"" + tipStr + "\"");
                    }
                    else
                    {
                        loadingTips.Add(note);
                    }
                }

                ShuffleTips();
            }

            // Set even when the tips file is missing, so later instances skip loading it.
            loadedLanguage = LanguageUtils.CurrentLanguage;
        }
        //If the language changes after having initially loaded a language, reload tips to match that new native language
        else if(loadedLanguage.Value != LanguageUtils.CurrentLanguage)
        {
            List<Note> trimmedLoadingTips = new List<Note>();

            for(int i = 0; i < loadingTips.Count; i++)
            {
                if(!string.IsNullOrEmpty(loadingTips[i].description))
                {
                    trimmedLoadingTips.Add(NoteManager.Instance.GetNote(loadingTips[i].id));
                }
            }

            loadingTips = trimmedLoadingTips;
            if(nextTip >= loadingTips.Count)
            {
                nextTip = 0;
            }
        }

        if(loadingTips.Count > 0)
        {
            // Advances the shared cursor, so each loading screen opens on a different tip.
            tipText.text = GetNextTip();
        }
        else
        {
            tipText.text = string.Empty;
        }

        // Removed in OnDestroy; without that, a destroyed screen would keep receiving scene
        // events.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneWasLoaded;
    }

    public override void OnDestroy()
    {

        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneWasLoaded;
        base.OnDestroy();
    }

    public void UpdateTipText()
    {
        if(loadingTips.Count > 0)
        {
            tipText.text = GetNextTip();
        }
    }

    /// <summary>
    /// Runs once the "Empty" scene has been requested. It shows the background first and then
    /// unloads resource bundles, so the unload happens behind the loading screen.
    /// </summary>
    IEnumerator OnEmptyLevelLoaded()
    {
        // The global time scale is set back to 1 here, because the previous scene may have left
        // the game paused.
        Time.timeScale = 1f;

        TimeUtils.SetTimeScale(TimeScaleType.Global, 1f);

        Coroutine blackFadeCoroutine = null;
        // Normally this is always on, so just start this. We're sorting of delaying the resource unload to help set in place the next screen before unloading which could seem a bit jarring.
        if(_style == Style.FadeToLoadScreen)
        {
            string resourceName = GetBackgroundImageName();
            if(!string.IsNullOrEmpty(resourceName))
            {
                yield return this.StartCoroutine(LoadBackgroundImage(resourceName));
            }

            backgroundImage.color = Color.white;
            ShowContent();

            // Not awaited: the black fades away while the preload checks below run.
            blackFadeCoroutine = this.StartCoroutine(FadeBlack(false, fadeReturnTime, null));
        }
        else
        {
            // The other styles show no content while the empty scene is up.
            groupContent.gameObject.SetActive(false);
            groupContent.alpha = 0f;
        }

        // Make sure pause and tablet are done
        float startTime = 0f;
        if(SceneManagerAssetBundle<PauseMenu>.IsPreloading() && !SceneManagerAssetBundle<PauseMenu>.IsPreloadingDone())
        {
            Debug.LogWarning("PauseMenu not done preloading...");
            while(!SceneManagerAssetBundle<PauseMenu>.IsPreloadingDone())
            {
                yield return null;
            }
        }

        if(SceneManagerAssetBundle<TabletPopup>.IsPreloading() && !SceneManagerAssetBundle<TabletPopup>.IsPreloadingDone())
        {
            Debug.LogWarning("TabletPopup not done preloading...");
            while(!SceneManagerAssetBundle<TabletPopup>.IsPreloadingDone())
            {
                yield return null;
            }
        }

        if(SceneManagerAssetBundle<ScoreScreenUI>.IsPreloading() && !SceneManagerAssetBundle<ScoreScreenUI>.IsPreloadingDone())
        {
            Debug.LogWarning("ScoreScreenUI not done preloading...");
            while(!SceneManagerAssetBundle<ScoreScreenUI>.IsPreloadingDone())
            {
                yield return null;
            }
        }

        // The texts are hidden while bundles unload and tk2d reloads, then shown again below.
        levelLabelText.SetAlpha(0f);
        titleText.SetAlpha(0f);
        tipText.SetAlpha(0f);

        startTime = Time.realtimeSinceStartup;
        AssetBundleUtils.UnloadResourceAssetBundles();

        // We need to reload tk2d system since we unloaded it in the last process
        if(!tk2dSystem.HasInstance)
        {
            startTime = Time.realtimeSinceStartup;
            AssetBundleManager.LoadAssetOp loadOp = tk2dSystem.LoadSystemAssetBundle();
            if(loadOp != null)
            {
                // The do-while always yields at least one frame before checking the load
                // operation.
                do
                {
                    yield return null;
                } while(!loadOp.IsDone());

                tk2dSystem.RefreshInstance(loadOp.GetAsset<tk2dSystem>());
            }
            Debug.Log("Refreshing tk2d system: " + (Time.realtimeSinceStartup - startTime));
        }

        levelLabelText.SetAlpha(1f);
        titleText.SetAlpha(1f);
        tipText.SetAlpha(1f);
        ShowContent();
        // FadeToLoadScreen loads asynchronously so the content stays on screen. The other styles
        // call the static one-argument LoadLevel, which loads synchronously; the compiler picks it
        // over this instance's LoadLevel because it matches without default arguments.
        switch(_style)
        {
            case Style.FadeToLoadScreen:
                this.StartCoroutine(LoadLevelRte(SetProgress));
                break;

            case Style.OnlyFadeBlack:
                LoadLevel(_levelToLoad);
                break;

            case Style.NoFade:
                LoadLevel(_levelToLoad);
                break;
        }
    }

    private void SetProgress(float progress)
    {
    }

    private IEnumerator LoadAfterInput(System.Action cb)
    {
        Debug.Log("Start load after input");
        bool hasReceivedInput = false;
        while (!hasReceivedInput)
        {
            hasReceivedInput = SingletonResource<InputManager>.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Attack1);
            yield return null;
        }
        Debug.Log("Load after input");
        if (cb != null)
        {
            cb();
        }
    }

    /// <summary>
    /// Public so that callers who asked for waitToContinue can finish the transition. It fades to
    /// black, hides the content and fires OnLoadComplete. It then tweens the black back out over
    /// fadeReturnTime with LeanTween and calls ClearLoadScreen when the tween ends.
    /// </summary>
    public void FadeInOutAndActivate()
    {
        Debug.Log("Fade in out and activate");
        StartCoroutine(FadeBlack(true, fadeReturnTime, delegate() 
            {
                Debug.Log("Fade in complete");
                groupContent.gameObject.SetActive(false);
                if (OnLoadComplete != null)
                {
                    OnLoadComplete();
                }
                LeanTween.value(gameObject, delegate(float val)
                    {
                        groupFade.alpha = val;
                    }, 1f, 0f, fadeReturnTime).setOnComplete(delegate()
                        {
                            Debug.Log("Should fade back in I would image ...");
                            ClearLoadScreen();
                        });
            }));
    }

    private void OnTargetLevelLoaded()
    {
        SetProgress(1f);

        switch(_style)
        {
            case Style.FadeToLoadScreen:
                ShowContent();
                if(!_waitToContinue)
                {
                    FadeInOutAndActivate();
                }
                break;

            case Style.OnlyFadeBlack:
                if(OnLoadComplete != null)
                {
                    OnLoadComplete();
                }
                // Handlers run while the screen is still black; the black fades away afterwards.
                this.StartCoroutine(FadeBlack(false, fadeReturnTime, ClearLoadScreen));
                break;

            case Style.NoFade:
                ClearLoadScreen();
                break;
        }
    }

    /// <summary>
    /// Resets the title to empty. Only when the target is a listed level does it show the level
    /// name and number in place of the logo; arenas and other scenes keep the logo.
    /// </summary>
    private void ShowContent()
    {
        groupContent.gameObject.SetActive(true);
        loadingWarningObject.SetActive(showLoadingTimeWarning);

        SetTitle(string.Empty);
        levelLabelText.gameObject.SetActive(false);
        logoImage.gameObject.SetActive(true);
        for(int i = 0; i < SingletonAssetBundle<LevelManifest>.Instance.LevelList.Count; ++i)
        {
            if(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].sceneName == _levelToLoad)
            {
                int levelNumber = SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i]) + 1;
                this.SetTitle(LanguageUtils.GetTranslation("LEVEL" + levelNumber + "_NAME", SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].levelName));
                logoImage.gameObject.SetActive(false);
                levelLabelText.gameObject.SetActive(true);
                levelLabelText.text = LanguageUtils.GetTranslation("LEVEL" + levelNumber + "_NUMBER", "Level " + levelNumber);
                break;
            }
        }
    }

    private IEnumerator LoadLevelRte(System.Action<float> OnProgress, System.Action OnReadyToLoad = null)
    {
        float startTime = Time.realtimeSinceStartup;

        // Raising the background loading priority speeds up the async load at the cost of frame
        // time.
        Application.backgroundLoadingPriority = ThreadPriority.High;
        _asyncOp = LoadLevelAsync(_levelToLoad);
        // With activation turned off, Unity stops the operation's progress at 0.9 until activation
        // is allowed, which is why the loop below waits for 0.9.
        _asyncOp.allowSceneActivation = false;

        while(_asyncOp.progress < 0.9f)
        {
            if(OnProgress != null)
            {
                OnProgress(_asyncOp.progress);
            }

            yield return null;
        }

        Debug.Log("Level async load: " + (Time.realtimeSinceStartup - startTime));
        _asyncOp.allowSceneActivation = true;
        yield return null;

        if(OnReadyToLoad != null)
        {
            OnReadyToLoad();
        }
    }

    /// <summary>
    /// Handles a load the caller already started. It waits for the data, and for FadeToLoadScreen
    /// it shows the content and fades the black away before allowing activation; other styles
    /// activate at once.
    /// </summary>
    private IEnumerator WaitForLevelLoad(System.Action<float> OnProgress, System.Action OnReadyToLoad = null)
    {
        // Yields one frame before checking the operation.
        yield return null;

        if(_asyncOp == null)
        {
            Debug.LogError("Level load operation is NULL");
            yield break;
        }

        while(_asyncOp.progress < 0.9f)
        {
            if(OnProgress != null)
            {
                OnProgress(_asyncOp.progress);
            }

            yield return null;
        }

        if(_style == Style.FadeToLoadScreen)
        {
            string resourceName = GetBackgroundImageName();
            if(!string.IsNullOrEmpty(resourceName))
            {
                yield return this.StartCoroutine(LoadBackgroundImage(resourceName));
            }

            ShowContent();

            this.StartCoroutine(FadeBlack(false, fadeReturnTime, delegate{
                _asyncOp.allowSceneActivation = true; 
            }));
        }
        else
        {
            _asyncOp.allowSceneActivation = true;
        }

        yield return null;

        if(OnReadyToLoad != null)
        {
            OnReadyToLoad();
        }
    }

    /// <summary>
    /// The spinner shows only while the load is held by _waitToLoad.
    /// </summary>
    private IEnumerator WaitForLoadSignal()
    {
        if(_waitToLoad)
        {
            overlaySpinnerImage.gameObject.SetActive(true);
        }

        while(_waitToLoad)
        {
            yield return null;
        }

        overlaySpinnerImage.gameObject.SetActive(false);

        if(_asyncOp == null)
        {
            Debug.Log("Loading empty scene");
            // Calls the static one-argument overload, which loads the scene directly;
            // OnEmptyLevelLoaded runs on this object, which survives the scene change.
            LoadLevel("Empty");
            this.StartCoroutine(OnEmptyLevelLoaded());
        }
        else
        {
            Debug.Log("Already background loading...");
            // The time scale is set back to 1 here as well, as on the empty-scene path.
            Time.timeScale = 1f;
            this.StartCoroutine(WaitForLevelLoad(SetProgress));
        }
    }

    private void StartLevelLoad()
    {
        Debug.Log("We should be switching level now");
        
        switch(_style)
        {
            // FadeToLoadScreen and OnlyFadeBlack start the same way: content hidden, black group
            // at alpha 0 fading in over _fadeTime.
            case Style.FadeToLoadScreen:
                groupContent.gameObject.SetActive(false);
                groupFade.gameObject.SetActive(true);
                groupFade.alpha = 0f;
                this.StartCoroutine(FadeBlack(true, _fadeTime, delegate 
                {
                    this.StartCoroutine(WaitForLoadSignal());
                }));
                break;
            case Style.OnlyFadeBlack:
                groupContent.gameObject.SetActive(false);
                groupFade.gameObject.SetActive(true);
                groupFade.alpha = 0f;
                this.StartCoroutine(FadeBlack(true, _fadeTime, delegate
                {
                    this.StartCoroutine(WaitForLoadSignal());
                }));
                break;

            case Style.NoFade:
                groupFade.gameObject.SetActive(false);
                groupContent.gameObject.SetActive(true);
                groupContent.alpha = 1f;
                this.StartCoroutine(WaitForLoadSignal());
                break;
        }
    }

    private void ClearLoadScreen()
    {
        _asyncOp = null;
        if(OnLoadComplete != null)
        {
            OnLoadComplete();
        }
        OnLoadComplete = null;
        _isLoading = false;
        showLoadingTimeWarning = false;
        // Instance state is reset before the object is destroyed, while the static tips and the
        // sprite cache remain for the next screen.
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Lookup order is the level list first, then the arena list, then this component's default;
    /// entries with an empty loadingImage are skipped.
    /// </summary>
    private string GetBackgroundImageName()
    {
        for(int i = 0; i < SingletonAssetBundle<LevelManifest>.Instance.LevelList.Count; ++i)
        {
            if(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].sceneName == _levelToLoad && !string.IsNullOrEmpty(SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].loadingImage))
            {
                return SingletonAssetBundle<LevelManifest>.Instance.LevelList[i].loadingImage;
            }
        }

        for(int i = 0; i < SingletonAssetBundle<LevelManifest>.Instance.ArenaList.Count; ++i)
        {
            if(SingletonAssetBundle<LevelManifest>.Instance.ArenaList[i].sceneName == _levelToLoad && !string.IsNullOrEmpty(SingletonAssetBundle<LevelManifest>.Instance.ArenaList[i].loadingImage))
            {
                return SingletonAssetBundle<LevelManifest>.Instance.ArenaList[i].loadingImage;
            }
        }

        return defaultLoadingScreenName;
    }

    /// <summary>
    /// Fisher–Yates shuffle: each index from the last down to 1 is swapped with a random index from
    /// 0 to itself, inclusive. A new time-seeded Random is created on each call.
    /// </summary>
    private static void ShuffleTips()
    {
        System.Random rnd = new System.Random();
        int i = loadingTips.Count;
        while (i > 1)
        {
            i--;
            int j = rnd.Next(i + 1);
            Note t = loadingTips[j]; 
            loadingTips[j] = loadingTips[i];
            loadingTips[i] = t;
        }
    }

    /// <summary>
    /// Returns the tip at the cursor and advances it; after the last tip the cursor wraps and the
    /// list is reshuffled. With 3 tips, indexes 0, 1 and 2 are shown, then a new order starts at 0.
    /// </summary>
    private static string GetNextTip()
    {
        if(loadingTips.Count == 0)
        {
            return string.Empty;
        }

        string text = loadingTips[nextTip].LoadDescription();
        nextTip++;

        if(nextTip >= loadingTips.Count)
        {
            nextTip = 0;
            ShuffleTips();
        }

        return text;
    }

    private static void LoadLevel(string name)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(name);
    }

    private static AsyncOperation LoadLevelAsync(string name)
    {
        return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name);
    }
}
