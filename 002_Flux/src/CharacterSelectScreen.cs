/*
 * Runs the character select screen for up to two players. Awake restores earlier choices from the
 * game session, locks and sorts the portrait icons and links their UI navigation. Update then
 * polls each input sensor every frame so players can join, move, confirm, cancel or start. Mouse
 * clicks come in through OnCharacterButtonClick and OnStartGameClick, and these act on player one
 * only. Both paths change the shared PlayerState array, refresh the left or right stats panel and
 * hero, and raise OnPlayerSelectionChanged. Starting or backing out sets loadingScene, which stops
 * further input, plays the blur-and-fade transition and then has the loading screen load the next
 * scene.
 */
using System;
using DarkTonic.MasterAudio;
using PathologicalGames;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterSelectScreen : SceneManager<CharacterSelectScreen>
{
	/// <summary>
	/// Per-character display values; the three ratings stay in 0 to 1 and CharacterStatsPanel
	/// copies them as they are into its sliders.
	/// </summary>
	[Serializable]
	public class CharacterStats
	{
		public PlayerCharacter character;
		[Range(0f, 1f)]
		public float power;
		[Range(0f, 1f)]
		public float agility;
		[Range(0f, 1f)]
		public float defense;
	}

	public CharacterSelectIcon[] characterSelectIcons;
	public GameObject rightCharacterSelectObject;
	public CharacterStatsPanel leftStats;
	public CharacterStatsPanel rightStats;
	public CharacterSelectHero leftHero;
	public CharacterSelectHero rightHero;

	/// <summary>
	/// Optional extra sounds; an empty name means the sound is not played.
	/// </summary>
	public string buttonPressSoundName = string.Empty;
	public string backPressSoundName = string.Empty;

	/// <summary>
	/// Raised with the affected player's state after a join, move, confirm, cancel or despawn that
	/// changed it.
	/// </summary>
	public Action<PlayerState> OnPlayerSelectionChanged;

	public GameObject player2Join;
	public GameObject buttonPrompts1;
	public GameObject buttonPrompts2;
	public ButtonFlash startGameFlash;
	public ButtonFlash selectCharacterFlash;
	public ButtonFlash backFlash;
	public ButtonFlash mainMenuFlash;
	public ButtonFlash joinFlash;

	/// <summary>
	/// Awake fixes this at two entries: index 0 is player one, the main player, and index 1 is the
	/// second player. Each selectionIndex is an index into characterSelectIcons.
	/// </summary>
	public PlayerState[] playerStates;

	public GaussianBlurEffect blurEffect;
	public TransitionEffect transitionEffect;
	public Image fadeImage;

	/// <summary>
	/// Seconds left during which clicks and all polled input are ignored after a mouse selection;
	/// Update counts it down with scaled time.
	/// </summary>
	private float mouseSelectCooldown;
	/// <summary>
	/// Holds off the swap between the two prompt sets for a short time after a change; Update
	/// counts it down with unscaled time.
	/// </summary>
	private float buttonPromptSwitchCooldown;

	/// <summary>
	/// Set once a scene change starts; it blocks Update's input and any further start request.
	/// </summary>
	private bool loadingScene;

	public class PlayerState
	{
		public int playerIndex;
		public int selectionIndex;
		public bool isJoined;
		public bool isSelected;
		/// <summary>
		/// Time.time of the last confirm or deselect. Accept and Cancel both need more than 0.25 s
		/// to have passed since this time, so one press can't confirm and then undo on the
		/// following frames.
		/// </summary>
		public float lastSelectTime;

		public bool IsMainPlayer
		{
			get { return playerIndex == 0; }
		}

		/// <summary>
		/// Returns false for a player who hasn't joined, whatever index that player last held.
		/// </summary>
		public bool IsIndexSelected(int index)
		{
			return isJoined && selectionIndex == index;
		}
	}

	public override void Awake()
	{
		base.Awake();
	
		// Clears a pause flag, a skeleton-render wait and any changed time scale that an earlier
		// scene may have left; the cooldowns here count down with Time.deltaTime.
		GlobalVariables.pauseMenuActive = false;
		SkeletonRenderer.waitForResetSignal = false;
		Time.timeScale = 1f;

		SingletonResource<InputManager>.Instance.MouseEnabled = false;

		// hasEngaged is set by ReturnToPreviousScreen. On a later visit, new-input detection is
		// skipped: sensor 0 may not grab a gamepad, but sensor 1 may.
		if (!GlobalVariables.hasEngaged)
		{
			// Allow for new inputs to reassign keyboard and mouse's controls
			SingletonResource<InputManager>.Instance.detectNewInput = true;
		}
		else
		{
			SingletonResource<InputManager>.Instance.GetSensor(0).canAssignGamepad = false;
			SingletonResource<InputManager>.Instance.GetSensor(1).canAssignGamepad = true;
		}

		if (UnlockManager.Instance.Profile == null)
		{
			// Falls back to the first user profile when no profile is loaded yet.
			UnlockManager.Instance.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0), false);
		}
		if (!SingletonResource<MenuMusicManager>.Exists)
		{
			// Only the read of Instance matters here; the local variable is never used.
			MenuMusicManager menuMusic = SingletonResource<MenuMusicManager>.Instance;
		}
		if (GlobalVariables.gameSession == null)
		{
			// Later code reads gameSession without null checks, so a session is built here if none
			// exists.
			GlobalVariables.gameSession = CampaignSession.CreateFromEditorPrefs();
		}
		GlobalUtils.UpdateVolumes();
	
		var prefabData = Resources.Load<GameObject>("CursorPrefabData");
		if (prefabData != null)
		{
			Cursor.SetCursor(prefabData.GetComponent<CursorPrefabData>().characterSelectCursor, Vector2.zero, CursorMode.Auto);
		}
	
		// Player one is always joined; player two starts unjoined and joins through Update.
		playerStates = new[]
		{
			new PlayerState() { playerIndex = 0, isJoined = true },
			new PlayerState() { playerIndex = 1, isJoined = false }
		};

		// Load the character currently selected (via the character icon)
		int idx = GetSelectedCharacterIndexFromSession(0);
		// A saved character for player one becomes the starting highlight. A result of -1 means
		// there is none, and the highlight stays at index 0.
		if (idx >= 0)
		{
			Debug.Log("Loading character selection for player 1");
			playerStates[0].selectionIndex = idx;
		}

		idx = GetSelectedCharacterIndexFromSession(1);
		if (idx >= 0)
		{
			Debug.Log("Loading character selection for player 2");
			// Player two's last character is kept as the highlight, but the player still has to
			// press Menu to join.
			playerStates[1].isJoined = false;
			playerStates[1].selectionIndex = idx;
		}

		for (var i = 0; i < characterSelectIcons.Length; i++)
		{
			// Characters from Roller onward in the enum are locked; the ones before it are
			// playable.
			if (characterSelectIcons[i].stats.character >= PlayerCharacter.Roller)
			{
				characterSelectIcons[i].isLocked = true;
			}
			else
			{
				characterSelectIcons[i].isLocked = false;
			}
		}

		// Sorts unlocked icons before locked ones, then by character value. Example: if A is
		// locked, B is unlocked and A's character is lower, the result is 2 + (-1) = 1, so A goes
		// after B. If neither is locked, the result is just the sign of the character difference.
		// The ±2 outweighs the ±1, so lock status always decides first.
		Array.Sort(characterSelectIcons, delegate(CharacterSelectIcon iconA, CharacterSelectIcon iconB)
		{
			int retVal = 0;
			if (iconA.isLocked)
			{
				retVal += 2;
			}
			if (iconB.isLocked)
			{
				retVal -= 2;
			}
			retVal += Mathf.Clamp(iconA.stats.character - iconB.stats.character, -1, 1);
			Debug.Log("IconA: " + iconA.stats.character + " IconB: " + iconB.stats.character + " retVal: " + retVal);
			return retVal;
		});

		for (var i = 0; i < characterSelectIcons.Length; i++)
		{
			Debug.Log(i + ": " + characterSelectIcons[i].stats.character);
			// Sets the hierarchy order in reverse of the sorted order. With five icons, sorted
			// icon 0 is asked for sibling index 4 and icon 4 for index 0.
			characterSelectIcons[i].transform.SetSiblingIndex(characterSelectIcons.Length - (i + 1));

			// Don't want to have to rely on uiselectable for the index.
			characterSelectIcons[i].index = i;
		}

		// Depends on the sorted order and the lock flags set just above.
		UpdateNavigationOrder();

		if (player2Join != null)
		{
			// Sets the first join-prompt state from the session's player count; Update resets it
			// every frame from the joined count.
			player2Join.SetActive(GlobalVariables.gameSession.numPlayers <= 1);
		}
	}

	/// <summary>
	/// Returns the saved character's enum value to use as an icon index. It returns -1 when the
	/// session's list has no entry for this player or IsValidCharacter rejects the entry.
	/// AdvanceScreen casts the index back to PlayerCharacter the same way.
	/// </summary>
	private int GetSelectedCharacterIndexFromSession(int playerIndex)
	{
		var playerCharacter = PlayerCharacter.LastCharacter;

		if (playerIndex < GlobalVariables.gameSession.playerCharacters.Count)
		{
			playerCharacter = GlobalVariables.gameSession.playerCharacters[playerIndex];
		}

		if (!GlobalUtils.IsValidCharacter(playerCharacter))
		{
			return -1;
		}

		return (int)playerCharacter;
	}

	/// <summary>
	/// Gives each icon explicit left/right links to its immediate neighbours, but only to
	/// neighbours that are unlocked. Sorting puts locked icons last, so moving right stops at the
	/// last unlocked icon. Locked icons still get links out, but no link leads into them.
	/// </summary>
	private void UpdateNavigationOrder()
	{
		// After the icons are ready to go, update the navigation order for ui

		for (var i = 0; i < characterSelectIcons.Length; i++)
		{
			var s = characterSelectIcons[i].GetComponent<Selectable>();

			if (s == null)
			{
				Debug.LogError("Unable to get the selectable from the component");
				continue;
			}

			// Allow us to cycle back and forth between buttons which makes selects much easier
			s.SetNavigationMode(Navigation.Mode.Explicit);
			// Links are cleared first, so a side whose neighbour is locked or missing ends up with
			// no link.
			s.ClearNavigation();

			if (i > 0 && !characterSelectIcons[i - 1].isLocked)
			{
				s.SetOnLeft(characterSelectIcons[i - 1].GetComponent<Selectable>());
			}
			if (i < characterSelectIcons.Length - 1 && !characterSelectIcons[i+1].isLocked)
			{
				s.SetOnRight(characterSelectIcons[i + 1].GetComponent<Selectable>());
			}
		}
	}

	/// <summary>
	/// Mouse path, for player one only. A click on a new icon moves the highlight and clears any
	/// confirmation; a click on the icon already highlighted confirms it. Either is refused when
	/// player two has already confirmed that icon. Each accepted click starts a 0.25 s cooldown,
	/// which also pauses Update's input. The vibration at the end plays for any click that got past
	/// the early guards, even one that changed nothing.
	/// </summary>
	public void OnCharacterButtonClick(int newIndex)
	{
		if (SceneManagerResource<LoadingScreen>.Exists || SceneManagerResource<MessagePopup>.Exists)
		{
			return;
		}

		if (mouseSelectCooldown > 0f)
		{
			return;
		}

		if (newIndex != playerStates[0].selectionIndex)
		{
			if (playerStates[1].isJoined && playerStates[1].isSelected && newIndex == playerStates[1].selectionIndex)
			{
				return;
			}

			mouseSelectCooldown = 0.25f;

			playerStates[0].selectionIndex = newIndex;
			playerStates[0].isSelected = false;
			if (OnPlayerSelectionChanged != null)
			{
				OnPlayerSelectionChanged(playerStates[0]);
			}
			// playerStates[0] has playerIndex 0, so this always takes the left-panel branch.
			if (playerStates[0].IsMainPlayer)
			{	
				leftStats.SetStats(characterSelectIcons[playerStates[0].selectionIndex].stats);
				leftHero.SetStats(characterSelectIcons[playerStates[0].selectionIndex].stats);
			}
			else
			{
				rightStats.SetStats(characterSelectIcons[playerStates[0].selectionIndex].stats);
				rightHero.SetStats(characterSelectIcons[playerStates[0].selectionIndex].stats);
			}
			MasterAudio.PlaySound("Menu Sound 2");
		}
		else
		{
			if (!playerStates[0].isSelected && !(playerStates[1].isJoined && playerStates[1].isSelected && newIndex == playerStates[1].selectionIndex))
			{
				mouseSelectCooldown = 0.25f;

				playerStates[0].isSelected = true;
				playerStates[0].lastSelectTime = Time.time;
				selectCharacterFlash.Flash();
				MasterAudio.PlaySound("Cinematic_Low_Hit_01");
			}
		}

		Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
	}

	/// <summary>
	/// Once the transition has started, loadingScene makes repeat clicks do nothing.
	/// </summary>
	public void OnStartGameClick()
	{
		if (SceneManagerResource<LoadingScreen>.Exists)
		{
			return;
		}
		if (!loadingScene)
		{
			MasterAudio.PlaySound("Cinematic_Low_Hit_01");
			MasterAudio.PlaySound("Menu Whoosh");
			Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);
			loadingScene = true;
			StartCoroutine(AdvanceScreen());
		}
	}

	/// <summary>
	/// The early returns come first, so while a popup is open, a click cooldown runs or a scene is
	/// loading, none of the prompt and panel upkeep further down runs either.
	/// </summary>
	private void Update()
	{
		mouseSelectCooldown -= Time.deltaTime;

		if (mouseSelectCooldown > 0f)
		{
			return;
		}

		// Don't do input if a Popup is active:
		if (SceneManagerResource<ConsolePopup>.Exists)
		{
			return;
		}
		if (SceneManagerResource<MessagePopup>.Exists)
		{
			return;
		}
		if (loadingScene)
		{
			return;
		}

		// Handles at most two players, or fewer if the input manager has fewer sensors; each
		// player reads the sensor with the same index.
		for (var playerNum = 0; playerNum < Mathf.Min(SingletonResource<InputManager>.Instance.SensorCount, playerStates.Length); playerNum++)
		{
			var sensor = SingletonResource<InputManager>.Instance.GetSensor(playerNum);
			// Set by any change that requires this player's stats panel, hero and listeners to be
			// refreshed at the end of the pass.
			bool dirty = false;

			if (!playerStates[playerNum].isJoined)
			{
				// An unjoined player joins by pressing Menu.
				if (!SceneManagerResource<LoadingScreen>.Exists && sensor.GetActionThisFrame(InputManager.ActionType.Menu))
				{
					if (!string.IsNullOrEmpty(buttonPressSoundName))
					{
						MasterAudio.PlaySound(buttonPressSoundName);
					}

					// Before we join, initialize the player to select a character that's unlocked and
					// whose character portrait isn't currently selected by the other player.
					playerStates[playerNum].isJoined = true;

					// Picks the lowest icon index that no other player has confirmed. Example: if
					// player one has confirmed icon 0, the joining player starts on icon 1.
					// Sorting puts unlocked icons first, so the scan begins among them.
					for (var i = 0; i < characterSelectIcons.Length; i++)
					{
						var isOpen = true;
						for (var j = 0; j < playerStates.Length; j++)
						{
							if (j != playerNum && playerStates[j].isSelected && playerStates[j].selectionIndex == i)
							{
								isOpen = false;
							}
						}

						if (isOpen)
						{
							playerStates[playerNum].selectionIndex = i;
							break;
						}
					}

					dirty = true;
				}
			}
			else
			{
				if (playerStates[playerNum].isJoined && !playerStates[playerNum].isSelected)
				{
					var cindex = playerStates[playerNum].selectionIndex;
					// If both directions are pressed in the same frame, Left wins; each press
					// moves one step.
					if (sensor.GetActionThisFrame(InputManager.ActionType.Left))
					{
						cindex--;
					}
					else if (sensor.GetActionThisFrame(InputManager.ActionType.Right))
					{
						cindex++;
					}

					// Targets that are out of range or locked are ignored, so the ends of the row
					// and the first locked icon act as walls.
					if (cindex >= 0 && cindex < characterSelectIcons.Length && !characterSelectIcons[cindex].isLocked)
					{
						if (cindex != playerStates[playerNum].selectionIndex)
						{
							MasterAudio.PlaySound("Menu Sound 1");
							Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);

							playerStates[playerNum].selectionIndex = cindex;
							dirty = true;
						}

						// The EventSystem selection is kept on player one's icon, even during
						// player two's pass.
						if (EventSystem.current.currentSelectedGameObject != characterSelectIcons[playerStates[0].selectionIndex].gameObject)
						{
							EventSystem.current.SetSelectedGameObject(characterSelectIcons[playerStates[0].selectionIndex].gameObject);
							dirty = true;
						}
					}

					// Confirming requires more than 0.25 s since this player's last confirm or
					// deselect.
					if (sensor.GetActionThisFrame(InputManager.ActionType.Accept) && !SceneManagerResource<LoadingScreen>.Exists && (Time.time - playerStates[playerNum].lastSelectTime) > 0.25f)
					{
						var isOpen = true;
						// Refused only if another player has already confirmed the same icon;
						// another player merely highlighting it does not block.
						for (var i = 0; i < playerStates.Length; i++)
						{
							if (i != playerNum && playerStates[i].selectionIndex == playerStates[playerNum].selectionIndex && playerStates[i].isSelected)
							{
								isOpen = false;
							}
						}

						if (isOpen)
						{
							MasterAudio.PlaySound("Menu Sound 2");
							MasterAudio.PlaySound("Cinematic_Low_Hit_01");
							Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);

							if (playerStates[playerNum].IsMainPlayer)
							{
								selectCharacterFlash.Flash();
								leftHero.SelectHero();
							}
							else
							{
								rightHero.SelectHero();
							}

							Debug.Log("Selecting " + playerStates[playerNum].selectionIndex);
							playerStates[playerNum].isSelected = true;
							playerStates[playerNum].lastSelectTime = Time.time;
							dirty = true;
						}
						else
						{
							MasterAudio.PlaySound("Error");
							Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
						}
					}
					else if (sensor.GetActionThisFrame(InputManager.ActionType.Cancel) || (playerStates[playerNum].IsMainPlayer && SingletonResource<InputManager>.Instance.GetNonCollidingKeyDown(KeyCode.Escape, 0, InputManager.ActionType.Menu)))
					{
						// Cancel, or Escape for player one, while not confirmed. Player one goes
						// back to the main menu; player two leaves the game, and that side's panel
						// clears.
						if (!SceneManagerResource<LoadingScreen>.Exists)
						{
							if ((Time.time - playerStates[playerNum].lastSelectTime) > 0.25f)
							{
								MasterAudio.PlaySound("Cinematic_Low_Hit_01");
								MasterAudio.PlaySound("Menu Whoosh");
								Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);

								if (playerStates[playerNum].IsMainPlayer)
								{
									// The back sound and menu flash play only while one of the
									// prompt sets is showing, which Update allows only when a
									// gamepad is present.
									if (buttonPrompts1.activeSelf || buttonPrompts2.activeSelf)
									{
										if (!string.IsNullOrEmpty(backPressSoundName))
										{
											MasterAudio.PlaySound(backPressSoundName);
										}
										mainMenuFlash.Flash();
									}
									loadingScene = true;
									StartCoroutine(ReturnToPreviousScreen());
								}
								else
								{
									backFlash.Flash();
									// With the player unjoined, the refresh below passes null,
									// which hides player two's stats panel.
									playerStates[playerNum].isJoined = false;
									dirty = true;
								}
							}
						}
					}
				}
				else if (playerStates[playerNum].isSelected)
				{
					// A confirmed player pressing Accept again starts the game, but only once
					// every joined player has confirmed; otherwise the press does nothing.
					if (sensor.GetActionThisFrame(InputManager.ActionType.Accept) && (Time.time - playerStates[playerNum].lastSelectTime) > 0.25f && !loadingScene && !SceneManagerResource<LoadingScreen>.Exists)
					{
						Debug.Log("Loading " + playerStates[playerNum].selectionIndex);
						var everyoneSelected = true;
						for (var i = 0; i < playerStates.Length; i++)
						{
							if (playerStates[i].isJoined && !playerStates[i].isSelected)
							{
								everyoneSelected = false;
								break;
							}
						}
						if (everyoneSelected)
						{
							startGameFlash.Flash();
							if (!string.IsNullOrEmpty(buttonPressSoundName))
							{
								MasterAudio.PlaySound(buttonPressSoundName);
							}
							MasterAudio.PlaySound("Cinematic_Low_Hit_01");
							MasterAudio.PlaySound("Menu Whoosh");
							Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.ClickThenWhoosh, VibrationMask.LAST_ACTIVE);
							loadingScene = true;
							StartCoroutine(AdvanceScreen());
							// Skips this player's refresh below.
							continue;
						}
					}
					else if (sensor.GetActionThisFrame(InputManager.ActionType.Cancel) || (playerStates[playerNum].IsMainPlayer && SingletonResource<InputManager>.Instance.GetNonCollidingKeyDown(KeyCode.Escape, 0, InputManager.ActionType.Menu)))
					{
						// Deselecting resets lastSelectTime, so the next Accept or Cancel has to
						// wait another 0.25 s.
						if ((Time.time - playerStates[playerNum].lastSelectTime) > 0.25f && !SceneManagerResource<LoadingScreen>.Exists)
						{
							// Deselect
							backFlash.Flash();
							MasterAudio.PlaySound("Swoosh");
							Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);
							playerStates[playerNum].isSelected = false;
							playerStates[playerNum].lastSelectTime = Time.time;
							dirty = true;
						}
					}
				}
			}

			// Players who are not joined get null stats, and CharacterStatsPanel then hides
			// itself.
			if (dirty)
			{
				// Delays the prompt swap further down by 0.25 s of unscaled time.
				buttonPromptSwitchCooldown = 0.25f;
				if (OnPlayerSelectionChanged != null)
				{
					OnPlayerSelectionChanged(playerStates[playerNum]);
				}
				if (playerStates[playerNum].IsMainPlayer)
				{
					leftStats.SetStats(playerStates[playerNum].isJoined ? characterSelectIcons[playerStates[playerNum].selectionIndex].stats : null);
					leftHero.SetStats(playerStates[playerNum].isJoined ? characterSelectIcons[playerStates[playerNum].selectionIndex].stats : null);
				}
				else
				{
					rightStats.SetStats(playerStates[playerNum].isJoined ? characterSelectIcons[playerStates[playerNum].selectionIndex].stats : null);
					rightHero.SetStats(playerStates[playerNum].isJoined ? characterSelectIcons[playerStates[playerNum].selectionIndex].stats : null);
				}
				dirty = false;
			}
		}

		// bothSelected is true when every joined player has confirmed. If player two has not
		// joined, player one's confirmation alone makes it true.
		var bothSelected = true;
		var joinedCount = 0;
		for (var i = 0; i < playerStates.Length; i++)
		{
			if (playerStates[i].isJoined && !playerStates[i].isSelected)
			{
				bothSelected = false;
			}
			if (playerStates[i].isJoined)
			{
				joinedCount++;
			}
		}

		if (player2Join != null)
		{
			// The join prompt shows while at most one player is joined.
			player2Join.SetActive(joinedCount <= 1);
		}

		startGameFlash.gameObject.SetActive(bothSelected);
		buttonPromptSwitchCooldown -= Time.unscaledDeltaTime;

		// Prompt sets show only when either sensor has a gamepad (GamepadNum of 0 or more). Set 1
		// shows while someone still has to confirm, and set 2 once all joined players have.
		if (SingletonResource<InputManager>.Instance.GetSensor(0).GamepadNum >= 0 || SingletonResource<InputManager>.Instance.GetSensor(1).GamepadNum >= 0)
		{
			if (buttonPromptSwitchCooldown <= 0f)
			{
				buttonPrompts1.SetActive(!bothSelected);
				buttonPrompts2.SetActive(bothSelected);
			}
		}
		else
		{
			if (buttonPrompts1.activeSelf)
			{
				buttonPrompts1.SetActive(false);
			}
			if (buttonPrompts2.activeSelf)
			{
				buttonPrompts2.SetActive(false);
			}
		}

		// Allow players to switch to either keyboard or mouse mode if there's no GamepadNum for the input sensor:
		if (SingletonResource<InputManager>.Instance.GetSensor(1) != null) // THe second player should have the ability pick up either keyboard or mouse
		{
			// Rechecked every frame; the right-side select object only changes state when the Menu
			// mapping appears or goes away, and Menu is the action that joins.
			var secondaryInputSensor = SingletonResource<InputManager>.Instance.GetSensor(1);

			// If the sensor has control mapping and the right character select object is inactive, activate it:
			if (secondaryInputSensor.HasMapping(InputManager.ActionType.Menu) && !rightCharacterSelectObject.activeSelf)
			{
				rightCharacterSelectObject.SetActive(true);
			}
			// If the sensor has no control mapping and the right character select object is active, deactivate it:
			else if (!secondaryInputSensor.HasMapping(InputManager.ActionType.Menu) && rightCharacterSelectObject.activeSelf)
			{
				rightCharacterSelectObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Drops player i out completely: it clears the join and the confirmation and restarts the 0.25
	/// s debounce. isJoined is cleared before the refresh, so both of that side's displays get null
	/// here.
	/// </summary>
	public void OnDespawn(int i)
	{
		playerStates[i].isSelected = false;
		playerStates[i].isJoined = false;
		playerStates[i].lastSelectTime = Time.time;
		if (OnPlayerSelectionChanged != null)
		{
			OnPlayerSelectionChanged(playerStates[i]);
		}
		if (playerStates[i].IsMainPlayer)
		{
			leftStats.SetStats(playerStates[i].isJoined ? characterSelectIcons[playerStates[i].selectionIndex].stats : null);
			leftHero.SetStats(playerStates[i].isJoined ? characterSelectIcons[playerStates[i].selectionIndex].stats : null);
		}
		else
		{
			rightStats.SetStats(playerStates[i].isJoined ? characterSelectIcons[playerStates[i].selectionIndex].stats : null);
			rightHero.SetStats(playerStates[i].isJoined ? characterSelectIcons[playerStates[i].selectionIndex].stats : null);
		}
	}

	private void OnApplicationFocus(bool hasFocus)
	{

		// If the device was lost, that means the sprites aren't working, so they try to rebuild them.
		// They need to be done in the next update, however, so leave it at a delay of 0/frame only:
		if (hasFocus && GlobalUtils.IsDeviceLost())
		{
			Debug.Log("Rebuilding sprites...");
			if(CameraSystem.Instance != null)
			{
				CameraSystem.Instance.ForceResetRendering();
			}
			StartCoroutine(DelayedForceRebuild());
		}
	}

	private System.Collections.IEnumerator DelayedForceRebuild()
	{
		yield return null;

		GlobalUtils.ForceRebuildSprites();
	}

	/// <summary>
	/// Loads TransitionEffectData and tweens a value from 0 to 1 over its duration. Each curve maps
	/// that value to blur size, threshold, threshold range, desaturation or the fade image's alpha.
	/// The coroutine ends after the same duration, so callers that yield on it continue once the
	/// fade has played.
	/// </summary>
	private System.Collections.IEnumerator PlayTransitionEffects()
	{
		var prefab = Resources.Load<GameObject>("TransitionEffectData");
		var transitionSettings = prefab.GetComponent<TransitionEffectData>();
		fadeImage.gameObject.SetActive(true);
		fadeImage.SetAlpha(0f);
		blurEffect.enabled = transitionEffect.enabled = true;
		transitionEffect.tintColor = transitionSettings.tintColor;
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0f,
			"to", 1f,
			"time", transitionSettings.duration,
			"onupdate", new Action<object>(
				delegate(object val)
				{
					blurEffect.blurSize = transitionSettings.blurCurve.Evaluate((float)val);
					transitionEffect.threshold = transitionSettings.thresholdCurve.Evaluate((float)val);
					transitionEffect.thresholdRange = transitionSettings.thresholdRangeCurve.Evaluate((float)val);
					transitionEffect.desaturation = transitionSettings.desaturationCurve.Evaluate((float)val);
					fadeImage.SetAlpha(transitionSettings.fadeCurve.Evaluate((float) val));
				})));
		yield return new WaitForSeconds(transitionSettings.duration);
	}

	private System.Collections.IEnumerator ReturnToPreviousScreen()
	{
		yield return StartCoroutine(PlayTransitionEffects());
		// Makes the next Awake of this screen use the fixed gamepad assignment instead of
		// detecting new input.
		GlobalVariables.hasEngaged = true;
		SceneManagerResource<LoadingScreen>.Instance.SetAssetPack(SingletonAssetBundle<LevelManifest>.Instance.mainMenuAssetPackName);
		SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalVariables.menuScene, LoadingScreen.Style.FadeToLoadScreen, 1f);
	}

	/// <summary>
	/// Writes the players' choices into the session, then chooses the next scene by game mode.
	/// </summary>
	private System.Collections.IEnumerator AdvanceScreen()
	{
		yield return StartCoroutine(PlayTransitionEffects());
		var session = GlobalVariables.gameSession;
		session.numPlayers = 1;
		// Both slots start as LastCharacter, and slot 1 keeps that value when player two has not
		// joined.
		session.playerCharacters = new System.Collections.Generic.List<PlayerCharacter>() { PlayerCharacter.LastCharacter, PlayerCharacter.LastCharacter };

		// The icon index is cast straight to PlayerCharacter, the reverse of how Awake turns a
		// saved character into an index.
		session.playerCharacters[0] = (PlayerCharacter)playerStates[0].selectionIndex;
		if (playerStates[1].isJoined)
		{
			session.numPlayers = 2;
			session.playerCharacters[1] = (PlayerCharacter)playerStates[1].selectionIndex;
		}

		// Arena sessions load their arena level directly. The session is cast to ArenaSession here
		// and to CampaignSession below, depending on gameMode.
		if (session.gameMode == GameMode.Arena)
		{
			SkeletonRenderer.waitForResetSignal = true;
			SceneManagerResource<LoadingScreen>.Instance.showLoadingTimeWarning = true;
			SceneManagerResource<LoadingScreen>.Instance.LoadLevel((session as ArenaSession).arenaLevel, LoadingScreen.Style.FadeToLoadScreen, 1f, true);
		}
		else
		{
			var campaignSession = session as CampaignSession;
			// For non-arcade campaigns, the saved progress is replaced by the position of the last
			// unlocked main level after the first. Example: if positions 1 and 2 are unlocked and
			// 3 is locked, the result is 2. If no level after the first is unlocked, the saved
			// progress is kept.
			var mostProgressed = campaignSession.progress;
			if (!campaignSession.isArcade)
			{
				var i = 0;
				var currLI = SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel();
				while (currLI != null)
				{
					currLI = SingletonAssetBundle<LevelManifest>.Instance.GetNextLevel(currLI);

					if (currLI != null)
					{
						i++;

						if (!currLI.IsLocked)
						{
							mostProgressed = i;
						}
					}
				}
			}

			// A non-negative forceCampaignProgress goes straight to that main level and skips the
			// progress check.
			if (GlobalVariables.forceCampaignProgress >= 0)
			{
				GlobalVariables.CurrentLevelInfo = SingletonAssetBundle<LevelManifest>.Instance.GetMainLevel(GlobalVariables.forceCampaignProgress);
				SceneManagerResource<LoadingScreen>.Instance.showLoadingTimeWarning = true;
				SceneManagerResource<LoadingScreen>.Instance.SetAssetPack(GlobalVariables.CurrentLevelInfo.loadingAssetPack);
				SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalVariables.CurrentLevelInfo.sceneName, LoadingScreen.Style.FadeToLoadScreen, 1f, true);
			}
			else
			{
				Debug.Log("Checking against furthest progress: " + mostProgressed + " with arcade: " + campaignSession.isArcade);
				// With no progress beyond the first level, the first level itself loads; otherwise
				// the map scene opens.
				if (mostProgressed == 0)
				{
					SkeletonRenderer.waitForResetSignal = true;
					GlobalVariables.CurrentLevelInfo = SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel();
					SceneManagerResource<LoadingScreen>.Instance.showLoadingTimeWarning = true;
					SceneManagerResource<LoadingScreen>.Instance.SetAssetPack(GlobalVariables.CurrentLevelInfo.loadingAssetPack);
					SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalVariables.CurrentLevelInfo.sceneName, LoadingScreen.Style.FadeToLoadScreen, 1f, true);
				}
				else
				{
					SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.MapScene, LoadingScreen.Style.OnlyFadeBlack);
				}
			}
		}
	}
}
