/// <summary>
/// Three option submenus (gameplay, input and sound) can each run as a main-menu submenu through
/// Show and Hide, or as a pause-menu panel through the ShowPanel, HidePanel and CanHide members of
/// IPausePanel. On showing, each copies the current global settings into its widgets. Each change
/// handler writes the new value straight back to global state and sets a dirty flag. The values are
/// saved to profile 0, followed by SaveAll: gameplay and input do this when the object is disabled,
/// sound does it in OnApply on hide or back. Each Update polls Cancel and starts
/// DelayedClearParentState only when the parent is idle and this menu is its active state. The
/// gameplay menu delays a language switch by half a second, and the input menu blocks input for a
/// few frames around the remap popup.
/// </summary>
public class SubMenuOptionsGameplay : MainMenuSubMenu, IPausePanel {
  public UnityEngine.UI.Toggle tintEnemies;
  public UnityEngine.UI.Text tintEnemiesLabel;
  public UnityEngine.UI.Toggle showOverheadCaptions;
  public UnityEngine.UI.Text showOverheadCaptionsLabel;
  public UnityEngine.UI.Spinner languageSpinner;
  public UnityEngine.GameObject languageOptionParent;
  public UnityEngine.Canvas parentCanvas;
  /// <summary>
  /// Set by every change handler; OnDisable writes to the profile only while this is true.
  /// </summary>
  private bool dirty;
  /// <summary>
  /// Frame in which ShowPanel last ran; CanHide compares against it so the panel cannot be hidden
  /// in the same frame it was opened.
  /// </summary>
  private int lastOpenFrame;
  /// <summary>
  /// Countdown in unscaled seconds for a pending language switch; while it is positive, Update
  /// ignores input and CanHide returns false.
  /// </summary>
  private float languageApplyTime;
  public override void Show() {
    base.Show();
    // Widgets are filled before the transition starts, so the menu animates in with current values
    // rather than stale ones.
    SetInitialValues();
    ShowTransition();
  }
  public override void Hide() {
    base.Hide();
  }
  public void ShowPanel() {
    lastOpenFrame = UnityEngine.Time.frameCount;
    gameObject.SetActive(true);
    SetInitialValues();
    if (initialSelection != null) {
      UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);
    }
    ShowTransition();
  }
  public void HidePanel() {
    gameObject.SetActive(false);
  }
  /// <summary>
  /// False in the opening frame and while a language change is still counting down; true otherwise.
  /// </summary>
  public bool CanHide() { return lastOpenFrame != UnityEngine.Time.frameCount && languageApplyTime <= 0f; }
  /// <summary>
  /// Fills the language spinner with the native-readable name of each runtime-supported language
  /// and selects the current one; if the current language is not in the list, index 0 stays
  /// selected.
  /// </summary>
  private void SetInitialValues() {
    tintEnemies.isOn = GlobalVariables.darkenDeadEnemies;
    showOverheadCaptions.isOn = GlobalVariables.showCaptions;
    if (languageOptionParent != null) {
      languageOptionParent.SetActive(true);
      int currentIndex = 0;
      UnityEngine.SystemLanguage[] languages = LanguageUtils.RuntimeSupportedLanguages;
      string[] names = new string[languages.Length];
      for (int i = 0; i < names.Length; i++) {
        // The readable-name table is indexed by the integer value of the SystemLanguage enum, not
        // by the position in the supported list.
        names[i] = LanguageUtils.LanguageCodesNativeReadable[(int)languages[i]];
        if (languages[i] == LanguageUtils.CurrentLanguage) {
          currentIndex = i;
        }
      }
      languageSpinner.SetItems(names);
      languageSpinner.CurrentIndex = currentIndex;
      // Links down-navigation from the captions toggle to the language spinner, which is only
      // active when the language option exists.
      SelectableExtensions.SetOnDown(showOverheadCaptions, languageSpinner);
    }
  }
  /// <summary>
  /// Persists only when something changed and the profile manager exists; otherwise dirty stays set
  /// and a later disable can try again.
  /// </summary>
  private void OnDisable() {
    if (dirty && Singleton<UserProfilesManager>.Exists) {
      UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
      profile.SetBool("Gameplay_Tint_Enemies", GlobalVariables.darkenDeadEnemies);
      profile.SetBool("Gameplay_Show_Captions", GlobalVariables.showCaptions);
      profile.SetInt("Gameplay_Language", (int)LanguageUtils.CurrentLanguage);
      Singleton<UserProfilesManager>.Instance.SaveAll();
      dirty = false;
    }
  }
  protected override void Update() {
    // While a language switch is pending, both base.Update and Cancel handling are skipped, so the
    // menu cannot be left mid-switch.
    if (languageApplyTime <= 0f) {
      base.Update();
      if (parent != null && !parent.IsTransitioning && parent.ActiveState == this) {
        if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true)) {
          StartCoroutine(DelayedClearParentState());
        }
      } else {
        // Cancel is still polled with the same arguments when this menu is not the parent's active
        // state, but it leads to no action.
        SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true);
      }
    }
    if (languageApplyTime > 0f) {
      // Unscaled time lets the countdown finish while the game is paused; for example, 0.5 s at 60
      // fps is applied after about 30 frames.
      languageApplyTime -= UnityEngine.Time.unscaledDeltaTime;
      if (languageApplyTime <= 0f) {
        // Reads the spinner index at apply time, so only the last choice made during the wait
        // takes effect.
        LanguageUtils.CurrentLanguage = LanguageUtils.RuntimeSupportedLanguages[languageSpinner.CurrentIndex];
        // Asks the UI under the parent canvas to refresh its translated text for the new language.
        GlobalUtils.SendTranslationUpdateMessage(parentCanvas);
      }
    }
  }
  public void OnTintEnemiesChanged() {
    if (MainMenuSoundManager.Instance != null) {
      MainMenuSoundManager.Instance.PlayAccept(false);
    }
    GlobalVariables.darkenDeadEnemies = tintEnemies.isOn;
    // The label follows the toggle and is localized, with a fallback text passed to
    // GetTranslation.
    tintEnemiesLabel.text = tintEnemies.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
    dirty = true;
  }
  public void OnShowCaptionsChanged() {
    if (MainMenuSoundManager.Instance != null) {
      MainMenuSoundManager.Instance.PlayAccept(false);
    }
    GlobalVariables.showCaptions = showOverheadCaptions.isOn;
    showOverheadCaptionsLabel.text = showOverheadCaptions.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
    dirty = true;
  }
  public void OnSelectError() {
    // Error feedback: plays the error sound and a hard-click vibration on the last active device.
    DarkTonic.MasterAudio.MasterAudio.PlaySound("Error", 1f, default(float?), 0f, null, false, false);
    Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
  }
  public void OnLanguageChanged() {
    if (MainMenuSoundManager.Instance != null) {
      MainMenuSoundManager.Instance.PlayAccept(false);
    }
    // Each spinner change restarts the 0.5 s wait, so stepping through several languages quickly
    // applies only the final one.
    languageApplyTime = 0.5f;
    dirty = true;
  }
  public override void ShowTransition() {
    base.ShowTransition();
  }
  public override void OnShowTransitionComplete() {
    base.OnShowTransitionComplete();
  }
}

