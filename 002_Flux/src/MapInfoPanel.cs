/*
 * Fills a level info panel and reveals it in stages with iTween. SetLevel hides the panel, writes
 * the level's texts, picks whether to show the score area, then fades the panel in. When that
 * finishes it shows the content, brightens the image, fades out the fader overlay and counts the
 * score up. Every tween shares one name, so SetLevel and Hide can cancel the whole chain before
 * resetting it.
 */
using UnityEngine;
using UnityEngine.UI;


public class MapInfoPanel : MonoBehaviour
{
	public LevelManifest.LevelInfo levelInfo { get; private set; }

	public Text txtLevelTitle;

	public Text txtLevelNumber;
	
	public RawImage levelImage;

	public Text txtLevelDesc;
	
	public GameObject scorePanel;
	
    public SetSizeByRect sizer;
	
	public Text txtHighestScore;
	
	public Graphic[] gradeGraphics;

	public CanvasGroup canvasGroup;

	public CanvasGroup content;

	public Graphic fader;

	public Color colorGradeEmpty;

	public Color colorGradeFull;

	public float paddingScore;

	public float paddingNoScore;

	public float imageRevealTime = 0.5f;

	public float scoreRevealTime = 2.0f;

	/// <summary>
	/// True from SetLevel until the image tween's first update, or until Hide is called.
	/// </summary>
	public bool InTransition { get; private set; }

	public void SetLevel(LevelManifest.LevelInfo levelInfo)
	{
		InTransition = true;

		// Hide to begin
		GetComponent<CanvasGroup>().alpha = 0.0f;
		iTween.StopByName("MapInfoPanel_OnEnable");

		// Set the contents
		this.levelInfo = levelInfo;

		txtLevelTitle.text = levelInfo.levelName;
		// The index is zero-based, so the first level shows as Level 1.
		txtLevelNumber.text = "Level " + (SingletonAssetBundle<LevelManifest>.Instance.GetLevelIndex(levelInfo) + 1);
		txtLevelDesc.text = levelInfo.description;
		
		CampaignSession session = GlobalVariables.gameSession as CampaignSession;
		float score = 0.0f;
		// {0:N0} formats with digit grouping, e.g. 1000 becomes 1,000 in English cultures.
		txtHighestScore.text = string.Format("Highest Score:  <color=#FDE4C2FF>{0:N0}</color>",0.0f);
		if (session != null)
		{
			// The score area shows only for levels below session progress, e.g. progress 2 covers
			// indexes 0 and 1. Without a campaign session the score stays 0 and the panel keeps
			// its earlier state.
			if (session.progress > SingletonAssetBundle<LevelManifest>.Instance.GetLevelIndex(levelInfo))
			{
				// Begin setup the score count
				scorePanel.gameObject.SetActive(true);
				sizer.offset.y = paddingScore;

				score = 1000;
			}
			else
			{
				scorePanel.gameObject.SetActive(false);
				sizer.offset.y = paddingNoScore;
			}
		}

		// This is the starting look for the reveal: a black image, an opaque fader and hidden
		// content.
		levelImage.color = Color.black;
		fader.gameObject.SetActive(true);
		fader.SetAlpha(1.0f);
		content.alpha = 0.0f;

		iTween.ValueTo(gameObject, iTween.Hash(
			                   "name", "MapInfoPanel_OnEnable",
			                   "from", 0.0f,
			                   "to", 1.0f,
			                   "time", 1.0f,
			                   "easetype", iTween.EaseType.easeOutQuad,
			                   "onupdate", (System.Action<System.Object>)((object val) =>
			{
				canvasGroup.alpha = (float)val;
			}),
			                   "oncomplete", (System.Action)(() =>
			{
				// Runs once the panel alpha reaches 1. The tweens below start together, with the
				// image tween delayed by 0.1 seconds.
				content.alpha = 1.0f;

				iTween.ValueTo(this.gameObject, iTween.Hash(
				                             "name", "MapInfoPanel_OnEnable",
				                             "from", 0.0f,
				                             "to", 1.0f,
											 "delay", 0.1f,
				                             "time", imageRevealTime,
				                             "easetype", iTween.EaseType.easeOutQuad,
				                             "onupdate", (System.Action<System.Object>)((object val) =>
				{
					levelImage.color = Color.Lerp(Color.black, Color.white, (float) val);
					InTransition = false;
				})

				));

				// Neither this tween nor the score count-up sets a time, so both use iTween's
				// default duration.
				iTween.ValueTo(this.gameObject, iTween.Hash(
				                             "name", "MapInfoPanel_OnEnable",
				                             "from", 1.0f,
				                             "to", 0.0f,
				                             "easetype", iTween.EaseType.easeOutQuad,
				                             "onupdate", (System.Action<System.Object>)((object val) =>
				{
					fader.SetAlpha((float) val);
				})
				
				));
				
				// Only show score if the player knows it
				if (score > 0.0f)
				{
					iTween.ValueTo(this.gameObject, iTween.Hash(
					                             "name", "MapInfoPanel_OnEnable",
					                             "from", 0.0f,
					                             "to", 1.0f,
					                             "easetype", iTween.EaseType.easeOutCirc,
					                             "onupdate", (System.Action<System.Object>)((object val) =>
					{
						txtHighestScore.text = string.Format("Highest Score:  <color=#FDE4C2FF>{0:N0}</color>", Mathf.Lerp(0f, score, (float)val));
					})
					));
				}
			})

		));
	}

	public void Hide()
	{
		// Snaps to the same hidden start state SetLevel uses, stops any running reveal and leaves
		// InTransition false.
		GetComponent<CanvasGroup>().alpha = 0.0f;
		iTween.StopByName("MapInfoPanel_OnEnable");

		levelImage.color = Color.black;
		fader.gameObject.SetActive(true);
		fader.SetAlpha(1.0f);
		content.alpha = 0.0f;

		InTransition = false;
	}
}
