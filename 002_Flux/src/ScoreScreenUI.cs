/*
 * Runs an end-of-level score screen. BuildScoreScreenData turns a LevelController into a base
 * score and a list of bonus rows for each non-null player, and SetData starts the ShowScoreScreen
 * coroutine that shows them. ShowScoreScreen reveals each player's weapon art and waits for
 * OnWeaponBlurAnimationComplete to clear _waitForFlash. It then counts every bonus row up for all
 * players at once and moves the bonus subtotal into the total. After that it saves grades and high
 * scores to user profiles, may submit leaderboard scores, and polls input until the player
 * continues. PlayTransition then runs a blur and fade and raises OnScoreContinue. The click
 * handlers only inject actions into input sensor 0, so they go through the same input branches as
 * keys and pads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

/// <summary>
/// Per-player UI state, including the running bonus subtotal, lives on the PlayerScreenElements
/// entries. Entry i is paired with playerData[i] throughout.
/// </summary>
public class ScoreScreenUI : SceneManagerAssetBundle<ScoreScreenUI> {
	// Variables
	[HeaderAttribute("Sounds")]
	public string nextButtonSoundName = string.Empty;
	/// <summary>
	/// This field and the other sound fields hold MasterAudio sound names. Every use checks for an
	/// empty string first, so an empty name just means that sound is not played.
	/// </summary>
	public string backButtonSoundName = string.Empty;
	public string leaderboardSoundName = string.Empty;
	public string errorSoundName = string.Empty;
	public string weaponClangSoundName = string.Empty;
	public string panelActivateSoundName = string.Empty;
	public string panelDeactivateSoundName = string.Empty;
	public string subScoreTickSoundName = string.Empty;
	public string scoreTickSoundName = string.Empty;
	public string scoreLabelTing = string.Empty;
	public string menuLoadSoundName = string.Empty;
	public string rankLabelSoundName = string.Empty;
	public string rankBackgroundSoundName = string.Empty;
	public string rank1SoundName = string.Empty;
	public string rank2SoundName = string.Empty;
	public string rank3SoundName = string.Empty;

	/// <summary>
	/// Gate between the weapon reveal and the bonus count-up. ShowScoreScreen sets it true and
	/// waits frame by frame until the first weapon-blur completion clears it in
	/// OnWeaponBlurAnimationComplete.
	/// </summary>
	private bool _waitForFlash = true;

	[SerializeField]
	protected Text txtTitle;
	[SerializeField]
	protected Text txtLevelNumber;
	[SerializeField]
	protected List<PlayerScreenElements> playerScreenElements;
	[SerializeField]
	protected RectTransform scorePanel;
	[SerializeField]
	protected Image flashImage;
	[SerializeField]
	protected Image darkenImage;
	[SerializeField]
	protected ScoreRankItem singlePlayerRankItem;
	[SerializeField]
	protected CanvasGroup singlePlayerTotalScore;
	[SerializeField]
	protected Text singlePlayerTxtTotalScore;
	[SerializeField]
	protected GameObject nextButton;
	[SerializeField]
	protected GameObject initialPanel;
	[SerializeField]
	protected ScoreInitialPanel initialController;
	[SerializeField]
	protected GameObject leaderboardPanel;
	[SerializeField]
	protected ScoreLeaderboardPanel leaderboardController;
	[SerializeField]
	protected RectTransform mainTransitionCanvas;
	[SerializeField]
	protected Image[] extraDarkenImages;
	[SerializeField]
	protected Image[] fadeImages;
	[SerializeField]
	protected GaussianBlurEffect blurEffect;
	[SerializeField]
	protected TransitionEffect transitionEffect;
	[SerializeField]
	protected ButtonFlash leaderboardButtonFlash;
	[SerializeField]
	protected ButtonFlash nextButtonFlash;
	[SerializeField]
	protected ButtonFlash backButtonFlash;

	public TransitionSettings transitionSettings;
	
	/// <summary>
	/// All timings are in seconds. scoreElementAnimationTime is the count-up length of one bonus
	/// row. scoreElementBetweenTime is the pause between rows, and it also scales the opening wait,
	/// which is 0.5 + 2 × 0.33 = 1.16 s. scoreSubtotalTime is how long the bonus subtotal takes to
	/// drain into the total.
	/// </summary>
	protected float scoreElementAnimationTime = 0.5f;
	protected float scoreElementBetweenTime = 0.33f;
	protected float scoreSubtotalTime = 0.5f;
	protected float timeBeforeGradeTransition = 0.25f;
	protected float timeBeforeGradeVisible = 2f;
	protected float timeBeforeTotalScoreVisible = 1f;

	/// <summary>
	/// Kept by SetData so that OnWeaponBlurAnimationComplete, which only receives a character type,
	/// can find the matching player slot.
	/// </summary>
	private ScoreScreenData _scoreScreenData;

	/// <summary>
	/// Looked up by character name in ShowScoreScreen, with entry 0 used when no name matches. The
	/// list therefore needs at least one entry whenever a player is shown.
	/// </summary>
	public List<CharacterGraphicsMap> characterGraphics;

	public Texture2D lutTexture;

	/// <summary>
	/// Raised at the end of PlayTransition, after the transition has had its full duration, and
	/// only when triggerEvent is true.
	/// </summary>
	public event Action OnScoreContinue;

	private void Awake() {
	}

	public void OnEnable() {
		// Fonts are reapplied every time the object is enabled, so a language change made while
		// the screen was hidden takes effect on the next show.
		TriggerTranslationUpdate();
	}

	/// <summary>
	/// Covers the title, the level number and each slot's template row label. It also covers any
	/// rows already created. bonusElementUIList stays null until ShowScoreScreen builds it, so the
	/// null check is needed for calls made before the first show.
	/// </summary>
	public void TriggerTranslationUpdate() {
		LanguageUtils.ApplyOverrideFont(txtTitle, txtLevelNumber);
		for (int i=0; i<playerScreenElements.Count; i++) {
			PlayerScreenElements element = playerScreenElements[i];
			BonusElementUI baseElement = element.bonusElementUI;
			if (baseElement != null) {
				LanguageUtils.ApplyOverrideFont(baseElement.txtLabel);
			}
			if (element.bonusElementUIList != null) {
				for (int j=0; j<element.bonusElementUIList.Count; j++) {
					BonusElementUI bonusElement = element.bonusElementUIList[j];
					LanguageUtils.ApplyOverrideFont(bonusElement.txtLabel);
				}
			}
		}
	}

	private bool _didSkip = false;
	/// <summary>
	/// Starts at 1. Update lowers it by unscaled time, so the music is brought down to silence over
	/// one real second whatever the time scale is.
	/// </summary>
	protected float audioDuckingVolume = 1.0f;

	private void Update() {
		if (SingletonResource<AudioStreamManager>.Exists) {
			// Clamped at 0. For example, after 0.4 s the value is 0.6, and after 1 s or more it
			// stays at 0. The request and UpdateVolumeOnPlayingStreams are repeated every frame so
			// the modulation follows the falling value.
			audioDuckingVolume = Mathf.Max(0, audioDuckingVolume - Time.unscaledDeltaTime);
			SingletonResource<AudioStreamManager>.Instance.AddSingleFrameVolumeRequest(audioDuckingVolume, AudioStreamManager.VolumeOperation.Modulate, AudioStreamManager.VolumeTargetType.Music);
			SingletonResource<AudioStreamManager>.Instance.UpdateVolumeOnPlayingStreams();
		}
	}

	/// <summary>
	/// The object is activated before StartCoroutine, because Unity cannot start a coroutine on an
	/// inactive GameObject.
	/// </summary>
	public void SetData(ScoreScreenData data) {
		_scoreScreenData = data;

		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		StartCoroutine(ShowScoreScreen(data));
	}

	[Serializable]
	public class TransitionSettings {
		public float duration = 1.0f;
		public float canvasZ;
		public iTween.EaseType canvasEasingType = iTween.EaseType.easeInOutQuad;
		public LeanTweenType canvasEasingType2 = LeanTweenType.easeInOutQuad;
		public AnimationCurve thresholdCurve;
		public AnimationCurve thresholdRangeCurve;
		public AnimationCurve desaturationCurve;
		public AnimationCurve blurCurve;
		public AnimationCurve fadeCurve;
	}

	[Serializable]
	public class PlayerScreenElements {
		public CanvasGroup canvasGroup;
		public CanvasGroup scoreContainer;
		public CanvasGroup totalScoreContainer;
		public Text txtTotalBonuses;
		public Text txtTotalScore;
		public Image weaponImage;
		public Image weaponBlurImage;
		public Image weaponShineImage;
		public RectTransform weaponAnchor;
		public RectTransform weaponStartAnchor;
		public VerticalLayoutGroup layoutGroup;
		public BonusElementUI bonusElementUI;
		public ScoreRankItem rankItem;
		public GameObject playerLabel;
		public Graphic newHighScoreText;

		/// <summary>
		/// Built fresh on each show. Element 0 reuses the template bonusElementUI and later
		/// elements are clones of it. subtotalScore adds up each finished row's points and is later
		/// moved into the total.
		/// </summary>
		[HideInInspector]
		[NonSerialized]
		public List<BonusElementUI> bonusElementUIList;
		[HideInInspector]
		[NonSerialized]
		public float subtotalScore = 0f;
	}

	[Serializable]
	public class CharacterGraphicsMap {
		public string characterName;
		public Sprite weaponSprite;
		public RuntimeAnimatorController blurredAnimation;
	}

	/// <summary>
	/// Plain data handed to SetData. Every player's bonusData must have the same number of rows in
	/// the same order, because ShowScoreScreen takes the row count from playerData[0] and indexes
	/// every player with the same row index.
	/// </summary>
	public class ScoreScreenData {
		public string levelName;
		public string levelSubName;
		public bool isArena;

		public List<PlayerData> playerData;

		public class PlayerData {
			public string character;
			public PlayerCharacter characterType;
			public float baseScore;
			public List<BonusData> bonusData;
		}

		public class BonusData {
			public string label;
			/// <summary>
			/// Turns a value into display text. When it is null, ShowScoreScreen formats the value
			/// with N0 instead.
			/// </summary>
			public Func<float, string> valueFormatter;
			public float value;
			public float points;

			/// <summary>
			/// Copies only the label and formatter, so value and points start at 0. This lets one
			/// shared template give each player a fresh row before SetData is called.
			/// </summary>
			public BonusData(BonusData source) {
				label = source.label;
				valueFormatter = source.valueFormatter;
			}

			public BonusData(string label, Func<float, string> valueFormatter = null) {
				this.label = label;
				this.valueFormatter = valueFormatter;
			}

			public void SetData(float value, float points) {
				this.value = value;
				this.points = points;
			}

			/// <summary>
			/// Works out points from the value. For example, value 3 with val * 1000 gives 3000
			/// points.
			/// </summary>
			public void SetData(float value, Func<float, float> points) {
				this.SetData(value, points(value));
			}
		}
	}

	public IEnumerator ShowScoreScreen(ScoreScreenData data) {
		// The cursor prefab is loaded by resource name. If it is not found, the current cursor is
		// left as it is.
		GameObject cursorData = Resources.Load<GameObject>("CursorPrefabData");
		if (cursorData != null) {
			Cursor.SetCursor(cursorData.GetComponent<CursorPrefabData>().scoreScreenCursor, Vector2.zero, CursorMode.Auto);
		}

		if (CameraSystem.Instance != null) {
			CameraSystem.Instance.BlendLUT(lutTexture, 0.1f);
		}

		if (HUDController.Instance != null) {
			HUDController.Instance.HideGoLeft();
			HUDController.Instance.HideGoRight();
			HUDController.Instance.HideStart();
			for (int j=0; j<HUDController.Instance.hitStreakCounter.Length; j++) {
				HUDController.Instance.hitStreakCounter[j].parentCanvas.gameObject.SetActive(false);
			}
			HUDController.Instance.tk2dGUIFade.gameObject.SetActive(false);
			HUDController.Instance.uGUIFade.gameObject.SetActive(false);
			HUDController.Instance.aspectRatioBarsObject.SetActive(false);
			HUDController.Instance.cinematicBarsObject.SetActive(false);
			// Lowers the vignette from 0.4 to 0 over 0.15 s. It only writes when the current alpha
			// is higher than the tween value, so a vignette that is already dimmer is never
			// brightened.
			LeanTween.value(gameObject, (float val) => {
				if (HUDController.Instance.vignetteSprite.color.a > val) {
					HUDController.Instance.vignetteSprite.SetAlpha(val);
				}
			}, 0.4f, 0f, 0.15f).setIgnoreTimeScale(true);
		}

		SingletonResource<SlowdownManager>.Instance.Reset();

		// This tween and the others in this class ignore the time scale, so they play even while
		// gameplay time is slowed or stopped. The WaitForSeconds waits, by contrast, use scaled
		// time.
		LeanTween.value(gameObject, (float val) => {
			darkenImage.SetAlpha(val);
		}, 0f, 1f, 0.1f).setIgnoreTimeScale(true);

		txtTitle.text = data.levelName;
		txtLevelNumber.text = data.levelSubName;
		yield return new WaitForSeconds(0.05f);

		// Set before the weapon blur animations start, so the completion callback sees it as true
		// and runs the flash only once.
		_waitForFlash = true;

		for (int i=0; i<playerScreenElements.Count; i++) {
			playerScreenElements[i].canvasGroup.gameObject.SetActive(true);

			// Example: with two slots and one player, slot 1 stays active at alpha 0 and its
			// weapon setup is skipped.
			playerScreenElements[i].canvasGroup.alpha = i < data.playerData.Count ? 1f : 0f;
			playerScreenElements[i].weaponImage.SetAlpha(0);
			// Player labels are only turned on when there are two or more players. Nothing here
			// turns them off.
			if (data.playerData.Count > 1) {
				playerScreenElements[i].playerLabel.SetActive(true);
			}
			ScreenColorOverlay colorOverlay = playerScreenElements[i].weaponImage.GetComponent<ScreenColorOverlay>();
			if (colorOverlay != null) {
				colorOverlay.SetColor(Color.white);
				colorOverlay.TransitionColor(Color.white, new Color(1,1,1,0), 0.1f, 0.35f);
			}

			if (i < data.playerData.Count) {
				ScoreScreenData.PlayerData playerData = data.playerData[i];

				CharacterGraphicsMap characterGraphics = this.characterGraphics[0];
				foreach (CharacterGraphicsMap graphics in this.characterGraphics) {
					if (graphics.characterName == playerData.character) {
						characterGraphics = graphics;
						break;
					}
				}
				playerScreenElements[i].weaponImage.overrideSprite = characterGraphics.weaponSprite;
				playerScreenElements[i].weaponImage.SetNativeSize();
				playerScreenElements[i].weaponBlurImage.GetComponent<Animator>().runtimeAnimatorController = characterGraphics.blurredAnimation;
				playerScreenElements[i].weaponBlurImage.gameObject.SetActive(true);
				playerScreenElements[i].weaponBlurImage.GetComponent<Animator>().Play(string.Empty);
				// When this blur animation finishes, OnWeaponBlurAnimationComplete fades it out,
				// fades in the sharp weapon image and releases the wait on _waitForFlash.
				playerScreenElements[i].weaponBlurImage.GetComponent<ScoreWeaponAnimationEvents>().OnAnimationComplete += OnWeaponBlurAnimationComplete;
				playerScreenElements[i].weaponBlurImage.SetNativeSize();

				// The total starts at the base score. Bonus points are only added to it in the
				// later transfer loop.
				playerScreenElements[i].txtTotalScore.text = playerData.baseScore.ToString("N0");

				playerScreenElements[i].txtTotalBonuses.gameObject.SetActive(false);
			}
		}
		if (!string.IsNullOrEmpty(weaponClangSoundName)) {
			MasterAudio.PlaySound(weaponClangSoundName);
		}

		// This must run before the total-score section, which reads totalScoreContainer,
		// txtTotalScore and rankItem. Those reads then drive the single-player objects.
		if (data.playerData.Count == 1) {
			playerScreenElements[0].rankItem = singlePlayerRankItem;
			playerScreenElements[0].totalScoreContainer = singlePlayerTotalScore;
			playerScreenElements[0].txtTotalScore = singlePlayerTxtTotalScore;
		}

		// Polls once per frame. The coroutine stays here until a weapon-blur completion clears the
		// flag.
		while (_waitForFlash) {
			yield return null;
		}

		for (int i=0; i<data.playerData.Count; i++) {
			ScoreScreenData.PlayerData playerData = data.playerData[i];
			PlayerScreenElements playerScreenElement = playerScreenElements[i];
			playerScreenElement.scoreContainer.gameObject.SetActive(true);
			playerScreenElement.scoreContainer.alpha = 1;

			// Rows are created one per frame, yielding at the end of each pass. Only the first row
			// reuses the template. Each further row is cloned and parented under the layout group.
			playerScreenElement.bonusElementUIList = new List<BonusElementUI>();
			while (playerScreenElement.bonusElementUIList.Count < data.playerData[i].bonusData.Count) {
				BonusElementUI newElement = null;
				if (playerScreenElement.bonusElementUIList.Count == 0) {
					newElement = playerScreenElement.bonusElementUI;
				}
				else {
					newElement = Instantiate(playerScreenElement.bonusElementUI);
					newElement.transform.SetParent(playerScreenElement.layoutGroup.transform, false);
					newElement.transform.localScale = Vector3.one;
					// After the move, each clone sits just before the child that was last.
					// Example: children [A, B] become [A, B, C] on parenting and [A, C, B] after
					// the move. The next clone D gives [A, C, D, B], so B stays last.
					newElement.transform.SetAsLastSibling();
					newElement.transform.SetSiblingIndex(newElement.transform.GetSiblingIndex() - 1);
				}
				
				newElement.txtLabel.text = playerData.bonusData[playerScreenElement.bonusElementUIList.Count].label;
				playerScreenElement.bonusElementUIList.Add(newElement);

				BackgroundGlow textGlow = newElement.txtScore.GetComponent<BackgroundGlow>();
				if (textGlow != null) {
					textGlow.enabled = false;
				}

				ScreenAlphaReveal labelReveal = newElement.txtLabel.gameObject.GetComponent<ScreenAlphaReveal>();
				// The last argument grows with the number of rows built so far: 0.033, 0.066,
				// 0.099 and so on. Each row label therefore gets a different value.
				labelReveal.TransitionAlpha(0, 1, 1, 0.033f * playerScreenElement.bonusElementUIList.Count);

				yield return null;
			}

			// The bonus-total glow is made transparent now. It is restored over 0.3 s after a
			// delay of 0.8 + 2 × 0.33 = 1.46 s.
			BackgroundGlow totalTextGlow = playerScreenElement.txtTotalBonuses.GetComponent<BackgroundGlow>();
			if (totalTextGlow != null) {
				Color baseEffectColor = totalTextGlow.effectColor;
				totalTextGlow.effectColor = new Color(baseEffectColor.r, baseEffectColor.g, baseEffectColor.b, 0);

				LeanTween.value(totalTextGlow.gameObject, (Color val) => {
					totalTextGlow.effectColor = val;
				}, new Color(baseEffectColor.r, baseEffectColor.g, baseEffectColor.b, 0), baseEffectColor, 0.3f).setIgnoreTimeScale(true).setDelay(0.8f + scoreElementBetweenTime * 2);
			}
		}
		// Once this is true, the remaining waits end early and every count-up jumps straight to
		// its final value in one pass. The Space key or the Accept action sets it.
		bool didSkip = false;

		if (!didSkip) {
			// Opening pause of 1.16 s real time. Input is checked after each yielded frame.
			float timeToWait = Time.realtimeSinceStartup + 0.5f + scoreElementBetweenTime * 2;
			while (Time.realtimeSinceStartup < timeToWait && !didSkip) {
				yield return null;
				if (Input.GetKey(KeyCode.Space) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept, false)) {
					didSkip = true;
				}
			}
		}

		// Row i is animated for all players together. The row count comes from player 0, which is
		// why every player must have the same row list.
		for (int i=0; i<data.playerData[0].bonusData.Count; i++) {
			ScoreScreenData.BonusData baseBonusData = data.playerData[0].bonusData[i];
			for (int j=0; j<data.playerData.Count; j++) {
				BonusElementUI bonusElementUI = playerScreenElements[j].bonusElementUIList[i];
				bonusElementUI.txtScore.GetComponent<ScreenAlphaReveal>().TransitionAlpha(0, 1, 0.3f);
				bonusElementUI.txtValue.GetComponent<ScreenAlphaReveal>().TransitionAlpha(0, 1, 0.3f);

				BackgroundGlow textGlow = bonusElementUI.txtScore.GetComponent<BackgroundGlow>();
				if (textGlow != null) {
					Color baseEffectColor = textGlow.effectColor;
					textGlow.enabled = true;

					LeanTween.value(textGlow.gameObject, (Color val) => {
						textGlow.effectColor = val;
					}, new Color(baseEffectColor.r, baseEffectColor.g, baseEffectColor.b, 0), baseEffectColor, 0.3f).setIgnoreTimeScale(true).setDelay(0.2f);
				}

				playerScreenElements[j].txtTotalBonuses.gameObject.SetActive(true);
			}

			bool hasPlayedTickSound = false;

			// A do-while, so even a skipped row runs one pass and draws its final values. The
			// timer counts down with scaled deltaTime.
			float timeToShowBonusElement = scoreElementAnimationTime;
			do {
				timeToShowBonusElement -= Time.deltaTime;
				if (didSkip) {
					timeToShowBonusElement = 0f;
				}

				// maxScore is the highest points any player earned in this row. Each player's
				// progress is scaled against it so the biggest score takes the full animation
				// time.
				float maxScore = 0f;
				for (int k=0; k<data.playerData.Count; k++) {
					maxScore = Mathf.Max(data.playerData[k].bonusData[i].points, maxScore);
				}

				// The tick plays once per row, and only if at least one player earned points in
				// it.
				if (maxScore > 0 && !hasPlayedTickSound) {
					if (!string.IsNullOrEmpty(subScoreTickSoundName)) {
						MasterAudio.PlaySound(subScoreTickSoundName);
					}

					hasPlayedTickSound = true;
				}

				// Example: with 0.5 s total and 0.2 s left, perc = 1 - 0.4 = 0.6. A skip sets the
				// time left to 0, which makes perc 1.
				float perc = Mathf.Clamp01(1f - (timeToShowBonusElement / scoreElementAnimationTime));

				for (int k=0; k<data.playerData.Count; k++) {
					ScoreScreenData.BonusData bonusData = data.playerData[k].bonusData[i];
					PlayerScreenElements playerScreenElement = playerScreenElements[k];
					BonusElementUI bonusElementUI = playerScreenElements[k].bonusElementUIList[i];
					
					float relativeTempo = (maxScore / bonusData.value);
					// A smaller score finishes sooner. Example: max 3000, this player 1000, perc
					// 0.2 gives 0.2 × 3 = 0.6, and it reaches 1 once perc is 1/3. Zero points
					// gives infinity or NaN, and both end up as 1.
					float localPerc = Mathf.Clamp01(perc * (maxScore / bonusData.points));
					if (float.IsNaN(localPerc)) {
						localPerc = 1;
					}
				
					// fullValue holds the final value as formatted text. It is used to detect when
					// the displayed value has reached its end.
					string fullValue = string.Empty;
					if (bonusData.valueFormatter != null) {
						bonusElementUI.txtValue.text = bonusData.valueFormatter(bonusData.value * localPerc);
						fullValue = bonusData.valueFormatter(bonusData.value);
					}
					else {
						bonusElementUI.txtValue.text = (bonusData.value * localPerc).ToString("N0");
						fullValue = bonusData.value.ToString("N0");
					}
				
					bonusElementUI.txtScore.text = (bonusData.points * localPerc).ToString("N0");
					// Shows the running bonus total: earlier rows' subtotal plus this row's
					// partial points.
					playerScreenElement.txtTotalBonuses.text = (playerScreenElement.subtotalScore + bonusData.points * localPerc).ToString("N0");

					if (bonusData.value > 0) {
						// The glow flash and ting fire on any pass where the displayed value
						// already equals the final text and less than a quarter of the time is
						// left, which is 0.125 s with the default 0.5 s.
						if(fullValue == bonusElementUI.txtValue.text && timeToShowBonusElement <
						   scoreElementAnimationTime * 0.25f){
							bonusElementUI.txtValueGlow.text = bonusElementUI.txtValue.text;
							bonusElementUI.txtValueGlow.SetAlpha(0);
							FlashImage(bonusElementUI.txtValueGlow);
							if (!string.IsNullOrEmpty(scoreLabelTing)) {
								MasterAudio.PlaySound(scoreLabelTing);
							}
						}
					}
				}

				// A skip here yields one frame. After that, the non-skipped yield below no longer
				// runs, and the zeroed timer ends the loop on the next pass.
				if (Input.GetKey(KeyCode.Space) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept, false)) {
					didSkip = true;
					if (!string.IsNullOrEmpty(nextButtonSoundName)) {
						MasterAudio.PlaySound(nextButtonSoundName);
					}
					yield return null;
				}

				if (!didSkip) {
					yield return null;
				}
			} while (timeToShowBonusElement > 0);

			// The count-up only changed the displayed text. The row's full points are added to
			// subtotalScore only now, after the row finishes.
			for (int k=0; k<data.playerData.Count; k++) {
				playerScreenElements[k].subtotalScore += data.playerData[k].bonusData[i].points;
				playerScreenElements[k].txtTotalBonuses.text = playerScreenElements[k].subtotalScore.ToString("N0");
			}

			if (!didSkip) {
				// Pause between rows in real time. It is skipped entirely once didSkip is set.
				float timeToWait = Time.realtimeSinceStartup + scoreElementBetweenTime;
				while (Time.realtimeSinceStartup < timeToWait && !didSkip) {
					yield return null;
					if (Input.GetKey(KeyCode.Space) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept, false)) {
						if (!string.IsNullOrEmpty(nextButtonSoundName)) {
							MasterAudio.PlaySound(nextButtonSoundName);
						}
						didSkip = true;
					}
				}
			}
		}

		if (!didSkip) {
			float timeToWait = Time.realtimeSinceStartup + scoreElementBetweenTime;
			while (Time.realtimeSinceStartup < timeToWait && !didSkip) {
				yield return null;
				if (Input.GetKey(KeyCode.Space) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept, false)) {
					if (!string.IsNullOrEmpty(nextButtonSoundName)) {
						MasterAudio.PlaySound(nextButtonSoundName);
					}
					didSkip = true;
				}
			}
		}

		// Arena runs send the last wave and level -1. Campaign runs send wave -1 and the level
		// number found from the scene, or -1 if no level is found. Both go to leaderboard
		// SetScore.
		int wave = LevelController.Instance.isArena ? GlobalVariables.LastWaveNumber : -1;
		int level = -1;
		if (!LevelController.Instance.isArena) {
			LevelManifest.LevelInfo levelInfo = SingletonAssetBundle<LevelManifest>.Instance.GetLevelFromScene(LevelController.Instance.gameScene);
			if (levelInfo != null) {
				level = SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(levelInfo);
			}
			else {
				level = -1;
			}
		}

		// Tracks the largest score increase among the players and which data index earned it. This
		// drives the saved high score and the new-high-score banner.
		int newHighScore = 0;
		int newHighScorePlayerIndex = -1;
		if (LevelController.Instance != null) {
			CampaignSession campaignSession = GlobalVariables.gameSession is CampaignSession ? (CampaignSession)GlobalVariables.gameSession : null;
			// The loop is bounded by both the live player array and the data, since the data skips
			// null player slots. Index i walks the player array and dataIndex follows the data.
			int dataIndex = -1;
			for (int i=0; i<LevelController.Instance.players.Length && dataIndex + 1 < data.playerData.Count; i++) {
				if (LevelController.Instance.players[i] == null) {
					continue;
				}
				dataIndex++;
				// From here on, the grades, analytics and leaderboard code read players'
				// Stats.CurrentScore, which comes after this AddScore call.
				LevelController.Instance.players[i].AddScore((int)playerScreenElements[dataIndex].subtotalScore, true);

				// lastScores is indexed by the player-array slot i, not by dataIndex. Outside a
				// campaign session the previous score counts as 0, so the whole total is the
				// increase.
				int existingScore = campaignSession == null ? 0 : campaignSession.lastScores[i];
				int totalScore = (int)data.playerData[dataIndex].baseScore + (int)playerScreenElements[dataIndex].subtotalScore;
				// The new high score is the increase. So very first run the existing score would be
				// 0 and new score would be 50,000 then the new high score added this run is 50,000.
				int playerNewHighScore = totalScore - existingScore;
				
				if (playerNewHighScore > newHighScore) {
					newHighScore = playerNewHighScore;
					newHighScorePlayerIndex = dataIndex;
				}

				if (campaignSession != null) {
					// The total is stored so the next run's increase is measured from it.
					campaignSession.lastScores[i] = totalScore;
				}
			}
		}

		if (AnalyticsManager.Provider != null) {
			AnalyticsEvent analyticsEvent = AnalyticsManager.CreateEvent();
			analyticsEvent.eventType = AnalyticsEventType.LevelComplete;
			analyticsEvent.levelNumber = LevelController.Instance.LevelNumber;
			analyticsEvent.intValue1 = GlobalVariables.LastWaveNumber;
			analyticsEvent.intValue2 = LevelController.Instance.players[0].Stats.CurrentScore;
			// Set to -1 when there is no second player slot or it is null.
			analyticsEvent.intValue3 = LevelController.Instance.players.Length > 1 && LevelController.Instance.players[1] != null ? LevelController.Instance.players[1].Stats.CurrentScore : -1;

			AnalyticsManager.Provider.QueueEvent(analyticsEvent);
		}

		string leaderboardName = GlobalVariables.leaderboardName;
		Leaderboard leaderboard = null;
		LeaderboardSetScoreMemento remoteSetScoreMemento = null;

		// Outside arenas the session must be a CampaignSession, as the casts require. Arcade on
		// the last level uses the "arcade" board. Arcade on other levels, a level without
		// hasLeaderboard, and beast sessions use no board. Arenas keep
		// GlobalVariables.leaderboardName.
		bool useLeaderboard = true;
		if (!LevelController.Instance.isArena && ((CampaignSession)GlobalVariables.gameSession).isArcade && SingletonAssetBundle<LevelManifest>.Instance.IsLastLevel(GlobalVariables.CurrentLevelInfo)) {
			leaderboardName = "arcade";
		}
		else if (!LevelController.Instance.isArena && ((CampaignSession)GlobalVariables.gameSession).isArcade) {
			useLeaderboard = false;
		}
		else if (!LevelController.Instance.isArena && !GlobalVariables.CurrentLevelInfo.hasLeaderboard) {
			useLeaderboard = false;
		}
		else if (GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isBeast){
			useLeaderboard = false;
		}

		// Leaderboards
		if (useLeaderboard) {
			// The manager is initialized on first use. If the board is not found, an error is
			// logged and leaderboard stays null, which later makes the leaderboard button play the
			// error sound.
			if (!LeaderboardManager.Instance.Initialized) {
				LeaderboardManager.Instance.Initialize();
			}

			leaderboard = LeaderboardManager.Instance.GetLeaderboard(leaderboardName);
			if (leaderboard == null) {
				Debug.LogError("Failed to find leaderboard \"" + leaderboardName + "\"");
			}
		}

		for (int i=0; i<data.playerData.Count; i++) {
			playerScreenElements[i].totalScoreContainer.gameObject.SetActive(true);
			playerScreenElements[i].totalScoreContainer.alpha = 1;
		}

		yield return new WaitForSeconds(0.15f);

		bool hasPlayedTotalTickSound = false;

		// The bonus display counts down from the subtotal to 0 while the total counts up from the
		// base by the same amount. Example: base 40000, subtotal 6000, perc 0.5 shows 3000 and
		// 43000. A skip removes the yields, so it finishes in one frame.
		float timeToTotalScore = scoreSubtotalTime;
		do {
			timeToTotalScore -= Time.deltaTime;

			float perc = Mathf.Clamp01(1f - (timeToTotalScore / scoreSubtotalTime));

			float maxScore = 0f;
			for (int i=0; i<data.playerData.Count; i++) {
				maxScore = Mathf.Max(playerScreenElements[i].subtotalScore, maxScore);
			}

			if (maxScore > 0 && !hasPlayedTotalTickSound) {
				if (!string.IsNullOrEmpty(scoreTickSoundName)) {
					MasterAudio.PlaySound(scoreTickSoundName);
				}

				hasPlayedTotalTickSound = true;
			}

			for (int i=0; i<data.playerData.Count; i++) {
				PlayerScreenElements playerScreenElement = playerScreenElements[i];

				float localPerc = Mathf.Clamp01(perc * (maxScore / playerScreenElement.subtotalScore));
				float localScore = playerScreenElement.subtotalScore * perc;

				playerScreenElement.txtTotalBonuses.text = (playerScreenElement.subtotalScore - localScore).ToString("N0");
				playerScreenElement.txtTotalScore.text = (data.playerData[i].baseScore + localScore).ToString("N0");
			}

			if (!didSkip) {
				yield return null;
			}
		} while (timeToTotalScore > 0);

		yield return new WaitForSeconds(timeBeforeGradeTransition);

		string levelId = string.Empty;
		bool isCampaign = GlobalVariables.gameSession is CampaignSession;
		if (isCampaign) {
			// Lowercases the level name and turns spaces into underscores to form the key suffix
			// for the grade and high-score preferences. Example: "Dark Forest" becomes
			// "dark_forest".
			levelId = GlobalVariables.CurrentLevelInfo.levelName.ToLower().Replace(' ', '_');
		}
		bool waitForGrade = false;
		// No grades are given for arcade campaign runs.
		if (!isCampaign || !((CampaignSession)GlobalVariables.gameSession).isArcade) {
			int maxHighGrade = 0;

			// Index i follows the data and playerIndex walks the player array past null slots.
			int playerIndex = -1;
			for (int i=0; i<data.playerData.Count; i++) {
				do {
					playerIndex++;
				} while (LevelController.Instance.players[playerIndex] == null);
				// Arena example: wave 9 gives 1; wave 12 with 80000 points gives 2; wave 15 with
				// 50000 or more points gives 3.
				int grade = 3;
				int playerScore = LevelController.Instance.players[playerIndex].Stats.CurrentScore;
				if (LevelController.Instance.isArena) {
					if (GlobalVariables.LastWaveNumber < 10) {
						grade = 1;
					}
					else if (playerScore < 50000 || GlobalVariables.LastWaveNumber < 15) {
						grade = 2;
					}
					else {
						grade = 3;
					}
				}
				else {
					// The defaults 50000 and 75000 apply only when there is no level info. Example
					// with those values: 60000 points gives grade 2. A level time above par lowers
					// a 3 to a 2.
					int rank2Threshold = GlobalVariables.CurrentLevelInfo == null ? 50000 : GlobalVariables.CurrentLevelInfo.rank2Threshold;
					int rank3Threshold = GlobalVariables.CurrentLevelInfo == null ? 75000 : GlobalVariables.CurrentLevelInfo.rank3Threshold;

					if (playerScore < rank2Threshold) {
						grade = 1;
					}
					else if (playerScore < rank3Threshold) {
						grade = 2;
					}
					else {
						grade = 3;
					}

					if (LevelController.Instance.LevelTime > LevelController.Instance.ParTime && grade == 3) {
						grade = 2;
					}

					// maxHighGrade is a running maximum over the players handled so far. The grade
					// saved for a later player is therefore at least the best grade before it.
					maxHighGrade = Mathf.Max(maxHighGrade, grade);

					string preference = "level_high_grade_" + levelId;
					
					// Need to check the highest grade from both players.
					int profileIndex = 0;
					// This uses the player's own profile when one exists and falls back to profile 0.
					// That way a second local player without a profile still records the grade.
					if (Singleton<UserProfilesManager>.Instance.GetProfile(playerIndex) != null) {
						profileIndex = playerIndex;
					}
					// Per-level key in the chosen profile. It is only ever raised, never lowered.
					int existingHighGrade = Singleton<UserProfilesManager>.Instance.GetProfile(profileIndex).GetInt(preference, 0);

					Debug.Log("Comparing high grade " + maxHighGrade + " to " + existingHighGrade);
					if (maxHighGrade > existingHighGrade) {
						Singleton<UserProfilesManager>.Instance.GetProfile(profileIndex).SetInt(preference, maxHighGrade);
					}

					// Ranking achievements are only checked when the level was finished within par
					// time.
					if (LevelController.Instance.LevelTime <= LevelController.Instance.ParTime) {
						LevelController.Instance.CheckForCampaignRankingAchievements(playerIndex, profileIndex, grade);
					}
				}

				if (playerScreenElements[i].rankItem != null) {
					// Any shown rank makes the coroutine wait timeBeforeGradeVisible seconds
					// before the leaderboard step.
					waitForGrade = true;
					playerScreenElements[i].rankItem.gameObject.SetActive(true);
					playerScreenElements[i].rankItem.ShowRank(grade);

					if (!string.IsNullOrEmpty(rankLabelSoundName)) {
						MasterAudio.PlaySound(rankLabelSoundName);
					}
					if (!string.IsNullOrEmpty(rankBackgroundSoundName)) {
						MasterAudio.PlaySound(rankBackgroundSoundName, 1f, null, 0.7f);
					}
					if (grade == 1 && !string.IsNullOrEmpty(rank1SoundName)) {
						MasterAudio.PlaySound(rank1SoundName, 1f, null, 1.2f);
					}
					if (grade == 2 && !string.IsNullOrEmpty(rank2SoundName)) {
						MasterAudio.PlaySound(rank2SoundName, 1f, null, 1.2f);
					}
					if (grade == 3 && !string.IsNullOrEmpty(rank3SoundName)) {
						MasterAudio.PlaySound(rank3SoundName, 1f, null, 1.2f);
					}
				}
			}
		}

		// High scores are saved for non-arcade campaign runs, and for the last level, which is the
		// only point an arcade run reaches here. Beast sessions are excluded. Arcade runs save
		// under the "arcade" key and all others under the level id.
		if ((GlobalVariables.gameSession is CampaignSession && !((CampaignSession)GlobalVariables.gameSession).isArcade) || (GlobalVariables.CurrentLevelInfo != null && SingletonAssetBundle<LevelManifest>.Instance.IsLastLevel(GlobalVariables.CurrentLevelInfo))) {
			if (GlobalVariables.gameSession is CampaignSession && !(GlobalVariables.gameSession as CampaignSession).isBeast && GlobalVariables.CurrentLevelInfo != null) {
				string preference = "level_high_score_" + (((CampaignSession)GlobalVariables.gameSession).isArcade ? "arcade" : levelId);
				int existingHighScore = Singleton<UserProfilesManager>.Instance.GetProfile(0).GetInt(preference, 0);
				Debug.Log("Comparing high score " + newHighScore + " to " + existingHighScore);
				if (newHighScore > existingHighScore) {
					Singleton<UserProfilesManager>.Instance.GetProfile(0).SetInt(preference, newHighScore);
				}
				Singleton<UserProfilesManager>.Instance.SaveAll();

				// The banner goes only to the player with the largest increase, and only when that
				// increase beats the stored high score.
				if (newHighScore > existingHighScore && newHighScorePlayerIndex >= 0 && playerScreenElements[newHighScorePlayerIndex].newHighScoreText != null) {
					waitForGrade = true;
					playerScreenElements[newHighScorePlayerIndex].newHighScoreText.gameObject.SetActive(true);
					Graphic newHighScoreGraphic = playerScreenElements[newHighScorePlayerIndex].newHighScoreText;
					newHighScoreGraphic.SetAlpha(0f);
					LeanTween.value(gameObject, (float val) => {
						newHighScoreGraphic.SetAlpha(val);

						// t = val × 1.5, and Lerp clamps it, so the scale shrinks from 3 to 1 by
						// val ≈ 0.67 and then holds. Example: val 0.4 gives 3 - 2 × 0.6 = 1.8.
						float perc = Mathf.Lerp(3f, 1f, val * 1.5f);
						newHighScoreGraphic.transform.localScale = new Vector3(perc, perc, 1f);
					}, 0f, 1f, 0.5f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutQuad);
				}
			}
		}


		if (waitForGrade) {
			yield return new WaitForSeconds(timeBeforeGradeVisible);
		}

		// shouldFadeOut is reused as the exit flag for the name-entry wait and again for the input
		// loop. A rank of -1 means no rank is known, and both ranks are passed to the leaderboard
		// panel.
		bool shouldFadeOut = false;
		int player1LocalRank = -1;
		int player2LocalRank = -1;

		if (leaderboard != null) {
			// Local and Switch boards first ask for names. The main canvas is pushed back to z 250
			// and the extra darkening goes up to 0.6, then the code waits for the initials panel
			// to report NamesComplete.
			if (leaderboard is LocalLeaderboard || leaderboard is SwitchLeaderboard) {
				if (!string.IsNullOrEmpty(panelActivateSoundName)) {
					MasterAudio.PlaySound(panelActivateSoundName);
					// This pause happens only when the activate sound name is set.
					yield return new WaitForSeconds(0.25f);
				}

				initialPanel.SetActive(true);
				initialController.Show();

				LeanTween.value(gameObject, (float val) => {
					Vector3 mainTransitionCanvasPosition = mainTransitionCanvas.anchoredPosition3D;
					mainTransitionCanvasPosition.z = val;
					mainTransitionCanvas.anchoredPosition3D = mainTransitionCanvasPosition;
				}, 0, 250, 0.3f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutQuad);

				LeanTween.value(gameObject, (float val) => {
					for (int i=0; i<extraDarkenImages.Length; i++) {
						extraDarkenImages[i].SetAlpha(val);
					}
				}, 0f, 0.6f, 0.3f).setIgnoreTimeScale(true);

				yield return new WaitForSeconds(0.3f);

				do {
					if (initialController.NamesComplete) {
						shouldFadeOut = true;
					}
					yield return null;
				}
				while (!shouldFadeOut);

				string localName1 = initialController.entry1.Name;
				string localName2 = initialController.entry2.Name;

				LeaderboardSetScoreMemento setScoreMemento = new LeaderboardSetScoreMemento();
				// Submits player 0's score under the first entered name and waits, with no time
				// limit, until it completes or errors. On success, NewRank becomes player 1's
				// local rank.
				leaderboard.SetScore(localName1, LevelController.Instance.players[0].Stats.CurrentScore, wave, level, true, setScoreMemento);
				while (!setScoreMemento.IsComplete() && !setScoreMemento.HasError()){
					yield return null;
				}
				if (setScoreMemento.HasError()) {
					Debug.LogError(setScoreMemento.GetError());
				}
				else {
					player1LocalRank = setScoreMemento.NewRank;
				}

				if (data.playerData.Count > 1) {
					setScoreMemento = new LeaderboardSetScoreMemento();
					// The second submission runs only with more than one player, and it reads
					// player slot 1.
					leaderboard.SetScore(localName2, LevelController.Instance.players[1].Stats.CurrentScore, wave, level, true, setScoreMemento);
					while (!setScoreMemento.IsComplete() && !setScoreMemento.HasError()) {
						yield return null;
					}
					if (setScoreMemento.HasError()) {
						Debug.LogError(setScoreMemento.GetError());
					}
					else {
						player2LocalRank = setScoreMemento.NewRank;
					}
				}

				if (!string.IsNullOrEmpty(panelDeactivateSoundName)) {
					MasterAudio.PlaySound(panelDeactivateSoundName);
					yield return new WaitForSeconds(0.25f);
				}

				LeanTween.value(gameObject, (float val) => {
					Vector3 mainTransitionCanvasPosition = mainTransitionCanvas.anchoredPosition3D;
					mainTransitionCanvasPosition.z = val;
					mainTransitionCanvas.anchoredPosition3D = mainTransitionCanvasPosition;
				}, 250, 0, 0.3f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutQuad);

				LeanTween.value(gameObject, (float val) => {
					for (int i=0; i<extraDarkenImages.Length; i++) {
						extraDarkenImages[i].SetAlpha(val);
					}
				}, 1f, 0f, 0.3f).setIgnoreTimeScale(true);

				CanvasGroup canvasGroup = initialController.canvasGroup;
				LeanTween.value(gameObject, (float val) => {
					canvasGroup.alpha = val;
				}, 1, 0, 0.3f).setIgnoreTimeScale(true);

				yield return new WaitForSeconds(0.3f);

				initialController.Hide();
				initialPanel.SetActive(false);
			}
			else {
				// Online boards submit only for signed-in profiles. Each wait is capped at 5 real
				// seconds. A timeout logs an error and leaves that rank at -1.
				if (Singleton<UserProfilesManager>.Instance.GetProfile(0) != null && Singleton<UserProfilesManager>.Instance.GetProfile(0).IsUserSignedIn()) {
					LeaderboardSetScoreMemento setScoreMemento = new LeaderboardSetScoreMemento();
					leaderboard.SetScore(Singleton<UserProfilesManager>.Instance.GetProfile(0), LevelController.Instance.players[0].Stats.CurrentScore, wave, level, false, setScoreMemento);
					float startTime = Time.realtimeSinceStartup;
					while (!setScoreMemento.IsComplete() && !setScoreMemento.HasError() && (Time.realtimeSinceStartup - startTime) < 5) {
						yield return null;
					}
					if (setScoreMemento.HasError()) {
						Debug.LogError(setScoreMemento.GetError());
					}
					else if (setScoreMemento.IsComplete()){
						player1LocalRank = setScoreMemento.NewRank;
					}
					else {
						Debug.LogError("Timeout loading scores...");
					}
				}

				if (data.playerData.Count > 1 && Singleton<UserProfilesManager>.Instance.GetProfile(1) != null && Singleton<UserProfilesManager>.Instance.GetProfile(1).IsUserSignedIn()) {
					Debug.Log("2 users logged in...");
					LeaderboardSetScoreMemento setScoreMemento = new LeaderboardSetScoreMemento();
					leaderboard.SetScore(Singleton<UserProfilesManager>.Instance.GetProfile(1), LevelController.Instance.players[1].Stats.CurrentScore, wave, level, false, setScoreMemento);
					float startTime = Time.realtimeSinceStartup;
					while (!setScoreMemento.IsComplete() && !setScoreMemento.HasError() && (Time.realtimeSinceStartup - startTime) < 5) {
						yield return null;
					}
					if (setScoreMemento.HasError()) {
						Debug.LogError(setScoreMemento.GetError());
					}
					else if (setScoreMemento.IsComplete()){
						player2LocalRank = setScoreMemento.NewRank;
					}
					else {
						Debug.LogError("Timeout loading scores...");
					}
				}
			}
		}

		nextButton.SetActive(true);

		shouldFadeOut = false;
		do {
			// All input is ignored while a MessagePopup exists.
			if (!SceneManagerResource<MessagePopup>.Exists) {
				// While the leaderboard panel is open, only Cancel is handled. It reverses the
				// canvas push from z -2000 back to 0 and fades the panel out. After 0.875 s it
				// hides the panel and shows the next button again.
				if (leaderboardPanel.activeSelf){
					if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, false) || Input.GetKeyDown(KeyCode.Escape) || SingletonResource<InputManager>.Instance.GetSensor(0).GetInjectedInputAction(InputManager.ActionType.Cancel)){
						// Injected actions are cleared so that one button click is handled only
						// once.
						SingletonResource<InputManager>.Instance.GetSensor(0).ClearInjectedActions();
						
						leaderboardController.ActionHappened();
						
						backButtonFlash.Flash();
						if (!string.IsNullOrEmpty(backButtonSoundName)) {
							MasterAudio.PlaySound(backButtonSoundName);
						}
						
						leaderboardController.StopAllCoroutines();

						LeanTween.value(gameObject, (float val) => {
							Vector3 mainTransitionCanvasPosition = mainTransitionCanvas.anchoredPosition3D;
							mainTransitionCanvasPosition.z = val;
							mainTransitionCanvas.anchoredPosition3D = mainTransitionCanvasPosition;
						}, -2000, 0, 0.875f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutQuad);

						LeanTween.value(gameObject, (float val) => {
							for (int i=0; i<extraDarkenImages.Length; i++) {
								extraDarkenImages[i].SetAlpha(val);
							}
						}, 1f, 0f, 0.5f).setIgnoreTimeScale(true);
						
						CanvasGroup canvasGroup = leaderboardController.canvasGroup;
						LeanTween.value(gameObject, (float val) => {
							canvasGroup.alpha = val;
						}, 1, 0, 0.5f).setIgnoreTimeScale(true);
						
						for (int i=0; i<leaderboardController.reveals.Length; i++) {
							leaderboardController.reveals[i].TransitionAlpha(1, 0, 0.75f, 0f);
						}

						if (!string.IsNullOrEmpty(panelDeactivateSoundName)) {
							MasterAudio.PlaySound(panelDeactivateSoundName);
						}

						yield return new WaitForSeconds(0.875f);
						
						leaderboardController.Hide();
						leaderboardPanel.SetActive(false);
						nextButton.SetActive(true);
					}
				}
				else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Attack2, false) || SingletonResource<InputManager>.Instance.GetSensor(0).GetInjectedInputAction(InputManager.ActionType.Attack2)) {
					SingletonResource<InputManager>.Instance.GetSensor(0).ClearInjectedActions();

					if (leaderboardController.CanUpdate()) {
						leaderboardController.ActionHappened();
						if (leaderboard == null) {
							leaderboardButtonFlash.Flash();
							if (!string.IsNullOrEmpty(errorSoundName)) {
								MasterAudio.PlaySound(errorSoundName);
							}
						}
						else if (leaderboard != null && remoteSetScoreMemento != null && remoteSetScoreMemento.IsComplete()) {
							leaderboardPanel.SetActive(true);
							leaderboardController.Show(leaderboard, remoteSetScoreMemento.NewRank, -1);
							leaderboardButtonFlash.Flash();
							if (!string.IsNullOrEmpty(leaderboardSoundName)) {
								MasterAudio.PlaySound(leaderboardSoundName);
							}

							yield return new WaitForSeconds(0.3f);
							
							nextButton.SetActive(false);
						}
						else if (leaderboard != null && remoteSetScoreMemento != null && remoteSetScoreMemento.HasError()) {
							if (!string.IsNullOrEmpty(errorSoundName)) {
								MasterAudio.PlaySound(errorSoundName);
							}
						}
						else if (leaderboard != null) {
							// Shows the board with the ranks returned by the submissions above,
							// which are -1 where unknown.
							leaderboardPanel.SetActive(true);
							leaderboardController.Show(leaderboard, player1LocalRank, player2LocalRank);
							leaderboardButtonFlash.Flash();
							if (!string.IsNullOrEmpty(leaderboardSoundName)) {
								MasterAudio.PlaySound(leaderboardSoundName);
							}

							yield return new WaitForSeconds(0.3f);

							nextButton.SetActive(false);
						}

						// Runs only if the panel was actually opened. The panel fades in and moves
						// from z 200 to 0 while the main canvas moves away to z -2000.
						if (leaderboardPanel.activeSelf) {

							if (!string.IsNullOrEmpty(panelActivateSoundName)) {
								MasterAudio.PlaySound(panelActivateSoundName);
							}

							leaderboardController.canvasGroup.alpha = 0;
							LeanTween.value(gameObject, (float val) => {
								leaderboardController.canvasGroup.alpha = val;
							}, 0, 1, 0.1f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutQuad);
							LeanTween.value(gameObject, (float val) => {
								Vector3 anchoredPosition = ((RectTransform)leaderboardController.transform).anchoredPosition3D;
								anchoredPosition.z = val;
								((RectTransform)leaderboardController.transform).anchoredPosition3D = anchoredPosition;
							}, 200, 0, 0.875f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeInQuad);
							LeanTween.value(gameObject, (float val) => {
								Vector3 mainTransitionCanvasPosition = mainTransitionCanvas.anchoredPosition3D;
								mainTransitionCanvasPosition.z = val;
								mainTransitionCanvas.anchoredPosition3D = mainTransitionCanvasPosition;
							}, 0, -2000, 0.875f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeInQuad);
						}
					}
				}
				else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept, false) || SingletonResource<InputManager>.Instance.GetSensor(0).GetInjectedInputAction(InputManager.ActionType.Accept)) {
					SingletonResource<InputManager>.Instance.GetSensor(0).ClearInjectedActions();

					if (!string.IsNullOrEmpty(nextButtonSoundName)) {
						MasterAudio.PlaySound(nextButtonSoundName);
						Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);
					}
					if (!string.IsNullOrEmpty(menuLoadSoundName)) {
						MasterAudio.PlaySound(menuLoadSoundName);
					}

					nextButtonFlash.Flash();
					yield return new WaitForSeconds(0.3f);

					shouldFadeOut = true;
				}
			}
			// Yields one frame on every pass of the input loop.
			yield return null;
		} while (!shouldFadeOut);

		// The transition runs as its own coroutine, so this coroutine ends here.
		StartCoroutine(PlayTransition());
	}

	/// <summary>
	/// The next button is shown only so its CanvasGroup can fade out over half the duration.
	/// triggerEvent false runs the visual transition without raising OnScoreContinue.
	/// </summary>
	public IEnumerator PlayTransition(bool triggerEvent = true) {
		nextButton.SetActive(true);

		CanvasGroup canvasGroup = nextButton.GetComponentInChildren<CanvasGroup>();
		if (canvasGroup != null) {
			canvasGroup.alpha = 1;
			LeanTween.value(gameObject, (float val) => {
				canvasGroup.alpha = val;
			}, 1, 0, transitionSettings.duration * 0.5f).setIgnoreTimeScale(true);
		}

		// The canvas is reset to z 0 first, since the earlier pushes may have left it elsewhere.
		// It then moves to canvasZ with the configured ease.
		mainTransitionCanvas.anchoredPosition3D = Vector3.zero;
		LeanTween.value(gameObject, (float val) => {
			Vector3 mainTransitionCanvasPosition = mainTransitionCanvas.anchoredPosition3D;
			mainTransitionCanvasPosition.z = val;
			mainTransitionCanvas.anchoredPosition3D = mainTransitionCanvasPosition;
		}, 0, transitionSettings.canvasZ, transitionSettings.duration).setIgnoreTimeScale(true).setEase(transitionSettings.canvasEasingType2);

		// The chained assignment turns on both effects.
		blurEffect.enabled = transitionEffect.enabled = true;
		for (int i=0; i<fadeImages.Length; i++) {
			fadeImages[i].gameObject.SetActive(true);
			fadeImages[i].SetAlpha(0);
		}

		// One tween drives every effect and fade image from the same 0 to 1 progress through their
		// curves.
		LeanTween.value(gameObject, (float val) => {
			blurEffect.blurSize = transitionSettings.blurCurve.Evaluate(val);
			transitionEffect.threshold = transitionSettings.thresholdCurve.Evaluate(val);
			transitionEffect.thresholdRange = transitionSettings.thresholdRangeCurve.Evaluate(val);
			transitionEffect.desaturation = transitionSettings.desaturationCurve.Evaluate(val);

			for (int i=0; i<fadeImages.Length; i++) {
				fadeImages[i].SetAlpha(transitionSettings.fadeCurve.Evaluate(val));
			}
		}, 0, 1, transitionSettings.duration).setIgnoreTimeScale(true);

		// This wait uses scaled time, while the tweens above ignore the time scale.
		yield return new WaitForSeconds(transitionSettings.duration);

		if (triggerEvent && OnScoreContinue != null) {
			OnScoreContinue();
		}
	}

	/// <summary>
	/// Alpha rises from 0 to 0.75 in 0.033 s. Then, starting at 0.063 s, it falls back to 0 over
	/// 0.25 s.
	/// </summary>
	private void FlashImage(Graphic image) {
		LeanTween.value(gameObject, (float val) => {
			image.SetAlpha(val);
		}, 0f, 0.75f, 0.033f).setIgnoreTimeScale(true);
		LeanTween.value(gameObject, (float val) => {
			image.SetAlpha(val);
		}, 0.75f, 0f, 0.25f).setIgnoreTimeScale(true).setDelay(0.063f);
	}

	/// <summary>
	/// All four click handlers inject an action into sensor 0, so the ShowScoreScreen input loop
	/// handles clicks through the same branches as keys and pads. OnProfileClick injects Accept,
	/// just like OnNextClick.
	/// </summary>
	public void OnLeaderboardClick() {
		SingletonResource<InputManager>.Instance.GetSensor(0).InjectInputAction(InputManager.ActionType.Attack2, true);
	}
	
	public void OnNextClick() {
		SingletonResource<InputManager>.Instance.GetSensor(0).InjectInputAction(InputManager.ActionType.Accept, true);
	}
	
	public void OnBackClick() {
		SingletonResource<InputManager>.Instance.GetSensor(0).InjectInputAction(InputManager.ActionType.Cancel, true);
	}
	
	public void OnProfileClick() {
		SingletonResource<InputManager>.Instance.GetSensor(0).InjectInputAction(InputManager.ActionType.Accept, true);
	}

	/// <summary>
	/// Matches the first playerData entry with this character type. Two players with the same type
	/// both resolve to the first entry's slot.
	/// </summary>
	private void OnWeaponBlurAnimationComplete(PlayerCharacter characterType) {
		PlayerScreenElements element = null;
		for (int i=0; i<_scoreScreenData.playerData.Count; i++) {
			if (characterType == _scoreScreenData.playerData[i].characterType) {
				element = playerScreenElements[i];
				break;
			}
		}
		if (element != null) {
			LeanTween.value(gameObject, (float val) => {
				element.weaponBlurImage.SetAlpha(val);
			}, 1f, 0f, 0.033f).setIgnoreTimeScale(true).setOnComplete(() => {
				element.weaponBlurImage.gameObject.SetActive(false);
			});

			LeanTween.value(gameObject, (float val) => {
				element.weaponImage.SetAlpha(val);
			}, 0f, 1f, 0.033f).setIgnoreTimeScale(true).setOnComplete(() => {
				ShakeEffect.Shake(element.weaponImage.gameObject, Vector3.right * 15, 15f, 0.15f, 0f, ShakeEffect.ShakeTarget.Position);
			});

			// Only the first completion flashes the screen and releases ShowScoreScreen. The flash
			// rises in 0.033 s, sets the active slots' score containers to alpha 1, and then fades
			// out over 0.1 s.
			if (_waitForFlash) {
				_waitForFlash = false;
				LeanTween.value(gameObject, (float val) => {
					flashImage.SetAlpha(val);
				}, 0f, 1f, 0.033f).setIgnoreTimeScale(true).setOnComplete(() => {
					for (int i=0; i<_scoreScreenData.playerData.Count; i++) {
						if (playerScreenElements[i].canvasGroup.gameObject.activeSelf) {
							playerScreenElements[i].scoreContainer.alpha = 1;
						}
					}
				});
				LeanTween.value(gameObject, (float val) => {
					flashImage.SetAlpha(val);
				}, 1f, 0f, 0.1f).setIgnoreTimeScale(true).setDelay(0.033f);
			}
		}
	}

	/// <summary>
	/// Builds rows for each non-null player among the first PlayerCount slots. Campaign rows are
	/// time, life, hit, kill, wolf and secret. Arena rows are hit, kill, wolf and wave. All players
	/// get the same order, which ShowScoreScreen needs.
	/// </summary>
	public static ScoreScreenData BuildScoreScreenData(LevelController controller, bool didCompleteLevel) {
		// The time row is shown as value/par. Example: 30 seconds under a 120 s par shows
		// "30/120".
		ScoreScreenData.BonusData timeBonusSource = new ScoreScreenData.BonusData(LanguageUtils.GetTranslation("SCORE_BONUS_TIME", "Time Bonus:"), (float val) => {
			return string.Format("{0:N0}/{1:N0}", val, controller.ParTime);
		});
		ScoreScreenData.BonusData lifeBonusSource = new ScoreScreenData.BonusData(LanguageUtils.GetTranslation("SCORE_BONUS_LIFE", "Life Bonus 1000x:"));
		ScoreScreenData.BonusData hitBonusSource = new ScoreScreenData.BonusData(LanguageUtils.GetTranslation("SCORE_BONUS_HIT", "Hit Combo 25x:"));
		ScoreScreenData.BonusData killBonusSource = new ScoreScreenData.BonusData(LanguageUtils.GetTranslation("SCORE_BONUS_KILL", "Kill Combo 100x:"));
		ScoreScreenData.BonusData wolfBonusSource = new ScoreScreenData.BonusData(LanguageUtils.GetTranslation("SCORE_BONUS_WOLF", "Wolf Bonus 1000x:"));
		ScoreScreenData.BonusData secretBonusSource = new ScoreScreenData.BonusData(LanguageUtils.GetTranslation("SCORE_BONUS_SECRET", "Secret Bonus 1000x:"));
		ScoreScreenData.BonusData waveBonusSource = new ScoreScreenData.BonusData(LanguageUtils.GetTranslation("SCORE_BONUS_WAVE", "Wave Count 1000x:"));

		ScoreScreenData data = new ScoreScreenData();
		// The name comes from the current level info when there is one. Otherwise it comes from
		// the arena matching the loaded scene, with a translated title when the arena number is
		// positive.
		if (GlobalVariables.CurrentLevelInfo != null) {
			data.levelName = GlobalVariables.CurrentLevelInfo.levelName;
		}
		else {
			LevelManifest.ArenaInfo arenaInfo = SingletonAssetBundle<LevelManifest>.Instance.GetArenaFromScene(Application.loadedLevelName);
			int arenaNumber = arenaInfo == null ? -1 : SingletonAssetBundle<LevelManifest>.Instance.GetArenaNumber(arenaInfo);
			if (arenaNumber > 0) {
				data.levelName = LanguageUtils.GetTranslation("MAIN_ARENA_TITLE" + arenaNumber, arenaInfo.arenaName);
			}
			else {
				data.levelName = arenaInfo == null ? "Arena" : arenaInfo.arenaName;
			}
			data.levelSubName = string.Empty;
		}

		if (controller.isArena) {
			data.levelSubName = string.Empty;
		}
		else {
			int index = -1;
			if (GlobalVariables.CurrentLevelInfo != null) {
				index = GlobalVariables.CurrentLevelInfo.isMainLevel ? SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(GlobalVariables.CurrentLevelInfo) : -1;
			}

			// For main campaign levels, index 0 uses the keys LEVEL1_NAME and LEVEL1_NUMBER, with
			// "Level 1" as the fallback subtitle.
			if (index >= 0) {
				data.levelName = LanguageUtils.GetTranslation("LEVEL" + (index+1) + "_NAME", GlobalVariables.CurrentLevelInfo.levelName);
				data.levelSubName = LanguageUtils.GetTranslation("LEVEL" + (index+1) + "_NUMBER", "Level " + (index+1));
			}
			else {
				data.levelSubName = string.Empty;
			}
		}

		data.playerData = new List<ScoreScreenData.PlayerData>();
		data.isArena = controller.isArena;
		for (int i=0; i<controller.PlayerCount; i++) {
			if (controller.players[i] == null) {
				continue;
			}

			HeroBrain player = controller.players[i];

			ScoreScreenData.PlayerData playerData = new ScoreScreenData.PlayerData();
			data.playerData.Add(playerData);

			playerData.baseScore = player.Stats.CurrentScore;
			playerData.character = GlobalUtils.GetNormalCharacter(player.playerCharacterType).ToString();
			playerData.characterType = GlobalUtils.GetNormalCharacter(player.playerCharacterType);
			playerData.bonusData = new List<ScoreScreenData.BonusData>();

			ScoreScreenData.BonusData bonusData = null;

			if (!controller.isArena) {
				bonusData = new ScoreScreenData.BonusData(timeBonusSource);
				// The value is the whole seconds under par, or 0 if over par or not completed.
				// Points = max × (1 - clamp01((par - val) / par)). Example: par 120 and time 90
				// give val 30, so (120 - 30) / 120 = 0.75 and the points are 25% of max.
				bonusData.SetData(didCompleteLevel ? Mathf.Max(0, Mathf.Ceil(controller.ParTime - controller.LevelTime)) : 0, (float val) => {
					return Mathf.Lerp(0, GlobalVariables.CurrentLevelInfo.maxTimeBonusScore, 1f - Mathf.Clamp01((controller.ParTime - val) / controller.ParTime));
				});
				playerData.bonusData.Add(bonusData);
			}

			if (!controller.isArena) {
				bonusData = new ScoreScreenData.BonusData(lifeBonusSource);
				// Lives are clamped at 0 and are worth 1000 points each.
				bonusData.SetData(Mathf.Max(0, controller.GetLives(i)), (float val) => {
					return val * 1000;
				});
				playerData.bonusData.Add(bonusData);
			}

			bonusData = new ScoreScreenData.BonusData(hitBonusSource);
			bonusData.SetData(player.Stats.MaxHitCombo, (float val) => {
				return val * 25;
			});
			playerData.bonusData.Add(bonusData);

			bonusData = new ScoreScreenData.BonusData(killBonusSource);
			bonusData.SetData(player.Stats.MaxKillCombo, (float val) => {
				return val * 100;
			});
			playerData.bonusData.Add(bonusData);

			bonusData = new ScoreScreenData.BonusData(wolfBonusSource);
			bonusData.SetData(player.wolfCount, (float val) => {
				return val * 1000;
			});
			playerData.bonusData.Add(bonusData);

			if (!controller.isArena) {
				bonusData = new ScoreScreenData.BonusData(secretBonusSource);
				// secretsFound comes from the shared campaign session, so every player gets the
				// same secret row.
				bonusData.SetData((GlobalVariables.gameSession as CampaignSession).secretsFound, (float val) => {
					return val * 1000;
				});
				playerData.bonusData.Add(bonusData);
			}

			if (controller.isArena) {
				bonusData = new ScoreScreenData.BonusData(waveBonusSource);
				// The wave value is maxWave + 1, worth 1000 points per wave.
				bonusData.SetData(player.Stats.maxWave + 1, (float val) => {
					return val * 1000;
				});
				playerData.bonusData.Add(bonusData);
			}
		}

		return data;
	}
}
