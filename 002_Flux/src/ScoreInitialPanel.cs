/*
 * Runs the name-entry step of the score screen for one or two players. Show fills each entry's
 * score from the level's player stats, hooks the entries' finished events, clears NamesComplete
 * and turns the mouse off; Hide turns the mouse back on. Each finished entry is faded to zero
 * alpha, and NamesComplete becomes true once every entry in use has faded, for callers to poll.
 */
using UnityEngine;

public class ScoreInitialPanel : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	public GameObject player2NameObject;
	public ScoreScreenNameEntry entry1;
	public ScoreScreenNameEntry entry2;

	private bool namesComplete = false;
	public bool NamesComplete
	{
		get
		{
			return namesComplete;
		}
	}

	public void Show()
	{
		// show name entry, wait for input
		entry1.scoreText.text = LevelController.Instance.players[0].Stats.CurrentScore.ToString("N0");
		// Removing before adding keeps a single subscription when Show runs again.
		entry1.OnFinished -= OnNameEntryFinished;
		entry1.OnFinished += OnNameEntryFinished;

		if (LevelController.Instance.PlayerCount > 1)
		{
			player2NameObject.SetActive(true);
			entry2.scoreText.text = LevelController.Instance.players[1].Stats.CurrentScore.ToString("N0");
			entry2.OnFinished -= OnNameEntryFinished;
			entry2.OnFinished += OnNameEntryFinished;
		}
		else
		{
			player2NameObject.SetActive(false);
		}

		namesComplete = false;
		
		SingletonResource<InputManager>.Instance.MouseEnabled = false;
	}

	public void Hide()
	{
		SingletonResource<InputManager>.Instance.MouseEnabled = true;
	}

	private void Update()
	{
	}
	
	private void OnNameEntryFinished(ScoreScreenNameEntry entry)
	{
		entry.canvasGroup.alpha = 0;
		if (!entry1.gameObject.activeSelf || entry1.canvasGroup.alpha <= 0)
		{
			if (!entry2.gameObject.activeSelf || entry2.canvasGroup.alpha <= 0 || LevelController.Instance.PlayerCount <= 1)
			{
				namesComplete = true;
			}
		}
	}
}
