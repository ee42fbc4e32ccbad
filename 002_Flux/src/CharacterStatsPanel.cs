/*
 * Shows one player's character name and power, agility and defense sliders, or hides itself when
 * given null stats. CharacterSelectScreen drives it through SetStats.
 */
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

public class CharacterStatsPanel : MonoBehaviour
{
	public int playerIndex = 1;
	public Text txtCharacterName;
	public Slider sliderPower;
	public Slider sliderAgility;
	public Slider sliderDefense;
	public GameObject statsParent;
	public Image background;

	private CharacterSelectScreen.CharacterStats _currentStats;

	private void Start()
	{
		UpdateGraphics();
	}

	/// <summary>
	/// Redraws only when a different stats object is passed, so the select screen's repeated calls
	/// with the same stats skip the redraw.
	/// </summary>
	public void SetStats(CharacterSelectScreen.CharacterStats stats)
	{
		if (_currentStats != stats)
		{
			_currentStats = stats;
			UpdateGraphics();
		}
	}

	private void UpdateGraphics()
	{
		if (_currentStats == null)
		{
			// With no stats, the panel labels itself "Player N" from playerIndex and deactivates
			// its own GameObject; a later SetStats with stats turns it back on.
			background.color = new Color(0, 0, 0, 0.75f);
			txtCharacterName.text = "Player " + playerIndex;
			gameObject.SetActive(false);
		}
		else
		{
			background.color = Color.black;
			txtCharacterName.text = _currentStats.character.ToString();
			gameObject.SetActive(true);
			sliderPower.value = _currentStats.power;
			sliderAgility.value = _currentStats.agility;
			sliderDefense.value = _currentStats.defense;
		}
	}
}
