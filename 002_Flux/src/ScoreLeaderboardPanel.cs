/*
 * Shows a paged leaderboard on the score screen and lets players page through it or toggle between
 * global and friends views. Show stores the players' ranks, picks the page holding the best one
 * and starts ShowScores, which downloads a page of entries, rebuilds the rows and starts their
 * staggered reveal tweens. Update reads Previous, Next and Attack2 from the input manager or from
 * actions the button handlers inject on sensor 0, throttles them with CanUpdate and
 * ActionHappened, cancels running coroutines and tweens, then runs ShowScores again. Only the
 * first listing after Show plays the delayed intro.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class ScoreLeaderboardPanel : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	public GameObject leaderboardItem;

	public GameObject globalButton;
	public GameObject friendsButton;
	public GameObject profileButton;

	public LayoutGroup listParent;

	public Text labelText;

	public ScreenAlphaReveal[] reveals;

	public ButtonFlash globalButtonFlash;
	public ButtonFlash friendsButtonFlash;
	public ButtonFlash prevButtonFlash;
	public ButtonFlash nextButtonFlash;

	public ButtonFlash profileButtonFlash;

	private List<ScoreScreenLeaderboardItem> leaderboardItems = new List<ScoreScreenLeaderboardItem>();

	/// <summary>
	/// A rank below zero means that player has no entry; ranks are zero-based and compared with
	/// LeaderboardEntry.position.
	/// </summary>
	private int player1Rank = -1;
	private int player2Rank = -1;
	/// <summary>
	/// Rows per page: ShowScores requests this many entries and pads the list with blank rows up to
	/// this count.
	/// </summary>
	private int entriesPerPage = 10;

	[Header("Sounds")]
	public string switchLeaderboardSoundName = string.Empty;
	public string changePageSoundName = string.Empty;

	public string scoreTickSoundName = string.Empty;

	private int currentPage = 0;
	/// <summary>
	/// Page chosen in Show, restored when switching to the Friends view.
	/// </summary>
	private int startPage = 0;
	private float scoreElementAnimationTime = 0.5f;

	private Leaderboard currentLeaderboard;

	private float baseRevealDelay = 0.33f;
	/// <summary>
	/// Show sets these, and the end of ShowScores clears them, so only the first listing after Show
	/// gets the staggered rank animation.
	/// </summary>
	private bool animateRanks = true;

	private LeaderboardRange currentRange = LeaderboardRange.Global;
	/// <summary>
	/// Set by ShowScores after each download; Update refuses Next while it is true.
	/// </summary>
	private bool lastPage = false;
	private float lastPageTurnTime = 0;
	/// <summary>
	/// Minimum real-time gap, in seconds, between accepted page or view changes.
	/// </summary>
	private float _pageTurnDelay = 2.25f;

	public void Show(Leaderboard leaderboard, int rank1, int rank2)
	{
		player1Rank = rank1;
		player2Rank = rank2;

		// Rows from an earlier showing are destroyed so the new list starts empty.
		for (int i = 0; i < leaderboardItems.Count; i++)
		{
			if (leaderboardItems[i] != null)
				Destroy(leaderboardItems[i].gameObject);
		}
		leaderboardItems.Clear();

		currentLeaderboard = leaderboard;

		bool hasRank = false;
		int startPos = int.MaxValue;

		if (player1Rank >= 0)
		{
			Debug.Log("Position for player 1 is " + player1Rank);
			startPos = Mathf.Min(startPos, player1Rank);
			hasRank = true;
		}

		if (LevelController.Instance.PlayerCount > 1 && player2Rank >= 0)
		{
			Debug.Log("Position for player 2 is " + player2Rank);
			startPos = Mathf.Min(startPos, player2Rank);
			hasRank = true;
		}

		// Pages hold ten rows, so the best rank picks the page: ranks 23 and 7 give startPos 7 and
		// page 0, while rank 23 alone gives page 2, entries 20 to 29. Player 2's rank counts only
		// with two players.
		currentPage = hasRank ? startPos / 10 : 0;
		startPage = currentPage;

		baseRevealDelay = 0.33f;
		animateRanks = true;

		currentRange = LeaderboardRange.Global;
		// Button reveals get their delay back for this showing; ShowScores turns it off again
		// after the first listing.
		PlayRevealOnEnable[] allReveals = globalButton.GetComponentsInChildren<PlayRevealOnEnable>();
		for (int i = 0; i < allReveals.Length; i++)
		{
			allReveals[i].useDelay = true;
		}
		allReveals = profileButton.GetComponentsInChildren<PlayRevealOnEnable>();
		for (int i = 0; i < allReveals.Length; i++)
		{
			allReveals[i].useDelay = true;
		}
		profileButton.SetActive(false);

		// A null board has no friend scores either, and shows no scores below.
		if (leaderboard == null || !leaderboard.CanShowFriendScores)
		{
			friendsButton.gameObject.SetActive(false);
		}
		else
		{
			friendsButton.gameObject.SetActive(true);
			allReveals = friendsButton.GetComponentsInChildren<PlayRevealOnEnable>();
			for (int i = 0; i < allReveals.Length; i++)
			{
				allReveals[i].useDelay = true;
			}
		}

		if (leaderboard != null)
		{
			// With a null board no coroutine starts and the list stays empty.
			StartCoroutine("ShowScores", leaderboard);
		}
	}

	public void Hide()
	{
		// Stops any download or count-up still running, then restores the delayed reveals on both
		// view buttons for the next Show.
		StopAllCoroutines();
		if (globalButton.activeSelf)
		{
			globalButton.SetActive(false);
		}
		PlayRevealOnEnable[] allReveals = friendsButton.GetComponentsInChildren<PlayRevealOnEnable>();
		for (int i = 0; i < allReveals.Length; i++)
		{
			allReveals[i].useDelay = true;
		}

		allReveals = globalButton.GetComponentsInChildren<PlayRevealOnEnable>();

		for (int i = 0; i < allReveals.Length; i++)
		{
			allReveals[i].useDelay = true;
		}
	}

	public void OnPreviousClick()
	{
		// fake a previous action for singleplayer
		SingletonResource<InputManager>.Instance.GetSensor(0).InjectInputAction(InputManager.ActionType.Previous, true);
	}

	public void OnNextClick()
	{
		// fake a next action for singleplayer
		SingletonResource<InputManager>.Instance.GetSensor(0).InjectInputAction(InputManager.ActionType.Next, true);
	}

	/// <summary>
	/// Both view buttons inject Attack2, which Update uses to toggle between the Global and Friends
	/// views.
	/// </summary>
	public void OnGlobalClick()
	{
		// fake a attack2 action for singleplayer
		SingletonResource<InputManager>.Instance.GetSensor(0).InjectInputAction(InputManager.ActionType.Attack2, true);
	}

	public void OnFriendsClick()
	{
		// fake a attack2 action for singleplayer
		SingletonResource<InputManager>.Instance.GetSensor(0).InjectInputAction(InputManager.ActionType.Attack2, true);
	}

	private void Update()
	{
		// While a message popup is open, no paging or view input is handled.
		if (SceneManagerResource<MessagePopup>.Exists)
		{
			return;
		}

		// Previous, Next and Attack2 are checked in that order, so at most one is handled per
		// frame; paging is ignored in the Friends view.
		if ((SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Previous, false) ||
			SingletonResource<InputManager>.Instance.GetSensor(0).GetInjectedInputAction(InputManager.ActionType.Previous)) &&
			currentRange != LeaderboardRange.Friends)
		{
			// A press inside the throttle window returns before ActionHappened, so it does not
			// extend the wait.
			if (!CanUpdate())
			{
				return;
			}

			if (currentPage > 0)
			{
				ActionHappened();
				SingletonResource<InputManager>.Instance.GetSensor(0).ClearInjectedActions();

                if (!string.IsNullOrEmpty(changePageSoundName))
                {
					MasterAudio.PlaySound(changePageSoundName);
                }
				// Running downloads, count-ups and the panel's tweens are cancelled before the
				// page changes, so old rows stop animating before they are rebuilt.
				StopAllCoroutines();
				iTween.Stop(gameObject);
				LeanTween.cancel(gameObject);
				currentPage = Mathf.Max(0, currentPage - 1);
				StartCoroutine(ShowScores(currentLeaderboard));
				prevButtonFlash.Flash();
			}
			else
			{
				// Already on the first page: error sound, and the throttle timer is left as it
				// was.
				MasterAudio.PlaySound("Error");
			}
		}
		else if ((SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Next, false) ||
				 SingletonResource<InputManager>.Instance.GetSensor(0).GetInjectedInputAction(InputManager.ActionType.Next)) &&
				 currentRange != LeaderboardRange.Friends)
		{
			if (!CanUpdate())
			{
				return;
			}
			
			// next page
			if (!lastPage)
			{
				ActionHappened();
				SingletonResource<InputManager>.Instance.GetSensor(0).ClearInjectedActions();

                if (!string.IsNullOrEmpty(changePageSoundName))
                {
					MasterAudio.PlaySound(changePageSoundName);
                }
				StopAllCoroutines();
				iTween.Stop(gameObject);
				LeanTween.cancel(gameObject);
				currentPage = Mathf.Max(0, currentPage + 1);
				StartCoroutine(ShowScores(currentLeaderboard));
				nextButtonFlash.Flash();
			}
			else
			{
				MasterAudio.PlaySound("Error");
			}
		}
		else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Attack2, false) ||
				SingletonResource<InputManager>.Instance.GetSensor(0).GetInjectedInputAction(InputManager.ActionType.Attack2))
		{
			// Attack2 only switches views while one of the two view buttons is visible.
			if (globalButton.activeInHierarchy || friendsButton.activeInHierarchy)
			{
				if (!CanUpdate())
				{
					return;
				}

				ActionHappened();
				SingletonResource<InputManager>.Instance.GetSensor(0).ClearInjectedActions();
                if (!string.IsNullOrEmpty(switchLeaderboardSoundName))
                {
					MasterAudio.PlaySound(switchLeaderboardSoundName);
                }
				StopAllCoroutines();
				iTween.Stop(gameObject);
				LeanTween.cancel(this.gameObject);

				// switch leaderboards
				if (currentRange == LeaderboardRange.Friends)
				{
					currentRange = LeaderboardRange.Global;
					StartCoroutine(SwitchToGlobal());
				}
				else if (currentRange == LeaderboardRange.Global)
				{
					// Entering Friends returns to the page Show chose; on a LocalLeaderboard
					// ShowScores loads that global page and keeps only the players' rows.
					currentPage = startPage;
					currentRange = LeaderboardRange.Friends;
					StartCoroutine(SwitchToFriends());
				}
			}
		}
	}

	public bool CanUpdate()
	{
		return Time.realtimeSinceStartup - lastPageTurnTime >= _pageTurnDelay;
	}

	public void ActionHappened()
	{
		lastPageTurnTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Flashes the friends button, waits 0.3 s and a frame end, then shows the global button in its
	/// place as the way back and reloads the list.
	/// </summary>
	private IEnumerator SwitchToFriends()
	{
		friendsButtonFlash.Flash();
		yield return new WaitForSeconds(0.3f);
		yield return new WaitForEndOfFrame();

		globalButton.SetActive(true);
		friendsButton.SetActive(false);

		StartCoroutine(ShowScores(currentLeaderboard));
	}

	/// <summary>
	/// Mirror of SwitchToFriends: flashes the global button, waits, swaps the buttons back and
	/// reloads the list.
	/// </summary>
	private IEnumerator SwitchToGlobal()
	{
		globalButtonFlash.Flash();
		yield return new WaitForSeconds(0.3f);
		yield return new WaitForEndOfFrame();

		globalButton.SetActive(false);
		friendsButton.SetActive(true);

		StartCoroutine(ShowScores(currentLeaderboard));
	}


	/// <summary>
	/// Each run downloads one page, replaces every row, then pads the list to entriesPerPage rows.
	/// </summary>
	private IEnumerator ShowScores(Leaderboard leaderboard)
	{
		LeaderboardDownloadEntriesMemento downloadMemento = new LeaderboardDownloadEntriesMemento();

		// Page 2 asks DownloadEntries for start 20 and end 30.
		int startPos = currentPage * 10;

		// For a LocalLeaderboard the Friends view requests the Global range instead.
		if (currentRange == LeaderboardRange.Friends && currentLeaderboard is LocalLeaderboard)
		{
			leaderboard.DownloadEntries(LeaderboardRange.Global, Singleton<UserProfilesManager>.Instance.GetProfile(0), startPos, startPos + entriesPerPage, downloadMemento);
		}
		else
		{
			leaderboard.DownloadEntries(currentRange, Singleton<UserProfilesManager>.Instance.GetProfile(0), startPos, startPos + entriesPerPage, downloadMemento);	
		}

		// Polls once per frame until the download reports complete.
		while (!downloadMemento.IsComplete())
		{
			yield return null;
		}

		List<LeaderboardEntry> entries = downloadMemento.Entries;

		if (currentRange == LeaderboardRange.Friends && currentLeaderboard is LocalLeaderboard)
		{
			// Filter to just the player's score since we can't show friends on the local leaderboard
			for (int j = 0; j < entries.Count; )
			{
				// Kept entries advance j; a removed entry shifts the next one into slot j, so j
				// stays put.
				if ((player1Rank >= 0 && entries[j].position == player1Rank) || (player2Rank >= 0 && entries[j].position == player2Rank))
				{
					j++;
					continue;
				}

				entries.RemoveAt(j);
			}
		}

		// Old rows are destroyed only after the download finishes, so the previous page stays on
		// screen while waiting.
		for (int i = 0; i < leaderboardItems.Count; i++)
		{
			Destroy(leaderboardItems[i].gameObject);
		}
		leaderboardItems.Clear();

		// Rows are matched by user ID in the Friends view or when neither player ranked, except on
		// a LocalLeaderboard; otherwise by position. Example: Global with player 1 at rank 5
		// highlights the entry whose position is 5.
		bool highlightBasedOnIds = (currentRange == LeaderboardRange.Friends || (player1Rank == -1 && player2Rank == -1)) && !(currentLeaderboard is LocalLeaderboard);

		string player1Id = string.Empty;
		string player2Id = string.Empty;

		if (highlightBasedOnIds)
		{
			// IDs come from the profiles on input sensors 0 and 1.
			player1Id = SingletonResource<InputManager>.Instance.GetSensor(0).profile.UserID;
			player2Id = SingletonResource<InputManager>.Instance.GetSensor(1).profile.UserID;
		}
		
		for (int i = 0; i < entries.Count; i++)
		{
			// Each row is a copy of the leaderboardItem template, activated and appended under
			// listParent without keeping its world position.
			GameObject lbInst = GameObject.Instantiate(leaderboardItem) as GameObject;
			lbInst.SetActive(true);
			lbInst.transform.SetParent(listParent.transform, false);
			lbInst.transform.SetAsLastSibling();

			ScoreScreenLeaderboardItem item = lbInst.GetComponent<ScoreScreenLeaderboardItem>();

			item.ID = entries[i].id;
			
			if (item != null)
			{
				// position is zero-based, so position 1234 shows as "1,235.".
				item.rankText.text = (entries[i].position + 1).ToString("N0") + ".";

                ScreenAlphaReveal screenAlphaReveal = null;

				// On the first listing the rank pops in: row 3 fades in from 0.48 s and settles
				// colour, scale and offset from 0.78 s. Later listings place it at once.
				if (animateRanks)
				{
					item.rankText.transform.localScale = Vector3.one * 1.1f;
					item.rankText.color = Color.white;
					screenAlphaReveal = item.rankText.GetComponent<ScreenAlphaReveal>();
					screenAlphaReveal.TransitionAlpha(0f, 1f, 0.5f, baseRevealDelay + 0.05f * i);
					AnimateNumber(item.rankText, item.textColor, baseRevealDelay + 0.3f + 0.05f * i);
				}
				else
				{
					item.rankText.transform.localScale = Vector3.one;
					item.rankText.color = item.textColor;

					Vector2 pos = item.rankText.GetComponent<RectTransform>().anchoredPosition;
					pos.x = 0;
					item.rankText.GetComponent<RectTransform>().anchoredPosition = pos;

					screenAlphaReveal = item.rankText.GetComponent<ScreenAlphaReveal>();
					screenAlphaReveal.TransitionAlpha(0f, 1f, 0.01f, 0f);
				}

				AnimateProfile(item, baseRevealDelay + 0.3f + 0.05f * i);

				// The score restarts at 0 and counts up in AnimateScore; its fade uses a fixed
				// 0.33 s base plus 0.2 s per row, independent of baseRevealDelay.
				item.scoreText.text = "0";
				item.currentScore = 0;
				screenAlphaReveal = item.scoreText.GetComponent<ScreenAlphaReveal>();
				screenAlphaReveal.TransitionAlpha(0f, 1f, 0.5f, 0.33f + 0.2f * i);
				StartCoroutine(AnimateScore(item, entries[i].score, baseRevealDelay + 0.2f + 0.2f * i));

                item.nameText.text = entries[i].displayName;

				// Only a RawImage can take the downloaded profile texture.
				if (item.profileImage is RawImage)
				{
					// kick off profile image load
					StartCoroutine(DownloadProfileImage(entries[i].id, item.profileImage as RawImage));
				}

				screenAlphaReveal = item.nameText.GetComponent<ScreenAlphaReveal>();
				screenAlphaReveal.TransitionAlpha(0f, 1f, 1f, baseRevealDelay + 0.05f * i);

				item.dividerImage.SetAlpha(1f);
				item.dividerMaskRect.sizeDelta = new Vector2(0f, 0f);
				AnimateDivider(item, baseRevealDelay + 0.05f * i);

				bool hilight = false;
				if (highlightBasedOnIds)
				{
					hilight = entries[i].id == player1Id || entries[i].id == player2Id;
				}
				else
				{
					hilight = entries[i].position == player1Rank || entries[i].position == player2Rank;
				}

				item.SetHighlight(hilight);
				
				leaderboardItems.Add(item);
			}
		}

		// lastRank becomes the rank of the last entry shown, counted from 1.
		int lastRank = 0;

		// Example: entries at positions 20 to 29 give lastRank 30, which marks the last page when
		// EntryCount is 30 or less.
		if (leaderboardItems.Count > 0)
		{
			lastRank = entries[leaderboardItems.Count - 1].position;
		}

		lastRank++;

		if (lastRank >= currentLeaderboard.EntryCount)
		{
			lastPage = true;
		}
		else
		{
			lastPage = false;
		}

		// pad the list if there are fewer than 10 items
		while (leaderboardItems.Count < entriesPerPage)
		{
			GameObject lbInst = GameObject.Instantiate(leaderboardItem) as GameObject;
			lbInst.SetActive(true);
			lbInst.transform.SetParent(listParent.transform, false);
			lbInst.transform.SetAsLastSibling();

			ScoreScreenLeaderboardItem item = lbInst.GetComponent<ScoreScreenLeaderboardItem>();
			
			if (item != null)
			{
				// Padding rows continue the numbering: after lastRank 30 they read "31.", "32."
				// and so on, with empty score and name.
				item.rankText.text = (lastRank + 1).ToString("N0") + ".";

                ScreenAlphaReveal screenAlphaReveal = null;

				if (animateRanks)
				{
					item.rankText.transform.localScale = Vector3.one * 1.1f;
					item.rankText.color = Color.white;
					screenAlphaReveal = item.rankText.GetComponent<ScreenAlphaReveal>();
					// The stagger uses the current row count, so padding rows continue the timing
					// of the real rows.
					screenAlphaReveal.TransitionAlpha(0f, 1f, 0.5f, baseRevealDelay + 0.05f * leaderboardItems.Count);
					AnimateNumber(item.rankText, item.textColor, baseRevealDelay + 0.3f + 0.05f * leaderboardItems.Count);
				}
				else
				{
					item.rankText.transform.localScale = Vector3.one;
					item.rankText.color = item.textColor;

					Vector2 pos = item.rankText.GetComponent<RectTransform>().anchoredPosition;
					pos.x = 0;
					item.rankText.GetComponent<RectTransform>().anchoredPosition = pos;

					screenAlphaReveal = item.rankText.GetComponent<ScreenAlphaReveal>();
					screenAlphaReveal.TransitionAlpha(0f, 1f, 0.01f, 0f);
				}
				
				item.scoreText.text = string.Empty;
				item.nameText.text = string.Empty;

				item.dividerImage.SetAlpha(1f);
				item.dividerMaskRect.sizeDelta = new Vector2(0f, 0f);
				AnimateDivider(item, baseRevealDelay + 0.05f * leaderboardItems.Count);

				leaderboardItems.Add(item);

				lastRank++;
			}
		}

		// After one frame the view buttons lose their reveal delay and the rank animation is
		// disabled, so later pages and view switches appear without the intro delays.
		yield return null;

		PlayRevealOnEnable[] reveals = friendsButton.GetComponentsInChildren<PlayRevealOnEnable>();
		for (int i = 0; i < reveals.Length; i++)
		{
			reveals[i].useDelay = false;
		}
		reveals = globalButton.GetComponentsInChildren<PlayRevealOnEnable>();
		for (int i = 0; i < reveals.Length; i++)
		{
			reveals[i].useDelay = false;
		}
		baseRevealDelay = 0f;
		animateRanks = false;
	}

	/// <summary>
	/// Tweens 0 to 1 over 0.35 s after the delay: colour from white to clr, scale from 1.2 to 1 and
	/// x offset from -15 to 0. Every tween here is on the panel's gameObject, so Update's
	/// LeanTween.cancel stops it.
	/// </summary>
	private void AnimateNumber(Text text, Color clr, float delay)
	{
		LeanTween.value(gameObject, delegate(float val)
		{
			text.color = Color.Lerp(Color.white, clr, val);
			text.transform.localScale = Vector3.Lerp(Vector3.one * 1.2f, Vector3.one, val);
            Vector2 pos = text.GetComponent<RectTransform>().anchoredPosition;
            pos.x = Mathf.Lerp(-15f, 0f, val);
            text.GetComponent<RectTransform>().anchoredPosition = pos;
		}, 0f, 1f, 0.35f).setDelay(delay);
	}

	/// <summary>
	/// Three timed tweens: the overlay brightens while the image scales from 0.25 to 1 over 0.35 s;
	/// 0.15 s later the overlay slides in from x -25 and, on landing, the image is shown at full
	/// alpha at the overlay's position; at 0.45 s the overlay fades out over 0.25 s.
	/// </summary>
	private void AnimateProfile(ScoreScreenLeaderboardItem item, float delay)
	{
		LeanTween.value(gameObject, delegate(float val)
		{
			item.profileOverlay.color = Color.Lerp(new Color(0, 0, 0, 0), Color.white, val);
			item.profileImage.transform.localScale = Vector3.Lerp(Vector3.one * 0.25f, Vector3.one, val);
			
		}, 0f, 1f, 0.35f).setDelay(delay);

		LeanTween.value(gameObject, delegate(float val)
		{
			Vector2 pos = item.profileOverlay.GetComponent<RectTransform>().anchoredPosition;
			pos.x = Mathf.Lerp(-25f, 0f, val);
			item.profileOverlay.GetComponent<RectTransform>().anchoredPosition = pos;
		}, 0f, 1f, 0.35f).setDelay(0.15f + delay).setOnComplete(delegate()
		{
			item.profileImage.gameObject.SetActive(true);
			item.profileImage.SetAlpha(1);
			item.profileImage.GetComponent<RectTransform>().anchoredPosition = item.profileOverlay.GetComponent<RectTransform>().anchoredPosition;
		});

		LeanTween.value(gameObject, delegate(float val)
		{
			item.profileOverlay.SetAlpha(val);

		}, 1f, 0f, 0.25f).setDelay(0.45f + delay);
	}

	/// <summary>
	/// Widens the divider mask from 0 to 1400 over 1 s while the glow slides from x 0 to 1060 over
	/// 0.85 s; the glow flashes on within 0.066 s and fades out 0.7 s after the delay.
	/// </summary>
	private void AnimateDivider(ScoreScreenLeaderboardItem item, float delay)
	{
		LeanTween.value(gameObject, delegate(float val)
		{
			item.dividerMaskRect.sizeDelta = new Vector2(val, 0f);

		}, 0f, 140 * 10, 1f).setDelay(delay).setEase(LeanTweenType.easeOutQuad);

		RectTransform dividerTransform = item.dividerGlow.GetComponent<RectTransform>();
		LeanTween.value(gameObject, delegate(float val)
		{
			Vector2 pos = dividerTransform.anchoredPosition;
			pos.x = val;
			dividerTransform.anchoredPosition = pos;

		}, 0f, 1060, 0.85f).setDelay(0.05f + delay).setEase(LeanTweenType.easeOutQuad);

		// show
		LeanTween.value(gameObject, delegate(float val)
		{
			item.dividerGlow.SetAlpha(val);
			
		}, 0f, 1f, 0.066f).setDelay(delay);

		// hide
		LeanTween.value(gameObject, delegate(float val)
		{
			item.dividerGlow.SetAlpha(val);
			
		}, 1f, 0f, 0.066f).setDelay(0.7f + delay);
	}

	/// <summary>
	/// Counts the score text up from 0 over scoreElementAnimationTime using frame time. Example:
	/// 0.2 s left of 0.5 gives perc 0.6, so 1000 shows as "600"; the final frame clamps to 1 and
	/// shows the exact score.
	/// </summary>
	private IEnumerator AnimateScore(ScoreScreenLeaderboardItem item, float score, float delay)
	{
		yield return new WaitForSeconds(delay);

		TextGlow textGlow = item.scoreText.GetComponent<TextGlow>();
		if (textGlow != null && textGlow.glow != null)
		{
			textGlow.glow.gameObject.SetActive(true);
		}

		float timeToShow = scoreElementAnimationTime;
		
		if (score > 0)
		{			
			// The tick sound plays once per row, and only for positive scores.
			if (!string.IsNullOrEmpty(scoreTickSoundName))
			{
				MasterAudio.PlaySound(scoreTickSoundName);
			}
		}
		
		while (timeToShow > 0)
		{
			timeToShow -= Time.deltaTime;
			
			float perc = Mathf.Clamp01(1f - (timeToShow / scoreElementAnimationTime));
			item.scoreText.text = Mathf.RoundToInt(score * perc).ToString("N0");
			
			yield return null;
		}
		
		LeanTween.value(gameObject, delegate(float val)
		{
			// The checks skip the colour change once the row has been destroyed or its text
			// disabled.
			if (item != null && item.scoreText != null && item.scoreText.isActiveAndEnabled)
				item.scoreText.color = Color.Lerp(Color.white, item.textColor, val);
		}, 0f, 1f, 0.35f);
	}


	/// <summary>
	/// Runs only when profile 0 is signed in: waits while that profile is already downloading an
	/// image, then polls each frame until the load completes or fails, setting the texture on
	/// completion and logging the error otherwise.
	/// </summary>
	private IEnumerator DownloadProfileImage(string id, RawImage targetImage)
	{
		if (Singleton<UserProfilesManager>.Instance.GetProfile(0) != null && Singleton<UserProfilesManager>.Instance.GetProfile(0).IsUserSignedIn())
		{
			// wait until the user profile isn't downloading anything else
			while (Singleton<UserProfilesManager>.Instance.GetProfile(0).IsDownloadingProfileImage)
			{
				yield return null;
			}

			ProfileImageMemento profileImageMemento = new ProfileImageMemento();
			Singleton<UserProfilesManager>.Instance.GetProfile(0).LoadProfileImage(id, profileImageMemento);

			while (!profileImageMemento.IsComplete() && !profileImageMemento.HasError())
			{
				yield return null;
			}

			if (profileImageMemento.IsComplete())
			{
				targetImage.texture = profileImageMemento.ProfileImage;
			}
			else if (profileImageMemento.HasError())
			{
				Debug.LogError(profileImageMemento.GetError());
			}
		}
	}
}
