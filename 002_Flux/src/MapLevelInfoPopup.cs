/*
 * Fills a level popup with the localized name, number and description, plus the best score and
 * grade saved in the first user profile. Arcade mode hides both. The string overload looks the
 * level up by name and leaves the popup unchanged when the manifest has no such level.
 */
using UnityEngine;

using UnityEngine.UI;

public class MapLevelInfoPopup : MonoBehaviour
{
	public Text levelNameText;

	public Text levelNumberText;

	public Text levelDescriptionText;

	public Text scoreText;

	public GameObject rankSlash1;

	public GameObject rankSlash2;

	public GameObject rankSlash3;

	public GameObject rankDash;

	public Image levelImage;

	public Button startLevelButton;

	public float offset = 0.5f;

	public void OnEnable()
	{
		TriggerTranslationUpdate();
	}

	public void TriggerTranslationUpdate()
	{
		// Applies the override font to all four text fields each time the popup is enabled.
		LanguageUtils.ApplyOverrideFont( new Text[] {levelNameText, levelNumberText, levelDescriptionText, scoreText});
	}
	
	public void UpdateInfo(LevelManifest.LevelInfo info)
	{
		int levelNum = SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(info);
		
		levelNumberText.text = LanguageUtils.GetTranslation("LEVEL" + (levelNum+1) + "_NUMBER", "Level " + (levelNum + 1));
		levelNameText.text = LanguageUtils.GetTranslation("LEVEL" + (levelNum+1) + "_NAME", info.levelName);
		levelDescriptionText.text = LanguageUtils.GetTranslation(info.description, info.description);

		// The profile key comes from the level name, lowercased with spaces as underscores, e.g.
		// "Misty Glen" gives misty_glen.
		string level_key = info.levelName.ToLower().Replace(' ', '_');

		// -1 marks no saved value, so the score shows a dash unless it is above 0.
		int highScore = Singleton<UserProfilesManager>.Instance.GetProfile(0).GetInt("level_high_score_" + level_key, -1);
		int highGrade = Singleton<UserProfilesManager>.Instance.GetProfile(0).GetInt("level_high_grade_" + level_key, -1);

		// Only a campaign session can be in arcade mode.
		CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
		bool arcadeMode = campaignSession != null && campaignSession.isArcade;

		string highScoreLabel = LanguageUtils.GetTranslation("MAP_HIGHEST_SCORE", "Highest Score:");
		scoreText.text = (highScore > 0 && !arcadeMode) ? string.Format("{0}  <color=#FDE4C2FF>{1:N0}</color>", highScoreLabel, highScore) : string.Format("{0}  <color=#FDE4C2FF>-</color>", highScoreLabel);

		rankSlash1.SetActive(false);
		rankSlash2.SetActive(false);
		rankSlash3.SetActive(false);
		// The grade counts slashes: grade 2 shows the first two and grade 3 or more shows all
		// three. The dash stands for grade 0 or less, and for arcade mode.
		rankDash.SetActive(highGrade <= 0 || arcadeMode);

		// Hide the scores in arcade mode
		if (!arcadeMode)
		{
			if (highGrade > 0)
			{
				rankSlash1.SetActive(true);
			}
			
			if (highGrade > 1)
			{
				rankSlash2.SetActive(true);
			}
			
			if (highGrade > 2)
			{
				rankSlash3.SetActive(true);
			}
		}
	}
	
	public void UpdateInfo(string levelName)
	{
		LevelManifest.LevelInfo info = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromName(levelName);
		
		if(info != null)
		{
			UpdateInfo(info);
		}
	}
}