/// <summary>
/// Input options: a spinner for how the wolf call is activated, and a button that hides this canvas
/// while a remap popup is open.
/// </summary>
public class SubMenuOptionsInput : MainMenuSubMenu, IPausePanel {
  public UnityEngine.Canvas parentCanvas;
  /// <summary>
  /// Parent state index that OnRemapperClosed returns to after the popup closes.
  /// </summary>
  public int stateIndex;
  public ToggleColor optionToggleColor;
  public UnityEngine.UI.Spinner wolfCallSpinner;
  public UnityEngine.GameObject remapButtonObject;
  private bool dirty;
  /// <summary>
  /// Frame counter decremented once per Update. OnRemap sets it to 3, and it is held at 1 while the
  /// popup is open. After the popup closes, it goes 1→0 (CanHide becomes true) and then 0→−1, after
  /// which input is handled again.
  /// </summary>
  private int frameLock;
  private void Start() {}
  /// <summary>
  /// Writes the preset, power-attack and wolf-call bindings of every sensor under keys suffixed
  /// with the sensor index.
  /// </summary>
  private void OnDisable() {
    if (dirty && Singleton<UserProfilesManager>.Exists) {
      UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
      if (profile != null && SingletonResource<InputManager>.Exists) {
        InputManager input = SingletonResource<InputManager>.Instance;
        for (int i = 0; i < input.SensorCount; i++) {
          profile.SetInt("Input_Preset_Binding_" + i, input.GetSensor(i).CurrentPresetBinding);
          profile.SetInt("Input_Preset_PowerAttack_" + i, (int)input.GetSensor(i).CurrentPowerAttackBinding);
          profile.SetInt("Input_Preset_WolfCall_" + i, (int)input.GetSensor(i).CurrentWolfCallBinding);
        }
      }
      // SaveAll runs even when the profile or InputManager is missing, so only the binding writes
      // are skipped.
      Singleton<UserProfilesManager>.Instance.SaveAll();
    }
  }
  public override void Show() {
    base.Show();
    SetInitialValues();
  }
  public override void Hide() {
    base.Hide();
  }
  public void ShowPanel() {
    gameObject.SetActive(true);
    SetInitialValues();
    if (initialSelection != null) {
      UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);
    }
    ShowTransition();
  }
  public void HidePanel() {
    gameObject.SetActive(false);
  }
  public bool CanHide() { return frameLock <= 0; }
  public void OnWolfCallChanged() {
    if (MainMenuSoundManager.Instance != null) {
      MainMenuSoundManager.Instance.PlayAccept(false);
    }
    // The same binding goes to every sensor; the spinner index is cast directly to
    // WolfCallBinding.
    for (int i = 0; i < SingletonResource<InputManager>.Instance.SensorCount; i++) {
      SingletonResource<InputManager>.Instance.GetSensor(i).ApplyWolfCallBinding((InputSensor.WolfCallBinding)wolfCallSpinner.CurrentIndex);
    }
    dirty = true;
  }
  public void OnSelectError() {
    DarkTonic.MasterAudio.MasterAudio.PlaySound("Error", 1f, default(float?), 0f, null, false, false);
    Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
  }
  public void OnRemap() {
    if (MainMenuSoundManager.Instance != null) {
      MainMenuSoundManager.Instance.PlayAccept(false);
    }
    if (parentCanvas != null) {
      // The options canvas is hidden while the popup is open, and OnRemapperClosed turns it back
      // on.
      parentCanvas.gameObject.SetActive(false);
    }
    SceneManagerResource<RewiredRemapPopup>.Instance.OnClosed += OnRemapperClosed;
    SceneManagerResource<RewiredRemapPopup>.Instance.Show();
    // Locks input before the popup reports itself open, so the press that opened it is not also
    // handled by this menu.
    frameLock = 3;
  }
  private void SetInitialValues() {
    if (SingletonResource<InputManager>.Exists) {
      // Item order must match the WolfCallBinding values, because both OnWolfCallChanged and the
      // line below convert between index and enum by casting.
      string[] items = new string[] {
        LanguageUtils.GetTranslation("MAIN_OPTIONS_WOLF_CALL_ACTIVATION_DEFAULT", "Hold + Jump/Attack"),
        LanguageUtils.GetTranslation("MAIN_OPTIONS_WOLF_CALL_ACTIVATION_BLOCK_DASH", "Block + Dash"),
        LanguageUtils.GetTranslation("MAIN_OPTIONS_WOLF_CALL_ACTIVATION_PRESS", "Press Only"),
        LanguageUtils.GetTranslation("MAIN_OPTIONS_WOLF_CALL_ACTIVATION_ATTACK", "Hold + Attack"),
        LanguageUtils.GetTranslation("MAIN_OPTIONS_WOLF_CALL_ACTIVATION_JUMP", "Hold + Jump"),
        LanguageUtils.GetTranslation("MAIN_OPTIONS_WOLF_CALL_ACTIVATION_STRONG_ATTACK", "Hold + Strong Attack")
      };
      wolfCallSpinner.SetItems(items);
      // The displayed binding is read from sensor 0 only, while changes are applied to all
      // sensors.
      wolfCallSpinner.CurrentIndex = (int)SingletonResource<InputManager>.Instance.GetSensor(0).CurrentWolfCallBinding;
    }
  }
  private void OnRemapperClosed() {
    if (MainMenuSoundManager.Instance != null) {
      MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
    }
    if (parentCanvas != null) {
      parentCanvas.gameObject.SetActive(true);
    }
    if (parent != null) {
      // Returns through the parent's state machine when there is one; when used as a standalone
      // pause panel, it reopens itself instead.
      parent.GotoState(stateIndex);
    } else {
      ShowPanel();
    }
    StartCoroutine(DelayedShow());
  }
  /// <summary>
  /// Waits until the canvas is active, blocking menu sounds each frame. It then restarts the pause
  /// menu's event system, moves selection to the remap button, and toggles the color component off
  /// for one frame.
  /// </summary>
  private System.Collections.IEnumerator DelayedShow() {
    while (parentCanvas != null && !parentCanvas.gameObject.activeSelf) {
      if (MainMenuSoundManager.Instance != null) {
        MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
      }
      yield return null;
    }
    if (MainMenuSoundManager.Instance != null) {
      MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
    }
    yield return null;
    if (MainMenuSoundManager.Instance != null) {
      MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
    }
    if (SceneManagerAssetBundle<PauseMenu>.Exists) {
      SceneManagerAssetBundle<PauseMenu>.Instance.eventSystem.enabled = false;
      SceneManagerAssetBundle<PauseMenu>.Instance.eventSystem.enabled = true;
      yield return null;
    }
    if (remapButtonObject != null) {
      // Clearing the selection first makes setting the remap button register as a change, even if
      // it was already recorded as selected.
      UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
      UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(remapButtonObject);
    }
    if (optionToggleColor != null) {
      optionToggleColor.enabled = false;
      yield return null;
      optionToggleColor.enabled = true;
    }
  }
  protected override void Update() {
    frameLock--;
    // Held at 1 while the popup is open, so after it closes the counter needs two more frames to
    // go below zero.
    if (SceneManagerResource<RewiredRemapPopup>.Exists && SceneManagerResource<RewiredRemapPopup>.Instance.IsOpen) {
      frameLock = 1;
    }
    // Strictly below zero, one frame later than CanHide, which allows zero.
    if (frameLock < 0) {
      base.Update();
      if (parent != null) {
        if (!parent.IsTransitioning && parent.ActiveState == this && SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true)) {
          StartCoroutine(DelayedClearParentState());
        }
      } else {
        SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true);
      }
    }
  }
  public override void ShowTransition() {
    base.ShowTransition();
  }
  public override void OnShowTransitionComplete() {
    base.OnShowTransitionComplete();
  }
}

