/*
 * Runs a leaderboard popup. When a leaderboard has been assigned before Start, the code shows a
 * loading overlay and requests the first ten global entries for profile 0. A coroutine polls the
 * memento each frame until it completes, then hides the overlay and fills each row with its rank.
 * A static Instance points at the most recently awakened popup and is cleared when that popup is
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LeaderboardPopupController : MonoBehaviour {

	public GameObject loadingFadeObject;

	public UnityEngine.UI.Button backButton;
	public UnityEngine.UI.Button nextButton;
	public UnityEngine.UI.Button prevButton;

	public LeaderboardItem[] items;

	/// <summary>
	/// This field is hidden from the inspector, so code must set it before Start runs; otherwise no
	/// download starts.
	/// </summary>
	[HideInInspector]
	public Leaderboard leaderboard;

	private static LeaderboardPopupController inst = null;

	private int currentPage = 0;
	
	public static LeaderboardPopupController Instance
	{
		get
		{
			return inst;
		}
	}

	// Use this for initialization
	void Awake () {
		inst = this;
	}

	// Use this for initialization
	void Start () {
		if (leaderboard != null) {

			loadingFadeObject.SetActive(true);

			LeaderboardDownloadEntriesMemento memento = new LeaderboardDownloadEntriesMemento();
			leaderboard.DownloadEntries(LeaderboardRange.Global, 
				Singleton<UserProfilesManager>.Instance.GetProfile(0), 
				0, 
				10, 
				memento);
			StartCoroutine(WaitForEntries(memento));
		}

		// Focus moves to the back button whether or not a download began.
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(backButton.gameObject);
	}

	void OnDestroy()
	{
		inst = null;
	}

	#region button handlers

	public void OnBack()
	{

	}

	public void OnNext()
	{


	}

	public void OnPrev()
	{

	}

	#endregion

	private IEnumerator WaitForEntries(LeaderboardDownloadEntriesMemento memento)
	{
		while (!memento.IsComplete()) {
			yield return null;
		}

		loadingFadeObject.SetActive(false);
		
		for (int i=0; i<items.Length; i++) {
			// Ranks depend on currentPage: on page 0 the rows get ranks 1, 2, 3 and so on, and on
			// page 1 the first row would get 11. Each row also gets 0 and a dash string.
			items[i].SetContent((currentPage*10)+(i+1), 0, "-----");
		}

		List<LeaderboardEntry> entries = memento.Entries;
		for (int i=0; i<entries.Count; i++) {

		}
	}

	private void OnScoreUploaded()
	{
		loadingFadeObject.SetActive(false);
	}
}
