/*
 * Builds and runs a scrollable grid of weapon notes taken from NoteManager, and opens a tablet
 * popup when an entry is chosen. Show and ShowPanel both call InitNotes. Its first call fills the
 * grid, and later calls only refresh titles, lock state and the progress label when the language
 * has changed. Opening an entry marks it read, saves the profile, hides the scroller and fades the
 * pause menu. The popup's OnClosed callback undoes that, raises OnNoteRead and reselects the
 * entry. While the popup is open, and for two frames after it closes, Update ignores input and
 * CanHide returns false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

using Rewired.UI.ControlMapper;

public class SubMenuExtrasWeapons : SubMenuExtrasTabletBase
{
	public GridLayoutGroup contentGroup;
	public UIScroller scroller;
	
	public ScrollRect scrollRect;
	
	public WeaponMenuItem tabletTemplate;
	public DynamicScrollRect<WeaponMenuItem> tabletList;
	
	public Text progressTxt;
	
	/// <summary>
	/// Set on the first InitNotes call, so the grid is built only once per instance.
	/// </summary>
	private bool loaded;
	/// <summary>
	/// Set in the same InitNotes pass that sets loaded, so the later read of .Value in InitNotes
	/// always finds a value.
	/// </summary>
	private SystemLanguage? loadedLanguage = null;
	private int currentIndex;
	/// <summary>
	/// Update sets this to 2 while the popup exists and counts it down once per frame afterwards,
	/// so the first two frames after closing handle no input and block hiding.
	/// </summary>
	private int frameLock;
	
	/// <summary>
	/// Counted only while the grid is first built. It is shown with totalCount in progressTxt as
	/// "Found: unlocked/total".
	/// </summary>
	private int unlockCount;
	private int totalCount;
	
	public event System.Action OnNoteRead;
	
	public override void Show()
	{
		base.Show();
		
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
	
	public override void Hide()
	{
		if(SceneManagerAssetBundle<TabletPopup>.ExistsOrHidden)
			SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed -= OnClosed;
		
		base.Hide();
	}
	
	/// <summary>
	/// Waits while the parent canvas is inactive, then waits one more frame, muting menu sounds on
	/// each of those frames. It then resets the scroll position and selects the first entry.
	/// </summary>
	private IEnumerator DelayedShow()
	{
		while(parentCanvas != null && !parentCanvas.gameObject.activeSelf)
		{
			if(MainMenuSoundManager.Instance != null)
				MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
			
			yield return null;
		}
		
		if(MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
		
		yield return null;

		if(MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
		
		scroller.SetVerticalPosition(1.0f);
		scroller.SetHorizontalPosition(0);
		EventSystem.current.SetSelectedGameObject(tabletList[0].gameObject);
	}
	
	public override void ShowPanel()
	{
		gameObject.SetActive(true);
		
		ShowTransition();
		
		InitNotes();
		
		if(tabletList.Count > 0)
			EventSystem.current.SetSelectedGameObject(tabletList[0].gameObject);
		
		// If a popup is already open when the panel appears, hide the scroller and fade the pause
		// menu, as OpenTablet does.
		if(SceneManagerAssetBundle<TabletPopup>.Exists)
		{
			if(SceneManagerAssetBundle<PauseMenu>.Exists)
				SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 0;
			
			scroller.gameObject.SetActive(false);
		}
	}
	
	public override void HidePanel()
	{
		if(SceneManagerAssetBundle<TabletPopup>.ExistsOrHidden)
			SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed -= OnClosed;
		gameObject.SetActive(false);
	}
	
	public override bool CanHide()
	{
		return !SceneManagerAssetBundle<TabletPopup>.Exists && frameLock <= 0;
	}
	
	protected override void Update()
	{
		if(SceneManagerAssetBundle<TabletPopup>.Exists)
		{
			frameLock = 2;
			return;
		}
		else if(frameLock > 0)
		{
			frameLock--;
			return;
		}
		
		base.Update();
		
		scroller.RecalculateSizes(false);
		
		if(parent != null && !parent.IsTransitioning && parent.ActiveState == this && !SceneManagerAssetBundle<TabletPopup>.Exists)
		{
			// Cancel or Menu backs out through the base DelayedClearParentState coroutine, after
			// the back sound.
			if(SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true) ||
				SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Menu, false))
			{
				if(MainMenuSoundManager.Instance != null)
					MainMenuSoundManager.Instance.PlayBack(false);
				
				StartCoroutine(DelayedClearParentState());
			}
		}
	}
	
	public void OnCloseBtnClick()
	{
		SceneManagerAssetBundle<PauseMenu>.Instance.ClosePanel();
	}
	
	public override void ScrollTo(object obj)
	{
		WeaponMenuItem item = (WeaponMenuItem)obj;
		scroller.ScrollTo(item.transform as RectTransform);
	}
	
	public override ScrollRect ScrollRect
	{
		get
		{
			return scrollRect;
		}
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
	/// Searches forward from the next entry for one that is not locked, then wraps to search from 0
	/// up to the current entry. Example: 5 entries, current 3, entry 4 locked, entry 0 unlocked
	/// gives 0. If nothing is found, currIndex is returned unchanged.
	/// </summary>
	public int GetNextTabletIndex(int currIndex)
	{
		// Forward list
		if(currIndex+1 < tabletList.Count)
		{
			for(int i = currIndex+1; i < tabletList.Count; i++)
			{
				if(!tabletList[i].IsLocked())
					return i;
			}
		}
		
		// Forward wrap
		if(currIndex > 0 && currIndex < tabletList.Count)
		{
			for(int i = 0; i < currIndex; i++)
			{
				if(!tabletList[i].IsLocked())
					return i;
			}
		}
		
		return currIndex;
	}
	
	/// <summary>
	/// Mirror of GetNextTabletIndex. It searches backward to 0, then from the last entry down to
	/// just past the current one. Example: 5 entries, current 1, entry 0 locked checks 4, 3 and 2
	/// in that order.
	/// </summary>
	public int GetPrevTabletIndex(int currIndex)
	{	
		// Reverse wrap
		if(currIndex > 0 && currIndex < tabletList.Count)
		{
			for(int i = currIndex-1; i >= 0; i--)
			{
				if(!tabletList[i].IsLocked())
					return i;
			}
		}
		
		// Reverse list
		if(currIndex+1 < tabletList.Count)
		{
			for(int i = tabletList.Count-1; i > currIndex; i--)
			{
				if(!tabletList[i].IsLocked())
					return i;
			}
		}
		
		return currIndex;
	}
	
	public override void OpenTablet(object obj)
	{
		WeaponMenuItem item = (WeaponMenuItem)obj;		
		currentIndex = tabletList.GetIndexOfItem(item);
		
		SceneManagerAssetBundle<TabletPopup>.Instance.OpenTabletIndex(item.noteId);
		// Removing before adding keeps exactly one OnClosed subscription, however often a tablet
		// is opened.
		SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed -= OnClosed;
		SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed += OnClosed;
		
		item.SetRead(true);
		NoteManager.Instance.MarkRead(item.noteId);

		// Saves right away so the read flag set above is stored in the profile.
		if(UnlockManager.Instance.Profile != null)
			UnlockManager.Instance.Profile.Save();
		
		
		if(SceneManagerAssetBundle<PauseMenu>.Exists)
			SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 0;
		
		scroller.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Opens by note id rather than by entry. Only the first entry whose noteId matches is marked
	/// read.
	/// </summary>
	public void OpenTablet(string id)
	{
		SceneManagerAssetBundle<TabletPopup>.Instance.OpenTabletIndex(id);
		SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed -= OnClosed;
		SceneManagerAssetBundle<TabletPopup>.Instance.OnClosed += OnClosed;
		
		NoteManager.Instance.MarkRead(id);

		if(UnlockManager.Instance.Profile != null)
			UnlockManager.Instance.Profile.Save();
		
		for(int i = 0; i < tabletList.Count; i++)
		{
			if(tabletList[i].noteId == id)
			{
				tabletList[i].SetRead(true);
				break;
			}
		}
		
		if(SceneManagerAssetBundle<PauseMenu>.Exists)
			SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 0;
		
		scroller.gameObject.SetActive(false);
	}
	
	private void OnClosed(string noteId)
	{
		if(SceneManagerAssetBundle<PauseMenu>.Exists)
		{
			// When the pause menu wants to return to the game, it resumes instead of showing the
			// pause menu again.
			if(SceneManagerAssetBundle<PauseMenu>.Instance.ShouldGoBackToGame)
			{
				SceneManagerAssetBundle<PauseMenu>.Instance.OnResumeGame();
			}
			else
			{
				SceneManagerAssetBundle<PauseMenu>.Instance.parentCanvasGroup.alpha = 1;
			}
		}
		
		scroller.gameObject.SetActive(true);
		
		if(OnNoteRead != null)
			OnNoteRead();
		
		// The entry is reselected through a base-class coroutine once the scroller is active
		// again.
		StartCoroutine(DelayedSelectionItem(noteId));
	}
	
	/// <summary>
	/// Only active entries are considered. The loop does not stop at a match, so if several entries
	/// match, the last one stays selected.
	/// </summary>
	protected override void ForceSelectItem(string id)
	{
		if(EventSystem.current != null)
		{
			for(int i = 0; i < tabletList.Count; i++)
			{
				if(tabletList[i].gameObject.activeSelf && tabletList[i].noteId == id)
					EventSystem.current.SetSelectedGameObject(tabletList[i].gameObject);
			}
		}
	}
	
	private void InitNotes()
	{
		if(!loaded)
		{
			loaded = true;
			
			NoteManager noteManager = NoteManager.Instance;
			var notes = noteManager.GetNoteList(NoteType.Weapon, false);
			
			// An existing list is cleared and reused rather than rebuilt.
			if(tabletList == null)
			{
				tabletList = new DynamicScrollRect<WeaponMenuItem>(tabletTemplate, contentGroup);
			}
			else
			{
				tabletList.ClearScrollRect();
			}
			
			// One item per note, so tabletList[i] always corresponds to notes[i].
			tabletList.SetItemCount(notes.Count);
			
			if(parent != null)
				tabletList.SetExplicitNavigation(null, null, null, null);
			
			for(int i = 0; i < notes.Count; i++)
			{
				// A title is set only when the note is unlocked or marked showLabelWhenLocked.
				// Other entries get only media and id and stay locked.
				if(notes[i].showLabelWhenLocked || noteManager.GetUnlocked(notes[i].id))
				{
					tabletList[i].title = notes[i].title;
					tabletList[i].mediaName = notes[i].mediaName;
					tabletList[i].noteId = notes[i].id;
					
					if(noteManager.GetUnlocked(notes[i].id))
					{
						tabletList[i].Unlock();
						unlockCount++;
					}
					else
						tabletList[i].Lock();
					
					tabletList[i].SetRead(noteManager.HasRead(notes[i].id));
				}
				else
				{
					tabletList[i].mediaName = notes[i].mediaName;
					tabletList[i].noteId = notes[i].id;
					
					tabletList[i].Lock();
					tabletList[i].SetRead(noteManager.HasRead(notes[i].id));	
				}
				
				if(!string.IsNullOrEmpty(tabletList[i].mediaName))
				{
					tabletList[i].SetContent(tabletList[i].mediaName);
				}
				
				// totalCount counts every note, locked or not. Example: 12 notes with 5 unlocked
				// produce "Found: 5/12", with "/12" in the second colour.
				totalCount++;
			}
			
			loadedLanguage = LanguageUtils.CurrentLanguage;
			progressTxt.text = "<color=#FFF2C9>" + LanguageUtils.GetTranslation("COMMON_LABEL_FOUND", "Found:") + " " + unlockCount + "</color><color=#8e7c63>/" + totalCount + "</color>";
			
			// Automatic navigation is used only when there is no parent. Otherwise explicit
			// navigation was cleared above.
			if(parent == null)
				tabletList.UpdateNavigation();
			
			// The template is hidden once its copies exist, so it does not appear as an extra
			// cell.
			tabletTemplate.gameObject.SetActive(false);
			
			scroller.RecalculateSizes(true);
		}
		
		// On a language change, the label is rebuilt and titles and lock state are refreshed for
		// notes with showInMenus. Read flags and the counts are left as they are.
		if(loadedLanguage.Value != LanguageUtils.CurrentLanguage)
		{
			loadedLanguage = LanguageUtils.CurrentLanguage;
			progressTxt.text = "<color=#FFF2C9>" + LanguageUtils.GetTranslation("COMMON_LABEL_FOUND", "Found:") + " " + unlockCount + "</color><color=#8e7c63>/" + totalCount + "</color>";
			
			NoteManager noteManager = NoteManager.Instance;
			var notes = NoteManager.Instance.GetNoteList(NoteType.Weapon, false);

			if(tabletList.Count > 0)
			{
				int list = 0;
				for(int i = 0; i < notes.Count; i++)
				{
					if(!notes[i].showInMenus)
					{
						list++;
					}
					else
					{
						bool unlocked = noteManager.GetUnlocked(notes[i].id);
								
						var tItem = tabletList[i];
						tItem.title = notes[i].title;

						if(unlocked)
						{
							tItem.Unlock();
						}
						else
						{
							tItem.Lock();
						}
					}
				}
			}
		}
	}
}
