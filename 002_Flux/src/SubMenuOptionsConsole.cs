/*
 * Console options screen built on the sound options. Toggles for dead-enemy tint, captions,
 * vibration and god mode write straight to global settings and set dirty. A spinner picks the
 * language, and a popup edits controller presets into a shared array. OnApply stores these
 * settings in profile 0 and applies the controller values to each input sensor before the base
 * apply runs. SetInitialValues fills the controls from the current settings and hides the
 * debug-only objects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired.UI.ControlMapper;

public class SubMenuOptionsConsole : SubMenuOptionsSound
{	
	public Toggle tintEnemies;
	public Text tintEnemiesLabel;
	public Toggle overheadCaptions;
	public Text overheadCaptionsLabel;
	public Toggle vibration;
	public Text vibrationOptionLabel;
	public Text vibrationLabel;
	public Button controllerMappingButton;
	public Button signInButton;
	public Text signInLabel;
	public Toggle godMode;
	public Text godModeLabel;
	public Button unlockLevelsButton;
	public Button completeLevelButton;
	
	public GameObject signInFader;
	
	public GameObject signInObject;
	public GameObject godModeObject;
	public GameObject unlockAllLevelsObject;
	public GameObject completeLevelObject;
	public Spinner languageSpinner;
	public GameObject languageOptionParent;
	public Canvas parentCanvas;
	
	/// <summary>
	/// Linked by ref into ConsoleRemapPopup, which writes into it. It holds one block of
	/// ConfigurableOptions values per sensor: preset, power attack, then interact pickup. It is
	/// null until the popup is opened and is cleared again after an apply.
	/// </summary>
	private int[] authoritativeControllerValues;
	
	protected override void OnDisable()
	{
		base.OnDisable();
	}
	
	private int frameDelay = 0;
	protected override void Update()
	{
		// Input is handled only when no language change is pending.
		if(languageApplyTime <= 0)
		{
			if(frameDelay > 0)
				frameDelay--;
			
			if(frameDelay > 0)
				return;
			
			// Setting 2 means the first frame after the popup is gone is still skipped. The
			// counter drops to 1 on that frame and to 0 on the next.
			if(SceneManagerResource<MessagePopup>.Exists || SceneManagerAssetBundle<ConsoleRemapPopup>.Exists)
			{
				frameDelay = 2;
				return;
			}
			
					
			if(signInFader != null && signInFader.activeSelf)
			{
				return;
			}
			
			base.Update();
		}
		
		// Unscaled time keeps the countdown running even when the time scale is zero.
		if(languageApplyTime > 0)
		{
			languageApplyTime -= Time.unscaledDeltaTime;
			if(languageApplyTime <= 0)
			{
				// The spinner index chooses from RuntimeSupportedLanguages. Then the whole parent
				// canvas is told to re-translate.
				LanguageUtils.CurrentLanguage = LanguageUtils.RuntimeSupportedLanguages[languageSpinner.CurrentIndex];
				GlobalUtils.SendTranslationUpdateMessage(parentCanvas);
			}
		}
	}
	
	public void OnVibrationChanged()
	{
		Singleton<VibrationManager>.Instance.SetVibrationEnabled(vibration.isOn);
		vibrationLabel.text = vibration.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
		
		dirty = true;
		
		if(MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.PlayAccept(false);		
	}
	
	public void OnTintEnemiesChanged()
	{
		GlobalVariables.darkenDeadEnemies = tintEnemies.isOn;
		tintEnemiesLabel.text = tintEnemies.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
		
		dirty = true;
		
		if(MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.PlayAccept(false);
	}
	
	/// <summary>
	/// Unlike the other toggles, this one gives haptic feedback instead of the accept sound.
	/// </summary>
	public void OnShowOverheadCaptionsChanged()
	{
		GlobalVariables.showCaptions = overheadCaptions.isOn;
		overheadCaptionsLabel.text = overheadCaptions.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");

		dirty = true;
		
		Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
	}
	
	private float languageApplyTime = 0.0f;
	/// <summary>
	/// Each change restarts the 0.5 second countdown, so rapid changes apply once. Example: changes
	/// at 0.0s and 0.3s apply at 0.8s. Only the spinner label's font switches immediately.
	/// </summary>
	public void OnLanguageChanged()
	{
		if(MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.PlayAccept(false);
		
		languageApplyTime = 0.5f;
		LanguageUtils.ApplyOverrideFont(LanguageUtils.LoadFontOverride(LanguageUtils.RuntimeSupportedLanguages[languageSpinner.CurrentIndex]), languageSpinner.mainLabel);
		
		dirty = true;
	}
	
	public void OnSelectError()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Error");
		Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
	}
	
	public void OnControllerMapping()
	{
		// Removing before adding keeps a single OnAccept subscription across repeated openings.
		SceneManagerAssetBundle<ConsoleRemapPopup>.Instance.OnAccept -= OnRemapAccept;
		SceneManagerAssetBundle<ConsoleRemapPopup>.Instance.OnAccept += OnRemapAccept;
		
		SceneManagerAssetBundle<ConsoleRemapPopup>.Instance.LinkAuthoritativeArray(ref authoritativeControllerValues);
		SceneManagerAssetBundle<ConsoleRemapPopup>.Instance.Show();
	}
	
	/// <summary>
	/// Clearing the selection first makes the mapping button receive a fresh selection even if it
	/// was already selected.
	/// </summary>
	private void OnRemapAccept()
	{
		dirty = true;
		
		if(EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(controllerMappingButton.gameObject);
		}
	}
	
	public void OnGodModeChanged()
	{
		GlobalVariables.godMode = godMode.isOn;
		godModeLabel.text = godMode.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
		
		dirty = true;
	}
	
	/// <summary>
	/// Adds an override for every unlock key of type Level, then confirms with a message popup.
	/// </summary>
	public void OnUnlockAllLevels()
	{
		var keys = UnlockManager.Instance.GetUnlocks();
		
		for(int i = 0; i < keys.Length; i++)
		{
			if(UnlockManager.Instance.GetUnlockType(keys[i]) == UnlockManager.UnlockType.Level)
			{
				UnlockManager.Instance.AddUnlockOverride(keys[i]);
			}
		}
		
		SceneManagerResource<MessagePopup>.Instance.Show("All levels unlocked!", MessagePopup.MessageType.OK);
	}
	
	public void OnCompleteLevel()
	{
		// Completes the level only in a normal level with level info, never in an arena.
		if(LevelController.Instance != null && !LevelController.Instance.isArena && GlobalVariables.CurrentLevelInfo != null)
		{
			LevelController.Instance.NotifyLevelComplete();
		}
	}
	
	public void OnSignIn()
	{
		// Only plays a punch-scale tween that ignores the time scale.
		LeanTween.scale(signInButton.gameObject, Vector3.one * 0.85f, 0.3f).setIgnoreTimeScale(true).setEasePunch();
	}
	
	public override void OnApply()
	{
		if(Singleton<UserProfilesManager>.Exists)
		{
			UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
			profile.SetBool("Gameplay_Tint_Enemies", GlobalVariables.darkenDeadEnemies);
			profile.SetBool("Gameplay_Show_Captions", GlobalVariables.showCaptions);
			profile.SetInt("Gameplay_Language", (int)LanguageUtils.CurrentLanguage);
			
			if(Singleton<VibrationManager>.Exists)
			{
				profile.SetBool("Gameplay_Vibration", Singleton<VibrationManager>.Instance.VibrationEnabled);
			}
			
			if(authoritativeControllerValues != null && SingletonResource<InputManager>.Exists)
			{	
				// Sensor i reads its block at i * ConsoleRemapPopup.ConfigurableOptions. With
				// three options per block, sensor 1 reads entries 3, 4 and 5.
				for(int i = 0; i < SingletonResource<InputManager>.Instance.SensorCount; i++)
				{
					SingletonResource<InputManager>.Instance.GetSensor(i).ApplyPresetBinding(authoritativeControllerValues[i * ConsoleRemapPopup.ConfigurableOptions]);
					SingletonResource<InputManager>.Instance.GetSensor(i).CurrentPowerAttackBinding = (InputSensor.PowerAttackBinding)authoritativeControllerValues[i * ConsoleRemapPopup.ConfigurableOptions+1];
					SingletonResource<InputManager>.Instance.GetSensor(i).CurrentInteractPickupPresetBinding = (InputSensor.InteractPickupPresetBinding)authoritativeControllerValues[i * ConsoleRemapPopup.ConfigurableOptions+2];
					
					// The stored preset is the value the sensor reports after the preset is
					// applied, not the raw array entry.
					profile.SetInt("Input_Preset_Binding_" + i, SingletonResource<InputManager>.Instance.GetSensor(i).CurrentPresetBinding);
					profile.SetInt("Input_Preset_PowerAttack_" + i, (int)SingletonResource<InputManager>.Instance.GetSensor(i).CurrentPowerAttackBinding);
					profile.SetInt("Input_Preset_InteractPickup_" + i, (int)SingletonResource<InputManager>.Instance.GetSensor(i).CurrentInteractPickupPresetBinding);
				}
				
				// Dropping the array means later applies leave the bindings alone until the popup
				// links a new array.
				authoritativeControllerValues = null;
			}
		}
		
		base.OnApply();
	}
	
	protected override void SetInitialValues()
	{
		tintEnemies.isOn = GlobalVariables.darkenDeadEnemies;
		tintEnemiesLabel.text = tintEnemies.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
		
		overheadCaptions.isOn = GlobalVariables.showCaptions;
		overheadCaptionsLabel.text = overheadCaptions.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
		
		vibration.isOn = Singleton<VibrationManager>.Instance.VibrationEnabled;
		vibrationLabel.text = vibration.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
		
		godMode.isOn = GlobalVariables.godMode;
		godModeLabel.text = godMode.isOn ? LanguageUtils.GetTranslation("COMMON_ON", "On") : LanguageUtils.GetTranslation("COMMON_OFF", "Off");
		
		// The phrase key on TranslationText is changed with the text, so a later translation
		// refresh keeps the sign-in or switch-user wording.
		if(signInLabel != null && Singleton<UserProfilesManager>.Exists)
		{
			if(Singleton<UserProfilesManager>.Instance.GetProfile(0).IsUserSignedIn())
			{
				signInLabel.text = LanguageUtils.GetTranslation("MAIN_OPTIONS_CHANGE_USER", "Switch User");
				
				var text = signInLabel.GetComponent<TranslationText>();
				
				if(text != null)
				{
					text.phraseText = "MAIN_OPTIONS_CHANGE_USER";
				}
			}
			
			else
			{
				signInLabel.text = LanguageUtils.GetTranslation("MAIN_OPTIONS_SIGN_IN", "Sign In");
				
				var text = signInLabel.GetComponent<TranslationText>();
				
				if(text != null)
				{
					text.phraseText = "MAIN_OPTIONS_SIGN_IN";
				}
			}
		}
		
		// These objects are always hidden here.
		if(godModeObject != null)
			godModeObject.SetActive(false);
		
		if(unlockAllLevelsObject != null)
			unlockAllLevelsObject.SetActive(false);
		
		if(completeLevelObject != null)
			completeLevelObject.SetActive(false);
		
		// Down from the apply button leads to sign-in only while that option is visible.
		if(signInObject != null && applyButton != null)
		{
			if(signInObject.activeSelf)
			{
				applyButton.SetOnDown(signInButton);
			}
			else
			{
				applyButton.SetOnDown(null);
			}
		}
		
		if(languageOptionParent != null)
		{
			languageOptionParent.SetActive(true);
			
			// Falls back to the first language when the current one is not in the runtime list.
			int langIndex = 0;
			var languages = LanguageUtils.RuntimeSupportedLanguages;
			var options = new string[languages.Length];
			for(int i = 0; i < options.Length; i++)
			{
				// The readable name table is indexed by the language enum value, not by the list
				// position.
				options[i] = LanguageUtils.LanguageCodesNativeReadable[(int)languages[i]];
				if(languages[i] == LanguageUtils.CurrentLanguage)
				{
					Debug.Log(languages[i] + "," + LanguageUtils.CurrentLanguage);
					langIndex = i;
				}
			}
			
			Debug.LogError("lang index:" + langIndex);
			languageSpinner.SetItems(options);
			languageSpinner.CurrentIndex = langIndex;
			LanguageUtils.ApplyOverrideFont(languageSpinner.mainLabel);
			
			// Links navigation so vibration moves down to the spinner and the mapping button moves
			// up to it.
			vibration.SetOnDown(languageSpinner);
			
			controllerMappingButton.SetOnUp(languageSpinner);
		}
		
		base.SetInitialValues();		
	}	
}
