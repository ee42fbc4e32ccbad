using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WellFired;

public class DialogSystem : SceneManagerResource<DialogSystem> {
	public CanvasGroup parentGroup;
	public CanvasGroup dialogCanvasGroup;
	private DialogDefinition _currentDialog;
	/// <summary>
	/// Index of the shown line: -1 between PlayDialog and its first IncrementLine, and Count or
	/// more once the dialog has run past its end.
	/// </summary>
	private int _currentLine;
	private Transform _currentTarget;
	public DialogActorRenderer leftDialogRenderer;
	public DialogActorRenderer rightDialogRenderer;
	public DialogCenterRenderer centerDialogRenderer;
	public bool showPortraits;
	private USSequencer _pausedSequence;
	/// <summary>
	/// Unscaled seconds since the current line started, frozen while the pause menu is open, reset
	/// to 0 whenever a new line is shown, and compared against minSkipDelay and autoSkipDelay.
	/// </summary>
	private float lastLineTime;
	private List<DialogDefinition> _levelDialog = new List<DialogDefinition>();
	private List<DialogDefinition> _sharedDialog = new List<DialogDefinition>();
	/// <summary>
	/// Filled by PreloadLineAudio and keyed by the target line entry each clip was loaded for;
	/// IncrementLine looks clips up with the result of GetTargetLine.
	/// </summary>
	private Dictionary<DialogDefinition.DialogTargetLine, AudioClip> _preloadedClips = new Dictionary<DialogDefinition.DialogTargetLine, AudioClip>();
	/// <summary>
	/// LastCharacter means no specific character; voice over names then keep their &lt;player&gt;
	/// placeholder.
	/// </summary>
	private PlayerCharacter _currentCharacter = PlayerCharacter.LastCharacter;
	/// <summary>
	/// Both flags are set and cleared only by PreloadDialogAudio; priority loading ends before the
	/// remaining dialogs start loading.
	/// </summary>
	private bool isLoading = false;
	private bool isPriorityLoading = false;

	public delegate void DialogEventDelegate(string evt, string dialogName, int lineNumber);

	public event DialogEventDelegate OnDialogEvent;

	public delegate void DialogCompleteDelegate(string dialog);

	public event DialogCompleteDelegate OnDialogComplete;

	public bool canSkip = true;
	private bool handleBlackBars = true;
	private RectTransform dialogCanvasRect;
	private RectTransform parentRect;

	/// <summary>
	/// Show activates this object and Hide deactivates it, so IncrementLine does nothing once a
	/// dialog has been hidden.
	/// </summary>
	public bool IsPlaying {
		get { return dialogCanvasGroup != null && dialogCanvasGroup.gameObject.activeSelf; }
	}

	void Start() {
		// Hides the line templates on each renderer and caches the rects that Update and the
		// increment methods use.
		leftDialogRenderer.dialogLinePrefab.gameObject.SetActive(false);
		rightDialogRenderer.dialogLinePrefab.gameObject.SetActive(false);
		centerDialogRenderer.dialogLinePrefab.gameObject.SetActive(false);
		dialogCanvasRect = dialogCanvasGroup.GetComponent<RectTransform>();
		parentRect = parentGroup.GetComponent<RectTransform>();
	}

	void Update() {
		// Update timer for skip specific stuff
		if (!GlobalVariables.pauseMenuActive) {
			lastLineTime += Time.unscaledDeltaTime;
		}

		// These rects are cached in Start; until then, or when a group is missing, the layout work
		// below is skipped.
		if (parentRect == null || parentGroup == null) {
			return;
		}

		if (HUDController.Instance != null) {
			parentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, HUDController.Instance.AspectRatioCanvasHeight);
		}

		// Handle black bars when playing dialog
		if (handleBlackBars && dialogCanvasGroup != null && HUDController.Instance != null && HUDController.Instance.BlackBarFactor > 0) {
			// Lifts the dialog above the bottom black bar; for example, a bar height of 100 with a
			// factor of 0.5 puts the canvas at y = 50.
			Vector2 dialogAnchored = dialogCanvasRect.anchoredPosition;
			dialogAnchored.y = HUDController.Instance.BlackBarHeight * HUDController.Instance.BlackBarFactor;
			dialogCanvasRect.anchoredPosition = dialogAnchored;
		}

