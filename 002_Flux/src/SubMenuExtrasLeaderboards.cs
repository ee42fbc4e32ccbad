/*
 * Drives a leaderboard sub-menu. Choosing a level item fetches the first page of ten global
 * entries for that board and, when the board allows it, the player's own score and rank. Each
 * download fills a memento that a coroutine polls, then writes into the fixed list of entry slots
 * or into the score and rank texts. The active loading overlay acts as a lock: click and paging
 * handlers refuse input while it shows. The itemsLoading counter makes the score coroutine wait
 * until entry loads finish, and Update maps Previous, Next and Right input onto paging and
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class SubMenuExtrasLeaderboards : MainMenuSubMenu
{
	public Text scoreText;
	public Text rankText;
	public Text leaderboardTitleText;
	public CanvasGroup currentRankCanvasGroup;
	public GameObject loadingObject;
	public List<LeaderboardLevelItem> leaderboardLevels = new List<LeaderboardLevelItem>();
	public List<LeaderboardItem> leaderboardList = new List<LeaderboardItem>();
	public string errorSound = string.Empty;
	/// <summary>
	/// Longest display name shown in an entry slot; longer names are cut to their first 16
	/// characters.
	/// </summary>
	public readonly int MAX_USERNAME_CHARS = 16;

	private Leaderboard activeBoard = null;
	/// <summary>
	/// Zero-based page index; page p requests entries p*10 to p*10+10, so page 2 asks for 20 to 30.
	/// </summary>
	private int currentPage = 0;
	private GameObject lastSelected = null;
	private LeaderboardLevelItem currentLeaderboardLevelItem = null;
	private bool boardsLoaded = false;
	private bool navigatableEntries = false;
	/// <summary>
	/// Number of entry slots filled by the last load, capped at the slot count; used to keep Right
	/// navigation on filled slots.
	/// </summary>
	private int populatedEntries = 0;
	/// <summary>
	/// Count of running load coroutines; ScoreLoaded polls it so the rank display is handled only
	/// after entry loads finish.
	/// </summary>
	private int itemsLoading = 0;
	/// <summary>
	/// Display name of the board whose rank was last shown; LeaderboardLoaded compares it to decide
	/// whether it may hide the overlay.
	/// </summary>
	private string activeRankBoardName = string.Empty;

	public override void Show()
	{
		base.Show();

		// Cleared so the first entry load leaves the overlay up until ScoreLoaded has set the rank
		// for the opened board.
		activeRankBoardName = string.Empty;

		// Ensure that the LeaderboardManager is initialized
		if(!LeaderboardManager.Instance.Initialized)
		{
			LeaderboardManager.Instance.Initialize();
		}

		// Reset text
		scoreText.text = "-";
		rankText.text = "-";

		if(leaderboardLevels.Count > 0)
		{
			// Set the default selected
			EventSystem.current.SetSelectedGameObject(leaderboardLevels[0].gameObject);
			currentLeaderboardLevelItem = leaderboardLevels[0];
			activeBoard = LeaderboardManager.Instance.GetLeaderboard(currentLeaderboardLevelItem.leaderboardName);
			if(activeBoard != null)
			{
				leaderboardTitleText.text = currentLeaderboardLevelItem.nameTxt.text;
				currentLeaderboardLevelItem.SetHighlighted(true);

				// The rank panel is hidden, not disabled, when the board gives no access to the
				// user's score.
				currentRankCanvasGroup.alpha = (activeBoard.CanAccessUserScore ? 1 : 0);

				LoadLeaderboard(activeBoard);
				if(activeBoard.CanAccessUserScore)
				{
					LoadScore(activeBoard);
				}
			}
		}
	}

	public void OnLeaderboardClick(LeaderboardLevelItem levelItem)
	{
		// While the overlay is active a load is in progress, so the click is rejected with the
		// error sound and a vibration instead of starting a second load.
		if(loadingObject.activeSelf)
		{
			if(!string.IsNullOrEmpty(errorSound))
			{
				MasterAudio.PlaySound(errorSound);
				Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
			}
			return;
		}

		// Don't reload if it's the same one
		if(levelItem == currentLeaderboardLevelItem)
		{
			return;
		}

		// Make sure this leaderboard is the current one and no others are active
		currentLeaderboardLevelItem = levelItem;
		// Clearing every highlight first ensures only the newly chosen level item stays
		// highlighted.
		for(int i = 0; i < leaderboardLevels.Count; i++)
		{
			leaderboardLevels[i].SetHighlighted(false);
		}
		currentLeaderboardLevelItem.SetHighlighted(true);

		// Get the leaderboard for the level anyway
		activeBoard = LeaderboardManager.Instance.GetLeaderboard(levelItem.leaderboardName);
		// If no board exists for this name, the highlight has already moved but nothing is loaded
		// and the old list contents stay.
		if(activeBoard != null)
		{
			leaderboardTitleText.text = currentLeaderboardLevelItem.nameTxt.text;
			currentLeaderboardLevelItem.SetHighlighted(true);

			MainMenuSoundManager.Instance.PlayAccept();

			currentRankCanvasGroup.alpha = (activeBoard.CanAccessUserScore ? 1 : 0);

			LoadLeaderboard(activeBoard);
			if(activeBoard.CanAccessUserScore)
			{
				LoadScore(activeBoard);
			}
		}
	}

	public void OnLeaderboardEntryClick(LeaderboardItem entry)
	{
		if(loadingObject.activeSelf)
		{
			if(!string.IsNullOrEmpty(errorSound))
			{
				MasterAudio.PlaySound(errorSound);
			}
			return;
		}

		// Passed in param is the user score
		if(entry == null)
		{
			// If the user score is clicked, we get whichever entry button is selected
			GameObject selectedEntry = EventSystem.current.currentSelectedGameObject;

			// With no entry passed in, the handler falls back to the LeaderboardItem on the
			// currently selected object.
			entry = selectedEntry.GetComponent<LeaderboardItem>();
			if(entry == null)
			{
				Debug.LogError("Couldn't find a leaderboard entry to select...");
				return;
			}
		}
	}

	public void OnGoPrevious()
	{
		if(loadingObject.activeSelf)
		{
			if(!string.IsNullOrEmpty(errorSound))
			{
				MasterAudio.PlaySound(errorSound);
			}
			return;
		}

		// Go to the previous page if we're not on the first page already
		if(currentPage > 0 && activeBoard != null && activeBoard.CurrentState == LeaderboardState.Default)
		{
			currentPage--;

			MainMenuSoundManager.Instance.PlayAccept();

			LeaderboardDownloadEntriesMemento memento = new LeaderboardDownloadEntriesMemento();
			activeBoard.DownloadEntries(LeaderboardRange.Global, UserProfilesManager.Instance.GetProfile(0), (currentPage * 10), (currentPage * 10) + 10, memento);
			StartCoroutine(LeaderboardLoaded(memento));
		}
		else if(currentPage <= 0 && !string.IsNullOrEmpty(errorSound))
		{
			MasterAudio.PlaySound(errorSound);
		}
	}

	public void OnGoNext()
	{
		if(loadingObject.activeSelf)
		{
			if(!string.IsNullOrEmpty(errorSound))
			{
				MasterAudio.PlaySound(errorSound);
			}
			return;
		}

		// Go to the next page if there are any more entries on it
		if(activeBoard != null && ((currentPage * 10) + 10) < activeBoard.EntryCount && activeBoard.CurrentState == LeaderboardState.Default)
		{
			currentPage++;

			MainMenuSoundManager.Instance.PlayAccept();

			LeaderboardDownloadEntriesMemento memento = new LeaderboardDownloadEntriesMemento();
			activeBoard.DownloadEntries(LeaderboardRange.Global, UserProfilesManager.Instance.GetProfile(0), (currentPage * 10), (currentPage * 10) + 10, memento);
			StartCoroutine(LeaderboardLoaded(memento));
		}
		else if(activeBoard != null && ((currentPage * 10) + 10) >= activeBoard.EntryCount && !string.IsNullOrEmpty(errorSound))
		{
			MasterAudio.PlaySound(errorSound);
		}
	}

	private void LoadLeaderboard(Leaderboard l)
	{
		// lastSelected is recorded here, before the load changes any selection.
		lastSelected = EventSystem.current.currentSelectedGameObject;

		// Set the request parameters
		currentPage = 0;

		// Get the entries
		LeaderboardDownloadEntriesMemento memento = new LeaderboardDownloadEntriesMemento();
		// currentPage was just reset to 0, so this always requests entries 0 to 10.
		l.DownloadEntries(LeaderboardRange.Global, UserProfilesManager.Instance.GetProfile(0), (currentPage * 10), (currentPage * 10) + 10, memento);
		StartCoroutine(LeaderboardLoaded(memento));
	}

	private IEnumerator LeaderboardLoaded(LeaderboardDownloadEntriesMemento memento)
	{
		// The overlay goes up before waiting, which blocks the click and paging handlers until the
		// end of the coroutine.
		loadingObject.SetActive(true);

		itemsLoading++;

		// Wait for a timeout or success
		float startTime = Time.realtimeSinceStartup;
		// Polls each frame until the memento completes, reports an error, or 10 real-time seconds
		// pass. A further 1.5 second pause follows in every case.
		while(!memento.IsComplete() && !memento.HasError() && Time.realtimeSinceStartup - startTime < 10)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1.5f);

		if(memento.IsComplete())
		{			
			List<LeaderboardEntry> entries = memento.Entries;

			// Check whether the entries list length changed and whether we were navigatable before the update
			bool entriesLengthChanged = navigatableEntries && populatedEntries != entries.Count;
			populatedEntries = Mathf.Min(entries.Count, leaderboardList.Count);

			// Update values for children
			for(int i = leaderboardList.Count - 1; i >= 0; --i)
			{
				if(i < entries.Count)
				{
					int displayLength = Mathf.Min(entries[i].displayName.Length, MAX_USERNAME_CHARS);
					// Positions are zero-based in the data, so position 0 shows as rank 1.
					leaderboardList[i].SetContent((entries[i].position + 1),
					                              entries[i].score,
					                              entries[i].displayName.Substring(0, displayLength));
					leaderboardList[i].ID = entries[i].id;

					if(entriesLengthChanged)
					{
						Button b = leaderboardList[i].GetComponent<Button>();
						if(b != null)
						{
							if(!b.enabled || !b.interactable)
							{
								b.interactable = true;
								b.enabled = true;
							}
						}
					}
				}
				else
				{
					leaderboardList[i].ClearContent();

					// Clear non-populated list items from being selectable
					if(navigatableEntries && EventSystem.current != null)
					{						
						Button b = leaderboardList[i].GetComponent<Button>();
						if(b != null)
						{
							b.enabled = false;
						}

						GameObject selected = EventSystem.current.currentSelectedGameObject;
						if(selected != null && object.ReferenceEquals(leaderboardList[i].gameObject, selected))
						{
							Navigation nav = b.navigation;

							if(entries.Count > 0)
							{
								EventSystem.current.SetSelectedGameObject(nav.selectOnUp.gameObject);
							}
							else
							{
								EventSystem.current.SetSelectedGameObject(nav.selectOnLeft.gameObject);
							}
						}
					}
				}
			}
		}
		else if(memento.HasError())
		{
			Debug.LogError(memento.GetError());
		}
		else
		{
			Debug.LogError("Timeout trying to load leaderboard...");
		}

		// The overlay is hidden here only if no rank is needed or the rank for this board is
		// already shown; otherwise ScoreLoaded hides it when it finishes.
		if(!activeBoard.CanAccessUserScore || activeBoard.DisplayName == activeRankBoardName)
		{
			loadingObject.SetActive(false);
		}

		itemsLoading--;
	}

	private void LoadScore(Leaderboard l)
	{
		LeaderboardDownloadEntriesMemento memento = new LeaderboardDownloadEntriesMemento();
		// The download starts at once; only the handling of its result in ScoreLoaded waits for
		// entry loads.
		l.DownloadScore(UserProfilesManager.Instance.GetProfile(0), memento);
		StartCoroutine(ScoreLoaded(memento));
	}

	private IEnumerator ScoreLoaded(LeaderboardDownloadEntriesMemento memento)
	{
		// Wait for any leaderboards to be finished loading
		while(itemsLoading > 0)
		{
			yield return null;
		}

		itemsLoading++;
		loadingObject.SetActive(true);

		// Wait for a timeout or success
		float startTime = Time.realtimeSinceStartup;
		// The user score gets a 5 second timeout, half that of an entry page.
		while(!memento.IsComplete() && !memento.HasError() && Time.realtimeSinceStartup - startTime < 5)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1.5f);

		if(memento.IsComplete())
		{
			// An empty result means the player has no entry on this board, so score and rank both
			// show a hyphen.
			LeaderboardEntry entry = memento.Entries.Count <= 0 ? null : memento.Entries[0];
			if(entry == null)
			{
				// If we didn't download the User's entry, display their postion as a hyphen (we don't
				// have a valid position yet...
				scoreText.text = "-";
				rankText.text = "-";
			}
			else
			{
				scoreText.text = entry.score.ToString();

				// Apply ordinal suffix in the editor or if the app is English
				if(Application.platform == RuntimePlatform.WindowsEditor ||
				   Application.platform == RuntimePlatform.OSXEditor ||
				   LanguageUtils.CurrentLanguage == SystemLanguage.English)
				{
					rankText.text = AddOrdinal(entry.position + 1);
				}
				else
				{
					rankText.text = (entry.position + 1).ToString();
				}
			}
		}
		else if(memento.HasError())
		{
			Debug.LogError(memento.GetError());
			scoreText.text = "-";
			rankText.text = "-";
		}
		else
		{
			Debug.LogError("Timeout trying to load user score...");
			scoreText.text = "-";
			rankText.text = "-";
		}

		// Recorded on success, error and timeout alike, so a later page load for this board can
		// hide the overlay itself.
		activeRankBoardName = activeBoard.DisplayName;

		loadingObject.SetActive(false);

		itemsLoading--;
	}

	public override void Hide()
	{
		// Stopping the coroutines skips their closing decrements, so the overlay and itemsLoading
		// are reset by hand to keep the next Show from waiting forever.
		StopAllCoroutines();

		loadingObject.SetActive(false);

		itemsLoading = 0;

		if(currentLeaderboardLevelItem != null)
		{
			currentLeaderboardLevelItem.SetHighlighted(false);
		}

		base.Hide();
	}

	protected override void Update()
	{
		base.Update();

		// Input is read only when this menu is the settled active state and no message popup is
		// open.
		if(!parent.IsTransitioning && parent.ActiveState == this && !MessagePopup.Exists)
		{
			if(InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Cancel))
			{
				StartCoroutine(DelayedClearParentState());
			}
			else if(!loadingObject.activeSelf && currentPage > 0 && InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Previous, false) && activeBoard != null && activeBoard.CurrentState == LeaderboardState.Default)
			{
				OnGoPrevious();
			}
			else if(!loadingObject.activeSelf && activeBoard != null && (((currentPage * 10) + 10) < activeBoard.EntryCount && InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Next, false) && activeBoard.CurrentState == LeaderboardState.Default))
			{
				OnGoNext();
			}
			else if(navigatableEntries && InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Right, false) && EventSystem.current != null)
			{
				GameObject selected = EventSystem.current.currentSelectedGameObject;
				if(selected != null && populatedEntries > 0)
				{
					// Right moves from level item i to entry slot i, capped at the last filled
					// slot. The last level item goes to the last filled slot, so with 3 filled
					// slots level item 5 selects slot 2.
					int maxIdx = populatedEntries - 1;
					int level_len = leaderboardLevels.Count;
					for(int i = 0; i < level_len; i++)
					{
						// Go through the children array and compare the elements to see if it equals the selected object
						if(object.ReferenceEquals(leaderboardLevels[i].gameObject, selected))
						{
							// Set the next entry as selected and accounts for list length
							if(i == level_len - 1)
							{
								EventSystem.current.SetSelectedGameObject(leaderboardList[Mathf.Min(leaderboardList.Count - 1, maxIdx)].gameObject);
							}
							else
							{
								EventSystem.current.SetSelectedGameObject(leaderboardList[Mathf.Min(i, maxIdx)].gameObject);
							}
							break;
						}
					}
				}
			}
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

	// Provides Ordinal Suffix to number strings (eg 1st, 2nd).
	// Ordinal numbers affixed with st, nd or rd indicate a position in succession 
	private static string AddOrdinal(int num)
	{
		// Zero and negative numbers come back without a suffix.
		if (num <= 0) return num.ToString();

		// Numbers ending in 11, 12 or 13 take "th" despite their last digit, so 112 gives 112th
		// while 22 gives 22nd and 101 gives 101st.
		switch(num % 100)
		{
		case 11:
		case 12:
		case 13:
			return num + "th";
		}
		
		switch (num%10)
		{
		case 1:
			return num + "st";
		case 2:
			return num + "nd";
		case 3:
			return num + "rd";
		default:
			return num + "th";
		}
	}
}
