/*
 * Holds the four text fields of one bonus row; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusElementUI : MonoBehaviour
{
	public Text txtLabel;
	public Text txtValue;
	public Text txtValueGlow;
	public Text txtScore;
}
