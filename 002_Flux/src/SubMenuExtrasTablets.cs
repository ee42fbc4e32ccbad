/*
 * Builds the extras menu of tablet notes and handles it: items sorted into category grids, label
 * highlighting, back input, and opening notes in popups. Show and ShowPanel call InitNotes, which
 * on its first run takes items from the pool or from the template, puts each into the grid of its
 * first matching tag, then locks or unlocks them and writes the found/total text. Later runs only
 * refresh text and lock state when the language has changed. Update highlights the label of the
 * grid holding the selection, and frameLock keeps Update idle while a tablet popup is open and for
 * two frames after. Opening an item shows a popup, marks the note read, saves the profile and
 * hides the parent canvas; OnClosed undoes this and reselects the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SubMenuExtrasTablets : SubMenuExtrasTabletBase
{
	public GridLayoutGroup factsGroup;
    public GridLayoutGroup folkloreGroup;
    public GridLayoutGroup letterGroup;
    public GridLayoutGroup diaryGroup;
    public GridLayoutGroup fieldTripGroup;
    public GridLayoutGroup bioGroup;
    public GridLayoutGroup tutorialsGroup;
    /// <summary>
    /// Order matters: index i here matches labelGlows, labelImages and labelTxts at i, sets the
    /// up/down navigation order, and the first and last entries drive the edge scrolling in
    /// ScrollTo.
    /// </summary>
    public GridLayoutGroup[] contentLayoutGroups;
	public GameObject[] labelGlows;
	public Image[] labelImages;
	public Text[] labelTxts;
	public Color normalLabelColor;
	public Color highlightLabelColor;
	public UIScroller scroller;
	public ScrollRect scrollRect;
	public TabletMenuItem tabletTemplate;
	public Text progressTxt;
	/// <summary>
	/// Moved into pooledMediaObjects in Awake, so these scene items are used before any new copy of
	/// tabletTemplate is instantiated.
	/// </summary>
	public TabletMenuItem[] defaultObjectPool;

	/// <summary>
	/// Filled lazily on the first Update that has a selection, and never rebuilt after that.
	/// </summary>
	private Transform[] contentLayoutTransforms;
    /// <summary>
    /// Null until InitNotes first loads; the language check in InitNotes reads .Value, which relies
    /// on the first-load block having set it.
    /// </summary>
    private SystemLanguage? loadedLanguage;
    /// <summary>
    /// Set from List.IndexOf, so it is -1 when the item is not in activeMediaObjects.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Update sets this to 2 while a TabletPopup exists and counts it down afterwards; CanHide
    /// refuses while it is above zero.
    /// </summary>
    private int frameLock;
    /// <summary>
    /// Both counters only grow during the first load in InitNotes and feed the progress text.
    /// </summary>
    private int unlockCount;
    private int totalCount;
    private bool loaded;

	private List<TabletMenuItem> activeMediaObjects = new List<TabletMenuItem>();
	private List<TabletMenuItem> pooledMediaObjects = new List<TabletMenuItem>();

	#region Event

	/// <summary>
	/// Raised from OnClosed each time a popup opened from this panel closes.
	/// </summary>
	public event Action OnNoteRead;

	#endregion

	private void Awake()
	{
		pooledMediaObjects.AddRange(defaultObjectPool);
	}

	#region Show/Hide

	public override void Show()
	{
		// InitNotes runs here, before the coroutine starts, so the grids already hold items when
		// DelayedShow picks the first one to select.
		base.Show();
		
		if (MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();

		// double check data is initialised.
		InitNotes();

		StartCoroutine(DelayedShow());
	}

	public void OnEnable()
	{
		TriggerTranslationUpdate();
	}

	public void TriggerTranslationUpdate()
	{
		LanguageUtils.ApplyOverrideFont(progressTxt);
	}

	// weird as this gets called as part of the parent animation, while we want to do our own when we show and hide...
	public override void Hide()
	{
		if (SceneManagerAssetBundle<TabletPopup>.ExistsOrHidden)
			SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed -= OnClosed;

		base.Hide();
	}

	/// <summary>
	/// Waits out the frames in which the parent canvas is inactive, then one more frame for layout,
	/// before it resets scrolling and selection.
	/// </summary>
	private IEnumerator DelayedShow()
	{
		while (parentCanvas != null && !parentCanvas.gameObject.activeSelf)
		{
			if (MainMenuSoundManager.Instance != null)
				MainMenuSoundManager.Instance.NotifyBlockForOneFrame();

			yield return null;
		}

		if (MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();

		// ok so we need to wait a frame for the ScrollRect's rectTransform.rect to have its width available, or our calls to scroller.SetHorizontalPosition do nothing
		yield return null;

		if (MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();

		// 1 is the top and 0 the bottom, the same values ScrollTo uses for the first and last grid
		// items.
		scroller.SetVerticalPosition(1);
		scroller.SetHorizontalPosition(0);

		// select first item for control
		if (contentLayoutGroups.Length > 0 && contentLayoutGroups[0].transform.childCount > 0)
		{
			// Falls back to the first active item only when the first grid is empty or no grids
			// are assigned.
			EventSystem.current.SetSelectedGameObject(contentLayoutGroups[0].transform.GetChild(0).gameObject);
		}
		else if (activeMediaObjects.Count > 0)
		{
			EventSystem.current.SetSelectedGameObject(activeMediaObjects[0].gameObject);
		}
	}

	/// <summary>
	/// The same setup as Show, but done in this frame without waiting. When a TabletPopup is
	/// already open, the pause menu is faded out and the scroller hidden so the popup stays in
	/// front.
	/// </summary>
	public override void ShowPanel()
	{
		gameObject.SetActive(true);
		ShowTransition();
		InitNotes();

		// select first item for control
		if (contentLayoutGroups.Length > 0 && contentLayoutGroups[0].transform.childCount > 0)
		{
			EventSystem.current.SetSelectedGameObject(contentLayoutGroups[0].transform.GetChild(0).gameObject);
		}
		else if (activeMediaObjects.Count > 0)
		{
			EventSystem.current.SetSelectedGameObject(activeMediaObjects[0].gameObject);
		}

		scroller.SetVerticalPosition(1);
		scroller.SetHorizontalPosition(0);

		if (SceneManagerAssetBundle<TabletPopup>.Exists)
		{
			if (SceneManagerAssetBundle<PauseMenu>.Exists)
				SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 0.0f;

            scroller.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Unsubscribes from the popup first so a later close does not run OnClosed on an inactive
	/// panel.
	/// </summary>
	public override void HidePanel()
	{
		if (SceneManagerAssetBundle<TabletPopup>.ExistsOrHidden)
			SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed -= OnClosed;

		gameObject.SetActive(false);
	}

	public override bool CanHide()
	{
		// Blocks hiding while a popup is open and for the frames that frameLock still counts after
		// it closes.
		return !SceneManagerAssetBundle<TabletPopup>.Exists && frameLock <= 0;
	}

	#endregion

	#region Update

	protected override void Update()
	{
		// Holding frameLock at 2 means that after the popup closes, Update returns early on two
		// more frames (2→1, 1→0) and runs fully on the third. This keeps input from the close
		// being read as back.
		if (SceneManagerAssetBundle<TabletPopup>.Exists)
		{
			frameLock = 2;
			return;
		}
		else
		{
			if (frameLock > 0)
			{
				frameLock--;

                return;
			}
		}

		base.Update();

		// check if our scroll region has moved
		scroller.RecalculateSizes(false);

		// check if the selected object has changed
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
		{
			GameObject glowItem = null;
	        Text textItem = null;
	        Image imageItem = null;

			// check if it is one of our menu options
	        Transform t = EventSystem.current.currentSelectedGameObject.transform;
	        int idx = -1;
	        
            // Built here rather than in Awake, so the transforms are read only once the groups are
            // used.
            if (contentLayoutTransforms == null)
            {
                contentLayoutTransforms = new Transform[contentLayoutGroups.Length];

                for (int i = 0; i < contentLayoutGroups.Length; i++)
                {
                    contentLayoutTransforms[i] = contentLayoutGroups[i].transform;
                }
            }

	        // Only direct children of a grid match; a selected object nested deeper, or outside
	        // the grids, leaves idx at -1.
	        for (int i = 0; i < contentLayoutTransforms.Length; i++)
	        {
	            if (t.parent == contentLayoutTransforms[i])
	            {
	            	idx = i;
	            }
	        }

			// When idx is -1 the label states from the last frame are kept, so the last
			// highlighted category stays lit while focus is elsewhere.
			if (idx >= 0)
			{
	        	glowItem = labelGlows[idx];
	        	textItem = labelTxts[idx];
	        	imageItem = labelImages[idx];
			}

			// if so. then activate its glow, update its text highlight, and deactivate the rest
	        if (glowItem != null && !glowItem.activeSelf)
				glowItem.SetActive(true);

			if (textItem != null)
				textItem.color = highlightLabelColor;

			if (imageItem != null)
				imageItem.color = highlightLabelColor;

			// The other labels are reset only when a match was found, so exactly one category
			// shows as highlighted.
			if (idx >= 0)
			{
				for (int i = 0; i < labelGlows.Length; i++)
				{
					if (i != idx)
						labelGlows[i].SetActive(false);
				}

				for (int i = 0; i < labelTxts.Length; i++)
				{
					if (i != idx)
						labelTxts[i].color = normalLabelColor;
				}	

                for (int i = 0; i < labelImages.Length; i++)
				{
					if (i != idx)
						labelImages[i].color = normalLabelColor;
				}
			}
        }
		
		// check if we're clicking back for this panel
        if (parent != null && !parent.IsTransitioning && parent.ActiveState == this && !SceneManagerAssetBundle<TabletPopup>.Exists && 
			(SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Menu, false)))
        {
            if (MainMenuSoundManager.Instance != null)
				MainMenuSoundManager.Instance.PlayBack(false);

			// The parent state is cleared through a coroutine rather than directly, so it happens
			// after this frame's input handling.
			StartCoroutine(DelayedClearParentState());
        }
	}

	public void OnCloseBtnClick()
	{
		SceneManagerAssetBundle<PauseMenu>.Instance.ClosePanel();
	}

	#endregion

	#region Scroller

	/// <summary>
	/// Items in the top row of the first grid snap the view fully to the top, and items in the
	/// bottom row of the last grid snap it fully to the bottom. Any other item scrolls just enough
	/// to be seen.
	/// </summary>
	public override void ScrollTo(object obj)
	{
		TabletMenuItem item = (TabletMenuItem)obj;
		
		// force scroll to absolute top/bottom if close to the edges
		bool scrollNormally = true;

		if (contentLayoutGroups.Length > 0)
		{
			if (item.transform.parent == contentLayoutGroups[0].transform)
			{
				// Compares world y with the grid's first child, so every item sharing that row
				// counts; for example, with four columns the first four items all scroll to 1.
				if (Mathf.Approximately(item.transform.position.y, contentLayoutGroups[0].transform.GetChild(0).position.y))
				{
					scroller.ScrollToVertical(1);
					scrollNormally = false;
				}
			}
			else if (item.transform.parent == contentLayoutGroups[contentLayoutGroups.Length-1].transform)
			{
				// Uses the y of the grid's last child, so any item on the bottom row scrolls to 0,
				// even in a row that is not full.
				if (Mathf.Approximately(item.transform.position.y, contentLayoutGroups[contentLayoutGroups.Length-1].transform.GetChild(contentLayoutGroups[contentLayoutGroups.Length-1].transform.childCount-1).position.y))
				{
					scroller.ScrollToVertical(0);
					scrollNormally = false;
				}
			}
		}

		if (scrollNormally)
			scroller.ScrollTo(item.transform as RectTransform);
	}

	public override void ShowTransition()
	{
		base.ShowTransition();
	}

	public override void OnShowTransitionComplete()
	{
		base.OnShowTransitionComplete();
	}

	#endregion

	#region Tablet Menu

	public override ScrollRect ScrollRect { get { return scrollRect; } }

	public override void OpenTablet(object itemObj)
	{
		TabletMenuItem item = (TabletMenuItem)itemObj;
		
		// constant list that we don't reinit, so we can just get away with this
		currentIndex = activeMediaObjects.IndexOf(item);
		
		// pop open the tablet popup to this index
        SceneManagerAssetBundle<TabletPopup>.Instance.OpenTabletIndex(item.note.id);
		// Removing before adding keeps a single subscription when several tablets are opened in
		// turn.
		SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed -= OnClosed;
		SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed += OnClosed;
        
		// mark as read
		item.SetRead(true);
        
		NoteManager.Instance.MarkRead(item.note.id);

		// save progress after read
		if (UnlockManager.Instance.Profile != null)
			UnlockManager.Instance.Profile.Save();

		if (SceneManagerAssetBundle<PauseMenu>.Exists)
			SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 0.0f;

		// hide this panel as we want to start our close timers from exactly that time
		HideParentCanvas(SceneManagerAssetBundle<TabletPopup>.Instance.CloseDelay);
	}

    /// <summary>
    /// Opens by note id. ConceptArt and LocationPhoto notes go to MediaPopup with time left at 0.
    /// All others, including an id with no note, go to TabletPopup and use its CloseDelay.
    /// </summary>
    public void OpenTablet(string id)
    {
        float time = 0;
		Note note = NoteManager.Instance.GetNote(id);

		if (note != null && (note.noteType == NoteType.ConceptArt || note.noteType == NoteType.LocationPhoto))
		{
			SceneManagerResource<MediaPopup>.Instance.OpenMedia(id);
            SceneManagerResource<MediaPopup>.Instance.SetArrowsVisible(false);
            SceneManagerResource<MediaPopup>.Instance.OnClosed -= OnClosed;
			SceneManagerResource<MediaPopup>.Instance.OnClosed += OnClosed;
		}
		else
		{
			// pop open the tablet popup to this index
			SceneManagerAssetBundle<TabletPopup>.Instance.OpenTabletIndex(id);
			SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed -= OnClosed;
			SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed += OnClosed;

			time = SceneManagerAssetBundle<TabletPopup>.Instance.CloseDelay;
		}
        
		// mark as read
		NoteManager.Instance.MarkRead(id);
        
        // save progress after read
		if (UnlockManager.Instance.Profile != null)
			UnlockManager.Instance.Profile.Save();

		// Only the first item with this id is marked read; notes with no menu item are still
		// marked read in NoteManager above.
		for (int i = 0; i < activeMediaObjects.Count; i++)
		{
			if (activeMediaObjects[i].note.id == id)
			{
				activeMediaObjects[i].SetRead(true);
				break;
			}
		}

		if (SceneManagerAssetBundle<PauseMenu>.Exists)
			SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 0.0f;

		// hide this panel as we want to start our close timers from exactly that time
		HideParentCanvas(time);
    }

	#endregion

	#region Callbacks

	private void OnClosed(string noteId)
    {
		if (MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();

        if (SceneManagerAssetBundle<PauseMenu>.Exists)
        {
            // When the pause menu should return to the game, it resumes instead of fading back in.
            if (SceneManagerAssetBundle<PauseMenu>.Instance.ShouldGoBackToGame)
                SceneManagerAssetBundle<PauseMenu>.Instance.OnResumeGame();
            else
            	SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 1.0f;
        }

        // Re-enables the canvas component turned off through HideParentCanvas when the popup
        // opened.
        if (parentCanvas != null)
			parentCanvas.enabled = true;

		if (OnNoteRead != null)
			OnNoteRead();

		// Selection is restored in a coroutine so that it happens after the closing frame.
		StartCoroutine(DelayedSelectionItem(noteId));
    }

	protected override void ForceSelectItem(string id)
    {
		if (EventSystem.current != null)
		{
			// There is no break, so if two items share an id, the last one ends up selected.
			for (int i = 0; i < activeMediaObjects.Count; i++)
			{
				if (activeMediaObjects[i].note.id == id)
					EventSystem.current.SetSelectedGameObject(activeMediaObjects[i].gameObject);
			}
		}
	}

	#endregion

	#region Populate Data

	/// <summary>
	/// The full build runs only once per instance, since loaded is never cleared here. On later
	/// calls only the language check at the end can do any work.
	/// </summary>
	private void InitNotes()
	{
		// init content
        if (!loaded)
        {
			loaded = true;
			
            NoteManager manager = NoteManager.Instance;
            List<Note> noteList = manager.GetNoteList(NoteType.Tablet, false);
            
			// Each active item goes back under this panel, inactive and unhighlighted, so it can
			// be reused below.
			if (activeMediaObjects.Count > 0)
			{
				// disable any previous notes, and assign as available for pool
				for (int i = 0; i < activeMediaObjects.Count; i++)
				{
					activeMediaObjects[i].highlightObj.SetActive(false);
					activeMediaObjects[i].gameObject.SetActive(false);
					activeMediaObjects[i].transform.SetParent(transform, false);
					pooledMediaObjects.Add(activeMediaObjects[i]);
				}

				activeMediaObjects.Clear();
			}

            for (int i = 0; i < noteList.Count; i++)
            {
				if (!noteList[i].showInMenus)
					continue;

				// The parent canvas stays inactive while items are moved between grids and is
				// turned on again after the loop.
				if (parentCanvas != null)
					parentCanvas.gameObject.SetActive(false);

				bool unlocked = manager.GetUnlocked(noteList[i].id);

                // Notes hidden while locked and not yet unlocked get no item, so they are counted
                // in neither total.
                if (noteList[i].showLabelWhenLocked || noteList[i].showWhenLocked || unlocked)
                {
					TabletMenuItem newTablet = null;

					// use a pooled object if available
					if (pooledMediaObjects.Count > 0)
					{
						// Taking from the front keeps defaultObjectPool items in order before any
						// recycled or new ones.
						newTablet = pooledMediaObjects[0];
						pooledMediaObjects.RemoveAt(0);
					}
					else
					{
						newTablet = Instantiate(tabletTemplate);
					}

					activeMediaObjects.Add(newTablet);

					newTablet.note = noteList[i];

					if (newTablet.highlightObj != null)
						newTablet.highlightObj.SetActive(false);

					// The first matching tag wins, checked in this order: fact with image,
					// folklore, letter, diary, field trip, bio, tutorial. For example, a note
					// tagged both letter and diary goes to letterGroup. Notes with none of these
					// tags go to factsGroup with the plain fact sprite.
					if (noteList[i].HasTag(newTablet.factWithImageTag))
					{
                        newTablet.transform.SetParent(factsGroup.transform, false);

                        newTablet.iconImg.sprite = newTablet.factWithImageSprite;
					}
					else if (noteList[i].HasTag(newTablet.folkloreTag))
					{
                        newTablet.transform.SetParent(folkloreGroup.transform, false);

                        newTablet.iconImg.sprite = newTablet.folkloreSprite;
                    }
					else if (noteList[i].HasTag(newTablet.letterTag))
					{
                        newTablet.transform.SetParent(letterGroup.transform, false);

                        newTablet.iconImg.sprite = newTablet.letterSprite;
                    }
					else if (noteList[i].HasTag(newTablet.diaryTag))
					{
                        newTablet.transform.SetParent(diaryGroup.transform, false);

                        newTablet.iconImg.sprite = newTablet.diarySprite;
                    }
					else if (noteList[i].HasTag(newTablet.fieldTripTag))
					{
                        newTablet.transform.SetParent(fieldTripGroup.transform, false);

                        newTablet.iconImg.sprite = newTablet.fieldTripSprite;
                    }
					else if (noteList[i].HasTag(newTablet.bioTag))
					{
                        newTablet.transform.SetParent(bioGroup.transform, false);

                        newTablet.iconImg.sprite = newTablet.bioSprite;
                    }
					else if (noteList[i].HasTag(newTablet.tutorialTag))
					{
						newTablet.transform.SetParent(tutorialsGroup.transform, false);

						newTablet.iconImg.sprite = newTablet.tutorialSprite;
					}
					else
					{
                        newTablet.transform.SetParent(factsGroup.transform, false);

                        newTablet.iconImg.sprite = newTablet.factSprite;
                    }

					newTablet.gameObject.SetActive(true);

					// Counts every item built, locked ones included, so it is the denominator of
					// "Found: x/y".
					totalCount++;
                }
            }

			if (parentCanvas != null)
				parentCanvas.gameObject.SetActive(true);

			// only now unlock/lock - this is so we don't unlock before it gets added to the group because layoutgroup listens to activeSelf on the git object
			for (int i = 0; i < activeMediaObjects.Count; i++)
			{
				TabletMenuItem item = activeMediaObjects[i];

				bool unlocked = manager.GetUnlocked(item.note.id);

				// Read state is applied only to items whose label is shown; fully hidden locked
				// items are locked with no read state set.
				if (unlocked || item.note.showLabelWhenLocked)
				{
					if (unlocked)
					{
						item.Unlock();

						unlockCount++;
					}
					else
					{
						item.Lock();
					}

					item.SetRead(manager.HasRead(item.note.id));
				}
				else
				{
					item.Lock();
				}

				// ensure all are always native size
				item.iconImg.SetNativeSize();
			}

			// update UI
			loadedLanguage = LanguageUtils.CurrentLanguage;
			// With 3 unlocked out of 10 built, this shows "Found: 3" in the light colour followed
			// by "/10" in the darker one.
			progressTxt.text = "<color=#FFF2C9>" + LanguageUtils.GetTranslation("COMMON_LABEL_FOUND", "Found:") + " " + unlockCount + "</color><color=#8e7c63>/" + totalCount + "</color>";

			// hide our template now
			tabletTemplate.gameObject.SetActive(false);
	
			// force layoutgroup updates and then the layout
			scroller.RecalculateSizes(true);

	        // recalc nav for each content group
	        for (int i = 0; i < contentLayoutGroups.Length; i++)
	        {
	            // Empty grids get no navigation, and GetPrevGroup/GetNextGroup skip over them, so
	            // up/down moves straight across empty categories.
	            if (contentLayoutGroups[i].transform.childCount > 0)
					StartCoroutine(SetNavigation(contentLayoutGroups[i], GetPrevGroup(contentLayoutGroups[i]), GetNextGroup(contentLayoutGroups[i]), null, null, null, null, i+1));
	        }
        }

		if (loadedLanguage.Value != LanguageUtils.CurrentLanguage)
		{
			// update UI
			loadedLanguage = LanguageUtils.CurrentLanguage;
			progressTxt.text = "<color=#FFF2C9>" + LanguageUtils.GetTranslation("COMMON_LABEL_FOUND", "Found:") + " " + unlockCount + "</color><color=#8e7c63>/" + totalCount + "</color>";

			NoteManager manager = NoteManager.Instance;
            List<Note> noteList = NoteManager.Instance.GetNoteList(NoteType.Tablet, false);
			
			if (activeMediaObjects.Count > 0)
			{
				// missingCount shifts noteList indices onto activeMediaObjects. For example, with
				// noteList [A hidden, B, C] and items [B, C]: A adds 1, then B at i=1 maps to item
				// 0 and C at i=2 maps to item 1.
				int missingCount = 0;

				for (int i = 0; i < noteList.Count; i++)
				{
					if (!noteList[i].showInMenus)
					{
						missingCount++;
						continue;
					}

					bool unlocked = manager.GetUnlocked(noteList[i].id);

					// Relies on activeMediaObjects holding items in noteList order. A note unlocked
					// after the items were built has no item, so a note without a matching item at
					// this index is counted as missing and skipped.
					if (i - missingCount >= activeMediaObjects.Count || activeMediaObjects[i-missingCount].note.id != noteList[i].id)
					{
						missingCount++;
						continue;
					}

					TabletMenuItem item = activeMediaObjects[i-missingCount];
					// The item takes the Note instance from the freshly fetched list, which
					// GetNoteList returned in the new language.
					item.note = noteList[i];

					if (unlocked)
					{
						item.Unlock();
					}
					else
					{
						item.Lock();
					}
				}
			}
		}
	}

	#endregion

	#region Group Functions

	/// <summary>
	/// The loop starts at 1, so the first grid, or a grid not in the array, has no previous grid.
	/// Empty grids are skipped by recursion: with [facts, folklore (empty), letter], asking from
	/// letter reaches folklore, which is empty, and returns facts.
	/// </summary>
	protected override GridLayoutGroup GetPrevGroup(GridLayoutGroup contentGroup)
	{
		GridLayoutGroup prevGroup = null;
		for (int i = 1; i < contentLayoutGroups.Length; i++)
		{
			if (contentGroup == contentLayoutGroups[i])
			{
				prevGroup = contentLayoutGroups[i-1];
				break;
			}
		}

		if (prevGroup == null)
		{
			return null;
		}
		else if (prevGroup.transform.childCount == 0)
		{
			return GetPrevGroup(prevGroup);
		}
		else
		{
			return prevGroup;
		}
	}

	/// <summary>
	/// Mirrors GetPrevGroup. The loop stops one short of the end, so the last grid gets null, and
	/// an empty next grid is skipped by recursion toward the end of the array.
	/// </summary>
	protected override GridLayoutGroup GetNextGroup(GridLayoutGroup contentGroup)
	{
		GridLayoutGroup nextGroup = null;
		for (int i = 0; i < contentLayoutGroups.Length-1; i++)
		{
			if (contentGroup == contentLayoutGroups[i])
			{
				nextGroup = contentLayoutGroups[i+1];
				break;
			}
		}

		if (nextGroup == null)
		{
			return null;
		}
		else if (nextGroup.transform.childCount == 0)
		{
			return GetNextGroup(nextGroup);
		}
		else
		{
			return nextGroup;
		}
	}

	#endregion
}
