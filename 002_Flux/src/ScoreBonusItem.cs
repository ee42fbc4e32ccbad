/*
 * Holds the text fields, bonus type, phrase and running total for one score bonus row, with no
 * behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBonusItem : MonoBehaviour
{
	public Text detailText;
	public Text bonusText;

	public ScoreBonusType bonusType = ScoreBonusType.Unknown;

	public PhraseID phraseId = PhraseID.phrase_death;

	[HideInInspector]
	public int totalBonus;
}
