/*
 * Runs the in-game pause overlay: Show() picks a pause state from the level and session, lays out
 * that state's buttons, and ShowPanel swaps the sub-panel that is visible. While the menu is
 * shown, Update polls InputManager actions for cancel, menu and tip paging, and steps the menu's
 * particles and audio volume requests on unscaled time; it takes no input while a popup is open or
 * the menu is closing. Button handlers return early once the menu is disabled or closing; they
 * then resume after a short real-time delay, reload or leave the level and disable the menu, or
 * open panels through coroutines. The state and panel fields use Total to mean "nothing shown",
 * and previousButtonPressed restores focus when a panel closes. Hide and OnDisable undo the blur,
 * mouse lock and audio requests that Show and Update set up.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DarkTonic.MasterAudio;

using MiniJSON;
using UnityStandardAssets.ImageEffects;

public class PauseMenu : SceneManagerAssetBundle<PauseMenu>
{
	//------------------------------------
	// Structs/Enumerations
	//------------------------------------
	public enum PauseState
	{
		/// <summary>
		/// Each value is cast to an int to index pauseMenuSets, so the serialized array must hold
		/// one entry per state in this order; Total is not a real state and means "none".
		/// </summary>
		ArenaAlive,
		ArenaDead,
		CampaignAlive,
		CampaignDead,
		ArcadeAlive,
		ArcadeDead,
		PCOptions,
		CutsceneSkip,
		Unlocks,
		Total
	}
	/// <summary>
	/// Cast to an int to index both panelGOs and pausePanels, so the inspector list must follow
	/// this order; Total means no panel is shown.
	/// </summary>
	public enum PanelType
	{
		Pause,
		Video,
		Sound,
		Input,
		Controls,
		Tablets,
		Gameplay,
		CutsceneSkip,
		Weapons,
		Media,
		ConsoleOptions,
		Debug,
		Total,
	}

	/// <summary>
	/// Total here marks "nothing shown yet", so the first Show(state) or ShowPanel call always
	/// counts as a change and rebuilds the view.
	/// </summary>
	private PauseState currentState = PauseState.Total;
	private PauseState previousState = PauseState.Total;
	private PanelType currentPanel = PanelType.Total;
	private PanelType previousPanel = PanelType.Total;

	/// <summary>
	/// One button set and title per PauseState. Show(state) and the focus fallbacks read
	/// buttons[0], so every set that can become current needs at least one button.
	/// </summary>
	[SerializeField]
	private MenuSet[] pauseMenuSets;

	/// <summary>
	/// Panel roots in PanelType order. ShowPanel toggles these directly when a panel has no
	/// IPausePanel component.
	/// </summary>
	[SerializeField]
	private List<GameObject> panelGOs;

	/// <summary>
	/// Built in Awake in parallel with panelGOs. An entry may be null, and callers then fall back
	/// to panelGOs at the same index.
	/// </summary>
	private List<IPausePanel> pausePanels = new List<IPausePanel>();

	[SerializeField]
	private LayoutGroup pauseGroup;

	[SerializeField]
	private Text titleTxt;

	[SerializeField]
	private Text soundTitleTxt;

	[SerializeField]
	private RectTransform levelNameRoot;

	[SerializeField]
	private Text levelNameTitleTxt;

	[SerializeField]
	private Text levelNumberTitleTxt;

	// buttons

	[SerializeField]
	private Button checkpointBtn;

	[SerializeField]
	private Button despawnBtn;

	[SerializeField]
	private Button unlocksBtn;

	[SerializeField]
	private Button optionsBtn;

	[SerializeField]
	private Button videoOptionsBtn;

	[SerializeField]
	private Button gameplayOptionsBtn;

	[SerializeField]
	private Button soundOptionsBtn;

	[SerializeField]
	private Button inputOptionsBtn;

	[SerializeField]
	protected Image darkenImage;

	// tips

	[SerializeField]
	protected RectTransform tipParent;

	[SerializeField]
	protected Text tipText;

	[SerializeField]
	protected ButtonFlash prevTipButton;

	[SerializeField]
	protected ButtonFlash nextTipButton;

	// buttons

	[SerializeField]
	protected ButtonFlash confirmButton;

	[SerializeField]
	protected ButtonFlash backButton;

	[SerializeField]
	public Canvas parentCanvas;

	[SerializeField]
	public CanvasGroup parentCanvasGroup;

	[SerializeField]
	public Transform particlesParent;

	[SerializeField]
	public ParticleSystem[] particleSystems;

	[SerializeField]
	public float particleTimeScale = 1;

	[SerializeField]
	public SubMenuExtrasTablets tabletsMenu;

	[SerializeField]
	public SubMenuExtrasMedia mediaMenu;

	[SerializeField]
	public EventSystem eventSystem;

	/// <summary>
	/// The button that was selected when a menu button was last clicked. Closing a panel selects it
	/// again, and Show() clears it so each pause starts on the first button.
	/// </summary>
	private Button previousButtonPressed;
	private bool backToGame;
	/// <summary>
	/// Set by the delayed resume coroutines. While true, Update ignores input and every button
	/// handler returns early. Only Show() clears it.
	/// </summary>
	private bool closing;
	/// <summary>
	/// The last non-null selection seen by Update. It is restored when Up or Down is pressed after
	/// the EventSystem has lost its selection.
	/// </summary>
	private GameObject lastSelected;

	//------------------------------------
	// Private
	//------------------------------------
	[Serializable]
	private class MenuSet
	{
		public List<Button> buttons;
		public string title = "PAUSE";
	}

	// names of sounds that get played on button presses
	public string nextSoundName = string.Empty;
	public string backSoundName = string.Empty;

	// tips
	private List<Note> loadingTips = new List<Note>();
	/// <summary>
	/// Index of the tip being shown. It is also the cursor that GetNextTip and GetPrevTip move,
	/// clamped to the list bounds.
	/// </summary>
	private int nextTip = 0;

	// sensor that paused the game - assign after gamesession exists
	private int pausedSensor;

	/// <summary>
	/// -1 means no request is held. Update adds a request whenever the id is negative, and
	/// OnDisable removes the request and resets the id, so each show period holds at most one
	/// request of each kind.
	/// </summary>
	private int musicVolumeRequestId = -1;
	private int sfxVolumeRequestId = -1;

	//------------------------------------
	// Derived class overrides
	//------------------------------------
	Font defaultTipFont;
	/// <summary>
	/// The tip text's own font is cached on the first read. OnEnable reaches this getter before any
	/// override font is applied to tipText, so the cached value is the original and can be restored
	/// when no language override exists.
	/// </summary>
	protected Font TipOverrideFont
	{
		get
		{
			if(defaultTipFont == null)
			{
				defaultTipFont = tipText.font;
			}

			Font ret = defaultTipFont;
			Font languageOverride = LanguageUtils.FontOverride;
			if(languageOverride != null)
			{
				ret = languageOverride;
			}

			return ret;
		}
	}

	//------------------------------------
	// MonoBehaviour related
	//------------------------------------
	void Awake()
	{
		// The loop pairs each panel GameObject with its IPausePanel component by index. It adds an
		// entry even when the component is missing, so the indices stay aligned with panelGOs and
		// PanelType.
		int numPanels = panelGOs.Count;
		for (int p = 0; p < numPanels; p++)
		{
			pausePanels.Add(panelGOs[p].GetComponent<IPausePanel>());
		}
	}

	public bool ShouldGoBackToGame
	{
		get
		{
			return backToGame;
		}
	}


	public int PausedSensor
	{
		get { return pausedSensor; }
	}

	public PanelType CurrentPanel
	{
		get
		{
			return currentPanel;
		}
	}

	/// <summary>
	/// Prepares and shows the whole menu. It resets the per-pause flags, loads tips on first use,
	/// chooses the pause state, then either shows the pause panel or hands over to a tablet popup,
	/// and finally starts the blur and darken fade.
	/// </summary>
	public void Show()
	{
		SingletonResource<InputManager>.Instance.MouseEnabled = false;

		previousButtonPressed = null;
		closing = false;
		backToGame = false;
		// Remembers which input sensor opened the pause, exposed through PausedSensor.
		pausedSensor = SingletonResource<InputManager>.Instance.LastActionSensor;

		// Tips are loaded only while the list is empty, so the JSON is parsed at most once per
		// menu instance unless every tip has been dropped. Each entry is a note id; ids with no
		// matching note are logged and skipped.
		if (loadingTips.Count == 0)
		{
			TextAsset tipsText = AssetBundleUtils.LoadAsset<TextAsset>("Data/tips", ".txt");
			if (tipsText != null)
			{
				List<object> objTips = Json.Deserialize(tipsText.text) as List<object>;

				int numTips = objTips.Count;
				for (int t = 0; t < numTips; t++)
				{
					object curTip = objTips[t];
					string curTipStr = (string)curTip;

					Note note = NoteManager.Instance.GetNote(curTipStr);
					if (note == null)
					{
						Debug.LogError("Could not find note \"" + curTipStr + "\"");
					}
					else
					{
						loadingTips.Add(note);
					}
				}

				// The order is shuffled once after loading, and nextTip keeps its position across
				// later pauses.
				ShuffleTips();
			}
		}

		gameObject.SetActive(true);
		enabled = true;

		// A skippable cutscene takes priority over every other state. After that, arenas pick
		// ArenaDead or ArenaAlive, and campaign sessions split into arcade or campaign variants,
		// each chosen by whether everyone is really dead.
		if( LevelController.Instance != null )
		{
			if( LevelController.Instance.CurrentSkippableCutscene != null )
			{
				Show(PauseState.CutsceneSkip);
			}
			else
			{
				if( LevelController.Instance.isArena )
				{
					Show( LevelController.Instance.EveryoneReallyDead == true ? PauseState.ArenaDead : PauseState.ArenaAlive );
				}
				else if (GlobalVariables.gameSession != null)
				{
					if ((GlobalVariables.gameSession as CampaignSession).isArcade == true)
					{
						Show(LevelController.Instance.EveryoneReallyDead == true ? PauseState.ArcadeDead : PauseState.ArcadeAlive);
					}
					else
					{
						Show(LevelController.Instance.EveryoneReallyDead == true ? PauseState.CampaignDead : PauseState.CampaignAlive);
					}
				}
				else
				{
					Debug.LogError("Attempting to show the pause menu but GlobalVariables game session is null");
				}
			}
		}

		// special case - unlock popup comes up instead
		if( LevelController.Instance != null && LevelController.Instance.UnlockedNote != null )
		{
			parentCanvasGroup.alpha = 0;

			Note curNote = LevelController.Instance.UnlockedNote;

			TabletPopup.Instance.OpenTabletIndex( curNote.id );
			// Removing the handler before adding it keeps a single subscription even when this
			// path runs on several pauses.
			TabletPopup.Instance.OnClosed -= OnTabletClosed;
			TabletPopup.Instance.OnClosed += OnTabletClosed;

			NoteManager.Instance.MarkRead( curNote.id );
			if(UnlockManager.Instance.Profile != null)
			{
				UnlockManager.Instance.Profile.Save();
			}

			LevelController.Instance.ClearUnlockedNote();

			// Makes OnTabletClosed resume the game, so closing the unlock popup returns straight
			// to play instead of revealing the pause menu, which stays transparent at alpha 0.
			backToGame = true;

			if ( ModelessFadeIn.Exists == true )
			{
				ModelessFadeIn.Instance.FastForward();
			}

			for (int p = 0; p < panelGOs.Count; p++)
			{
				panelGOs[p].SetActive(false);
			}
		}
		else
		{
			parentCanvasGroup.alpha = 1;

			// Resetting both fields to Total makes ShowPanel treat Pause as a change and skip
			// hiding any earlier panel, because all panels were already deactivated when the
			// object was last disabled.
			currentPanel = previousPanel = PanelType.Total;

			ShowPanel(PanelType.Pause);
		}

		RefreshLevelTitleText();

      if (CameraSystem.Instance.blurEffect != null)
      {
         CameraSystem.Instance.blurEffect.enabled = true;
      }

		// The darken image starts fully clear. ShowBackgroundElements fades it in one frame later.
		darkenImage.SetAlpha(0.0f);

		StartCoroutine(ShowBackgroundElements());
	}

	/// <summary>
	/// Rebuilds the button list only when the state really changes, so calling it again with the
	/// current state just refreshes the tip line. previousState keeps the state to go back to when
	/// PCOptions or Unlocks closes.
	/// </summary>
	public void Show(PauseState state)
	{
      Debug.Log("entered pause with state " + state);
		if( state != currentState && state != PauseState.Total)
		{
         
			previousState = currentState;
			currentState = state;

			ShowPanel(PanelType.Pause);

			string title = pauseMenuSets[(int)state].title;
			titleTxt.text =  LanguageUtils.HasTranslation (title) ? LanguageUtils.GetTranslation(title, title) : title;

			List<Button> buttons = pauseMenuSets[(int)state].buttons;
			for (int b = 0; b < buttons.Count; b++)
			{
				// Sibling index 0 is left for whatever sits first under pauseGroup, so the buttons
				// take indices 1 to Count in list order.
				buttons[b].transform.SetSiblingIndex(b + 1);
				buttons[b].gameObject.SetActive(true);

				PauseMenuButton pauseBtn = buttons[b].GetComponent<PauseMenuButton>();
				if (pauseBtn != null)
				{
					// Staggers the divider animations 0.03 seconds apart. For example, the third
					// button (b = 2) starts at 0.1 + 0.06 = 0.16 seconds.
					AnimateDivider(pauseBtn, 0.1f + (0.03f * b));
				}

				// The listener is removed before it is added, so switching states many times never
				// attaches OnButtonClick twice to a button that several sets share.
				buttons[b].onClick.RemoveListener (OnButtonClick);
				buttons[b].onClick.AddListener (OnButtonClick);
			}

			// Keeps the first Count + 1 children (the leading child plus this set's buttons) and
			// hides the rest. With 3 buttons, children 0 to 3 stay and child 4 onward is
			// deactivated, which hides buttons left over from the previous state.
			int buttonCount = 0;
			foreach (Transform item in pauseGroup.transform)
			{
				if (buttonCount <= buttons.Count)
				{
					buttonCount++;
					continue;
				}

				item.gameObject.SetActive(false);

				continue;
			}

			// disable checkpoint button if checkpoint is not active in campaign game
			if (checkpointBtn.gameObject.activeSelf == true)
			{
				// Checkpoint is offered only when the session is a CampaignSession with an active
				// checkpoint; in any other session the button is hidden.
				if (!(GlobalVariables.gameSession is CampaignSession) ||
					!(GlobalVariables.gameSession as CampaignSession).CheckpointActive)
				{
					checkpointBtn.gameObject.SetActive(false);
				}
			}

			// disable despawn when there's only one player
			if(despawnBtn.gameObject.activeSelf == true)
			{
				if(LevelController.Instance == null || GlobalVariables.gameSession.numPlayers <= 1 || LevelController.Instance.WaitingForDespawn == true)
				{
					despawnBtn.gameObject.SetActive(false);
				}
			}

			// The options and unlocks lists always start on their first button, whereas returning
			// to a play state reselects the last pressed button if there is one.
			if (state == PauseState.PCOptions || state == PauseState.Unlocks)
			{
				StartCoroutine(DelayedForceSelection(buttons[0].gameObject));
			}
			else
			{
				if (previousButtonPressed != null)
				{
					Debug.Log("Previous button: " + previousButtonPressed.name);
				}

				StartCoroutine(DelayedForceSelection(previousButtonPressed == null ? buttons[0].gameObject : previousButtonPressed.gameObject));
			}
		}

		// Tips are hidden during the cutscene-skip prompt.
		bool showTips = state != PauseState.CutsceneSkip;
		tipParent.gameObject.SetActive(showTips);

		if (loadingTips.Count > 0)
		{
			// Shows the tip at nextTip, the one the Prev/Next buttons stand at.
			tipText.text = "<color=\"#FFFFFF\">TIP: </color>" + loadingTips[nextTip].LoadDescription();
			tipText.SetLayoutDirty();
		}
	}

	/// <summary>
	/// Switches the visible panel only when it differs from the current one, hiding the old panel
	/// first. The tip strip and level title visibility are reapplied on every call, even when the
	/// panel does not change.
	/// </summary>
	public void ShowPanel(PanelType panel)
	{
		if (panel != currentPanel && panel != PanelType.Total)
		{
			previousPanel = currentPanel;
			currentPanel = panel;

			// Hiding uses the panel's own HidePanel when it has an IPausePanel, so any animation
			// or state it owns can run; otherwise the GameObject is just deactivated.
			if (previousPanel != PanelType.Total)
			{
				if (pausePanels[(int)previousPanel] != null)
				{
					pausePanels[(int)previousPanel].HidePanel();
				}
				else if(panelGOs[(int)previousPanel] != null)
				{
					panelGOs[(int)previousPanel].SetActive(false);
				}
			}

			if (pausePanels[(int)currentPanel] != null)
			{
				pausePanels[(int)currentPanel].ShowPanel();
			}
			else if (panelGOs[(int)currentPanel] != null)
			{
				panelGOs[(int)currentPanel].SetActive(true);
			}
		}

		// Tips are shown only on the main Pause panel.
		if (panel != PanelType.Pause)
		{
			tipParent.gameObject.SetActive(false);
		}
		else
		{
			tipParent.gameObject.SetActive(true);
		}

		// Don't show the level name/number during PanelType.Controls
		if (panel == PanelType.Controls)
		{
			levelNameRoot.gameObject.SetActive(false);
		}
		else
		{
			levelNameRoot.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Sets the level name and number texts. A level info supplies the name; otherwise the arena is
	/// looked up from the loaded scene name, and a positive arena number selects a translated
	/// MAIN_ARENA_TITLE key with the arena's name as fallback.
	/// </summary>
	void RefreshLevelTitleText()
	{
		if (GlobalVariables.CurrentLevelInfo != null)
		{
			levelNameTitleTxt.text = GlobalVariables.CurrentLevelInfo.levelName;
		}
		else
		{
			LevelManifest.ArenaInfo arenaInfo = SingletonAssetBundle<LevelManifest>.Instance.GetArenaFromScene(Application.loadedLevelName);

			// A lookup that finds no arena gives -1, which leads to the plain name or the literal
			// "Arena".
			int arenaNumber = arenaInfo == null ? -1 : SingletonAssetBundle<LevelManifest>.Instance.GetArenaNumber(arenaInfo);
			if (arenaNumber > 0)
			{
				levelNameTitleTxt.text = LanguageUtils.GetTranslation(string.Format("MAIN_ARENA_TITLE{0}", arenaNumber), arenaInfo.arenaName);
			}
			else
			{
				levelNameTitleTxt.text = arenaInfo == null ? "Arena" : arenaInfo.arenaName;
			}
		}

		if( LevelController.Instance != null && LevelController.Instance.isArena )
		{
			levelNumberTitleTxt.text = String.Empty;
		}
		else
		{
			int levelNum = -1;
			if (GlobalVariables.CurrentLevelInfo != null)
			{
				levelNum = GlobalVariables.CurrentLevelInfo.isMainLevel ? SingletonAssetBundle<LevelManifest>.Instance.GetLevelNumber(GlobalVariables.CurrentLevelInfo) : -1;
			}
			// Main-level numbers are zero-based, so the keys and the fallback add one: level
			// number 0 gives LEVEL1_NAME, LEVEL1_NUMBER and "Level 1". The translated name
			// replaces the one set above.
			if (levelNum >= 0)
			{
				levelNameTitleTxt.text = LanguageUtils.GetTranslation(string.Format("LEVEL{0}_NAME", levelNum + 1), GlobalVariables.CurrentLevelInfo.levelName);
				levelNumberTitleTxt.text = LanguageUtils.GetTranslation(string.Format("LEVEL{0}_NUMBER", levelNum + 1), string.Format("Level {0}", levelNum + 1));
			}
			else
			{
				levelNumberTitleTxt.text = string.Empty;
			}
		}
	}

	void OnEnable()
	{
		UpdateLanguageFont();
	}

	void UpdateLanguageFont()
	{
		LanguageUtils.ApplyOverrideFont(new Text[]{ titleTxt, soundTitleTxt, levelNumberTitleTxt, levelNameTitleTxt });
		LanguageUtils.ApplyOverrideFont(TipOverrideFont, new Text[]{ tipText });
	}

	/// <summary>
	/// Reapplies text after a language change: the level titles, fonts, menu title and tip line.
	/// </summary>
	public void TriggerTranslationUpdate()
	{
		RefreshLevelTitleText();

		// remove tips that aren't translated
		List<Note> newTips = new List<Note>();
		// Tips whose description is null or empty are dropped, and the rest are fetched again by
		// id from NoteManager.
		for(int i=0;i<loadingTips.Count;i++)
		{
			if(!string.IsNullOrEmpty(loadingTips[i].description))
			{
				newTips.Add(NoteManager.Instance.GetNote(loadingTips[i].id));
			}
		}
		loadingTips = newTips;
			
		UpdateLanguageFont();

		// title
		string title = pauseMenuSets[(int)currentState].title;
		titleTxt.text =  LanguageUtils.HasTranslation (title) ? LanguageUtils.GetTranslation(title, title) : title;

		// tips
		if (loadingTips.Count > 0)
		{
			// Shows the tip at nextTip, as Show does.
			tipText.text = "<color=\"#FFFFFF\">TIP: </color>" + loadingTips[nextTip].LoadDescription();
		}
	}

	/// <summary>
	/// Reverses the blur and mouse changes from Show and resets both state pairs to Total, so the
	/// next Show(state) rebuilds the buttons. Deactivating the object then triggers OnDisable for
	/// the remaining cleanup.
	/// </summary>
	public void Hide()
	{
		if (CameraSystem.Instance.blurEffect != null)
		{
			CameraSystem.Instance.blurEffect.enabled = false;
		}

		SingletonResource<InputManager>.Instance.MouseEnabled = true;
		currentState = previousState = PauseState.Total;
		currentPanel = previousPanel = PanelType.Total;

		StopAllCoroutines();

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs on every deactivation, including Hide and DisableMenu. It stops coroutines and iTween
	/// animations on this object, hides every panel, and gives back the audio volume requests.
	/// </summary>
	void OnDisable()
	{
		StopAllCoroutines();

		iTween.Stop(gameObject);

		for (int p = 0; p < panelGOs.Count; p++)
		{
			panelGOs[p].SetActive(false);
		}

		if (CameraSystem.Instance != null && CameraSystem.Instance.blurEffect != null)
		{
			CameraSystem.Instance.blurEffect.enabled = false;
		}

		SingletonResource<InputManager>.Instance.MouseEnabled = true;

		if (AudioStreamManager.Exists == true)
		{
			if (musicVolumeRequestId >= 0)
			{
				AudioStreamManager.Instance.RemoveVolumeRequest(musicVolumeRequestId);
			}
			if (sfxVolumeRequestId >= 0)
			{
				AudioStreamManager.Instance.RemoveVolumeRequest(sfxVolumeRequestId);
			}
			// Resetting the ids lets Update add new requests on the next show.
			musicVolumeRequestId = sfxVolumeRequestId = -1;
			AudioStreamManager.Instance.StartCoroutine(AudioStreamManager.Instance.DelayedUpdateVolumeOnPlayingStreams());
		}
	}

   /// <summary>
   /// Runs each frame while the menu is active. It keeps the particles and audio requests up to
   /// date and the selection recoverable, then handles input unless a popup is open or the menu is
   /// closing.
   /// </summary>
   void Update()
   {
		if (particlesParent != null)
		{
			if (GlobalVariables.environmentDetail == GameOption.Off)
			{
				if (particlesParent.gameObject.activeSelf == true)
				{
					particlesParent.gameObject.SetActive(false);
				}
			}
			else
			{
				if (particlesParent.gameObject.activeSelf == false)
				{
					particlesParent.gameObject.SetActive(true);
				}
				// Particles are advanced by hand with unscaled delta time, scaled by
				// particleTimeScale, so they animate regardless of Time.timeScale. With
				// environment detail Off, the whole particle root is hidden instead.
				for (int p = 0; p < particleSystems.Length; p++)
				{
					particleSystems[p].Simulate(Time.unscaledDeltaTime * particleTimeScale, false, false);
				}
			}
		}

		// Requests are added lazily here rather than in Show. Music gets a Threshold request of
		// 0.2 and SFX a Threshold request of 0, and volumes on playing streams are reapplied every
		// frame.
		if (AudioStreamManager.Exists == true)
		{
			if (musicVolumeRequestId < 0)
			{
				musicVolumeRequestId = AudioStreamManager.Instance.AddVolumeRequest(0.2f, AudioStreamManager.VolumeOperation.Threshold, AudioStreamManager.VolumeTargetType.Music);
			}
			if (sfxVolumeRequestId < 0)
			{
				sfxVolumeRequestId = AudioStreamManager.Instance.AddVolumeRequest(0, AudioStreamManager.VolumeOperation.Threshold, AudioStreamManager.VolumeTargetType.SFX);
			}
			AudioStreamManager.Instance.UpdateVolumeOnPlayingStreams();
		}

		if (eventSystem != null && eventSystem.currentSelectedGameObject != null && eventSystem.currentSelectedGameObject != lastSelected)
		{
			lastSelected = eventSystem.currentSelectedGameObject;
		}

		// Any of these popups, or a resume in progress, blocks all of the input handling below,
		// including tip paging and the confirm button update.
		if (SceneManagerAssetBundle<TabletPopup>.Exists || SceneManagerResource<MessagePopup>.Exists || SceneManagerResource<ConsolePopup>.Exists || SceneManagerAssetBundle<ConsoleRemapPopup>.Exists || closing ||
			(SceneManagerResource<RewiredRemapPopup>.Exists && SceneManagerResource<RewiredRemapPopup>.Instance.IsOpen))
		{
			return;
		}

		// When navigation is pressed with nothing selected, the last known selection is restored,
		// but only if it is still active.
		if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down))
		{
			if (eventSystem != null && eventSystem.currentSelectedGameObject == null)
			{
				Debug.Log("SELECTED IS NULL!!!!");

				if (lastSelected != null && lastSelected.activeSelf)
				{
					eventSystem.SetSelectedGameObject(lastSelected);
				}
			}
		}

		// On the Pause panel, Cancel resumes from the live and cutscene states, closes the options
		// or unlocks list, and does nothing in the dead states. On a sub-panel it goes back only
		// if the panel has no IPausePanel or its CanHide allows it.
		if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel))
		{
			if (currentPanel == PanelType.Pause)
			{
				switch (currentState)
				{
					case PauseState.ArenaAlive:
					case PauseState.CampaignAlive:
					case PauseState.ArcadeAlive:
					case PauseState.CutsceneSkip:
						OnResumeGame();
						break;
					case PauseState.ArenaDead:
					case PauseState.CampaignDead:
					case PauseState.ArcadeDead:
						break;
					case PauseState.PCOptions:
						OnClosePCOptions();
						break;
					case PauseState.Unlocks:
						OnCloseUnlocks();
						break;
				}
			}
			else if (pausePanels[(int)currentPanel] == null || pausePanels[(int)currentPanel].CanHide())
			{
				if (backButton != null)
				{
					backButton.Flash();
				}

				if( ! String.IsNullOrEmpty( backSoundName ) )
				{
					MasterAudio.PlaySound( backSoundName );
					Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
				}

				// ShowPanel(previousPanel) returns to the panel that was open before. When leaving
				// ConsoleOptions with no remembered button, focus falls back to the Options
				// button.
				bool console = currentPanel == PanelType.ConsoleOptions;
				ShowPanel(previousPanel);

				if (previousButtonPressed != null)
				{
					Debug.Log("Previous button: " + previousButtonPressed.name);
				}
				else if(console)
				{
					previousButtonPressed = optionsBtn;
				}

				StartCoroutine(DelayedForceSelection(previousButtonPressed == null ? pauseMenuSets[(int)currentState].buttons[0].gameObject : previousButtonPressed.gameObject));
			}
		}

		// Menu from a sub-panel jumps straight to the Pause panel. The return skips the rest of
		// this frame's updates.
		if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Menu))
		{
			if (currentPanel != PanelType.Pause)
			{
				ShowPanel(PanelType.Pause);

				if (previousButtonPressed != null)
				{
					Debug.Log("Previous button: " + previousButtonPressed.name);
				}

				StartCoroutine(DelayedForceSelection(previousButtonPressed == null ? pauseMenuSets[(int)currentState].buttons[0].gameObject : previousButtonPressed.gameObject));
				return;
			}
			else
			{
				switch (currentState)
				{
					case PauseState.ArenaAlive:
					case PauseState.CampaignAlive:
					case PauseState.ArcadeAlive:
					case PauseState.CutsceneSkip:
						OnResumeGame();
						break;
					case PauseState.PCOptions:
						OnClosePCOptions();
						break;
					case PauseState.ArenaDead:
					case PauseState.CampaignDead:
					case PauseState.ArcadeDead:
						break;
					case PauseState.Unlocks:
						OnCloseUnlocks();
						break;
				}
			}
		}

		// The Prev and Next buttons show only where paging is possible. For example, with 5 tips,
		// nextTip 0 hides Prev and nextTip 4 hides Next. Reset is called when a button reappears.
		if (tipParent.gameObject.activeSelf == true)
		{
			if (nextTip <= 0 && prevTipButton.gameObject.activeSelf)
			{
				prevTipButton.gameObject.SetActive(false);
			}
			else if (nextTip > 0 && !prevTipButton.gameObject.activeSelf)
			{
				prevTipButton.gameObject.SetActive(true);
				prevTipButton.Reset();
			}

			if (nextTip >= loadingTips.Count - 1 && nextTipButton.gameObject.activeSelf)
			{
				nextTipButton.gameObject.SetActive(false);
			}
			else if (nextTip < loadingTips.Count - 1 && !nextTipButton.gameObject.activeSelf)
			{
				nextTipButton.gameObject.SetActive(true);
				nextTipButton.Reset();
			}

			if (prevTipButton.gameObject.activeSelf && SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Previous))
			{
				OnPrevTipBtnClick();
			}
			else if (nextTipButton.gameObject.activeSelf && SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Next))
			{
				OnNextTipBtnClick();
			}
		}

		// The confirm prompt is hidden only on the Controls panel.
		if (currentPanel == PanelType.Controls && confirmButton.gameObject.activeSelf)
		{
			confirmButton.gameObject.SetActive(false);
		}
		else if (currentPanel != PanelType.Controls && !confirmButton.gameObject.activeSelf)
		{
			confirmButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Attached to every button in the current set by Show(state). It flashes the confirm prompt,
	/// plays the next sound with a vibration, and records the selected button for later focus
	/// restoring.
	/// </summary>
	void OnButtonClick()
	{
		if (confirmButton != null)
		{
			confirmButton.Reset();
			confirmButton.Flash();
		}

		if (!String.IsNullOrEmpty(nextSoundName))
		{
			MasterAudio.PlaySound(nextSoundName);
			Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
		}

		// Records the EventSystem's current selection, not the sender. The value is null when
		// nothing is selected or the object has no Button.
		if (EventSystem.current != null)
		{
			GameObject go = EventSystem.current.currentSelectedGameObject;
			previousButtonPressed = go == null ? null : go.GetComponent<Button>();
		}
	}

	//------------------------------------
	// Event related
	//------------------------------------
	public void OnResumeGame()
	{
		// The flags stop repeated presses from starting several resume coroutines.
		if (!enabled || closing)
			return;

		StartCoroutine(DelayedResumeGame());
	}

	IEnumerator DelayedResumeGame()
	{
		// Setting closing first makes Update and the button handlers ignore input during the 0.25
		// second wait. The wait uses real time, so it also ends when Time.timeScale is zero.
		closing = true;

		float startTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - startTime < 0.25f)
		{
			yield return null;
		}

		if (LevelController.Instance != null)
		{
			LevelController.Instance.OnResume(false);
		}
	}

	/// <summary>
	/// Subscribed by Show() when an unlock popup replaces the menu. It resumes only on that path,
	/// where backToGame is set.
	/// </summary>
	void OnTabletClosed(string noteId)
	{
		if(backToGame == true)
		{
			OnResumeGame();
		}
	}

	/// <summary>
	/// Waits one frame for layout and activation to settle. The selection is then cleared for a
	/// frame before the target is set, because EventSystem ignores a request to select the object
	/// it already has selected. Inactive targets are skipped.
	/// </summary>
	IEnumerator DelayedForceSelection(GameObject go)
	{
		yield return null;
		if (go.activeSelf)
		{
			EventSystem.current.SetSelectedGameObject(null);
			yield return null;
			EventSystem.current.SetSelectedGameObject(go);
		}
		yield break;
	}

	/// <summary>
	/// Waits one frame, then fades the darken image and the blur's _BlendFactor together from 0 to
	/// 1 over 0.06 seconds of unscaled time.
	/// </summary>
	IEnumerator ShowBackgroundElements()
	{
		yield return null;

		GradualBlurOptimized gradualBlur = null;
		// The blend factor is driven only when the camera blur is a GradualBlurOptimized with a
		// combine material; otherwise only the darken image fades.
		if ( CameraSystem.Instance != null && CameraSystem.Instance.blurEffect != null && CameraSystem.Instance.blurEffect is GradualBlurOptimized )
		{
			gradualBlur = CameraSystem.Instance.blurEffect as GradualBlurOptimized;
			if ( gradualBlur.CombineMaterial != null )
			{
				gradualBlur.CombineMaterial.SetFloat( "_BlendFactor", 0 );
			}
		}

		LeanTween.value( gameObject, delegate( float val ) {
			darkenImage.SetAlpha( val );
			if ( gradualBlur != null && gradualBlur.CombineMaterial != null )
			{
				gradualBlur.CombineMaterial.SetFloat( "_BlendFactor", val );
			}
		}, 0.0f, 1f, 0.06f ).setIgnoreTimeScale( true );

	}

	/// <summary>
	/// Plays a button's divider intro after delay seconds of unscaled time. The mask widens from 0
	/// to 500 over 0.7 seconds while the glow slides from x 0 to 450 over 0.55 seconds, both easing
	/// out. The glow brightens to 0.65 in 1/30 second and fades out over 2/30 second starting 0.4
	/// seconds after the delay.
	/// </summary>
	void AnimateDivider(PauseMenuButton item, float delay)
	{
		// mask
		item.dividerMaskRect.sizeDelta = new Vector2(0, 0);
		item.dividerGlow.SetAlpha(0);

		LeanTween.value(gameObject, delegate (float val)
		{
			item.dividerMaskRect.sizeDelta = new Vector2(val, 0);
		}, 0, 500, 0.7f).setDelay(delay).setIgnoreTimeScale( true).setEase(LeanTweenType.easeOutQuad);

		// glow
		LeanTween.value(gameObject, delegate (float val)
		{
			Vector2 vect = item.dividerGlow.GetComponent<RectTransform>().anchoredPosition;
			vect.x = val;
			item.dividerGlow.GetComponent<RectTransform>().anchoredPosition = vect;
		}, 0, 450, 0.55f).setDelay(delay).setIgnoreTimeScale( true).setEase(LeanTweenType.easeOutQuad);

		// fade in
		LeanTween.value(gameObject, delegate (float val)
		{
			item.dividerGlow.SetAlpha(val);
		}, 0.0f, 0.65f, 1.0f / 30.0f).setDelay(delay).setIgnoreTimeScale( true);

		// fade out
		LeanTween.value(gameObject, delegate (float val)
		{
			item.dividerGlow.SetAlpha(val);
		}, 0.65f, 0.0f, 2.0f / 30.0f).setDelay(delay + 0.4f).setIgnoreTimeScale( true);
	}

	// BUTTON EVENTS

	public void OnOptionsBtnClick()
	{
		// GlobalVariables.disableOptions silently blocks opening the options list.
		if (!enabled || closing)
			return;

		if(GlobalVariables.disableOptions)
		{
			return;
		}
		
		Show(PauseState.PCOptions);
	}

	public void OnUnlocksBtnClick()
	{
		if (!enabled || closing)
			return;

		Show(PauseState.Unlocks);
	}

	public void OnTabletsBtnClick()
	{
		if (!enabled || closing)
			return;

		// The panel opens through a coroutine on the next frame, with input paused briefly, rather
		// than immediately.
		StartCoroutine( DelayedShowPanel( PanelType.Tablets ) );
	}

	public void OnWeaponsBtnClick()
	{
		if (!enabled || closing)
			return;

		StartCoroutine( DelayedShowPanel( PanelType.Weapons ) );
	}

	public void OnMediaBtnClick()
	{
		if (!enabled || closing)
			return;

		StartCoroutine( DelayedShowPanel( PanelType.Media ) );
	}

	public void OnCheckpointBtnClick()
	{
		if (!enabled || closing)
			return;

		// Only a non-arcade campaign without an active checkpoint is refused with an error sound.
		// Arcade and non-campaign sessions reload directly.
		if (GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession)
		{
			CampaignSession campaign = GlobalVariables.gameSession as CampaignSession;
			if (campaign.isArcade == false && campaign.CheckpointActive == false)
			{
				MasterAudio.PlaySoundAndForget("Error");
				return;
			}
		}
		
		LevelController.Instance.OnReload();

		DisableMenu();
	}

	public void OnRestartBtnClick()
	{
		if (!enabled || closing)
			return;

		// Clears the campaign checkpoint before the reload, whereas OnCheckpointBtnClick keeps it.
		ClearCheckpoint();
		LevelController.Instance.OnReload();

		DisableMenu();

	}

	// for coop only
	public void OnDespawnBtnClick()
	{
		if (!enabled || closing)
			return;

		// Before the despawn button is hidden, focus moves to the selectable above it so the
		// selection does not sit on an inactive button. This is skipped when a game over popup
		// exists.
		LevelController.Instance.DespawnPlayer(1, false);

		if (EventSystem.current != null && !SceneManagerResource<GameOverPopup>.Exists)
		{
			EventSystem.current.SetSelectedGameObject(despawnBtn.GetComponent<Selectable>().FindSelectableOnUp().gameObject);
		}

		despawnBtn.gameObject.SetActive(false);
	}

	public void OnMapBtnClick()
	{
		if (!enabled || closing)
			return;

		// Profiles are saved and the level is told it is unloading before the map scene loads, and
		// DisableMenu then blocks any further button handling.
		Singleton<UserProfilesManager>.Instance.SaveAll();

		if(LevelController.Instance != null)
		{
			LevelController.Instance.ClearPlayerWeapons();
			LevelController.Instance.NotifyLevelUnloading();
		}

		ClearCheckpoint();
		SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.MapScene, LoadingScreen.Style.OnlyFadeBlack, 1.0f, false, false);

		DisableMenu();

	}

	public void OnControlsBtnClick()
	{
		if (!enabled || closing)
			return;

		ShowPanel(PanelType.Controls);
	}

	public void OnExitBtnClick()
	{
		if (!enabled || closing)
			return;

		Singleton<UserProfilesManager>.Instance.SaveAll();

		if (LevelController.Instance != null)
		{
			LevelController.Instance.ClearPlayerWeapons();
			LevelController.Instance.NotifyLevelUnloading();
		}

		ClearCheckpoint();
		if (LevelController.Instance != null && LevelController.Instance.isArena)
		{
			// Leaving from an arena asks the main menu to open at the arena title.
			GlobalVariables.forceMainMenuState = (int)MainMenu.State.ArenaTitle;
		}

		SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalVariables.menuScene, LoadingScreen.Style.FadeToLoadScreen, 1.0f, false);

		DisableMenu();
	}

	public void OnEndGameBtnClick()
	{
		if (!enabled || closing)
			return;

		Singleton<UserProfilesManager>.Instance.SaveAll();

		if (LevelController.Instance != null)
		{
			LevelController.Instance.ClearPlayerWeapons();
			LevelController.Instance.NotifyLevelUnloading();
		}

		ClearCheckpoint();
		SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalVariables.menuScene, LoadingScreen.Style.FadeToLoadScreen, 1.0f, false);

		DisableMenu();
	}

	public void OnDebugBtnClick()
	{
		if (!enabled || closing)
			return;

		StartCoroutine(DelayedShowPanel(PanelType.Debug));
	}

	/// <summary>
	/// Same timing and closing rule as DelayedResumeGame, but the current cutscene is skipped
	/// before resuming.
	/// </summary>
	IEnumerator DelayedSkipAndResume()
	{
		closing = true;

		float startTime = Time.realtimeSinceStartup;
		while(Time.realtimeSinceStartup - startTime < 0.25f)
		{
			yield return null;
		}

		if(LevelController.Instance != null)
		{
			LevelController.Instance.SkipCurrentCutscene();
			LevelController.Instance.OnResume(false);
		}
	}

	public void OnSkipYesBtnClick()
	{
		if (!enabled || closing)
			return;

		StartCoroutine(DelayedSkipAndResume());
	}

	public void OnSkipNoBtnClick()
	{
		if (!enabled || closing)
			return;

		StartCoroutine(DelayedResumeGame());
	}

	public void OnPrevTipBtnClick()
	{
		// Paging works only while the tip strip is visible. GetPrevTip stops at the first tip, so
		// a press there redisplays the same tip.
		if (tipParent.gameObject.activeSelf)
		{
			tipText.text = "<color=\"#FFFFFF\">TIP: </color>" + GetPrevTip();
			tipText.SetLayoutDirty();

			if (!string.IsNullOrEmpty(backSoundName))
			{
				MasterAudio.PlaySound(backSoundName);
			}

			if (prevTipButton != null)
			{
				prevTipButton.Reset();
				prevTipButton.Flash();
			}
		}
	}

	public void OnNextTipBtnClick()
	{
		if (tipParent.gameObject.activeSelf)
		{
			tipText.text = "<color=\"#FFFFFF\">TIP: </color>" + GetNextTip();
			tipText.SetLayoutDirty();

			if (!string.IsNullOrEmpty(nextSoundName))
			{
				MasterAudio.PlaySound(nextSoundName);
			}

			if (nextTipButton != null)
			{
				nextTipButton.Reset();
				nextTipButton.Flash();
			}
		}
	}

	/// <summary>
	/// Only campaign sessions hold a checkpoint, so other sessions are left as they are.
	/// </summary>
	void ClearCheckpoint()
	{
		if(GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession)
		{
			(GlobalVariables.gameSession as CampaignSession).ClearCheckpoint();
		}
	}

	//------------------------------------
	// PC Options related Event
	//------------------------------------
	public void OnClosePCOptions()
	{
		// Returns to the state that was active before the options list opened, then focuses the
		// Options button.
		Show(previousState);

		StartCoroutine(DelayedForceSelection(optionsBtn.gameObject));
	}

	public void OnCloseUnlocks()
	{
		Show(previousState);

		StartCoroutine(DelayedForceSelection(unlocksBtn.gameObject));
	}

	public void OnVideoButtonClick()
	{
		StartCoroutine(DelayedShowOptionsPanel(PanelType.Video));
	}

	public void OnSoundButtonClick()
	{
		StartCoroutine(DelayedShowOptionsPanel(PanelType.Sound));
	}

	public void OnInputButtonClick()
	{
		StartCoroutine(DelayedShowOptionsPanel(PanelType.Input));
	}

	public void OnGameplayButtonClick()
	{
		StartCoroutine(DelayedShowOptionsPanel(PanelType.Gameplay));
	}

	public void ClosePanel()
	{
		if (!String.IsNullOrEmpty(backSoundName))
		{
			MasterAudio.PlaySound(backSoundName);
			Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
		}

		ShowPanel( PanelType.Pause );

		if (previousButtonPressed != null)
		{
			Debug.Log("Previous button: " + previousButtonPressed.name);
		}

		StartCoroutine(DelayedForceSelection(previousButtonPressed == null ? pauseMenuSets[(int)currentState].buttons[0].gameObject : previousButtonPressed.gameObject));
	}

	/// <summary>
	/// Returns from an option sub-panel to the options list. StopAllCoroutines cancels the
	/// selection coroutines that ClosePanel and Show just started, so only the matching option
	/// button below gets focus.
	/// </summary>
	public void CloseOptionPanel(PanelType panelType)
	{
		ClosePanel();

		Show(PauseState.PCOptions);
		StopAllCoroutines();

		if (panelType == PanelType.Gameplay)
		{
			StartCoroutine(DelayedForceSelection(gameplayOptionsBtn.gameObject));
		}
		else if (panelType == PanelType.Video)
		{
			StartCoroutine(DelayedForceSelection(videoOptionsBtn.gameObject));
		}
		else if (panelType == PanelType.Sound)
		{
			StartCoroutine(DelayedForceSelection(soundOptionsBtn.gameObject));
		}
		else if (panelType == PanelType.Input)
		{
			StartCoroutine(DelayedForceSelection(inputOptionsBtn.gameObject));
		}
	}

	//------------------------------------
	// Misc functions
	//------------------------------------
	#region Misc functions
	void DisableMenu()
	{
		// Clearing enabled as well makes every guarded handler return early until Show() enables
		// the menu again.
		enabled = false;
		gameObject.SetActive(false);
	}

	IEnumerator DelayedShowPanel( PanelType panelType)
	{
		yield return null;

		// The input module stays off for 0.2 seconds of real time after the panel appears, so
		// input in that window does not reach the new panel.
		EventSystem.current.currentInputModule.enabled = false;
		ShowPanel(panelType);

		float startTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - startTime < 0.2f)
		{
			yield return null;
		}

		EventSystem.current.currentInputModule.enabled = true;
	}

	IEnumerator DelayedShowOptionsPanel(PanelType panelType)
	{
		yield return null;

		EventSystem.current.currentInputModule.enabled = false;
		ShowPanel(panelType);


		float startTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - startTime < 0.2f)
		{
			yield return null;
		}

		EventSystem.current.currentInputModule.enabled = true;
	}

	// tips
	private void ShuffleTips()
	{
		// Fisher-Yates shuffle. Each step swaps position n with a random index from 0 to n. With 3
		// tips, n = 2 swaps with 0 to 2, then n = 1 swaps with 0 to 1.
		System.Random rand = new System.Random();
		int n = loadingTips.Count;
		while (n > 1)
		{
			n--;
			int k = rand.Next(n + 1);
			Note note = loadingTips[k];
			loadingTips[k] = loadingTips[n];
			loadingTips[n] = note;
		}
	}

	private string GetNextTip()
	{

		if (loadingTips.Count == 0)
		{
			return string.Empty;
		}

		// Moves forward and clamps at the last tip, so paging past the end keeps showing the final
		// tip. An empty list returns an empty string and leaves nextTip unchanged.
		++nextTip;
		if (nextTip >= loadingTips.Count)
		{
			nextTip = loadingTips.Count - 1;
		}

		string tip = loadingTips[nextTip].LoadDescription();

		return tip;
	}

	private string GetPrevTip()
	{
		if (loadingTips.Count == 0)
		{
			return string.Empty;
		}

		// Moves back and clamps at zero, mirroring GetNextTip.
		--nextTip;
		if (nextTip < 0)
		{
			nextTip = 0;
		}

		var tip = loadingTips[nextTip].LoadDescription();

		return tip;
	}

	#endregion
}
