/*
 * Holds the UI parts of one leaderboard row that ScoreLeaderboardPanel builds and animates;
 * SetHighlight recolours the name and rank with highlightColor or textColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreScreenLeaderboardItem : MonoBehaviour
{
	public Text rankText;
    public Text scoreText;
    public Text nameText;

    [HideInInspector]
    public int currentScore;


	private string id;
	
	public string ID
	{
		get { return id; }
		set { id = value; }
	}

	public Image dividerImage;
	public Image dividerGlow;

	public Image profileOverlay;
	public Graphic profileImage;
	
	public RectTransform dividerMaskRect;

	/// <summary>
	/// Also the colour the panel's rank and score tweens settle on.
	/// </summary>
	public Color textColor = Color.white;
	public Color highlightColor = Color.white;

	public void SetHighlight(bool b) {

		nameText.color = b ? highlightColor : textColor;
		rankText.color = b ? highlightColor : textColor;
	}
}
