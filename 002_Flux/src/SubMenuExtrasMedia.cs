/*
 * Shows the player's found image and video notes as tiles in four grid groups (cutscenes, concept
 * art, location videos, location photos) and opens a chosen tile in the shared MediaPopup. Show
 * and ShowPanel both call InitMedia, which builds the tiles from NoteManager once, reusing pooled
 * tiles, and afterwards only refreshes text when the language changes. Update keeps the group
 * label matching the current selection, and it waits while a popup is open through the shared
 * frameLock counter, which CanHide also checks. OpenTablet subscribes to the popup's events.
 * OnNext, OnPrev and OnClosed then handle paging between media, read state and the drones
 * achievement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using System;
using DarkTonic.MasterAudio;
using Rewired;

public class SubMenuExtrasMedia : SubMenuExtrasTabletBase
{
    /// <summary>
    /// Its timer is reset every frame a popup is open, in Update.
    /// </summary>
    public MainMenuIdleVideo idleVideo;
    /// <summary>
    /// Instantiated only when the pool has no tile left to hand out.
    /// </summary>
    public MediaMenuObj mediaTemplate;
    public GridLayoutGroup cutsceneContentGroup;
    public GridLayoutGroup artConceptGroup;
	public GridLayoutGroup locationVideoGroup;
	public GridLayoutGroup locationPhotoGroup;

    public GameObject cutsceneLabelGlow;
    public GameObject artLabelGlow;
    public GameObject locationVideoLabelGlow;
    public GameObject locationPhotoLabelGlow;
    public Text cutsceneLabelTxt;
    public Text artLabelTxt;
	public Text locationVideoLabelTxt;
	public Text locationPhotoLabelTxt;
    public Color normalLabelColor;
    public Color highlightLabelColor;

    public string errorSoundName = string.Empty;
    public string openSoundName = string.Empty;
    public UIScroller scroller;
    public ScrollRect scrollRect;
    public Text progressTxt;
    /// <summary>
    /// Tiles placed in the scene ahead of time; Awake moves them into the pool so InitMedia reuses
    /// them before creating any new ones.
    /// </summary>
    public MediaMenuObj[] defaultObjectPool;

    /// <summary>
    /// Tiles currently shown, in the order of NoteManager's note list as filtered by InitMedia;
    /// ScrollTo, ForceSelectItem and the paging handlers search this list by note id.
    /// </summary>
    private List<MediaMenuObj> activeMediaObjects = new List<MediaMenuObj>();
    /// <summary>
    /// Hidden tiles waiting for reuse; InitMedia takes from the front.
    /// </summary>
    private List<MediaMenuObj> pooledMediaObjects = new List<MediaMenuObj>();

    /// <summary>
    /// Null until the first InitMedia build, which sets it. Later calls compare it with the current
    /// language to decide whether text must be refreshed.
    /// </summary>
    private SystemLanguage? loadedLanguage;

    /// <summary>
    /// Index of the opened tile in activeMediaObjects, recorded by OpenTablet.
    /// </summary>
    private int currentIndex;

    /// <summary>
    /// Set to 2 each frame a popup exists, then counted down once per Update. Input and hiding wait
    /// until it reaches 0, so the frame a popup closes plus one more frame are skipped.
    /// </summary>
    private int frameLock;
    /// <summary>
    /// Image or video notes that are unlocked, against all image or video notes; together they form
    /// the "found" progress text.
    /// </summary>
    private int unlockCount;
    private int totalCount;
    /// <summary>
    /// Makes the full tile build in InitMedia run only once per component lifetime.
    /// </summary>
    bool loaded;

    /// <summary>
    /// Raised from OnClosed each time the media popup closes.
    /// </summary>
    public event Action OnNoteRead;

    void Awake()
    {  
        pooledMediaObjects.AddRange(defaultObjectPool);
    }
    
    /// <summary>
    /// Reapplies the override font whenever the panel becomes active again.
    /// </summary>
    public void OnEnable() { 
        TriggerTranslationUpdate();
    }

    //Translation settings trigger
    public void TriggerTranslationUpdate()
    {
        LanguageUtils.ApplyOverrideFont(progressTxt);
    }

    public override void Show()
    {
        // The selection is cleared before the tiles are rebuilt, so nothing stays selected that
        // InitMedia may move back to the pool.
        base.Show();
        EventSystem.current.SetSelectedGameObject(null);
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        }
        // InitMedia must run before DelayedShow so the first tile exists when it is selected.
        InitMedia();

        StartCoroutine(DelayedShow());
    }

    /// <summary>
    /// Waits until parentCanvas is active again, which InitMedia may have toggled, then one more
    /// frame. Only after that does it reset the scroll to top-left and select the first tile. The
    /// sound block is renewed on every waiting frame.
    /// </summary>
    IEnumerator DelayedShow()
    {
        while (parentCanvas != null && !parentCanvas.gameObject.activeSelf)
        {
            if (MainMenuSoundManager.Instance != null)
            {
                MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
            }
            yield return null;
        }

        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        }
        yield return null;
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        }

        // Vertical 1 is the top of the content and horizontal 0 the left edge.
        scroller.SetVerticalPosition(1f);
        scroller.SetHorizontalPosition(0f);

        if (activeMediaObjects.Count > 0)
            EventSystem.current.SetSelectedGameObject(activeMediaObjects[0].gameObject);
    }

    public override void Hide()
    {
        base.Hide();
    }

    /// <summary>
    /// Shows the panel without the Show delay: it builds media, selects the first tile and resets
    /// the scroll right away.
    /// </summary>
    public override void ShowPanel()
    {
        base.gameObject.SetActive(true);
        ShowTransition();
        if (MainMenuSoundManager.Instance != null)
        {
            MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        }
        InitMedia();
        if (activeMediaObjects.Count > 0)
            EventSystem.current.SetSelectedGameObject(activeMediaObjects[0].gameObject);

        scroller.SetVerticalPosition(1f);
        scroller.SetHorizontalPosition(0f);

        // When a media popup is already open at this point, the pause menu's canvas group and the
        // scroller are hidden so that only the popup is seen.
        if (SceneManagerResource<MediaPopup>.Exists)
        {
            if (SceneManagerAssetBundle<PauseMenu>.Exists)
                SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 0;
            scroller.gameObject.SetActive(false);
        }
    }

    public override void HidePanel()
    {
        base.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hiding is refused while a media popup is open or while the post-popup frame lock is still
    /// counting down.
    /// </summary>
    public override bool CanHide()
    {
        return !SceneManagerResource<MediaPopup>.Exists && frameLock <= 0;
    }

    protected override void Update()
    {	
		// While either popup exists, this panel takes no input or highlight updates. Only the
		// media popup also turns off the parent canvas; OnClosed turns it back on.
		if ( SceneManagerResource<MediaPopup>.Exists || SceneManagerResource<MessagePopup>.Exists )
        {
			if ( SceneManagerResource<MediaPopup>.Exists && parentCanvas != null && parentCanvas.enabled )
				parentCanvas.enabled = false;
				
            frameLock = 2;
            if (idleVideo != null)
                idleVideo.ResetTimer();
            if (MainMenuSoundManager.Instance != null)
            {
                MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
            }
            return;
        }

        // Example: the popup closes on frame N. Update then sees frameLock 2 and lowers it to 1,
        // on N+1 it lowers it to 0, and on N+2 normal handling resumes.
        if (frameLock > 0)
        {
            frameLock--;
            return;
        }
        
        base.Update();
        // Sizes are recalculated every frame that input is live.
        scroller.RecalculateSizes();

        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            GameObject selectedHighlight = null;
            Text selectedHighlightTxt = null;
            // The selected tile's parent transform tells which of the four groups holds it.
            Transform test = EventSystem.current.currentSelectedGameObject.transform;
            if (test.parent == cutsceneContentGroup.transform)
            {
                selectedHighlight = cutsceneLabelGlow;
                selectedHighlightTxt = cutsceneLabelTxt;
            }
            else if (test.parent == artConceptGroup.transform)
            {
                selectedHighlight = artLabelGlow;
                selectedHighlightTxt = artLabelTxt;
            }
			else if ( test.parent == locationVideoGroup.transform )
			{
				selectedHighlight = locationVideoLabelGlow;
				selectedHighlightTxt = locationVideoLabelTxt;
			}
			else if ( test.parent == locationPhotoGroup.transform )
			{
				selectedHighlight = locationPhotoLabelGlow;
				selectedHighlightTxt = locationPhotoLabelTxt;
			}

            // The glow and color of the selected tile's group are turned on first. Every other
            // group is then reset below. If the selection is outside all four groups, every glow
            // turns off and every label returns to the normal color.
            if (selectedHighlight != null && !selectedHighlight.activeSelf)
                selectedHighlight.SetActive(true);
            if (selectedHighlightTxt != null)
				selectedHighlightTxt.color = highlightLabelColor;

            if ( selectedHighlight != cutsceneLabelGlow && cutsceneLabelGlow.activeSelf )
                cutsceneLabelGlow.SetActive(false);
			if ( selectedHighlight != artLabelGlow && artLabelGlow.activeSelf )
                artLabelGlow.SetActive(false);
			if ( selectedHighlight != locationVideoLabelGlow && locationVideoLabelGlow.activeSelf )
                locationVideoLabelGlow.SetActive(false);
			if ( selectedHighlight != locationPhotoLabelGlow && locationPhotoLabelGlow.activeSelf )
                locationPhotoLabelGlow.SetActive(false);
            if ( selectedHighlightTxt != cutsceneLabelTxt )
                cutsceneLabelTxt.color = normalLabelColor;
			if ( selectedHighlightTxt != artLabelTxt )
                artLabelTxt.color = normalLabelColor;
			if ( selectedHighlightTxt != locationVideoLabelTxt )
                locationVideoLabelTxt.color = normalLabelColor;
			if ( selectedHighlightTxt != locationPhotoLabelTxt )
                locationPhotoLabelTxt.color = normalLabelColor;
        }

        // Back input counts only while this panel is the parent's active, non-transitioning state
        // and no media popup is open. The Cancel query passes true and the Menu query passes false
        // as the second argument.
        if (parent != null && !parent.IsTransitioning && parent.ActiveState == this &&
            !SceneManagerResource<MediaPopup>.Exists)
        {
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Menu, false))
            {
                
                
                if (MainMenuSoundManager.Instance != null)
                {
                    MainMenuSoundManager.Instance.PlayBack();
                }
                // The parent state is cleared by a coroutine rather than at once, after the back
                // sound has started.
                StartCoroutine(DelayedClearParentState());
            }
        }
    }

    /// <summary>
    /// Fills the four groups with tiles for image or video notes. It returns any active tiles to
    /// the pool and takes tiles from the pool or creates them. It then fills each tile's content,
    /// wires navigation between the groups and writes the progress text. Later calls skip the build
    /// and only refresh text if the language changed since the last build.
    /// </summary>
    void InitMedia()
    {
        if (!loaded)
        {
            loaded = true;
            unlockCount = 0;
            totalCount = 0;

            List<Note> notes = NoteManager.Instance.GetNoteList();
            List<Note> unlockedNotes = new List<Note>();
            for (int i = 0; i < notes.Count; i++)
            {
                // A tile is made for an image or video note that is unlocked or marked
                // showWhenLocked. The counts below use every image or video note. Example: 10 such
                // notes, 4 unlocked and 3 more shown while locked give 7 tiles and a progress of
                // 4/10.
                if ((Note.IsImage(notes[i].noteType) || Note.IsVideo(notes[i].noteType)) && (notes[i].showWhenLocked || NoteManager.Instance.GetUnlocked(notes[i].id)))
                    unlockedNotes.Add(notes[i]);

                if (Note.IsImage(notes[i].noteType) || Note.IsVideo(notes[i].noteType))
                {
                    totalCount++;
                    if (NoteManager.Instance.GetUnlocked(notes[i].id))
                        unlockCount++;
                }
            }

            // reset everything
            if (activeMediaObjects.Count > 0)
            {
                // Each tile is hidden, its highlight turned off and it is reparented under this
                // panel before it goes back to the pool. This keeps pooled tiles out of the grid
                // groups.
                for (int i = 0; i < activeMediaObjects.Count; i++)
                {
                    activeMediaObjects[i].highlightObj.SetActive(false);
                    activeMediaObjects[i].gameObject.SetActive(false);
                    activeMediaObjects[i].transform.SetParent(this.transform, false);
                    pooledMediaObjects.Add(activeMediaObjects[i]);
                }
                activeMediaObjects.Clear();
            }

            // The parent canvas stays inactive while tiles are reparented and activated, and is
            // turned back on before their content is set.
            if (parentCanvas != null)
                parentCanvas.gameObject.SetActive(false);
            for (int i = 0; i < unlockedNotes.Count; i++)
            {
                MediaMenuObj newObj = null;
                // Tiles are reused from the front of the pool. A new one is instantiated from the
                // template only when the pool is empty.
                if (pooledMediaObjects.Count > 0)
                {
                    newObj = pooledMediaObjects[0];
                    pooledMediaObjects.RemoveAt(0);
                }
                else
                {
                    newObj = Instantiate(mediaTemplate);
                }
                activeMediaObjects.Add(newObj);

                // The note type picks the grid group. A tile of any other image or video type
                // keeps the parent it already had.
                if (unlockedNotes[i].noteType == NoteType.Cutscene)
                {
                    newObj.transform.SetParent(cutsceneContentGroup.transform, false);
                }
                else if (unlockedNotes[i].noteType == NoteType.ConceptArt)
                {
                    newObj.transform.SetParent(artConceptGroup.transform, false);
                }
				else if ( unlockedNotes[i].noteType == NoteType.LocationVideo )
				{
					newObj.transform.SetParent( locationVideoGroup.transform, false);
				}
				else if ( unlockedNotes[i].noteType == NoteType.LocationPhoto )
				{
					newObj.transform.SetParent( locationPhotoGroup.transform, false);
				}
				
                newObj.gameObject.SetActive(true);

                // The tile keeps the note type and id, which later lookups use to find it again.
                newObj.noteType = unlockedNotes[i].noteType;
                newObj.noteId = unlockedNotes[i].id;
            }
            if (parentCanvas != null)
                parentCanvas.gameObject.SetActive(true);

            // set content AFTER we've attached the objects to the canvas
            for (int i = 0; i < activeMediaObjects.Count; i++)
            {
                MediaMenuObj newObj = activeMediaObjects[i];

                // Lock and read state come from NoteManager per tile, so a tile shown while locked
                // shows as locked.
                newObj.SetLocked(!NoteManager.Instance.GetUnlocked(newObj.noteId));
                newObj.SetRead(NoteManager.Instance.HasRead(newObj.noteId));

                Note note = NoteManager.Instance.GetNote(newObj.noteId);
                string resourceName = note.mediaName;
                string previewName = note.previewName;
                // When no preview name is set, one is derived from the media name. For example,
                // media "intro" gives preview "intro-preview". If both are empty, both stay empty.
                if (string.IsNullOrEmpty(previewName) && !string.IsNullOrEmpty(resourceName))
                {
                    previewName = resourceName + "-preview";
                }
                    
                newObj.SetContent(note.noteType, previewName, resourceName, note.title);
            }

            // Sizes are recalculated with true once all tiles are placed and filled, before
            // navigation is wired.
            scroller.RecalculateSizes(true);

            // Navigation is wired only for non-empty groups. Each one gets its nearest non-empty
            // neighbours, and the final argument is 1 to 4 in group order, handed to
            // SetNavigation.
            if (cutsceneContentGroup.transform.childCount > 0)
                StartCoroutine(SetNavigation(cutsceneContentGroup, GetPrevGroup(cutsceneContentGroup), GetNextGroup(cutsceneContentGroup), null, null, null, null, 1));
            if (artConceptGroup.transform.childCount > 0)
                StartCoroutine(SetNavigation(artConceptGroup, GetPrevGroup(artConceptGroup), GetNextGroup(artConceptGroup), null, null, null, null, 2));
			if ( locationVideoGroup.transform.childCount > 0 )
				StartCoroutine(SetNavigation(locationVideoGroup, GetPrevGroup(locationVideoGroup), GetNextGroup(locationVideoGroup), null, null, null, null, 3));
			if ( locationPhotoGroup.transform.childCount > 0 )
				StartCoroutine(SetNavigation(locationPhotoGroup, GetPrevGroup(locationPhotoGroup), GetNextGroup(locationPhotoGroup), null, null, null, null, 4));

			

            loadedLanguage = LanguageUtils.CurrentLanguage;
            // The progress line is two color spans: the translated "Found:" label with
            // unlockCount, then a slash and totalCount.
            progressTxt.text = "<color=#FFF2C9>" + LanguageUtils.GetTranslation("COMMON_LABEL_FOUND", "Found:")  + " " +  unlockCount + "</color>" + "<color=#8e7c63>/" + totalCount + "</color>";
        }

        // Safe to read the value here because the first build always sets loadedLanguage before
        // this check.
        if (loadedLanguage.Value != LanguageUtils.CurrentLanguage)
        {
            // The language changed since the last build: the progress text is rebuilt and every
            // tile's content is set again from its note. Lock state is refreshed, but read state
            // is not.
            loadedLanguage = LanguageUtils.CurrentLanguage;
            progressTxt.text = "<color=#FFF2C9>" + LanguageUtils.GetTranslation("COMMON_LABEL_FOUND", "Found:")  + " " + unlockCount + "</color>" + "<color=#8e7c63>/" + totalCount + "</color>";

			NoteManager noteManager = NoteManager.Instance;
            
            if (activeMediaObjects.Count > 0)
            {
                //just run through to set content else not refreshed in items
                
                for (int i = 0; i < activeMediaObjects.Count; i++)
                {
                    // Each tile looks up its own note by id, so the refresh follows the tiles
                    // made at the first build.
                    Note note = noteManager.GetNote(activeMediaObjects[i].noteId);
                    bool isUnlocked = noteManager.GetUnlocked(note.id);
                    
                    MediaMenuObj newObj = activeMediaObjects[i];
                    
                    string resourceName = note.mediaName;
                    string previewName = note.previewName;
                    if (string.IsNullOrEmpty(previewName) && !string.IsNullOrEmpty(resourceName))
                    {
                        previewName = resourceName + "-preview";
                    }
                        
                    newObj.SetContent(note.noteType, previewName, resourceName, note.title);
                    newObj.SetLocked(!isUnlocked);
                    
                    
                }
            }
        }
    }

    /// <summary>
    /// Items in the top row of the cutscene group snap the scroller to the top, and items in the
    /// bottom row of the location photo group snap it to the bottom. Every other item uses the
    /// scroller's own ScrollTo. A row is matched by comparing world Y with the group's first or
    /// last child, so any tile level with that child counts.
    /// </summary>
    public override void ScrollTo(object obj)
    {
        MediaMenuObj currentObj = (MediaMenuObj)obj;
        bool doLerp = true;
        if (currentObj.transform.parent == cutsceneContentGroup.transform)
        {
            if (Mathf.Approximately(currentObj.transform.position.y, cutsceneContentGroup.transform.GetChild(0).position.y))
            {
                scroller.ScrollToVertical(1f);
                doLerp = false;
            }
        }
		else if (currentObj.transform.parent == locationPhotoGroup.transform)
        {
            if (Mathf.Approximately(currentObj.transform.position.y, locationPhotoGroup.transform.GetChild(locationPhotoGroup.transform.childCount-1).position.y))
            {
                scroller.ScrollToVertical(0f);
                doLerp = false;
            }
        }

        if (doLerp)
            scroller.ScrollTo(currentObj.transform as RectTransform);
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
    /// Opens the tile's note in the MediaPopup, marks it read, saves all profiles and plays the
    /// open sound. A tile with an empty resourceName only logs an error.
    /// </summary>
    public override void OpenTablet(object obj)
    {
        MediaMenuObj currentObj = (MediaMenuObj)obj;
        if (!string.IsNullOrEmpty(currentObj.resourceName))
        {
            currentIndex = activeMediaObjects.IndexOf(currentObj);

            // Each handler is removed before it is added, so opening media many times leaves
            // exactly one subscription per event on the popup.
            SceneManagerResource<MediaPopup>.Instance.OnVideoEnd -= OnVideoEnd;
            SceneManagerResource<MediaPopup>.Instance.OnVideoEnd += OnVideoEnd;

            SceneManagerResource<MediaPopup>.Instance.OnVideoStart -= OnVideoStart;
            SceneManagerResource<MediaPopup>.Instance.OnVideoStart += OnVideoStart;

            SceneManagerResource<MediaPopup>.Instance.OnClosed -= OnClosed;
            SceneManagerResource<MediaPopup>.Instance.OnClosed += OnClosed;

            SceneManagerResource<MediaPopup>.Instance.OnNextMedia -= OnNext;
            SceneManagerResource<MediaPopup>.Instance.OnNextMedia += OnNext;

            SceneManagerResource<MediaPopup>.Instance.OnPreviousMedia -= OnPrev;
            SceneManagerResource<MediaPopup>.Instance.OnPreviousMedia += OnPrev;

            Note note = NoteManager.Instance.GetNote(currentObj.noteId);

            SceneManagerResource<MediaPopup>.Instance.OpenMedia(note);

            //showing arrows only if not a video, as cant navigate if inside a video
            SceneManagerResource<MediaPopup>.Instance.SetArrowsVisible(!Note.IsVideo(note.noteType));

            NoteManager.Instance.MarkRead(currentObj.noteId);
            currentObj.SetRead(true);
            // Read state is saved to profiles right after it changes, before the open sound plays.
            Singleton<UserProfilesManager>.Instance.SaveAll();
            
            if (!string.IsNullOrEmpty(openSoundName))
            {
                MasterAudio.PlaySoundAndForget(openSoundName);
            }
        }
        else
        {
            Debug.LogError("Media resource is null");
        }
    }

    public override ScrollRect ScrollRect {
        get {
            return scrollRect;
        }
    }
    
    /// <summary>
    /// Clears the selection and then selects the object one frame later. EventSystem ignores a
    /// request to select the object that is already selected, so clearing first makes sure the
    /// selection is applied again.
    /// </summary>
    IEnumerator DelayedForceSelect(GameObject go)
    {
        yield return null;
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(go);
    }

    /// <summary>
    /// Handles the popup closing. It turns the parent canvas back on, raises OnNoteRead, may award
    /// the drones achievement, and then starts DelayedSelectionItem with the closed note's id.
    /// </summary>
    void OnClosed(string noteId)
    {
        if (parentCanvas != null)
            parentCanvas.enabled = true;

        if (OnNoteRead != null)
        {
            OnNoteRead();
        }

        Note note = NoteManager.Instance.GetNote(noteId);
        if (note != null)
        {
            // Only closing a location video can award "drones", and only if that achievement is
            // not yet complete. Every note returned by GetNoteList(LocationVideo, false) must be
            // both unlocked and read. One that fails stops the check.
            if (note.noteType == NoteType.LocationVideo)
            {
                AchievementManager a = AchievementManager.GetInstance(Singleton<UserProfilesManager>.Instance.GetProfile(0));
                if (a != null)
                {
                    Achievement droneAchievement = a.GetAchievement("drones");
                    if (droneAchievement != null && droneAchievement.currentCount < droneAchievement.totalCount)
                    {
                        bool hasAllDrones = true;
                        List<Note> dronesNotes = NoteManager.Instance.GetNoteList(NoteType.LocationVideo, false);
                        for (int i = 0; i < dronesNotes.Count; i++)
                        {
                            if (!NoteManager.Instance.GetUnlocked(dronesNotes[i].id) || !NoteManager.Instance.HasRead(dronesNotes[i].id))
                            {
                                hasAllDrones = false;
                                break;
                            }
                        }
                        if (hasAllDrones)
                        {
                            a.SetCount("drones", 1);
                        }
                    }
                }
            }
        }
        
        StartCoroutine(DelayedSelectionItem(noteId));
    }
    
    /// <summary>
    /// Selects the tile whose note id matches. The loop does not stop at a match, so if several
    /// tiles match, the last one stays selected.
    /// </summary>
    protected override void ForceSelectItem(string id)
    {
        if (EventSystem.current != null)
        {
            for (int i = 0; i < activeMediaObjects.Count; i++)
            {
                if (activeMediaObjects[i].noteId == id)
                {
                    EventSystem.current.SetSelectedGameObject(activeMediaObjects[i].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Subscribed in OpenTablet. It has no body, so a video start needs no response from this
    /// panel.
    /// </summary>
    void OnVideoStart()
    {
    }

    /// <summary>
    /// Subscribed in OpenTablet. It has no body, so a video end needs no response from this panel.
    /// </summary>
    void OnVideoEnd()
    {
    }

    /// <summary>
    /// Moves the popup to the next unlocked note of the same type, in NoteManager's list order.
    /// This scans the full note list, not the tiles, so notes shown while locked are skipped. The
    /// target is marked read on its tile and in NoteManager, profiles are saved and the next-button
    /// flashes. If none is found, the error sound and a hard-click vibration play, but only when
    /// errorSoundName is set.
    /// </summary>
    void OnNext(string noteId)
    {
        bool flipped = false;
        List<Note> notes = NoteManager.Instance.GetNoteList();
        for (int i = 0; i < notes.Count; i++)
        {
            if (notes[i].id == noteId)
            {
                //flip to next media of the same type
                if (i + 1 < notes.Count)
                {
                    // The search goes forward from the note after the current one and stops at the
                    // first match. For example, in a list [cutscene A, art B, cutscene C (locked),
                    // cutscene D], next from A lands on D.
                    for (int j = i + 1; j < notes.Count; j++)
                    {
                        if (notes[j].noteType == notes[i].noteType && NoteManager.Instance.GetUnlocked(notes[j].id))
                        {
                            if (!string.IsNullOrEmpty(openSoundName))
                            {
                                MasterAudio.PlaySound(openSoundName);
                            }
                            Debug.Log("Going from type " + notes[i].noteType + " to " + notes[j].noteType);
                            flipped = true;
                            SceneManagerResource<MediaPopup>.Instance.SkipToMedia(notes[j].id);

                            for (int k = 0; k < activeMediaObjects.Count; k++)
                            {
                                if (activeMediaObjects[k].noteId == notes[j].id)
                                {
                                    activeMediaObjects[k].SetRead(true);
                                    break;
                                }
                            }

                            NoteManager.Instance.MarkRead(notes[j].id);
                            Singleton<UserProfilesManager>.Instance.SaveAll();
                            break;
                        }
                    }
                }
            }
        }
        // With no match and no error sound name, nothing plays and nothing flashes.
        if (!flipped && !string.IsNullOrEmpty(errorSoundName))
        {
            MasterAudio.PlaySound(errorSoundName);
            Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick);
        }
        else if (flipped)
        {
            SceneManagerResource<MediaPopup>.Instance.nextButtonFlash.Flash();
        }
    }

    /// <summary>
    /// Mirror of OnNext. It searches backward from the note before the current one for the nearest
    /// unlocked note of the same type and flashes the previous-button when it finds one.
    /// </summary>
    void OnPrev(string noteId)
    {
        bool flipped = false;
        List<Note> notes = NoteManager.Instance.GetNoteList();
        for (int i = 0; i < notes.Count; i++)
        {
            if (notes[i].id == noteId)
            {
                //flip to previous media of the same type
                if (i - 1 >= 0)
                {
                    // The search walks down to index 0 and stops at the first match, so the
                    // closest earlier note wins.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (notes[j].noteType == notes[i].noteType && NoteManager.Instance.GetUnlocked(notes[j].id))
                        {
                            if (!string.IsNullOrEmpty(openSoundName))
                            {
                                MasterAudio.PlaySound(openSoundName);
                            }
                            Debug.Log("Going from type " + notes[i].noteType + " to " + notes[j].noteType);
                            flipped = true;
                            SceneManagerResource<MediaPopup>.Instance.SkipToMedia(notes[j].id);

                            for (int k = 0; k < activeMediaObjects.Count; k++)
                            {
                                if (activeMediaObjects[k].noteId == notes[j].id)
                                {
                                    activeMediaObjects[k].SetRead(true);
                                    break;
                                }
                            }

                            NoteManager.Instance.MarkRead(notes[j].id);
                            Singleton<UserProfilesManager>.Instance.SaveAll();
                            break;
                        }
                    }
                }
            }
        }
        if (!flipped && !string.IsNullOrEmpty(errorSoundName))
        {
            MasterAudio.PlaySound(errorSoundName);
            Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick);
        }
        else if (flipped)
        {
            SceneManagerResource<MediaPopup>.Instance.prevButtonFlash.Flash();
        }
    }

    /// <summary>
    /// The groups run in the order cutscene, concept art, location video, location photo. This
    /// returns the nearest earlier group that has children, or null before the cutscene group.
    /// </summary>
    protected override GridLayoutGroup GetPrevGroup(GridLayoutGroup contentGroup)
    {
        GridLayoutGroup retGroup = null;
        if (contentGroup == cutsceneContentGroup)
        {
            retGroup = null;
        }
        else if (contentGroup == artConceptGroup)
        {
            retGroup = cutsceneContentGroup;
        }
		else if ( contentGroup == locationVideoGroup )
		{
			retGroup = artConceptGroup;
		}
		else if ( contentGroup == locationPhotoGroup )
		{
			retGroup = locationVideoGroup;
		}

        if (retGroup == null)
            return null;

        if (retGroup.transform.childCount == 0)
            return GetPrevGroup(retGroup);
        return retGroup;
    }

    /// <summary>
    /// Same order as GetPrevGroup, in the forward direction. It returns the nearest later group
    /// with children, or null after the location photo group.
    /// </summary>
    protected override GridLayoutGroup GetNextGroup(GridLayoutGroup contentGroup)
    {
        GridLayoutGroup retGroup = null;
        if (contentGroup == cutsceneContentGroup)
        {
            retGroup = artConceptGroup;
        }
        else if (contentGroup == artConceptGroup)
        {
			retGroup = locationVideoGroup;
        }
		else if ( contentGroup == locationVideoGroup )
		{
			retGroup = locationPhotoGroup;
		}
		else if ( contentGroup == locationPhotoGroup )
        {
            retGroup = null;
        }

        if (retGroup == null)
            return null;

        if (retGroup.transform.childCount == 0)
            return GetNextGroup(retGroup);
        return retGroup;
    }
}
