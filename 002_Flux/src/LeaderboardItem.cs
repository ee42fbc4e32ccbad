using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One leaderboard row with rank, score and name; ID holds the entry's user ID.
/// </summary>
public class LeaderboardItem : MonoBehaviour
{
	public Text rankTxt;
	public Text scoreTxt;
	public Text nameTxt;

	private string id = string.Empty;

	public string ID
	{
		get { return id; }
		set { id = value; }
	}

	public void SetContent(int rank, int score, string playerName)
	{
		rankTxt.text = rank.ToString("N0") + ".";
		scoreTxt.text = score.ToString("N0");
		nameTxt.text = playerName;
	}

	/// <summary>
	/// Blanks the row and forgets its entry.
	/// </summary>
	public void ClearContent()
	{
		rankTxt.text = string.Empty;
		scoreTxt.text = string.Empty;
		nameTxt.text = string.Empty;
		id = string.Empty;
	}
}
