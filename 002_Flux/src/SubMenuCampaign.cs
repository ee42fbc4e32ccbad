/*
 * Offers three campaign entries and turns each into a CampaignSession before loading the next
 * scene. Regular opens a difficulty popup and loads only after OnAccept. Arcade loads at once. The
 * new-plus entry is blocked while its unlock id is locked; otherwise it shows a warning popup
 * whose OK starts the load. Every path ends in LoadCharacterSelect, which plays the shared
 * blur/fade tween, stores the session in GlobalVariables, disables input and hands off to the
 * loading screen. Event handlers on the popups and UnlockManager are removed before being added,
 * so repeated clicks or Show calls never stack them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class SubMenuCampaign : MainMenuSubMenu
{
	public Button btnArcade;
	public CampaignMenuItem arcadeMenuItem;
	public GameObject arcadeLocked;
	public GameObject arcadeUnlocked;

	public Button btnRegular;
	public CampaignMenuItem regularMenuItem;

	public Button btnNewPlus;
	public CampaignMenuItem newPlusMenuItem;
	public TranslationText newPlusTranslationText;
	public GameObject newPlusLocked;
	public GameObject newPlusUnlocked;

	public GaussianBlurEffect blurEffect;
	public TransitionEffect transitionEffect;
	public Image fadeImage;

	/// <summary>
	/// Unlock id checked in Show, in OnBeastBtnClick and again in OnBeastMessageClicked to gate the
	/// new-plus entry.
	/// </summary>
	public string newPlusUnlockId = string.Empty;

	public override void Show()
	{
		base.Show();

		btnRegular.SetNavigation(null, null, null, btnArcade);

		newPlusTranslationText.phraseText = PhraseID.NEWPLUS_PHRASE.ToString();
		newPlusTranslationText.TriggerTranslationUpdate();

		// When locked, neither btnRegular nor btnArcade links to btnNewPlus, and btnNewPlus has no
		// links of its own, so directional navigation cannot reach it.
		if (UnlockManager.Instance.IsLocked(newPlusUnlockId))
		{
			newPlusLocked.SetActive(true);
			newPlusUnlocked.SetActive(false);
			btnArcade.SetNavigation(null, null, btnRegular, null);
			btnNewPlus.SetNavigation(null, null, null, null);
		}
		else
		{
			newPlusLocked.SetActive(false);
			newPlusUnlocked.SetActive(true);
			btnArcade.SetNavigation(null, null, btnRegular, btnNewPlus);
			btnNewPlus.SetNavigation(null, null, btnArcade, null);
		}

		// Removing before adding keeps exactly one subscription when Show runs repeatedly;
		// OnDisable removes it again.
		UnlockManager.Instance.OnUnlocked -= OnUnlocked;
		UnlockManager.Instance.OnUnlocked += OnUnlocked;

		// Invoked by method name, so renaming DelayedShow stops it running without a compile
		// error.
		Invoke("DelayedShow", 0.0125f);
	}

	private void DelayedShow()
	{
		MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
		EventSystem.current.SetSelectedGameObject(btnRegular.gameObject);
	}

	public override void Hide()
	{
		base.Hide();
	}

	public void OnDisable()
	{
        UnlockManager.Instance.OnUnlocked -= OnUnlocked;
    }

	protected override void Update()
	{
		// While any of the three popups is open, the whole update is skipped, including
		// base.Update and cancel handling.
		if (SceneManagerResource<ConsolePopup>.Exists || SceneManagerResource<MessagePopup>.Exists || SceneManagerAssetBundle<DifficultyPopup>.Exists)
			return;

		base.Update();

		if (!parent.IsTransitioning && parent.ActiveState == this)
		{
			if (!SceneManagerResource<MessagePopup>.Exists && SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
			{
				MainMenuSoundManager.Instance.PlayBack(false);
				parent.ClearState();
			}
		}
	}

	public void OnCampaignBtnClick()
	{
		if (enabled)
		{
			if (SceneManagerResource<LoadingScreen>.Exists == false)
			{
				MasterAudio.PlaySound("Cinematic_Low_Hit_01", 1f);
				Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
				if (MainMenuSoundManager.Instance != null)
                {
					MainMenuSoundManager.Instance.NotifyBlockForFrameCount(3);
                }
				// Regular does not load here: accepting the popup leads to OnDifficultyAccept and
				// the load, while cancelling leads to OnDifficultyCancel.
				SceneManagerAssetBundle<DifficultyPopup>.Instance.OnAccept -= OnDifficultyAccept;
				SceneManagerAssetBundle<DifficultyPopup>.Instance.OnAccept += OnDifficultyAccept;
				SceneManagerAssetBundle<DifficultyPopup>.Instance.OnCancel -= OnDifficultyCancel;
				SceneManagerAssetBundle<DifficultyPopup>.Instance.OnCancel += OnDifficultyCancel;
				SceneManagerAssetBundle<DifficultyPopup>.Instance.Show(false);

				// Punches the shake target if one is set, otherwise the button itself.
				LeanTween.scale((regularMenuItem == null || regularMenuItem.shakeTarget == null) ? btnRegular.gameObject : regularMenuItem.shakeTarget.gameObject, Vector3.one + (Vector3.one * 0.15f), 0.35f).setEasePunch();
			}
		}
	}

    void OnDifficultyAccept(GameOption difficulty)
    {
		if (SceneManagerAssetBundle<DifficultyPopup>.Exists)
		{
			SceneManagerAssetBundle<DifficultyPopup>.Instance.Hide();
        }

		// Navigation events are switched off so directional input cannot move focus during the
		// transition. enabled=false stops Update, but the coroutine keeps running.
		EventSystem.current.sendNavigationEvents = false;
		MasterAudio.PlaySound("Menu Whoosh", 1f);
		Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.DelayedWhoosh, VibrationMask.LAST_ACTIVE);
		btnRegular.enabled = false;
		StartCoroutine(LoadCharacterSelect(false, false, difficulty));
		enabled = false;
	}

	void OnDifficultyCancel()
    {
		if (MainMenuSoundManager.Instance != null)
		{
			MainMenuSoundManager.Instance.PlayBack(false);
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
		}
		// Clearing the selection first matters: EventSystem ignores a request to select the object
		// that is already selected, so this forces btnRegular to be selected again.
		EventSystem.current.SetSelectedGameObject(null);
		EventSystem.current.SetSelectedGameObject(btnRegular.gameObject);
	}

	public void OnArcadeBtnClick()
	{
		if (enabled)
		{
			if (SceneManagerResource<LoadingScreen>.Exists == false)
			{
				MasterAudio.PlaySound("Cinematic_Low_Hit_01", 1f);
				MasterAudio.PlaySound("Menu Whoosh", 1f);
				Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);
				EventSystem.current.sendNavigationEvents = false;
				LeanTween.scale((arcadeMenuItem == null || arcadeMenuItem.shakeTarget == null) ? btnArcade.gameObject : arcadeMenuItem.shakeTarget.gameObject, Vector3.one + (Vector3.one * 0.15f), 0.35f).setEasePunch();
				btnArcade.enabled = false;
				// Arcade skips the difficulty popup and uses the default Medium difficulty.
				StartCoroutine(LoadCharacterSelect(true, false));
				enabled = false;
			}
		}
	}

	public void OnBeastBtnClick()
	{
		if (enabled)
		{
			if (SceneManagerResource<LoadingScreen>.Exists == false)
			{
				// A locked entry only plays an error sound and vibration. An unlocked one needs
				// the warning popup's OK before anything loads, and performUICleanup is turned off
				// for that popup.
				if (UnlockManager.Instance.IsLocked(newPlusUnlockId))
				{
					MasterAudio.PlaySound("Error", 1f);
					Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
				}
				else {
					LeanTween.scale((newPlusMenuItem == null || newPlusMenuItem.shakeTarget == null) ? btnNewPlus.gameObject : newPlusMenuItem.shakeTarget.gameObject, Vector3.one + (Vector3.one * 0.15f), 0.35f).setEasePunch();
					MasterAudio.PlaySound("SharpSwoosh", 1f);
					Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
					SceneManagerResource<MessagePopup>.Instance.OnOKClicked -= OnBeastMessageClicked;
					SceneManagerResource<MessagePopup>.Instance.OnOKClicked += OnBeastMessageClicked;
					SceneManagerResource<MessagePopup>.Instance.performUICleanup = false;
					SceneManagerResource<MessagePopup>.Instance.Show(LanguageUtils.GetTranslation("MENU_BEAST_WARNING", "Beast campaign will not store new high scores and ranks and leaderboards are disabled."), MessagePopup.MessageType.OK);
				}
			}
		}
	}

	private void OnBeastMessageClicked()
	{
		Debug.Log("OnBeastMessageClicked");
		// The lock is checked again when OK arrives; while still locked, the click does nothing.
		if (UnlockManager.Instance.IsLocked(newPlusUnlockId))
			return;

		MasterAudio.PlaySound("Cinematic_Low_Hit_01", 1f);
		MasterAudio.PlaySound("Menu Whoosh", 1f);
		Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);
		btnNewPlus.enabled = false;
		StartCoroutine(LoadCharacterSelect(false, true));
		enabled = false;
	}

	public override void ShowTransition()
	{
		base.ShowTransition();
	}

	public override void OnShowTransitionComplete()
	{
		base.OnShowTransitionComplete();
	}

	protected void OnUnlocked(string unlockId)
	{
		Debug.Log("SubMenuCampaign.OnUnlocked: unlocked " + unlockId);
	}

	/// <summary>
	/// Builds the session once the transition finishes: isArcade and isBeast pick the session type,
	/// and difficulty comes from the popup or defaults to Medium.
	/// </summary>
	private IEnumerator LoadCharacterSelect(bool isArcade, bool isBeast = false, GameOption difficulty = GameOption.Medium, float delay = 0.5f)
	{
		GameObject prefab = (GameObject)Resources.Load("TransitionEffectData");
		TransitionEffectData transitionSettings = prefab.GetComponent<TransitionEffectData>();

		fadeImage.gameObject.SetActive(true);
		fadeImage.SetAlpha(0f);
		blurEffect.enabled = transitionEffect.enabled = true;
		transitionEffect.tintColor = transitionSettings.tintColor;
		LeanTween.value(gameObject, delegate (float val)
		{
			blurEffect.blurSize = transitionSettings.blurCurve.Evaluate(val);
			transitionEffect.threshold = transitionSettings.thresholdCurve.Evaluate(val);
			transitionEffect.thresholdRange = transitionSettings.thresholdRangeCurve.Evaluate(val);
			transitionEffect.desaturation = transitionSettings.desaturationCurve.Evaluate(val);
			fadeImage.SetAlpha(transitionSettings.fadeCurve.Evaluate(val));
		}, 0f, 1f, transitionSettings.duration).setIgnoreTimeScale(true);
		yield return new WaitForSeconds(transitionSettings.duration);
		SkeletonRenderer.waitForResetSignal = false;

		// Resets the forced progress and the current level so the new session starts from its own
		// stored progress.
		GlobalVariables.forceCampaignProgress = -1;
		GlobalVariables.CurrentLevelInfo = null;
		CampaignSession session = CampaignSession.Create(isArcade, isBeast);
		session.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0));
		session.difficulty = difficulty;
		GlobalVariables.gameSession = session;
		// Only arcade turns friendly fire on, as Friendlier; regular and beast turn it off.
		GlobalVariables.friendlyFire = isArcade ? FriendlyFireOption.Friendlier : FriendlyFireOption.Off;

		int maxLevelCount = SingletonAssetBundle<LevelManifest>.Instance.GetLinkedLevelCount(SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel());
		// Clamps stored progress to the last linked level. Example: 12 linked levels with progress
		// 12 become 11. A count of 0 leaves progress untouched.
		if (maxLevelCount > 0 && session.progress >= maxLevelCount)
			session.progress = maxLevelCount - 1;

		if (EventSystem.current != null)
		{
			EventSystem.current.enabled = false;
		}

		SceneManagerResource<LoadingScreen>.Instance.SetAssetPack(SingletonAssetBundle<LevelManifest>.Instance.characterSelectAssetPackName);
		bool waitToLoad = SingletonResource<AssetLoadManager>.Exists && !SingletonResource<AssetLoadManager>.Instance.CanLoadScenes;

		// Beast sessions go to the Wulver character select scene; all other modes use the shared
		// one.
		if (isBeast)
		{
			SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.WulverCharacterSelectScene, LoadingScreen.Style.FadeToLoadScreen, 0.65f, false, waitToLoad);
		}
		else {
			SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.CharacterSelectScene, LoadingScreen.Style.FadeToLoadScreen, 0.65f, false, waitToLoad);
		}

		// Same handshake as the arena menu: poll every frame until the AssetLoadManager allows
		// scene loads, then call TriggerLevelLoad.
		if (waitToLoad)
		{
			Debug.Log("Waiting for asset load manager to be done!");
			while (!SingletonResource<AssetLoadManager>.Instance.CanLoadScenes)
			{
				yield return null;
			}
			SceneManagerResource<LoadingScreen>.Instance.TriggerLevelLoad();
		}
	}

	/// <summary>
	/// Goes straight to the map scene instead of character select. After one frame it drops the
	/// beast OK handler, then starts from the first main level with the checkpoint cleared. Unlike
	/// LoadCharacterSelect, it sets no asset pack and no difficulty.
	/// </summary>
	private IEnumerator LoadCampaign(bool isArcade, bool isBeast = false, float delay = 0.5f)
	{
		yield return null;

		SceneManagerResource<MessagePopup>.Instance.OnOKClicked -= OnBeastMessageClicked;

		GameObject prefab = (GameObject)Resources.Load("TransitionEffectData");
		TransitionEffectData transitionSettings = prefab.GetComponent<TransitionEffectData>();

		fadeImage.gameObject.SetActive(true);
		fadeImage.SetAlpha(0f);
		blurEffect.enabled = transitionEffect.enabled = true;
		transitionEffect.tintColor = transitionSettings.tintColor;
		LeanTween.value(gameObject, delegate (float val)
		{
			blurEffect.blurSize = transitionSettings.blurCurve.Evaluate(val);
			transitionEffect.threshold = transitionSettings.thresholdCurve.Evaluate(val);
			transitionEffect.thresholdRange = transitionSettings.thresholdRangeCurve.Evaluate(val);
			transitionEffect.desaturation = transitionSettings.desaturationCurve.Evaluate(val);
			fadeImage.SetAlpha(transitionSettings.fadeCurve.Evaluate(val));
		}, 0f, 1f, transitionSettings.duration).setIgnoreTimeScale(true);
		yield return new WaitForSeconds(transitionSettings.duration);
		SkeletonRenderer.waitForResetSignal = false;

		GlobalVariables.forceCampaignProgress = -1;
		GlobalVariables.CurrentLevelInfo = SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel();
		CampaignSession session = CampaignSession.Create(isArcade, isBeast);
		session.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0));
		session.ClearCheckpoint();
		GlobalVariables.gameSession = session;
		GlobalVariables.friendlyFire = isArcade ? FriendlyFireOption.Friendlier : FriendlyFireOption.Off;

		if (isBeast)
		{
			// Beast forces a single player fixed to WulverCaradoc, replacing any earlier character
			// list.
			session.numPlayers = 1;
			session.playerCharacters = new List<PlayerCharacter>(1);
			session.playerCharacters.Add(PlayerCharacter.WulverCaradoc);
		}

		int maxLevelCount = SingletonAssetBundle<LevelManifest>.Instance.GetLinkedLevelCount(SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel());
		if (maxLevelCount > 0 && session.progress >= maxLevelCount)
			session.progress = maxLevelCount - 1;

		if (EventSystem.current != null)
		{
			EventSystem.current.enabled = false;
		}

		bool waitToLoad = SingletonResource<AssetLoadManager>.Exists && !SingletonResource<AssetLoadManager>.Instance.CanLoadScenes;
		SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.MapScene, LoadingScreen.Style.FadeToLoadScreen, 0.65f, false, waitToLoad);

		if (waitToLoad)
		{
			Debug.Log("Waiting for asset load manager to be done!");
			while (!SingletonResource<AssetLoadManager>.Instance.CanLoadScenes)
			{
				yield return null;
			}
			SceneManagerResource<LoadingScreen>.Instance.TriggerLevelLoad();
		}
	}
}