/// <summary>
/// Sound options: three volume sliders stored as 0–1 fractions in global variables, with held
/// left/right auto-repeat and an explicit apply step.
/// </summary>
public class SubMenuOptionsSound : MainMenuSubMenu, IPausePanel {
  public UnityEngine.UI.Slider musicSli;
  public UnityEngine.UI.Slider soundSli;
  public UnityEngine.UI.Slider voiceSli;
  public UnityEngine.UI.Text musicText;
  public UnityEngine.UI.Text soundText;
  public UnityEngine.UI.Text voiceText;
  public UnityEngine.UI.Button applyButton;
  public LabeledSpinner saveSpinner;
  protected bool dirty;
  /// <summary>
  /// Auto-repeat accumulator for held left/right; a fresh press sets it negative to add an initial
  /// delay.
  /// </summary>
  protected float sliderTickTime;
  /// <summary>
  /// When empty, slider changes play no feedback sound and no vibration.
  /// </summary>
  public string valueChangedSoundName = string.Empty;
  protected bool setMenuMusic = true;
  public override void Show() {
    base.Show();
    SetInitialValues();
  }
  public override void Hide() {
    // Applies pending changes before hiding, so leaving by any route still saves.
    OnApply();
    base.Hide();
  }
  public void ShowPanel() {
    gameObject.SetActive(true);
    SetInitialValues();
    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);
    setMenuMusic = false;
    ShowTransition();
  }
  public void HidePanel() {
    OnApply();
    gameObject.SetActive(false);
  }
  public bool CanHide() { return true; }
  /// <summary>
  /// Slider value is fraction × maxValue; for example, with maxValue 10 and a music volume of 0.5
  /// the slider is set to 5 and the label reads "50%". Clearing dirty at the end means values
  /// loaded here are not counted as edits.
  /// </summary>
  protected virtual void SetInitialValues() {
    float volume = GlobalVariables.musicVolume;
    musicSli.value = volume * musicSli.maxValue;
    musicText.text = UnityEngine.Mathf.FloorToInt(volume * 100f).ToString() + "%";
    volume = GlobalVariables.sfxVolume;
    soundSli.value = volume * soundSli.maxValue;
    soundText.text = UnityEngine.Mathf.FloorToInt(volume * 100f).ToString() + "%";
    volume = GlobalVariables.voiceVolume;
    voiceSli.value = volume * voiceSli.maxValue;
    voiceText.text = UnityEngine.Mathf.FloorToInt(volume * 100f).ToString() + "%";
    dirty = false;
  }
  protected virtual void OnDisable() {}
  protected virtual void OnBackPress(bool canClose) {
    // Applies on every Cancel, but closes only when the caller found this menu active and the
    // parent idle.
    OnApply();
    if (canClose) {
      StartCoroutine(DelayedClearParentState());
    }
  }
  protected override void Update() {
    base.Update();
    InputManager input = SingletonResource<InputManager>.Instance;
    if (parent != null && !parent.IsTransitioning && parent.ActiveState == this) {
      if (input.GetActionThisFrame(InputManager.ActionType.Cancel, true)) {
        OnBackPress(true);
      }
    } else if (input.GetActionThisFrame(InputManager.ActionType.Cancel, true)) {
      OnBackPress(false);
    }
    if (input.GetActionThisFrame(InputManager.ActionType.Left, false)) {
      // Starting from −0.3, a hold reaches the 0.1 threshold after 0.4 s, then repeats every 0.1
      // s.
      sliderTickTime = -0.3f;
    } else if (input.GetActionThisFrame(InputManager.ActionType.Right, false)) {
      sliderTickTime = -0.3f;
    }
    if (input.GetActionActive(InputManager.ActionType.Left)) {
      sliderTickTime += UnityEngine.Time.unscaledDeltaTime;
      if (sliderTickTime >= 0.1f) {
        sliderTickTime = 0f;
        UnityEngine.UI.Slider slider = GetSelectedSlider();
        if (slider != null) {
          // Moves one slider unit; with maxValue 10, one step is 10%.
          slider.value--;
        }
      }
    } else if (input.GetActionActive(InputManager.ActionType.Right)) {
      sliderTickTime += UnityEngine.Time.unscaledDeltaTime;
      if (sliderTickTime >= 0.1f) {
        sliderTickTime = 0f;
        UnityEngine.UI.Slider slider = GetSelectedSlider();
        if (slider != null) {
          slider.value++;
        }
      }
    }
  }
  private static UnityEngine.UI.Slider GetSelectedSlider() {
    UnityEngine.GameObject selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
    // Only a selected object that carries a Slider is nudged; any other selection is left
    // unchanged.
    return selected == null ? null : selected.GetComponent<UnityEngine.UI.Slider>();
  }
  public void OnMusicChanged(float val) {
    // Converts back to a 0–1 fraction; for example, 7 on a slider with maxValue 20 gives 0.35 and
    // "35%". Labels here round, while SetInitialValues floors.
    val /= musicSli.maxValue;
    if (GlobalVariables.musicVolume != val) {
      GlobalVariables.musicVolume = val;
      // Music is applied to the playlist at once; sfx and voice levels take effect only when
      // OnApply calls UpdateVolumes.
      DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = GlobalVariables.musicVolume;
      musicText.text = UnityEngine.Mathf.RoundToInt(val * 100f).ToString() + "%";
      // The feedback sound plays at the new volume, so the user can hear the level being set.
      PlayValueChanged(val);
      dirty = true;
    }
  }
  public void OnSoundChanged(float val) {
    val /= soundSli.maxValue;
    if (GlobalVariables.sfxVolume != val) {
      GlobalVariables.sfxVolume = val;
      soundText.text = UnityEngine.Mathf.RoundToInt(val * 100f).ToString() + "%";
      PlayValueChanged(val);
      dirty = true;
    }
  }
  public void OnVoiceChanged(float val) {
    val /= voiceSli.maxValue;
    if (GlobalVariables.voiceVolume != val) {
      GlobalVariables.voiceVolume = val;
      voiceText.text = UnityEngine.Mathf.RoundToInt(val * 100f).ToString() + "%";
      PlayValueChanged(val);
      dirty = true;
    }
  }
  private void PlayValueChanged(float volume) {
    if (!string.IsNullOrEmpty(valueChangedSoundName)) {
      DarkTonic.MasterAudio.MasterAudio.PlaySound(valueChangedSoundName, volume, default(float?), 0f, null, false, false);
      Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);
    }
  }
  /// <summary>
  /// Does nothing unless a slider changed since the last apply or load. Otherwise it pushes the
  /// volumes to playing audio, saves the three floats, plays a confirmation sound and shows the
  /// save spinner.
  /// </summary>
  public virtual void OnApply() {
    if (!dirty) {
      return;
    }
    DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = GlobalVariables.musicVolume;
    if (SingletonResource<AudioStreamManager>.Exists) {
      SingletonResource<AudioStreamManager>.Instance.UpdateVolumeOnPlayingStreams();
    }
    if (Singleton<UserProfilesManager>.Exists) {
      GlobalUtils.UpdateVolumes();
      UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
      profile.SetFloat("Audio_Music_Volume", GlobalVariables.musicVolume);
      profile.SetFloat("Audio_SFX_Volume", GlobalVariables.sfxVolume);
      profile.SetFloat("Audio_Voice_Volume", GlobalVariables.voiceVolume);
      Singleton<UserProfilesManager>.Instance.SaveAll();
    }
    if (applyButton != null) {
      DarkTonic.MasterAudio.MasterAudio.PlaySound("Bong 1", 1f, default(float?), 0f, null, false, false);
      // A negative punch briefly shrinks the apply button by 15% over 0.3 s, ignoring time scale
      // so it still animates while paused.
      iTween.PunchScale(applyButton.gameObject, iTween.Hash("amount", -UnityEngine.Vector3.one * 0.15f, "time", 0.3f, "ignoretimescale", true));
    } else {
      DarkTonic.MasterAudio.MasterAudio.PlaySound("Bong 2", 1f, default(float?), 0f, null, false, false);
    }
    if (saveSpinner != null) {
      // Shows a "Saving" indicator for 2 seconds after the profiles are written.
      saveSpinner.ShowSpinner("Saving", 2f);
    }
    dirty = false;
  }
  public override void ShowTransition() {
    base.ShowTransition();
  }
  public override void OnShowTransitionComplete() {
    base.OnShowTransitionComplete();
  }
}

/// <summary>
/// A panel the pause menu shows and hides; CanHide lets a panel refuse to close.
/// </summary>
public interface IPausePanel {
  /// <summary>
  /// Returning false keeps the panel open; the gameplay and input panels use this to wait out their
  /// opening frame, a pending language switch or the remap lock.
  /// </summary>
  bool CanHide();
  void ShowPanel();
  void HidePanel();
}