		// Low rank dialogs keep the whole parent group at alpha 0 while still advancing and
		// playing voice; any other rank forces it back to 1.
		if (_currentDialog != null && _currentDialog.rank == DialogDefinition.Rank.Low && parentGroup.alpha > 0) {
			parentGroup.alpha = 0;
		} else if (_currentDialog != null && _currentDialog.rank != DialogDefinition.Rank.Low && parentGroup.alpha < 1) {
			parentGroup.alpha = 1;
		}
	}

	public override void OnDestroy() {
		// Unload preloaded clips if any, since we didn't use Resources.Load,
		// we have to explicitly unload the asset if we preloaded it
		if (_preloadedClips.Count > 0) {
			foreach (var kv in _preloadedClips) {
				if (kv.Value != null) {
					Resources.UnloadAsset(kv.Value);
				}
			}

			_preloadedClips.Clear();
		}
	}

	/// <summary>
	/// Sizes the parent to the HUD's aspect ratio canvas height, or to this object's own rect
	/// height when there is no HUD, then activates only the renderers that the dialog's layout
	/// uses.
	/// </summary>
	void Show() {
		if (HUDController.Instance != null) {
			parentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, HUDController.Instance.AspectRatioCanvasHeight);
		} else {
			RectTransform canvasRect = GetComponent<RectTransform>();
			parentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, canvasRect.sizeDelta.y);
		}

		dialogCanvasGroup.gameObject.SetActive(true);

		if (_currentDialog.centered) {
			centerDialogRenderer.gameObject.SetActive(true);
			rightDialogRenderer.gameObject.SetActive(false);
			leftDialogRenderer.gameObject.SetActive(false);

			centerDialogRenderer.Show();
		} else {
			leftDialogRenderer.gameObject.SetActive(true);
			rightDialogRenderer.gameObject.SetActive(true);
			centerDialogRenderer.gameObject.SetActive(false);

			leftDialogRenderer.Show();
			rightDialogRenderer.Show();
		}
	}

	public void Hide() {
		dialogCanvasGroup.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only the two side renderers are checked; IncrementLineCenter does not consult this property.
	/// </summary>
	public bool IsAnimating {
		get {
			return (leftDialogRenderer.IsAnimating || rightDialogRenderer.IsAnimating);
		}
	}

	/// <summary>
	/// PlayDialog's Reset drops any stored sequence, so this must be called after PlayDialog. The
	/// sequence is resumed when the dialog runs out of lines or StopDialog runs.
	/// </summary>
	public void SetPausedSequence(USSequencer seq) {
		Debug.Log("Set paused sequence");
		_pausedSequence = seq;
	}

	public float TimeAnimating {
		get { return lastLineTime; }
	}

	public bool CanSkip {
		get {
			// A line can only be skipped once it has started, its definition allows skipping and
			// minSkipDelay has elapsed.
			if (_currentLine >= 0 && _currentDialog != null && _currentLine < _currentDialog.lines.Count && _currentDialog.lines[_currentLine].canSkip) {
				// Check min skip delay
				DialogDefinition.DialogTargetLine targetLine = _currentDialog.lines[_currentLine].GetTargetLine(_currentCharacter);
				// For example, a minSkipDelay of 1.5 returns false at lastLineTime 0.8 and true at
				// 1.6; a delay of 0 or less never blocks.
				if (targetLine.minSkipDelay > 0 && lastLineTime < targetLine.minSkipDelay) {
					return false;
				}
				return true;
			}

			return false;
		}
	}

	public bool AutoSkipLine {
		get {
			// This line has an autoskip delay and we've gone past it
			if (_currentDialog != null && _currentLine >= 0 && _currentLine < _currentDialog.lines.Count && _currentDialog.lines[_currentLine].GetTargetLine(_currentCharacter).autoSkipDelay > 0 && _currentDialog.lines[_currentLine].GetTargetLine(_currentCharacter).autoSkipDelay < lastLineTime) {
				return true;
			}

			return false;
		}
	}

	public DialogDefinition CurrentDialog {
		get { return _currentDialog; }
	}

	public PlayerCharacter CurrentCharacter {
		get { return _currentCharacter; }
	}

	public float CurrentDialogRunTime {
		get {
			// Return total time sum of all autoskip delays
			if (_currentDialog == null) {
				return 0.0f;
			}

			float sum = 0.0f;
			// Lines with autoSkipDelay 0 add nothing; for example, delays of 2, 0 and 3 sum to 5.
			for (int i = 0; i < _currentDialog.lines.Count; ++i) {
				DialogDefinition.DialogTargetLine targetLine = _currentDialog.lines[i].GetTargetLine(_currentCharacter);
				sum += targetLine.autoSkipDelay;
			}

			return sum;
		}
	}

	public bool IsLoading {
		get { return isLoading; }
	}

	public bool IsPriorityLoading {
		get { return isPriorityLoading; }
	}

	/// <summary>
	/// Coroutine that takes names without the LOC_ prefix, which FindDialog and the skip list add.
	/// Names that match no dialog are skipped, and IsLoading stays true until every level and
	/// shared dialog has been visited.
	/// </summary>
	public IEnumerator PreloadDialogAudio(string[] priorityDialogs) {
		isLoading = true;
		isPriorityLoading = true;

		// Load all priority dialogs first
		for (int p = 0; p < priorityDialogs.Length; ++p) {
			DialogDefinition def = FindDialog(priorityDialogs[p]);
			if (def == null) {
				continue;
			}

			yield return PreloadLineAudio(def);
		}

		isPriorityLoading = false;

		// Then load the rest
		List<string> preloadedDialogs = new List<string>(priorityDialogs.Length);
		for (int p = 0; p < priorityDialogs.Length; ++p) {
			preloadedDialogs.Add("LOC_" + priorityDialogs[p]);
		}
		for (int i = 0; i < _levelDialog.Count; ++i) {
			if (!preloadedDialogs.Contains(_levelDialog[i].id)) {
				yield return PreloadLineAudio(_levelDialog[i]);
			}
		}
		for (int i = 0; i < _sharedDialog.Count; ++i) {
			if (!preloadedDialogs.Contains(_sharedDialog[i].id)) {
				yield return PreloadLineAudio(_sharedDialog[i]);
			}
		}

		isLoading = false;
	}

	/// <summary>
	/// For player lines it loads the voice over of every non-null target line; for other lines it
	/// loads only the default line's. Each load is awaited frame by frame before the next starts,
	/// and names are loaded as written, without the placeholder replacement that IncrementLine
	/// applies.
	/// </summary>
	IEnumerator PreloadLineAudio(DialogDefinition def) {
		for (int i = 0; i < def.lines.Count; ++i) {
			// Target line voice overs
			if (def.lines[i].isPlayer) {
				for (int j = 0; j < def.lines[i].targetLines.Length; ++j) {
					if (def.lines[i].targetLines[j] == null || string.IsNullOrEmpty(def.lines[i].targetLines[j].voiceOverName)) {
						continue;
					}

					ResourceRequest request = Resources.LoadAsync<AudioClip>(def.lines[i].targetLines[j].voiceOverName);
					// A failed load yields a null asset and nothing is stored, so that line later
					// falls back to PlayAsync.
					while (request != null && !request.isDone) {
						yield return null;
					}

					AudioClip clip = request.asset as AudioClip;
					if (clip != null) {
						_preloadedClips[def.lines[i].targetLines[j]] = clip;
					}
				}
			}
			// Default line voice over
			else if (!string.IsNullOrEmpty(def.lines[i].defaultLine.voiceOverName)) {
				ResourceRequest request = Resources.LoadAsync<AudioClip>(def.lines[i].defaultLine.voiceOverName);
				while (request != null && !request.isDone) {
					yield return null;
				}

				AudioClip clip = request.asset as AudioClip;
				if (clip != null) {
					_preloadedClips[def.lines[i].defaultLine] = clip;
				}
			}
		}
	}

	/// <summary>
	/// Releases every preloaded clip and empties the map; lines played afterwards load their voice
	/// over through PlayAsync.
	/// </summary>
	public void ClearPreloadedDialogAudio() {
		if (_preloadedClips.Count > 0) {
			foreach (var kv in _preloadedClips) {
				if (kv.Value != null) {
					// Completely unload the audio clip, since they aren't really loaded in from Resources
					if(kv.Value.loadState == AudioDataLoadState.Loaded) {
						kv.Value.UnloadAudioData();
					}
					Resources.UnloadAsset(kv.Value);
				}
			}

			_preloadedClips.Clear();
		}
	}

	/// <summary>
	/// Replaces the level dialogs with those under Dialog/&lt;scene&gt;, loads the shared dialogs
	/// only on the first call, and discards preloaded clips. An empty scene name leaves only the
	/// shared dialogs available.
	/// </summary>
	public void Init(string loadedScene) {
		Debug.Log("DialogSystem: loading dialogs for scene \"" + loadedScene + "\"");
		if (_levelDialog.Count > 0) {
			// Dialog prefabs cannot be unloaded one by one (UnloadAsset rejects GameObjects);
			// dropping them here leaves them to Resources.UnloadUnusedAssets.
			_levelDialog.Clear();
		}

		if (!string.IsNullOrEmpty(loadedScene)) {
			string dialogLevelPath = "Dialog/" + loadedScene;
			DialogDefinition[] levelDialog = Resources.LoadAll<DialogDefinition>(dialogLevelPath);
			foreach (DialogDefinition dialog in levelDialog) {
				// Always bind to level by default
				// Shared dialogs are loaded below
				dialog.boundToLevel = loadedScene;

				// Dialog id must match prefab name
				if (dialog.id != dialog.gameObject.name) {
					Debug.LogWarning("ID of dialog does not match prefab name " + dialog.id + " vs " + dialog.gameObject.name);
					// The prefab name wins, and FindDialog matches against it, so a prefab must be
					// named LOC_ plus the name passed to PlayDialog.
					dialog.id = dialog.gameObject.name;
				}

				_levelDialog.Add(dialog);
			}
		}

		// Shared dialogs persist across scenes and are marked as not bound to any level with an
		// empty boundToLevel.
		if (_sharedDialog.Count == 0) {
			string dialogSharedPath = "Dialog/Shared";
			DialogDefinition[] sharedDialog = Resources.LoadAll<DialogDefinition>(dialogSharedPath);
			foreach (DialogDefinition dialog in sharedDialog) {
				dialog.boundToLevel = string.Empty;
				_sharedDialog.Add(dialog);
			}
		}

		// Clips preloaded for the previous scene are unloaded here without first unloading their
		// audio data.
		if (_preloadedClips.Count > 0) {
			foreach (var kv in _preloadedClips) {
				Resources.UnloadAsset(kv.Value);
			}

			_preloadedClips.Clear();
		}
	}

	/// <summary>
	/// Prefixes LOC_ and searches the level dialogs before the shared ones, so a level dialog
	/// shadows a shared one with the same id; returns null when nothing matches.
	/// </summary>
	public DialogDefinition FindDialog(string name) {
		name = "LOC_" + name;
		for (int i = 0; i < _levelDialog.Count; ++i) {
			if (_levelDialog[i].id == name) {
				return _levelDialog[i];
			}
		}

		for (int i = 0; i < _sharedDialog.Count; ++i) {
			if (_sharedDialog[i].id == name) {
				return _sharedDialog[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Plays with no specific character (LastCharacter).
	/// </summary>
	public void PlayDialog(string name, Transform target = null, bool handleBars = true) {
		PlayDialog(name, PlayerCharacter.LastCharacter, target, handleBars);
	}

	/// <summary>
	/// An unknown name logs an error and leaves nothing playing, although the previous dialog's
	/// state has already been reset by then.
	/// </summary>
	public void PlayDialog(string name, PlayerCharacter playerCharacter, Transform target = null, bool handleBars = true) {
		Reset();
		_currentCharacter = playerCharacter;
		_currentTarget = target;
		handleBlackBars = handleBars;

		DialogDefinition dialog = FindDialog(name);
		if (dialog != null) {
			_currentDialog = dialog;
			_currentLine = -1;
			if (_currentDialog.centered) {
				centerDialogRenderer.gameObject.SetActive(true);
				rightDialogRenderer.gameObject.SetActive(false);
				leftDialogRenderer.gameObject.SetActive(false);
			}
			else {
				leftDialogRenderer.gameObject.SetActive(true);
				rightDialogRenderer.gameObject.SetActive(true);
				centerDialogRenderer.gameObject.SetActive(false);
			}

			Show();
			// Lets the first IncrementLineRegular advance; clearing canSkip blocks advancing on
			// side-rendered dialogs.
			canSkip = true;
			IncrementLine();
		}
		else {
			_currentDialog = null;
			Debug.LogError("No dialog found: " + name);
		}
	}

	/// <summary>
	/// Ends the dialog at once: OnDialogComplete fires even if lines remain, the paused sequence
	/// resumes, and the current line's postEventName is never sent.
	/// </summary>
	public void StopDialog() {
		if (OnDialogComplete != null && _currentDialog != null) {
			OnDialogComplete(_currentDialog.name);
		}

		if (_pausedSequence != null) {
			_pausedSequence.Play();
			_pausedSequence = null;
		}

		_pausedSequence = null;
		leftDialogRenderer.Reset();
		rightDialogRenderer.Reset();
		centerDialogRenderer.Reset();
		_currentDialog = null;
		_currentLine = 0;
		_currentTarget = null;
		Hide();
	}

	/// <summary>
	/// Does nothing once the dialog is hidden or when there is no current dialog.
	/// </summary>
	public void IncrementLine() {
		if (!IsPlaying) {
			return;
		}

		if (_currentDialog == null) {
			return;
		}

		if (_currentDialog.centered) {
			IncrementLineCenter();
		} else {
			IncrementLineRegular();
		}
	}

	/// <summary>
	/// While a side renderer is still animating, a call only finishes that animation and the next
	/// call advances. Advancing also requires canSkip.
	/// </summary>
	void IncrementLineRegular() {
		if (SceneManager<EnemyHUDManager>.Instance.HasBoss) {
			parentRect.anchoredPosition = Vector3.zero;
		}

		if (IsAnimating) {
			leftDialogRenderer.Skip();
			rightDialogRenderer.Skip();
		} else {
			if (canSkip) {
				_currentLine++;

				// If previous line had an event set to it, send it now (start of line X sends event between X-1 & X)
				if (_currentLine >= 1 && !string.IsNullOrEmpty(_currentDialog.lines[_currentLine - 1].postEventName)) {
					if (OnDialogEvent != null) {
						OnDialogEvent(_currentDialog.lines[_currentLine - 1].postEventName, _currentDialog.name, _currentLine - 1);
					}
				}

				// Running past the end completes the dialog; _currentLine stays at Count, so
				// CanSkip and AutoSkipLine report false from then on.
				if (_currentLine >= _currentDialog.lines.Count) {
					if (OnDialogComplete != null) {
						OnDialogComplete(_currentDialog.name);
					}

					if (_pausedSequence != null) {
						_pausedSequence.Play();
						_pausedSequence = null;
					}

					Hide();
				} else {
					lastLineTime = 0;
					DialogDefinition.DialogLine line = _currentDialog.lines[_currentLine];

					DialogActorRenderer renderer = GetActorRenderer(line);
					renderer.currentCharacter = _currentCharacter;
					// The speaking side shows the line, or clears itself for a blank line, and the
					// opposite side is cleared.
					renderer.ShowLine(line.blankLine ? null : line, _currentDialog.style);
					renderer = GetOtherActorRenderer(line);
					renderer.ShowLine(null, DialogDefinition.Style.Normal);

					if (!string.IsNullOrEmpty(line.eventName) && OnDialogEvent != null) {
						OnDialogEvent(line.eventName, _currentDialog.name, _currentLine);
					}

					DialogDefinition.DialogTargetLine targetLine = line.GetTargetLine(_currentCharacter);
					string dialogVoiceOver = targetLine.voiceOverName;

					// Handle playing voice over
					if (!string.IsNullOrEmpty(dialogVoiceOver) && VoiceOverPlayer.Instance != null) {
						// For example, <player> becomes the enum name of the chosen character;
						// <player1> and <player2> use the level's player characters, the second
						// only with two or more players.
						if (_currentCharacter != PlayerCharacter.LastCharacter) {
							dialogVoiceOver = dialogVoiceOver.Replace("<player>", _currentCharacter.ToString());
						}

						if (LevelController.Instance != null) {
							dialogVoiceOver = dialogVoiceOver.Replace("<player1>", LevelController.Instance.GetPlayerCharacter(PlayerIndex.P1).ToString());
							if (LevelController.Instance.PlayerCount > 1) {
								dialogVoiceOver = dialogVoiceOver.Replace("<player2>", LevelController.Instance.GetPlayerCharacter(PlayerIndex.P2).ToString());
							}
						}

						// Find a free channel to play on, narration always plays on its own channel
						VoiceOverChannelType channel = VoiceOverChannelType.LastChannelType;
						if (_currentDialog.rank == DialogDefinition.Rank.Low) {
							if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Narration)) {
								channel = VoiceOverChannelType.Narration;
							} else if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Narration2)) {
								channel = VoiceOverChannelType.Narration2;
							}
						}
						// Dialog can only play on one of the dedicated channels
						else {
							if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Dialog)) {
								channel = VoiceOverChannelType.Dialog;
							} else if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Dialog2)) {
								channel = VoiceOverChannelType.Dialog2;
							} else if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Dialog3)) {
								channel = VoiceOverChannelType.Dialog3;
							}
						}

						if (channel != VoiceOverChannelType.LastChannelType) {
							AudioClip clip = null;
							// A preloaded clip plays at once; otherwise PlayAsync loads the name
							// with its placeholders replaced. The first flag is true for the
							// Default or MusicOnly duck types, the second for Default or SFXOnly.
							if (_preloadedClips.TryGetValue(targetLine, out clip)) {
								VoiceOverPlayer.Instance.Play(clip, channel, targetLine.voiceOverVolume, targetLine.duckType == DialogDefinition.AudioDuckType.Default || targetLine.duckType == DialogDefinition.AudioDuckType.MusicOnly,
															 targetLine.duckType == DialogDefinition.AudioDuckType.Default || targetLine.duckType == DialogDefinition.AudioDuckType.SFXOnly, _currentTarget);
							} else {
								VoiceOverPlayer.Instance.StartCoroutine(VoiceOverPlayer.Instance.PlayAsync(dialogVoiceOver, channel, targetLine.voiceOverVolume, targetLine.duckType == DialogDefinition.AudioDuckType.Default || targetLine.duckType == DialogDefinition.AudioDuckType.MusicOnly,
																							  targetLine.duckType == DialogDefinition.AudioDuckType.Default || targetLine.duckType == DialogDefinition.AudioDuckType.SFXOnly, _currentTarget));
							}
						} else {
							Debug.LogError("Tring to play voice over \"" + dialogVoiceOver + "\" but there are no free channels");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Follows the same flow as IncrementLineRegular but always advances, ignoring canSkip and
	/// animation state, and uses only the center renderer. It first raises the parent above the
	/// boss HUD rows when no black bars are shown.
	/// </summary>
	void IncrementLineCenter() {
		if (SceneManager<EnemyHUDManager>.Exists) {
			float factor = (HUDController.Instance == null ? 0 : HUDController.Instance.BlackBarFactor);
			int total = SceneManager<EnemyHUDManager>.Instance.BossCount;
			// For example, 3 bosses with a factor of 0 give y = 150 + 2 * 75 = 300; with no bosses
			// or any black bar showing, y stays 0.
			parentRect.anchoredPosition = (total == 0 || factor > 0 ? Vector3.zero : Vector3.up * (150 + (total - 1) * 75));
		} else {
			parentRect.anchoredPosition = Vector3.zero;
		}

		_currentLine++;

		// If previous line had an event set to it, send it now (start of line X sends event between X-1 & X)
		if (_currentLine >= 1 && !string.IsNullOrEmpty(_currentDialog.lines[_currentLine - 1].postEventName)) {
			if (OnDialogEvent != null) {
				OnDialogEvent(_currentDialog.lines[_currentLine - 1].postEventName, _currentDialog.name, _currentLine - 1);
			}
		}

		if (_currentLine >= _currentDialog.lines.Count) {
			if (OnDialogComplete != null) {
				OnDialogComplete(_currentDialog.name);
			}

			if (_pausedSequence != null) {
				_pausedSequence.Play();
				_pausedSequence = null;
			}

			Hide();
		} else {
			lastLineTime = 0;
			DialogDefinition.DialogLine line = _currentDialog.lines[_currentLine];

			centerDialogRenderer.currentCharacter = _currentCharacter;
			centerDialogRenderer.ShowLine(line.blankLine ? null : line, _currentDialog.style);

			if (!string.IsNullOrEmpty(line.eventName) && OnDialogEvent != null) {
				OnDialogEvent(line.eventName, _currentDialog.name, _currentLine);
			}

			DialogDefinition.DialogTargetLine targetLine = line.GetTargetLine(_currentCharacter);
			string dialogVoiceOver = targetLine.voiceOverName;

			// Handle playing voice over
			if (!string.IsNullOrEmpty(dialogVoiceOver) && VoiceOverPlayer.Instance != null) {
				if (_currentCharacter != PlayerCharacter.LastCharacter) {
					dialogVoiceOver = dialogVoiceOver.Replace("<player>", _currentCharacter.ToString());
				}

				if (LevelController.Instance != null) {
					dialogVoiceOver = dialogVoiceOver.Replace("<player1>", LevelController.Instance.GetPlayerCharacter(PlayerIndex.P1).ToString());
					if (LevelController.Instance.PlayerCount > 1) {
						dialogVoiceOver = dialogVoiceOver.Replace("<player2>", LevelController.Instance.GetPlayerCharacter(PlayerIndex.P2).ToString());
					}
				}

				// Find a free channel to play on, narration always plays on its own channel
				VoiceOverChannelType channel = VoiceOverChannelType.LastChannelType;
				if (_currentDialog.rank == DialogDefinition.Rank.Low) {
					if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Narration)) {
						channel = VoiceOverChannelType.Narration;
					} else if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Narration2)) {
						channel = VoiceOverChannelType.Narration2;
					}
				}
				// Dialog can only play on one of the dedicated channels
				else {
					if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Dialog)) {
						channel = VoiceOverChannelType.Dialog;
					} else if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Dialog2)) {
						channel = VoiceOverChannelType.Dialog2;
					} else if (!VoiceOverPlayer.Instance.IsPlaying(VoiceOverChannelType.Dialog3)) {
						channel = VoiceOverChannelType.Dialog3;
					}
				}

				if (channel != VoiceOverChannelType.LastChannelType) {
					AudioClip clip = null;
					if (_preloadedClips.TryGetValue(targetLine, out clip)) {
						VoiceOverPlayer.Instance.Play(clip, channel, targetLine.voiceOverVolume, targetLine.duckType == DialogDefinition.AudioDuckType.Default || targetLine.duckType == DialogDefinition.AudioDuckType.MusicOnly,
													  targetLine.duckType == DialogDefinition.AudioDuckType.Default || targetLine.duckType == DialogDefinition.AudioDuckType.SFXOnly, _currentTarget);
					} else {
						VoiceOverPlayer.Instance.StartCoroutine(VoiceOverPlayer.Instance.PlayAsync(dialogVoiceOver, channel, targetLine.voiceOverVolume, targetLine.duckType == DialogDefinition.AudioDuckType.Default || targetLine.duckType == DialogDefinition.AudioDuckType.MusicOnly,
																						   targetLine.duckType == DialogDefinition.AudioDuckType.Default || targetLine.duckType == DialogDefinition.AudioDuckType.SFXOnly, _currentTarget));
					}
				} else {
					Debug.LogError("Tring to play voice over \"" + dialogVoiceOver + "\" but there are no free channels");
				}
			}
		}
	}

	/// <summary>
	/// Does what StopDialog does minus the completion event, the sequence resume and hiding; the
	/// paused sequence is dropped without being played.
	/// </summary>
	void Reset() {
		_pausedSequence = null;
		leftDialogRenderer.Reset();
		rightDialogRenderer.Reset();
		centerDialogRenderer.Reset();
		_currentDialog = null;
		_currentLine = 0;
		_currentTarget = null;
	}

	DialogActorRenderer GetActorRenderer(DialogDefinition.DialogLine line) {
		// onLeft picks the speaking side, and GetOtherActorRenderer returns the opposite one.
		return line.onLeft ? leftDialogRenderer : rightDialogRenderer;
	}

	DialogActorRenderer GetOtherActorRenderer(DialogDefinition.DialogLine line) {
		return line.onLeft ? rightDialogRenderer : leftDialogRenderer;
	}
}
