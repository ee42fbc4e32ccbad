/*
 * Runs the campaign map scene. Start restores profile, unlock and session state, picks an entry
 * animation from the campaign session, and tweens the map into place before the player gets
 * control. Two fields gate everything: mapState and inTransition. Update and the drag, click and
 * back handlers do nothing while inTransition is true, and each entry tween ends by setting
 * Browse, clearing inTransition, re-enabling the EventSystem and calling OnIntroComplete. In
 * Browse, Update turns stick, key and mouse input into an eased scroll target, and
 * OnScrollRectDrag highlights the nearest marker in range. Accept or a click moves to Preview
 * through SelectLevel. From Preview the player starts a level via TransitionToLevel or returns via
 * DeselectLevel; ExitMapScreen leaves for the menu, and both scene changes run
 * PlayTransitionEffects first.
 */
using DarkTonic.MasterAudio;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WellFired;

/// <summary>
/// Start stores this component in inst, so Instance returns null until Start has run, and a later
/// MapScreenNew replaces it.
/// </summary>
public class MapScreenNew : MonoBehaviour
{
    private static MapScreenNew inst = null;

    public static MapScreenNew Instance
    {
        get
        {
            return inst;
        }
    }

    /// <summary>
    /// Intro covers every entry tween, Browse allows free scrolling and nearest-marker selection,
    /// Preview is set once a level is focused, and Loading is set by the coroutines that leave the
    /// scene.
    /// </summary>
    public enum MapState
    {
        Intro,
        Browse,
        Preview,
        Outtro,
        Loading
    }

    /// <summary>
    /// Start chooses one of these from the campaign session; CampaignIntro and FromMenu share one
    /// branch in PlayMapStartTransition.
    /// </summary>
    public enum TransitionMode
    {
        CampaignIntro,
        FromMenu,
        ReturnFromLevel,
        LevelComplete
    }
    /// <summary>
    /// Indexed by campaign progress: PlayMapStartTransition centres the view on
    /// levelMarkers[progress], and UpdateUnlockedMapPoints shows a prefix of this array.
    /// </summary>
    [Header("Scene references")]
    public LevelMapPoint[] levelMarkers;

    /// <summary>
    /// Route j is shown only when levelMarkers[j + 1] is active, so this array must be shorter than
    /// levelMarkers.
    /// </summary>
    public Transform[] routes;

    /// <summary>
    /// mapParent's local z works as the camera height in every tween. Its x and y are left alone
    /// except during SelectLevel and DeselectLevel, which zero them.
    /// </summary>
    public Transform mapParent;

    /// <summary>
    /// A marker is centred by setting mapChild's local position to the negated local position of
    /// that marker.
    /// </summary>
    public Transform mapChild;

    public CanvasGroup selectReticule;

    public RectTransform poiParent;

    public RectTransform menuPrompt;

    public RectTransform browsePromptParent;

    public RectTransform previewPromptParent;

    public Button selectButton;

    public Button mainMenuButton;

    public Button backButton;

    public MapLevelInfoPopup levelInfoPopup;

    public GameObject poiKey;

    public Camera cam;

    public GaussianBlurEffect blurEffect;

    public TransitionEffect transitionEffect;

    public Image fadeImage;

    public ScrollRect scrollRect;

    public EventSystem eventSystem;

    /// <summary>
    /// Largest world distance from mapParent's position at which OnScrollRectDrag still selects a
    /// marker; it also sets the size of the gizmo cross.
    /// </summary>
    [Header("Animation / Camera Settings")]
    public float selectDistance = 100f;

    [Header("Sequences")]
    public USSequencer introSequence;

    public USSequencer[] levelCompleteSequence;

    [Header("Sounds")]
    public string nextButtonSoundName = string.Empty;

    public string backButtonSoundName = string.Empty;

    public string errorSoundName = string.Empty;

    public string switchHistorySoundName = string.Empty;

    public string switchLevelsSoundName = string.Empty;

    private int selectedIndex;

    /// <summary>
    /// True while a tween or scene change runs. Start sets it before the entry tween, and only the
    /// completion callbacks of the tweens clear it; the exit paths set it and never clear it.
    /// </summary>
    private bool inTransition;

    private MapScreenNew.MapState mapState;

    /// <summary>
    /// RectTransform of the highlighted marker or point of interest. SetSelectedMarker changes it
    /// and tells the old and new objects via SendMessage.
    /// </summary>
    private RectTransform currentSelectedMarker;

    /// <summary>
    /// Durations, fields of view and mapParent z heights for the entry, focus and level-complete
    /// tweens; the heights are written straight into mapParent's local z.
    /// </summary>
    public float selectTime;

    public float selectHeight;

    public float standardFOV;

    public float standardHeight;

    public float standardAngle;

    public float introTime;

    public float introFOV;

    public float introHeight;

    public float introAngle;

    public float levCompleteTime;

    public float levCompleteStartHeight;

    public float levCompleteMaxHeight;

    public float focusFOV;

    public float focusHeight;

    public float focusXOffset;

    [Header("Debug")]

    public float scrollVelocity;

    /// <summary>
    /// Recomputed every Browse frame from how far the map moved, so the reticule shows while
    /// scrolling and fades out when still.
    /// </summary>
    private float reticuleTargetAlpha;

    private float mouseLockCooldown;

    /// <summary>
    /// Points under poiParent that are not level markers; filled once in Start.
    /// </summary>
    private List<MapPointOfInterest> pointsOfInterest = new List<MapPointOfInterest>();

    /// <summary>
    /// While true, Update eases scrollRect.normalizedPosition toward targetScrollPos until both
    /// axes are within 0.1 units of content size, then snaps.
    /// </summary>
    private bool moveToTargetPos;

    private Vector2 targetScrollPos = Vector2.zero;

    /// <summary>
    /// Normalized scroll position taken before this frame's scrolling, so the end of Update can
    /// measure this frame's movement.
    /// </summary>
    private Vector2 lastScrollPos = Vector2.zero;

    /// <summary>
    /// Set when the mouse moves more than 0.5 pixels; cleared by any stick or key input. The idle
    /// drift toward the selected marker runs only while it is false.
    /// </summary>
    private bool usingMouse;

    private SpriteReferenceManager spriteReferenceManager;

    /// <summary>
    /// Lets OnScrollRectDrag search for the nearest marker. Drags, scroll input and
    /// UpdateUnlockedMapPoints set it; CancelDragUpdate clears it.
    /// </summary>
    private bool updateNearest;

    private Vector2 lastScrollRectPoint;

    /// <summary>
    /// Drag speed in scroll-rect units per second, measured between consecutive OnScrollRectDrag
    /// calls.
    /// </summary>
    private float lastScrollSpeed;

    private Vector3 lastMousePos = Vector3.zero;

