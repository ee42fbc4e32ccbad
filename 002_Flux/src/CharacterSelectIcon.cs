/*
 * Shows one character slot of the select grid for two players. Each frame it applies the locked or
 * unlocked background, lock image and character images. When the select screen raises a selection
 * change, it recomputes which players' cursors sit on this slot's index and whether they have
 * confirmed. A confirmed slot gets a steady full-alpha highlight; otherwise the highlight pulses
 * through its alpha tweener.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectIcon : MonoBehaviour
{
	public CharacterSelectScreen.CharacterStats stats;

	public bool player1Selected;

	public bool player2Selected;

	public Image selectHighlight;

	public RectTransform p1Icon;

	public RectTransform p2Icon;

	public Image background;

	public Image imageLocked;

	public Color colorUnlocked;

	public Color colorLocked;

	public GameObject[] characterImages;

	[HideInInspector]
	public int index;

	public bool isLocked;

	private bool started;

	private void Start()
	{
		UpdateSelectionState();
		// The subscription is removed in OnDisable and added back in OnEnable after Start has run.
		SceneManager<CharacterSelectScreen>.Instance.OnPlayerSelectionChanged += HandlePlayerSelectionChanged;
		started = true;
	}

	private void OnEnable()
	{
		// OnEnable runs before Start on the first enable, and Start subscribes on its own; the
		// flag keeps that first enable from adding a second handler.
		if (started)
		{
			UpdateSelectionState();
			SceneManager<CharacterSelectScreen>.Instance.OnPlayerSelectionChanged += HandlePlayerSelectionChanged;
		}
	}

	private void Update()
	{
		background.color = (isLocked ? colorLocked : colorUnlocked);
		imageLocked.gameObject.SetActive(isLocked);
		for (int i = 0; i < characterImages.Length; i++)
		{
			characterImages[i].gameObject.SetActive(!isLocked);
		}
	}

	public void HandlePlayerSelectionChanged(CharacterSelectScreen.PlayerState state)
	{
		UpdateSelectionState();
	}

	private void UpdateSelectionState()
	{
		player1Selected = SceneManager<CharacterSelectScreen>.Instance.playerStates[0].IsIndexSelected(index);
		player2Selected = SceneManager<CharacterSelectScreen>.Instance.playerStates[1].IsIndexSelected(index);
		// Confirmed means this player's cursor is on this slot and that player has locked in a
		// choice.
		bool player1Confirmed = player1Selected && SceneManager<CharacterSelectScreen>.Instance.playerStates[0].isSelected;
		bool player2Confirmed = player2Selected && SceneManager<CharacterSelectScreen>.Instance.playerStates[1].isSelected;
		p1Icon.gameObject.SetActive(player1Selected);
		p2Icon.gameObject.SetActive(player2Selected);
		selectHighlight.gameObject.SetActive(player1Selected || player2Selected);
		if (player1Confirmed || player2Confirmed)
		{
			CanvasGroup canvasGroup = selectHighlight.GetComponent<CanvasGroup>();
			if (canvasGroup != null)
			{
				// The pulse tweener is disabled next, so the alpha stays at 1 instead of freezing
				// partway through a pulse.
				canvasGroup.alpha = 1f;
			}
			CanvasGroupAlphaTweener pulseTweener = selectHighlight.GetComponent<CanvasGroupAlphaTweener>();
			if (pulseTweener != null)
			{
				pulseTweener.enabled = false;
			}
		}
		else
		{
			CanvasGroupAlphaTweener pulseTweener = selectHighlight.GetComponent<CanvasGroupAlphaTweener>();
			if (pulseTweener != null)
			{
				pulseTweener.enabled = true;
			}
		}
	}

	private void OnDisable()
	{
		// Checks Exists first so disabling after the select screen is gone does not reach for a
		// missing instance.
		if (SceneManager<CharacterSelectScreen>.Exists)
		{
			SceneManager<CharacterSelectScreen>.Instance.OnPlayerSelectionChanged -= HandlePlayerSelectionChanged;
		}
	}
}
