using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of the leaderboard list: the board it opens (leaderboardName) and its title, shown in
/// highlightColor while it is the board on view.
/// </summary>
public class LeaderboardLevelItem : MonoBehaviour
{
	public string leaderboardName = string.Empty;
	public Text nameTxt;
	public Color textColor = Color.white;
	public Color highlightColor = Color.white;

	public void SetHighlighted(bool highlighted)
	{
		nameTxt.color = highlighted ? highlightColor : textColor;
	}
}