    /// <summary>
    /// Order matters here. The profile and UnlockManager are set up before UpdateUnlockedMapPoints
    /// reads marker unlocks, and the EventSystem is disabled and inTransition set before any entry
    /// tween starts, so no click lands mid-animation.
    /// </summary>
    private void Start()
    {
        inst = this;
        SingletonResource<InputManager>.Instance.MouseEnabled = false;
        // Resets both the engine time scale and the world time scale to normal, whatever they were
        // set to before this scene loaded.
        Time.timeScale = 1f;
        TimeUtils.SetTimeScale(TimeScaleType.World, 1f);
        // The profile is fetched twice, and the short-circuit keeps IsUserSignedIn from being
        // called on a null profile.
        if (Singleton<UserProfilesManager>.Instance.GetProfile(0) == null || !Singleton<UserProfilesManager>.Instance.GetProfile(0).IsUserSignedIn())
        {
            Debug.Log("Main profile missing or not signed in");
            Singleton<UserProfilesManager>.Instance.LoadAll();
        }
        if (UnlockManager.Instance.Profile == null)
        {
            UnlockManager.Instance.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0), false);
        }
        if (!SingletonResource<MenuMusicManager>.Exists)
        {
            // The value is discarded; only the access to Instance matters here.
            MenuMusicManager menuMusicManager = SingletonResource<MenuMusicManager>.Instance;
        }
        if (SingletonResource<AudioStreamManager>.Exists)
        {
            SingletonResource<AudioStreamManager>.Destroy();
        }
        if (GlobalVariables.gameSession == null)
            GlobalVariables.gameSession = CampaignSession.Create(false, false);
        if (AnalyticsManager.Provider != null && AnalyticsManager.Provider.HasQueuedEvents())
        {
            AnalyticsManager.Provider.ProcessAllEvents();
        }
        SceneManagerResource<DialogSystem>.Instance.Init(string.Empty);
        // Only the begin-drag handler is subscribed here; Dispatcher_OnBeginDragEvt adds the drag
        // and end-drag handlers for each drag.
        DragDispatcher dragDispatcher = scrollRect.GetComponent<DragDispatcher>();
        dragDispatcher.OnBeginDragEvt += Dispatcher_OnBeginDragEvt;
        mapState = MapScreenNew.MapState.Intro;
        // The EventSystem field is replaced by the current one and disabled until an entry tween
        // finishes.
        eventSystem = EventSystem.current;
        eventSystem.enabled = false;
        inTransition = true;
        // Both scroll fields are seeded with the real position, so the first easing step or motion
        // measure does not jump from zero.
        targetScrollPos = scrollRect.normalizedPosition;
        lastScrollPos = scrollRect.normalizedPosition;
        // Each child point is compared against every level marker, and those not found among
        // levelMarkers become points of interest. For example, 10 child points of which 6 are
        // level markers leave 4 points of interest.
        MapPointOfInterest[] childPoints = poiParent.GetComponentsInChildren<MapPointOfInterest>();
        for (int i = 0; i < childPoints.Length; i++)
        {
            bool isLevelMarker = false;
            for (int j = 0; j < levelMarkers.Length; j++)
            {
                if (childPoints[i] == levelMarkers[j])
                {
                    isLevelMarker = true;
                    break;
                }
            }
            if (!isLevelMarker)
            {
                pointsOfInterest.Add(childPoints[i]);
            }
        }
        if (GlobalVariables.gameSession == null)
            GlobalVariables.gameSession = CampaignSession.CreateFromEditorPrefs();
        CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
        GameObject cursorPrefab = Resources.Load<GameObject>("CursorPrefabData");
        if (cursorPrefab != null)
        {
            Cursor.SetCursor(cursorPrefab.GetComponent<CursorPrefabData>().mapScreenCursor, Vector2.zero, CursorMode.Auto);
        }
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        // CampaignIntro is the default. The shouldShowMapProgress flag is consumed here, so only
        // the first load after it was set gets LevelComplete. A session still in the Game phase
        // gets ReturnFromLevel. The phase is then set to Map, so a later load with neither
        // condition plays the intro.
        TransitionMode transitionMode = TransitionMode.CampaignIntro;
        if (campaignSession.shouldShowMapProgress)
        {
            campaignSession.shouldShowMapProgress = false;
            transitionMode = TransitionMode.LevelComplete;
        }
        else if (campaignSession.CurrentPhase == GameSession.GamePhase.Game)
        {
            transitionMode = TransitionMode.ReturnFromLevel;
        }
        campaignSession.CurrentPhase = GameSession.GamePhase.Map;
        // This runs before the LevelComplete check because that check reads activeSelf and
        // IsCompleted from the refreshed markers.
        UpdateUnlockedMapPoints();
        if (transitionMode == TransitionMode.LevelComplete)
        {
            // If the level at progress was already completed, a replay is shown as a plain return
            // and not the level-complete pan; so is progress past the last marker.
            if (campaignSession.progress >= levelMarkers.Length || levelMarkers[campaignSession.progress].gameObject.activeSelf)
            {
                // Example with 8 markers: at progress 8 the first test is already true, so
                // levelMarkers[8] is never read and the mode becomes ReturnFromLevel. At progress
                // 3 with marker 3 inactive, the outer test fails and the level-complete pan stays.
                if (campaignSession.progress >= levelMarkers.Length || levelMarkers[campaignSession.progress].IsCompleted)
                {
                    transitionMode = TransitionMode.ReturnFromLevel;
                }
            }
        }
        // Arcade sessions always get the level-complete pan, whatever was chosen above.
        if (campaignSession.isArcade)
            transitionMode = TransitionMode.LevelComplete;

        PlayMapStartTransition(transitionMode);
    }

    /// <summary>
    /// Completion step shared by every entry path. It re-shows the prompt and reticule hidden
    /// during the tween and selects the marker for the current progress without sound. It then
    /// resets targetScrollPos to the present position, so Update's easing does not pull the view
    /// back to the position from before the tween.
    /// </summary>
    private void OnIntroComplete()
    {
        menuPrompt.gameObject.SetActive(true);
        selectReticule.gameObject.SetActive(true);
        if (GlobalVariables.gameSession == null)
            GlobalVariables.gameSession = CampaignSession.CreateFromEditorPrefs();
        CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
        // Resolves the level numbered progress counted from the first main level;
        // FindLevelMapPoint then matches it to a marker by levelName.
        LevelManifest.LevelInfo levelFromNumber = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromNumber(SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel(), campaignSession.progress);
        SetSelectedMarker(FindLevelMapPoint(levelFromNumber).GetComponent<RectTransform>(), true, false);
        targetScrollPos = scrollRect.normalizedPosition;
    }

    /// <summary>
    /// Recomputes which markers, routes and points of interest are visible, and can be called again
    /// after unlocks change. Every marker up to lastShownIndex is shown, locked ones included, and
    /// the rest are hidden.
    /// </summary>
    public void UpdateUnlockedMapPoints()
    {
        CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
        updateNearest = true;
        // Code to only show the appropriate amount of level markers while playing the game
        int lastShownIndex = campaignSession.progress;
        if (!campaignSession.isArcade)
        {
            // Outside arcade, lastShownIndex ends as the highest unlocked index, or stays at
            // progress if none is unlocked. Example: 6 markers with 0 to 2 unlocked give index 2,
            // so markers 0 to 2 are shown and 3 to 5 hidden. In arcade the loop is skipped, so
            // progress 4 shows markers 0 to 4.
            for (int i = 0; i < levelMarkers.Length; i++)
            {
                levelMarkers[i].UpdateUnlock();
                if (!levelMarkers[i].IsLocked)
                {
                    lastShownIndex = i;
                }
            }
        }
        for (int j = 0; j < levelMarkers.Length; j++)
        {
            if (lastShownIndex >= j)
            {
                levelMarkers[j].gameObject.SetActive(true);
                levelMarkers[j].UpdateUnlock();
                // Restores the highlight on whichever shown marker is the current selection and
                // clears it on the others.
                levelMarkers[j].SetSelected(currentSelectedMarker == levelMarkers[j].GetComponent<RectTransform>());
            }
            else
            {
                levelMarkers[j].gameObject.SetActive(false);
            }
        }

        // Each route gets its own material copy with _Strength at 1, so setting _Strength on it
        // does not affect the material other graphics share.
        for (int j =0; j < routes.Length; j++)
        {
            bool active = levelMarkers[j + 1].gameObject.activeSelf;
            routes[j].gameObject.SetActive(active);
            routes[j].GetComponent<Graphic>().material = new Material(routes[j].GetComponent<Graphic>().material);
            routes[j].GetComponent<Graphic>().material.SetFloat("_Strength", 1.0f);
        }
        // Code to reveal any relevant points of interest
        for (int k = 0; k < pointsOfInterest.Count; k++)
        {
            // Unlocked points of interest start at alpha 0 and fade in again on every call; locked
            // ones are hidden.
            pointsOfInterest[k].UpdateUnlock();
            if (!pointsOfInterest[k].IsLocked)
            {
                pointsOfInterest[k].gameObject.SetActive(true);
                pointsOfInterest[k].SetSelected(false);
                CanvasGroup canvasGroup = pointsOfInterest[k].GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0f;
                }
                RevealPointOfInterest(pointsOfInterest[k]);
            }
            else
            {
                pointsOfInterest[k].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fades the point's CanvasGroup from 0 to 1 over 0.5 seconds of unscaled time; points without
    /// a CanvasGroup stay as they are.
    /// </summary>
    private void RevealPointOfInterest(MapPointOfInterest poi)
    {
        CanvasGroup pointGroup = poi.GetComponent<CanvasGroup>();
        if (pointGroup != null)
        {
            LeanTween.value(gameObject, delegate (float val)
            {
                pointGroup.alpha = val;
            }, 0f, 1f, 0.5f).setIgnoreTimeScale(true);
        }
    }

    /// <summary>
    /// Plays the chosen entry animation. Each branch ends in a callback that re-enables the
    /// EventSystem, sets Browse, clears inTransition and calls OnIntroComplete; until then input
    /// stays blocked.
    /// </summary>
    public void PlayMapStartTransition(MapScreenNew.TransitionMode currentTransition)
    {
        mapState = MapScreenNew.MapState.Intro;
        CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
        if (currentTransition == MapScreenNew.TransitionMode.CampaignIntro || currentTransition == MapScreenNew.TransitionMode.FromMenu)
        {
            if (introSequence != null)
            {
                // When playback finishes the map unlocks as on the other paths.
                introSequence.PlaybackFinished += delegate (USSequencer sequence)
                {
                    eventSystem.enabled = true;
                    mapState = MapScreenNew.MapState.Browse;
                    inTransition = false;
                    OnIntroComplete();
                };
                introSequence.Play();
                menuPrompt.gameObject.SetActive(false);
                selectReticule.gameObject.SetActive(false);
            }
            else
            {
                // Without a sequence, the view centres at once on the progress marker. FOV eases
                // from 45 to standardFOV while the height eases from introHeight to
                // standardHeight, both over introTime, and only the height tween's completion
                // unlocks input.
                mapChild.transform.localPosition = levelMarkers[campaignSession.progress].transform.localPosition * -1f;
                LevelManifest.LevelInfo levelFromNumber = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromNumber(SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel(), campaignSession.progress);
                LevelMapPoint marker = FindLevelMapPoint(levelFromNumber);
                SetSelectedMarker(marker.GetComponent<RectTransform>(), true, false);
                inTransition = true;
                LeanTween.value(gameObject, delegate (float val)
                {
                    cam.fieldOfView = val;
                }, 45f, standardFOV, introTime).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutQuad);
                LeanTween.value(gameObject, delegate (float val)
                {
                    Vector3 localPosition = mapParent.transform.localPosition;
                    localPosition.z = val;
                    mapParent.transform.localPosition = localPosition;
                }, introHeight, standardHeight, introTime).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutQuad).setOnComplete(delegate ()
                {
                    eventSystem.enabled = true;
                    mapState = MapScreenNew.MapState.Browse;
                    inTransition = false;
                    OnIntroComplete();
                });
                menuPrompt.gameObject.SetActive(false);
                selectReticule.gameObject.SetActive(false);
            }
        }
        else if (currentTransition == MapScreenNew.TransitionMode.ReturnFromLevel)
        {
            if (GlobalVariables.CurrentLevelInfo == null)
            {
                // If no level is recorded, the view centres on the progress marker; otherwise it
                // centres on and selects the marker of the level just left.
                mapChild.transform.localPosition = levelMarkers[campaignSession.progress].transform.localPosition * -1f;
            }
            else
            {
                LevelMapPoint levelMapPoint = FindLevelMapPoint(GlobalVariables.CurrentLevelInfo);
                mapChild.transform.localPosition = levelMapPoint.transform.localPosition * -1f;
                SetSelectedMarker(levelMapPoint.GetComponent<RectTransform>(), true, false);
            }
            // FOV snaps to 90 while the height descends from levCompleteStartHeight to
            // standardHeight over a fixed 3 seconds.
            cam.fieldOfView = 90f;
            LeanTween.value(gameObject, delegate (float val)
            {
                Vector3 localPosition = mapParent.transform.localPosition;
                localPosition.z = val;
                mapParent.transform.localPosition = localPosition;
            }, levCompleteStartHeight, standardHeight, 3f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutQuad)
                .setOnComplete(delegate()
                {
                    eventSystem.enabled = true;
                    mapState = MapScreenNew.MapState.Browse;
                    inTransition = false;
                    OnIntroComplete();
                });
        }
        else if (currentTransition == MapScreenNew.TransitionMode.LevelComplete)
        {
            // Starts centred on the previous marker. The height rises to levCompleteMaxHeight over
            // half of levCompleteTime; the second half tween then starts from whatever z the first
            // reached. With levCompleteTime 4, that is 2 seconds up, 2 seconds down, and input
            // unlocks after 4 seconds.
            mapChild.transform.localPosition = levelMarkers[campaignSession.progress - 1].transform.localPosition * -1f;
            LeanTween.value(gameObject, delegate (float val)
            {
                Vector3 localPosition = mapParent.transform.localPosition;
                localPosition.z = val;
                mapParent.transform.localPosition = localPosition;
            }, levCompleteStartHeight, levCompleteMaxHeight, levCompleteTime / 2f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeInOutSine)
                .setOnComplete(delegate()
                {
                    LeanTween.value(gameObject, delegate (float val)
                    {
                        Vector3 localPosition = mapParent.transform.localPosition;
                        localPosition.z = val;
                        mapParent.transform.localPosition = localPosition;
                    }, mapParent.transform.localPosition.z, standardHeight, levCompleteTime / 2f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeInOutSine)
                        .setOnComplete(delegate()
                        {
                            eventSystem.enabled = true;
                            mapState = MapScreenNew.MapState.Browse;
                            inTransition = false;
                            OnIntroComplete();
                        });
                });
            // Route material setup
            routes[campaignSession.progress-1].GetComponent<Graphic>().material = new Material(routes[campaignSession.progress-1].GetComponent<Graphic>().material);
            // matTemp is the fresh copy just assigned to route progress - 1, which joins the
            // previous marker to the current one; its _Strength grows from 0 to 1 over the whole
            // pan.
            Material matTemp = routes[campaignSession.progress - 1].GetComponent<Graphic>().material;
            LeanTween.value(gameObject, delegate (float val)
                {
                    matTemp.SetFloat("_Strength", val);
                }, 0.0f, 1.0f, levCompleteTime).setIgnoreTimeScale(true);
            // Pans mapChild linearly from the previous marker to the current one over
            // levCompleteTime, the same total as the two height tweens. The prompt and reticule
            // return when the pan ends.
            Vector3 startPos = levelMarkers[campaignSession.progress - 1].transform.localPosition * -1f;
            Vector3 endPos = levelMarkers[campaignSession.progress].transform.localPosition * -1f;
            LeanTween.value(gameObject, delegate (float val)
            {
                mapChild.transform.localPosition = Vector3.Lerp(startPos, endPos, val);
            }, 0f, 1f, levCompleteTime).setIgnoreTimeScale(true).setOnComplete(delegate ()
            {
                menuPrompt.gameObject.SetActive(true);
                selectReticule.gameObject.SetActive(true);
            });
            menuPrompt.gameObject.SetActive(false);
            selectReticule.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Linear search by levelName that returns the first matching marker, or null when no marker
    /// matches.
    /// </summary>
    private LevelMapPoint FindLevelMapPoint(LevelManifest.LevelInfo info)
    {
        for (int i = 0; i < levelMarkers.Length; i++)
        {
            if (levelMarkers[i].levelName == info.levelName)
            {
                return levelMarkers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Outside Browse this does nothing unless force is set. Selecting the marker already selected
    /// is a no-op, so a repeated drag update plays no sound. Passing null clears the highlight
    /// silently. SendMessage uses DontRequireReceiver, so objects without SetSelected are skipped.
    /// The sound is one of two clips, each with a 50% chance.
    /// </summary>
    public void SetSelectedMarker(RectTransform transform, bool force = false, bool canPlaySound = true)
    {
        if (mapState == MapScreenNew.MapState.Browse || force)
        {
            if (transform != currentSelectedMarker)
            {
                if (currentSelectedMarker != null)
                {
                    currentSelectedMarker.SendMessage("SetSelected", false, SendMessageOptions.DontRequireReceiver);
                }
                currentSelectedMarker = transform;
                if (currentSelectedMarker != null)
                {
                    currentSelectedMarker.SendMessage("SetSelected", true, SendMessageOptions.DontRequireReceiver);
                }

                if (currentSelectedMarker != null && canPlaySound == true)
                {
                    DarkTonic.MasterAudio.MasterAudio.PlaySound(UnityEngine.Random.value < 0.5f ? "Menu Sound 1" : "Menu Sound 2");
                    Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);
                }
            }
        }
    }

    private void Dispatcher_OnDragEvt(PointerEventData obj)
    {
    }

    private void Dispatcher_OnEndDragEvt(PointerEventData obj)
    {
        // Ends the per-drag subscription that Dispatcher_OnBeginDragEvt added.
        DragDispatcher dragDispatcher = this.scrollRect.GetComponent<DragDispatcher>();
        dragDispatcher.OnDragEvt -= this.Dispatcher_OnDragEvt;
        dragDispatcher.OnEndDragEvt -= this.Dispatcher_OnEndDragEvt;
    }

    /// <summary>
    /// Ignored in Preview. Otherwise it re-arms the nearest-marker search and removes the handlers
    /// before adding them, so repeated begin events never stack duplicate handlers.
    /// </summary>
    private void Dispatcher_OnBeginDragEvt(PointerEventData obj)
    {
        if (mapState == MapScreenNew.MapState.Preview)
        {
            return;
        }
        updateNearest = true;
        DragDispatcher dragDispatcher = this.scrollRect.GetComponent<DragDispatcher>();
        dragDispatcher.OnDragEvt -= this.Dispatcher_OnDragEvt;
        dragDispatcher.OnEndDragEvt -= this.Dispatcher_OnEndDragEvt;
        dragDispatcher.OnDragEvt += this.Dispatcher_OnDragEvt;
        dragDispatcher.OnEndDragEvt += this.Dispatcher_OnEndDragEvt;
    }

    /// <summary>
    /// Tracks drag speed and, while updateNearest is set, selects the closest active marker within
    /// selectDistance of mapParent. Input is ignored during transitions or while a tablet or
    /// message popup is open.
    /// </summary>
    public void OnScrollRectDrag(Vector2 point)
    {
        if (this.inTransition || (SceneManagerAssetBundle<TabletPopup>.Exists || SceneManagerResource<MessagePopup>.Exists))
        {
            return;
        }
        // Distance over the frame time. For example, a point that moved 5 units during a 0.02
        // second frame gives 250 units per second.
        this.lastScrollSpeed = Vector2.Distance(point, this.lastScrollRectPoint) * (1f / Time.deltaTime);
        this.lastScrollRectPoint = point;
        if (!this.updateNearest)
        {
            return;
        }
        Vector3 position = this.mapParent.transform.position;
        MapPointOfInterest nearestPoint = null;
        // Starts at float.MaxValue, so the first marker in range always wins.
        float closestDistance = float.MaxValue;
        for (int i = 0; i < this.levelMarkers.Length; i++)
        {
            if (this.levelMarkers[i].gameObject.activeInHierarchy)
            {
                float markerDistance = Vector3.Distance(this.levelMarkers[i].transform.position, position);
                if (markerDistance <= this.selectDistance && markerDistance < closestDistance)
                {
                    closestDistance = markerDistance;
                    nearestPoint = this.levelMarkers[i];
                }
            }
        }
        // Points of interest are checked after level markers and win only when strictly closer, so
        // an exact tie keeps the level marker.
        for (int j = 0; j < this.pointsOfInterest.Count; j++)
        {
            if (this.pointsOfInterest[j].gameObject.activeInHierarchy)
            {
                float poiDistance = Vector3.Distance(this.pointsOfInterest[j].transform.position, position);
                if (poiDistance <= this.selectDistance && poiDistance < closestDistance)
                {
                    closestDistance = poiDistance;
                    nearestPoint = this.pointsOfInterest[j];
                }
            }
        }
        if (nearestPoint != null)
        {
            RectTransform pointRect = nearestPoint.GetComponent<RectTransform>();
            this.SetSelectedMarker(pointRect, false, true);
            return;
        }
        // With nothing in range, the highlight is cleared; SetSelectedMarker plays no sound for
        // null, and outside Browse neither call has any effect.
        this.SetSelectedMarker(null, false, true);
    }

    /// <summary>
    /// Plays feedback first, then dispatches by point type. Level points open Preview through
    /// SelectLevel. Tablet, picture and video points open only when no tablet or media popup is
    /// showing and the point is a TabletMapPoint; scroll inertia is stopped first and the point is
    /// marked read.
    /// </summary>
    public void OnMapMarkerClicked(MapPointOfInterest poi)
    {
        if (this.inTransition || SceneManagerResource<MessagePopup>.Exists)
        {
            return;
        }
        Debug.Log("OnMapMarkerClicked: " + poi.gameObject.name);
        Selectable selectable = poi.GetComponent<Selectable>();
        if (selectable != null)
        {
            selectable.Select();
        }
        if (!string.IsNullOrEmpty(this.nextButtonSoundName))
        {
            MasterAudio.PlaySoundAndForget(this.nextButtonSoundName, 1f, null, 0f, null, false, false);
            Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
        }
        if (this.selectButton != null)
        {
            this.selectButton.GetComponent<ButtonFlash>().Flash();
        }
        if (poi.mapPointType == MapPointType.Level)
        {
            this.SelectLevel(poi as LevelMapPoint);
            // SelectLevel has already set Preview; this assignment repeats it.
            this.mapState = MapScreenNew.MapState.Preview;
            return;
        }
        if (poi.mapPointType == MapPointType.Tablet && !SceneManagerAssetBundle<TabletPopup>.Exists && !SceneManagerResource<MediaPopup>.Exists)
        {
            TabletMapPoint tabletMapPoint = poi as TabletMapPoint;
            if (tabletMapPoint != null)
            {
                this.scrollRect.velocity = Vector2.zero;
                SceneManagerAssetBundle<TabletPopup>.Instance.OpenTabletIndex(tabletMapPoint.noteId);
                tabletMapPoint.MarkRead();
                return;
            }
        }
        else if (poi.mapPointType == MapPointType.Picture && !SceneManagerAssetBundle<TabletPopup>.Exists && !SceneManagerResource<MediaPopup>.Exists)
        {
            TabletMapPoint tabletMapPoint = poi as TabletMapPoint;
            if (tabletMapPoint != null)
            {
                this.scrollRect.velocity = Vector2.zero;
                SceneManagerResource<MediaPopup>.Instance.OpenMedia(tabletMapPoint.noteId);
                SceneManagerResource<MediaPopup>.Instance.SetArrowsVisible(false);
                tabletMapPoint.MarkRead();
                return;
            }
        }
        else if (poi.mapPointType == MapPointType.Video && !SceneManagerAssetBundle<TabletPopup>.Exists && !SceneManagerResource<MediaPopup>.Exists)
        {
            TabletMapPoint tabletMapPoint = poi as TabletMapPoint;
            if (tabletMapPoint != null)
            {
                this.scrollRect.velocity = Vector2.zero;
                SceneManagerResource<MediaPopup>.Instance.OpenMedia(tabletMapPoint.noteId);
                SceneManagerResource<MediaPopup>.Instance.SetArrowsVisible(false);
                tabletMapPoint.MarkRead();
            }
        }
    }

    /// <summary>
    /// Arcade sessions must confirm through a yes/no popup, because leaving loses progress; other
    /// sessions exit at once.
    /// </summary>
    public void OnBackClick()
    {
        if (this.inTransition || SceneManagerResource<MessagePopup>.Exists)
        {
            return;
        }
        if (!string.IsNullOrEmpty(this.backButtonSoundName))
        {
            MasterAudio.PlaySoundAndForget(this.backButtonSoundName, 1f, null, 0f, null, false, false);
        }
        // Open confirm dialog to make a decision on Arcade campaigns
        if (GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isArcade == true)
        {
            MessagePopup messagePopup = SceneManagerResource<MessagePopup>.Instance;
            messagePopup.yesSoundName = nextButtonSoundName;
            messagePopup.noSoundName = backButtonSoundName;
            messagePopup.OnYesClicked += OnExitYesClicked;
            messagePopup.Show(LanguageUtils.GetTranslation("MAP_CONFIRM_EXIT", "Exit map? You will lose your current progress."), MessagePopup.MessageType.YesNo);
            Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
        }
        else
        {
            // The coroutine runs up to its first yield before StartCoroutine returns, so the
            // EventSystem is already disabled and the state is Loading when inTransition is set.
            StartCoroutine("ExitMapScreen");
            inTransition = true;
        }
    }

    private void OnExitYesClicked()
    {
        StartCoroutine("ExitMapScreen");
        inTransition = true;
    }

    /// <summary>
    /// Acts only in Preview with a selection. A locked marker is refused with an error popup. In
    /// arcade only the level at the current progress may start: at progress 5, picking the marker
    /// for level 3 fails the name comparison and shows a message, and only when no modeless popup
    /// is visible.
    /// </summary>
    public void OnStartClick()
    {
        if (this.currentSelectedMarker != null && this.mapState == MapScreenNew.MapState.Preview)
        {
            LevelMapPoint marker = this.currentSelectedMarker.GetComponent<LevelMapPoint>();
            if (marker.IsLocked)
            {
                if (!string.IsNullOrEmpty(this.errorSoundName))
                {
                    MasterAudio.PlaySoundAndForget(this.errorSoundName, 1f, null, 0f, null, false, false);
                }
                SceneManagerResource<MessagePopup>.Instance.Show("This level is locked!", MessagePopup.MessageType.OK);
                return;
            }
            string levelName = marker.levelName;
            CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
            if (campaignSession != null && campaignSession.isArcade)
            {
                LevelManifest.LevelInfo levelFromNumber = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromNumber(SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel(), campaignSession.progress);
                if (levelFromNumber.levelName != levelName)
                {
                    if (!string.IsNullOrEmpty(this.errorSoundName))
                    {
                        MasterAudio.PlaySoundAndForget(this.errorSoundName, 1f, null, 0f, null, false, false);
                    }
                    if (!SceneManagerResource<ModelessPopup>.Exists || SceneManagerResource<ModelessPopup>.Instance.IsHidden)
                    {
                        SceneManagerResource<ModelessPopup>.Instance.QueueMessage(LanguageUtils.GetTranslation("COMMON_ARCADE_REPLAY", "You cannot replay old levels in an Arcade campaign. Forward for Briton!"), string.Empty);
                    }
                    return;
                }
            }
            if (!string.IsNullOrEmpty(this.nextButtonSoundName))
            {
                MasterAudio.PlaySoundAndForget(this.nextButtonSoundName, 1f, null, 0f, null, false, false);
            }
            MasterAudio.PlaySound("Cinematic_Low_Hit_01");
            // The level is resolved by the marker's name and passed to the transition coroutine,
            // which sets CurrentLevelInfo only just before loading.
            LevelManifest.LevelInfo infoToTransition = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromName(levelName);
            StartCoroutine(TransitionToLevel(infoToTransition));
        }
    }

    /// <summary>
    /// DeselectLevel runs 0.25 seconds later. CancelInvoke first means several presses inside that
    /// window still schedule only one deselect.
    /// </summary>
    public void OnClosePreviewClick()
    {
        if (this.currentSelectedMarker != null && this.mapState == MapScreenNew.MapState.Preview)
        {
            if (!string.IsNullOrEmpty(this.backButtonSoundName))
            {
                MasterAudio.PlaySoundAndForget(this.backButtonSoundName, 1f, null, 0f, null, false, false);
                Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
            }
            base.CancelInvoke("DeselectLevel");
            base.Invoke("DeselectLevel", 0.25f);
        }
    }

    /// <summary>
    /// Stops the nearest-marker search until the next drag begin or scroll input sets updateNearest
    /// again.
    /// </summary>
    public void CancelDragUpdate()
    {
        updateNearest = false;
    }

    /// <summary>
    /// Runs every frame. The global shader time is updated before any early return, so it keeps
    /// running while popups are open or a transition plays.
    /// </summary>
    private void Update()
    {
        Shader.SetGlobalFloat("_GlobalTime", Time.time);
        mouseLockCooldown -= Time.unscaledDeltaTime;
        if (SceneManagerResource<ConsolePopup>.Exists || SceneManagerResource<MessagePopup>.Exists || SceneManagerAssetBundle<TabletPopup>.Exists || SceneManagerResource<MediaPopup>.Exists || this.scrollRect == null)
        {
            return;
        }
        if (this.inTransition)
        {
            return;
        }
        // Cancel or Escape leaves the map only in Browse, and only once menuPrompt is visible
        // again after the entry animation.
        if (this.mapState == MapScreenNew.MapState.Browse && this.menuPrompt.gameObject.activeSelf)
        {
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, false) || SingletonResource<InputManager>.Instance.GetNonCollidingKeyDown(KeyCode.Escape, 0, InputManager.ActionType.Menu))
            {
                if (this.mainMenuButton != null)
                {
                    this.mainMenuButton.GetComponent<ButtonFlash>().Flash();
                }
                this.OnBackClick();
                return;
            }
        }
        // Update targeting based on mouse
        if (Vector3.Distance(Input.mousePosition, this.lastMousePos) > 0.5f)
        {
            usingMouse = true;
            this.lastMousePos = Input.mousePosition;
        }
        RectTransform rectTransform = this.scrollRect.transform as RectTransform;
        // Taken before any scrolling this frame, so scrollMotion at the end of Update covers just
        // this frame.
        this.lastScrollPos = this.scrollRect.normalizedPosition;
        if (this.mapState == MapScreenNew.MapState.Browse)
        {
            // SelectLevel disables the ScrollRect, and a mouse press or release turns it back on.
            if (!this.scrollRect.enabled)
            {
                if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(0))
                {
                    this.scrollRect.enabled = true;
                }
            }
            // A press or release drops the easing target and takes the present position, so a
            // mouse drag is not pulled back toward an old target.
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(0))
            {
                this.targetScrollPos = this.scrollRect.normalizedPosition;
                this.moveToTargetPos = false;
            }
            if (!this.selectReticule.gameObject.activeSelf)
            {
                this.selectReticule.gameObject.SetActive(true);
            }
            if (!this.browsePromptParent.gameObject.activeSelf)
            {
                this.browsePromptParent.gameObject.SetActive(true);
            }
            if (this.previewPromptParent.gameObject.activeSelf)
            {
                this.previewPromptParent.gameObject.SetActive(false);
            }
            Vector2 scrollInput = Vector2.zero;
            // For each axis, whichever of the two opposed stick axes has the larger magnitude
            // wins. X is negated and halved, and Y is scaled by 0.3. Example: Left -0.8 and Right
            // 0.2 give axisX -0.8, so x becomes 0.4. NaN values leave that axis at zero.
            if (SingletonResource<InputManager>.Instance.GetSensor(0).GamepadNum >= 0)
            {
                float leftAxis = SingletonResource<InputManager>.Instance.GetSensor(0).GetActionAxis(InputManager.ActionType.Left, false);
                float rightAxis = SingletonResource<InputManager>.Instance.GetSensor(0).GetActionAxis(InputManager.ActionType.Right, false);
                float upAxis = SingletonResource<InputManager>.Instance.GetSensor(0).GetActionAxis(InputManager.ActionType.Up, false);
                float downAxis = SingletonResource<InputManager>.Instance.GetSensor(0).GetActionAxis(InputManager.ActionType.Down, false);
                float axisX = Mathf.Abs(leftAxis) > Mathf.Abs(rightAxis) ? leftAxis : rightAxis;
                float axisY = Mathf.Abs(upAxis) > Mathf.Abs(downAxis) ? upAxis : downAxis;
                if (!float.IsNaN(axisX))
                {
                    scrollInput.x = axisX * -0.5f;
                }
                if (!float.IsNaN(axisY))
                {
                    scrollInput.y = axisY * 0.3f;
                }
            }
            // Digital actions apply only when the stick gave less than 0.1. Left gives +0.5, Right
            // -0.5, Up -0.25 and Down +0.25, and the 0.75 scale below turns Left into 0.375.
            if (Mathf.Abs(scrollInput.x) < 0.1f)
            {
                if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Left))
                {
                    scrollInput.x = 0.5f;
                }
                else if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Right))
                {
                    scrollInput.x = -0.5f;
                }
            }
            if (Mathf.Abs(scrollInput.y) < 0.1f)
            {
                if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Up))
                {
                    scrollInput.y = -0.25f;
                }
                else if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Down))
                {
                    scrollInput.y = 0.25f;
                }
            }
            scrollInput *= 0.75f;
            if (scrollInput != Vector2.zero)
            {
                this.usingMouse = false;
            }
            // Idle drift: with no input, no button held, mouse mode off and a marker selected, a
            // ray from the viewport centre measures the offset to the marker. The drift factor
            // rises linearly from 0 to 0.01 as distance goes from 0 to 3. Example: a hit 2 units
            // right gives a factor of about 0.0067 and x of about 0.013, each axis clamped to
            // ±0.1.
            if (Mathf.Abs(scrollInput.x) == 0f && Mathf.Abs(scrollInput.y) == 0f && !Input.GetMouseButton(0) && !this.usingMouse && this.currentSelectedMarker != null)
            {
                Ray ray = this.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
                RaycastHit raycastHit;
                if (Physics.Raycast(ray, out raycastHit, 1000f))
                {
                    float markerDistance = Vector3.Distance(this.currentSelectedMarker.transform.position, raycastHit.point);
                    float driftFactor = Mathf.Lerp(0f, 0.01f, Mathf.Clamp(markerDistance / 3f, 0f, 1f));
                    scrollInput.x = Mathf.Clamp((raycastHit.point.x - this.currentSelectedMarker.transform.position.x) * driftFactor, -0.1f, 0.1f);
                    scrollInput.y = Mathf.Clamp((raycastHit.point.y - this.currentSelectedMarker.transform.position.y) * driftFactor, -0.1f, 0.1f);
                }
            }
            if (scrollInput != Vector2.zero)
            {
                if (!this.scrollRect.enabled)
                {
                    this.scrollRect.enabled = true;
                }
                this.updateNearest = true;
                // The target is reseeded from the present position only when not already easing,
                // so held input keeps adding to an unfinished target.
                if (!this.moveToTargetPos)
                {
                    this.targetScrollPos = this.scrollRect.normalizedPosition;
                }
                this.moveToTargetPos = true;
                // Both axes are divided by the larger side of the scroll rect to turn units into
                // normalized steps. Example: input 0.375, scrollVelocity 1000, deltaTime 0.016 and
                // a larger side of 2000 give about 0.003. The target is then clamped to 0..1.
                Vector2 scrollStep = scrollInput * this.scrollVelocity * Time.deltaTime;
                scrollStep.x /= Mathf.Max(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y);
                scrollStep.y /= Mathf.Max(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y);
                this.targetScrollPos -= scrollStep;
                this.targetScrollPos.x = Mathf.Clamp01(this.targetScrollPos.x);
                this.targetScrollPos.y = Mathf.Clamp01(this.targetScrollPos.y);
            }
            if (this.moveToTargetPos)
            {
                // Each frame closes a share of the gap equal to deltaTime times 10, about a sixth
                // at 60 fps. The remainder is converted back to units per axis, and the position
                // snaps when both axes are within 0.1.
                this.scrollRect.normalizedPosition = Vector2.Lerp(this.scrollRect.normalizedPosition, this.targetScrollPos, Mathf.Clamp01(Time.deltaTime * 10f));
                Vector2 remaining = this.targetScrollPos - this.scrollRect.normalizedPosition;
                remaining.x *= rectTransform.sizeDelta.x;
                remaining.y *= rectTransform.sizeDelta.y;
                if (Mathf.Abs(remaining.x) <= 0.1f && Mathf.Abs(remaining.y) <= 0.1f)
                {
                    this.scrollRect.normalizedPosition = this.targetScrollPos;
                    this.moveToTargetPos = false;
                }
            }
            // Accept on a selected point behaves like clicking it.
            if (this.currentSelectedMarker != null && SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept, false))
            {
                MapPointOfInterest selectedPoint = this.currentSelectedMarker.GetComponent<MapPointOfInterest>();
                if (selectedPoint != null)
                {
                    this.OnMapMarkerClicked(selectedPoint);
                }
            }
        }
        else if (this.mapState == MapScreenNew.MapState.Preview)
        {
            if (this.browsePromptParent.gameObject.activeSelf)
            {
                this.browsePromptParent.gameObject.SetActive(false);
            }
            if (!this.previewPromptParent.gameObject.activeSelf)
            {
                this.previewPromptParent.gameObject.SetActive(true);
            }
            if (this.selectReticule.gameObject.activeSelf)
            {
                this.selectReticule.gameObject.SetActive(false);
            }
            // Cancel or Escape in Preview goes through the delayed deselect of
            // OnClosePreviewClick.
            if (SingletonResource<InputManager>.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Cancel) || SingletonResource<InputManager>.Instance.GetNonCollidingKeyDown(KeyCode.Escape, 0, InputManager.ActionType.Menu))
            {
                if (this.backButton != null)
                {
                    this.backButton.GetComponent<ButtonFlash>().Flash();
                }
                this.OnClosePreviewClick();
            }
            // A click outside the marker, the info popup and the menu prompt deselects at once,
            // without the 0.25 second delay.
            if (Input.GetMouseButtonDown(0) && this.currentSelectedMarker != null && !RectTransformUtility.RectangleContainsScreenPoint(this.currentSelectedMarker, Input.mousePosition, this.cam) && !RectTransformUtility.RectangleContainsScreenPoint(this.levelInfoPopup.GetComponent<RectTransform>(), Input.mousePosition, this.cam) && !RectTransformUtility.RectangleContainsScreenPoint(this.menuPrompt, Input.mousePosition, this.cam))
            {
                this.DeselectLevel();
            }
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept, false))
            {
                MapPointOfInterest mapPointOfInterest = this.currentSelectedMarker.GetComponent<MapPointOfInterest>();
                if (mapPointOfInterest != null && mapPointOfInterest.mapPointType == MapPointType.Level)
                {
                    this.levelInfoPopup.startLevelButton.GetComponent<ButtonFlash>().Flash();
                    this.OnStartClick();
                }
            }
        }
        // Scroll motion in units for this frame, raised per axis to velocity / 100 when inertia is
        // larger. The target alpha is motion / 2 clamped, so 1 unit of motion gives 0.5 and 2 or
        // more give 1. The alpha is then smoothed with unscaled time.
        Vector2 scrollMotion = this.scrollRect.normalizedPosition - this.lastScrollPos;
        scrollMotion.x *= rectTransform.sizeDelta.x;
        scrollMotion.y *= rectTransform.sizeDelta.y;
        if (Mathf.Abs(scrollMotion.x) < Mathf.Abs(this.scrollRect.velocity.x / 100f))
        {
            scrollMotion.x = this.scrollRect.velocity.x / 100f;
        }
        if (Mathf.Abs(scrollMotion.y) < Mathf.Abs(this.scrollRect.velocity.y / 100f))
        {
            scrollMotion.y = this.scrollRect.velocity.y / 100f;
        }
        if (this.selectReticule.gameObject.activeSelf)
        {
            this.reticuleTargetAlpha = Mathf.Lerp(0f, 1f, Mathf.Clamp01(scrollMotion.magnitude / 2f));
            this.selectReticule.alpha = Mathf.Lerp(this.selectReticule.alpha, this.reticuleTargetAlpha, Time.unscaledDeltaTime * 10f);
        }
    }

    /// <summary>
    /// Loads effect settings from Resources and logs an error and stops early if the settings, fade
    /// image, blur or transition effect is missing. Callers then go straight on to the scene load.
    /// Otherwise the blur, threshold, range, desaturation and fade are driven by curves sampled
    /// over 0..1 across the duration.
    /// </summary>
    private IEnumerator PlayTransitionEffects()
    {
        GameObject prefab = Resources.Load<GameObject>("TransitionEffectData");
        if (prefab == null)
        {
            Debug.LogError("TransitionEffectData prefab is null!");
            yield break;
        }

        TransitionEffectData transitionSettings = prefab.GetComponent<TransitionEffectData>();
        if (transitionSettings == null)
        {
            Debug.LogError("TransitionEffectData component is null!");
            yield break;
        }
        if (fadeImage == null)
        {
            Debug.LogError("fadeImage is null!");
            yield break;
        }
        if (blurEffect == null)
        {
            Debug.LogError("blurEffect is null!");
            yield break;
        }
        if (transitionEffect == null)
        {
            Debug.LogError("transitionEffect is null!");
            yield break;
        }

        fadeImage.gameObject.SetActive(true);
        fadeImage.SetAlpha(0f);
        blurEffect.enabled = true;
        transitionEffect.enabled = true;
        transitionEffect.tintColor = transitionSettings.tintColor;

        LeanTween.value(gameObject, delegate (float val)
        {
            blurEffect.blurSize = transitionSettings.blurCurve.Evaluate(val);
            transitionEffect.threshold = transitionSettings.thresholdCurve.Evaluate(val);
            transitionEffect.thresholdRange = transitionSettings.thresholdRangeCurve.Evaluate(val);
            transitionEffect.desaturation = transitionSettings.desaturationCurve.Evaluate(val);
            fadeImage.SetAlpha(transitionSettings.fadeCurve.Evaluate(val));
        }, 0f, 1f, transitionSettings.duration).setIgnoreTimeScale(true);

        // WaitForSeconds uses scaled time while the tween ignores time scale; Start set the time
        // scale to 1.
        yield return new WaitForSeconds(transitionSettings.duration);
    }

    /// <summary>
    /// Does nothing if a loading screen already exists. Otherwise input is locked and the state set
    /// to Loading before the effects play.
    /// </summary>
    private IEnumerator TransitionToLevel(LevelManifest.LevelInfo info)
    {
        if (SceneManagerResource<LoadingScreen>.Exists)
        {
            yield break;
        }
        eventSystem.enabled = false;
        mapState = MapScreenNew.MapState.Loading;

        yield return new WaitForSeconds(0.25f);

        // Measured after the 0.25 second wait. The loop below pads the effects to at least 0.5
        // seconds: effects of 0.3 seconds get about 0.2 seconds of extra wait, and longer effects
        // get none.
        float startTime = Time.realtimeSinceStartup;

        MasterAudio.PlaySound("Menu Whoosh");
        Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);

        yield return StartCoroutine(PlayTransitionEffects());

        while (Time.realtimeSinceStartup - startTime < 0.5f)
        {
            yield return null;
        }
        SkeletonRenderer.waitForResetSignal = true;

        CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
        // The checkpoint is cleared and the level info stored before the loading screen reads
        // sceneName and loadingAssetPack from it.
        campaignSession.ClearCheckpoint();
        GlobalVariables.CurrentLevelInfo = info;
        SceneManagerResource<LoadingScreen>.Instance.showLoadingTimeWarning = true;
        SceneManagerResource<LoadingScreen>.Instance.SetAssetPack(GlobalVariables.CurrentLevelInfo.loadingAssetPack);
        SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalVariables.CurrentLevelInfo.sceneName, LoadingScreen.Style.FadeToLoadScreen, 1f, true, false, null);
    }

    /// <summary>
    /// Focuses one level and opens Preview. mapChild's x and y and mapParent's z are packed into
    /// one start vector. The target is the negated marker position shifted left by focusXOffset,
    /// with z set to focusHeight. Input stays blocked until the tween completes and the info popup
    /// appears.
    /// </summary>
    public void SelectLevel(LevelMapPoint target)
    {
        inTransition = true;
        Debug.Log("Transition to level: " + target.gameObject.name);

        scrollRect.velocity = Vector2.zero;
        Vector3 startPos = mapChild.transform.localPosition;
        startPos.z = mapParent.transform.localPosition.z;
        Vector3 targetPos = target.transform.localPosition * -1f;
        targetPos.x -= focusXOffset;
        targetPos.z = focusHeight;
        mapState = MapScreenNew.MapState.Preview;
        scrollRect.enabled = false;
        selectReticule.gameObject.SetActive(false);
        poiKey.SetActive(false);
        levelInfoPopup.UpdateInfo(target.levelName);
        // This cancels every coroutine on this component, including an image load still running
        // for an earlier selection, before starting a new load.
        StopAllCoroutines();
        StartCoroutine(LoadLevelImage(this.levelInfoPopup, target.levelImageName));
        target.HideThumbnail();
        float startCamFOV = cam.fieldOfView;
        LeanTween.value(gameObject, delegate (float val)
        {
            // One lerp is split between the two transforms: x and y go to mapChild and z goes to
            // mapParent. Example: start (100, 50, -200), target (-300, 20, -80) at val 0.5 give
            // mapChild (-100, 35, 0) and mapParent (0, 0, -140).
            mapChild.transform.localPosition = Vector3.Scale(Vector3.Lerp(startPos, targetPos, val), new Vector3(1f, 1f, 0f));
            mapParent.transform.localPosition = Vector3.Scale(Vector3.Lerp(startPos, targetPos, val), new Vector3(0f, 0f, 1f));
            cam.fieldOfView = Mathf.Lerp(startCamFOV, focusFOV, val);
        }, 0f, 1f, selectTime).setIgnoreTimeScale(true).setEase(LeanTweenType.easeInOutQuad)
            .setOnComplete(delegate ()
            {
                inTransition = false;
                levelInfoPopup.gameObject.SetActive(true);
                SetSelectedMarker(target.GetComponent<RectTransform>(), true, false);
            });
    }

    /// <summary>
    /// Reverses SelectLevel. The view returns to the marker without focusXOffset, height goes to
    /// standardHeight and FOV to standardFOV, and Browse returns only when the tween completes. It
    /// needs currentSelectedMarker set; both callers check for it.
    /// </summary>
    public void DeselectLevel()
    {
        inTransition = true;
        Vector3 startPos = mapChild.transform.localPosition;
        startPos.z = mapParent.transform.localPosition.z;
        Vector3 targetPos = currentSelectedMarker.transform.localPosition * -1f;
        targetPos.z = standardHeight;
        // Clears the UI selection only when the EventSystem is not in the middle of changing
        // selection.
        if (!eventSystem.alreadySelecting)
        {
            eventSystem.SetSelectedGameObject(null);
        }
        poiKey.SetActive(true);
        levelInfoPopup.gameObject.SetActive(false);
        currentSelectedMarker.SendMessage("SetSelected", true);
        float startCamFOV = cam.fieldOfView;
        LeanTween.value(gameObject, delegate (float val)
        {
            mapChild.transform.localPosition = Vector3.Scale(Vector3.Lerp(startPos, targetPos, val), new Vector3(1f, 1f, 0f));
            mapParent.transform.localPosition = Vector3.Scale(Vector3.Lerp(startPos, targetPos, val), new Vector3(0f, 0f, 1f));
            cam.fieldOfView = Mathf.Lerp(startCamFOV, standardFOV, val);
        }, 0f, 1f, selectTime).setIgnoreTimeScale(true).setEase(LeanTweenType.easeInOutQuad)
            .setOnComplete(delegate ()
            {
                inTransition = false;
                mapState = MapScreenNew.MapState.Browse;
            });
    }

    /// <summary>
    /// Same shape as TransitionToLevel, with a 0.1 second wait and at least 1 second from the
    /// whoosh to the load. It then loads the menu scene with the main menu asset pack.
    /// </summary>
    public IEnumerator ExitMapScreen()
    {
        if (SceneManagerResource<LoadingScreen>.Exists)
        {
            yield break;
        }
        eventSystem.enabled = false;
        mapState = MapScreenNew.MapState.Loading;
        yield return new WaitForSeconds(0.1f);

        MasterAudio.PlaySound("Menu Whoosh");
        Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);
        float time = Time.realtimeSinceStartup;

        yield return StartCoroutine(PlayTransitionEffects());

        while (Time.realtimeSinceStartup - time < 1f)
        {
            yield return null;
        }
        SceneManagerResource<LoadingScreen>.Instance.SetAssetPack(SingletonAssetBundle<LevelManifest>.Instance.mainMenuAssetPackName);
        SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.MenuScene, LoadingScreen.Style.FadeToLoadScreen, 1f, false, false, null);
        yield break;
    }

    /// <summary>
    /// Hides the image first, so the previous level's picture never shows. The sprite reference
    /// manager is loaded once, polled each frame until done, and cached in the field. A sprite
    /// found by name is assigned with a white colour, which also restores full alpha; otherwise the
    /// image stays transparent.
    /// </summary>
    private IEnumerator LoadLevelImage(MapLevelInfoPopup infoPopup, string name)
    {
        infoPopup.levelImage.SetAlpha(0f);
        if (spriteReferenceManager == null)
        {
            var asyncOp = AssetBundleUtils.LoadAssetAsync<GameObject>("Res/LoadingScreens/LoadingScreensReferenceManager", ".prefab");
            if (asyncOp != null)
            {
                while (!asyncOp.IsDone) yield return null;
                GameObject go = asyncOp.GetAsset<GameObject>();
                if (go == null)
                {
                    Debug.Log("Loaded GameObject of sprite reference manager");
                }
                else
                {
                    spriteReferenceManager = go.GetComponent<SpriteReferenceManager>();
                }
            }
        }
        if (spriteReferenceManager != null)
        {
            Sprite sprite = spriteReferenceManager.FindSprite(name, true);
            if (sprite != null)
            {
                infoPopup.levelImage.sprite = sprite;
                infoPopup.levelImage.color = Color.white;
            }
        }
        yield break;
    }

    /// <summary>
    /// Draws a red cross centred on this object, each arm selectDistance long, for seeing the
    /// selection range in the editor.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(base.transform.position - Vector3.up * selectDistance * 0.5f, base.transform.position + Vector3.up * selectDistance * 0.5f);
        Gizmos.DrawLine(base.transform.position - Vector3.right * selectDistance * 0.5f, base.transform.position + Vector3.right * selectDistance * 0.5f);
    }
}
