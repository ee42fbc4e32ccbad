/*
 * A controller-remapping options popup. For the player chosen in the player spinner, it offers
 * three settings: preset mapping, power attack binding and interact/pickup binding. Each choice is
 * mirrored into a flat int array with ConfigurableOptions entries per input sensor. Each change
 * callback applies the value to the InputSensor, writes the array slot, refreshes the controller
 * diagram and resets frameDelay, which Update uses to ignore input for a few frames.
 * LinkAuthoritativeArray must run before Show, because Show and the label code read the array.
 * Cancel or Back fires OnAccept and destroys the popup.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Rewired;

public class ConsoleRemapPopup : SceneManagerAssetBundle<ConsoleRemapPopup>
{
	/// <summary>
	/// The stride of authoritativeValues. Offset 0 is the mapping preset, 1 the power attack
	/// binding and 2 the interact/pickup binding, so the player at index 1 uses slots 3, 4 and 5.
	/// </summary>
	public static readonly int ConfigurableOptions = 3;

	public RectTransform optionParent;
	public GameObject buttonPromptParent;
	public GameObject controllerMenuParent;

	public Spinner mappingSpinner;
	public Spinner playerSpinner;
	public Spinner powerAttackSpinner;
	public Spinner interactPickupSpinner;
	public Button controllerMenuButton;

	public ControllerMaps defaultMap;
	public ControllerMaps switchMap;
	public ControllerMaps ps4Map;
	public ControllerMaps xboxMap;

	[Serializable]
	public class ControllerMaps
	{
		public GameObject[] mapObjects;
	}	

	public event Action OnAccept;

	string[] shortInteractPickupValues;

	string[] defaultInteractPickupValues;

	string[] blockerInteractPickupValues;

	string[] noTriggerInteractPickupValues;

	ControllerMaps currentMap = null;

	/// <summary>
	/// Decremented once per Update; input is handled only once it drops to 0 or below.
	/// </summary>
	int frameDelay = 0;
	bool isClosing = false;

	GameObject lastSelected = null;

	int[] authoritativeValues;

	private void Awake()
	{
		// Starting at 3, the first two Updates skip (3 to 2, 2 to 1), and the third (to 0) reads
		// input.
		frameDelay = 3;
		lastSelected = null;

		shortInteractPickupValues = new string[] {
			"Attack", "Strong Attack"
		};

		defaultInteractPickupValues = new string[] { 
			"Attack", "Strong Attack", "Unlocalized 1", "Unlocalized 2"
		};

		// Both fields refer to the same array object as the default values, so all three label
		// sets show identical entries.
		blockerInteractPickupValues = defaultInteractPickupValues;
		noTriggerInteractPickupValues = defaultInteractPickupValues;
	}

	public void OnEnable()
	{
		TriggerTranslationUpdate();
	}

	public void TriggerTranslationUpdate()
	{
		LanguageUtils.ApplyOverrideFont(mappingSpinner.mainLabel, powerAttackSpinner.mainLabel, interactPickupSpinner.mainLabel);
	}

	#region Button Callbacks

	void Update()
	{
		frameDelay--;
		if (frameDelay > 0 || isClosing)
		{
			return;
		}

		// The Accept branch does nothing, so Cancel is handled only in frames where Accept did not
		// also fire.
		if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept))
		{
		}
		else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel))
		{
            OnBackClicked();
		}

		// When no UI object is focused, Up or Down puts focus back on the player spinner.
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null)
		{
			if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up)
				|| SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down))
			{
				EventSystem.current.SetSelectedGameObject(playerSpinner.gameObject);
			}
		}
	}

	#endregion

	/// <summary>
	/// A non-null argument becomes the shared array, so later writes here show up in the caller's
	/// array. A null argument gets this popup's array back through ref. If none exists yet, one is
	/// built from each sensor's current bindings; for example, two sensors give a length of 6.
	/// </summary>
	public void LinkAuthoritativeArray(ref int[] array)
	{
		if (array != null)
		{
			authoritativeValues = array;
		}
		else
		{
			if (authoritativeValues == null)
			{
				authoritativeValues = new int[SingletonResource<InputManager>.Instance.SensorCount * ConfigurableOptions];
				for (int i = 0; i < SingletonResource<InputManager>.Instance.SensorCount; i++)
				{
					authoritativeValues[i * ConfigurableOptions] = SingletonResource<InputManager>.Instance.GetSensor(i).CurrentPresetBinding;
					authoritativeValues[i * ConfigurableOptions + 1] = (int)SingletonResource<InputManager>.Instance.GetSensor(i).CurrentPowerAttackBinding;
					authoritativeValues[i * ConfigurableOptions + 2] = (int)SingletonResource<InputManager>.Instance.GetSensor(i).CurrentInteractPickupPresetBinding;
				}
			}

			array = authoritativeValues;
		}
	}

	public void OnPlayerChanged()
	{
		if (MainMenuSoundManager.Instance != null)
		{
			MainMenuSoundManager.Instance.PlayAccept();
		}

		// The player spinner index serves both as the sensor index and as the row in
		// authoritativeValues.
		InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(playerSpinner.CurrentIndex);
		if (sensor != null)
		{
			// A sensor with no presets disables the mapping spinner and leaves its index
			// untouched.
			if (sensor.PresetBindingCount <= 0)
			{
				mappingSpinner.enabled = false;
			}
			else
			{
				mappingSpinner.enabled = true;

				string[] mappingItems = new string[sensor.PresetBindingCount];
				for (int i = 0; i < sensor.PresetBindingCount; i++)
				{
					mappingItems[i] = sensor.GetPresetBindingName(i);
				}
				mappingSpinner.SetItems(mappingItems);

				// The spinner is set from the stored array value, not read back from the sensor.
				mappingSpinner.CurrentIndex = authoritativeValues[playerSpinner.CurrentIndex * ConfigurableOptions];
			}

			powerAttackSpinner.CurrentIndex = authoritativeValues[playerSpinner.CurrentIndex * ConfigurableOptions + 1];
			UpdateInteractPickupLabels(sensor);

			UpdateMappingImage();
		}

		// Prevents massive spam in this function when holding buttons down
		frameDelay = 3;
	}

	public void OnControllerMapChanged()
	{
		if (MainMenuSoundManager.Instance != null)
		{
			MainMenuSoundManager.Instance.PlayAccept();
		}

		InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(playerSpinner.CurrentIndex);
		if(sensor != null)
		{
			// The array slot is written even when there is no sensor for this index.
			sensor.ApplyPresetBinding(mappingSpinner.CurrentIndex);
		}
		authoritativeValues[playerSpinner.CurrentIndex * ConfigurableOptions] = mappingSpinner.CurrentIndex;

		UpdateMappingImage();
		if (sensor != null)
		{
			// The interact/pickup label set depends on the mapping value just written, so the
			// labels are rebuilt.
			UpdateInteractPickupLabels(sensor);
		}

		// Prevents massive spam in this function when holding buttons down
		frameDelay = 3;
	}

	public void OnPowerAttackChanged()
	{
		if (MainMenuSoundManager.Instance != null)
		{
			MainMenuSoundManager.Instance.PlayAccept();
		}

		InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(playerSpinner.CurrentIndex);
		if (sensor != null)
		{
			// The spinner index is cast straight to the enum, so the order of the spinner items
			// must match the enum order.
			sensor.CurrentPowerAttackBinding = (InputSensor.PowerAttackBinding)powerAttackSpinner.CurrentIndex;
		}
		authoritativeValues[playerSpinner.CurrentIndex * ConfigurableOptions + 1] = powerAttackSpinner.CurrentIndex;

		UpdateMappingImage();

		// Prevents massive spam in this function when holding buttons down
		frameDelay = 3;
	}

	public void OnPickupInteractChanged()
	{
		if (MainMenuSoundManager.Instance != null)
		{
			MainMenuSoundManager.Instance.PlayAccept();
		}

		InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(playerSpinner.CurrentIndex);
		if (sensor != null)
		{
			// The same cast as for power attack: the order of the interact/pickup items must match
			// InteractPickupPresetBinding.
			sensor.CurrentInteractPickupPresetBinding = (InputSensor.InteractPickupPresetBinding)interactPickupSpinner.CurrentIndex;
		}
		authoritativeValues[playerSpinner.CurrentIndex * ConfigurableOptions + 2] = interactPickupSpinner.CurrentIndex;

		UpdateMappingImage();

		// Prevents massive spam in this function when holding buttons down
		frameDelay = 3;
	}

	public void OnError()
	{
		// Only plays feedback sound and vibration; no settings change.
		MasterAudio.PlaySound("Error");
		Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
	}

	public void OnShowControllerMenu()
	{
	}

	public void Show()
	{
		isClosing = false;

		// The diagram set always starts at defaultMap on each Show.
		currentMap = defaultMap;

		controllerMenuParent.SetActive(false);
		// With player 0 shown first, the code below reads array slots 0 and 1 directly.
		playerSpinner.CurrentIndex = 0;

		string[] powerAttackItems = new string[]
			{
				LanguageUtils.GetTranslation("MAIN_OPTIONS_POWER_ATTACK_ATTACK_JUMP", "Attack & Jump"),
				LanguageUtils.GetTranslation("MAIN_OPTIONS_POWER_ATTACK_ATTACK_HEAVY", "Attack & Heavy")
			};
		powerAttackSpinner.SetItems(powerAttackItems);

		// This relies on authoritativeValues being linked already; with no sensors the spinners
		// keep their current indices.
		if (SingletonResource<InputManager>.Instance.SensorCount > 0)
		{
			InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(0);
			if (sensor.PresetBindingCount <= 0)
			{
				mappingSpinner.enabled = false;
			}
			else
			{
				mappingSpinner.enabled = true;

				string[] mappingItems = new string[sensor.PresetBindingCount];
				for (int i = 0; i < sensor.PresetBindingCount; i++)
				{
					mappingItems[i] = sensor.GetPresetBindingName(i);
				}
				mappingSpinner.SetItems(mappingItems);

				mappingSpinner.CurrentIndex = authoritativeValues[0];
			}

			powerAttackSpinner.CurrentIndex = authoritativeValues[1];
		}

		UpdateMappingImage();

		InputSensor shownSensor = SingletonResource<InputManager>.Instance.GetSensor(playerSpinner.CurrentIndex);
		if (shownSensor != null)
		{
			UpdateInteractPickupLabels(shownSensor);
		}

		// Focus is set one frame later, in DelayedSelectDefaultOption.
		StartCoroutine(DelayedSelectDefaultOption());
	}

	public void Hide()
	{
		Destroy(gameObject);
	}

	public void OnBackClicked()
	{
		if (MainMenuSoundManager.Instance != null)
		{
			MainMenuSoundManager.Instance.PlayBack();
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
		}

		frameDelay = 3;

		// Listeners are told before Hide destroys the popup.
		if (OnAccept != null)
		{
			OnAccept();
		}

		Hide();
	}

	/// <summary>
	/// Turns on only the diagram at the mapping spinner's index and turns off the rest; for
	/// example, with 4 objects and index 2, entries 0, 1 and 3 go off. If the index is past the
	/// end, nothing changes.
	/// </summary>
	void UpdateMappingImage()
	{
		if (currentMap != null)
		{
			int index = mappingSpinner.CurrentIndex;

			if (currentMap.mapObjects.Length > index)
			{
				for (int i = 0; i < currentMap.mapObjects.Length; i++)
				{
					if (i != index)
					{
						currentMap.mapObjects[i].SetActive(false);
					}
				}
				currentMap.mapObjects[index].SetActive(true);
			}
		}
	}

	/// <summary>
	/// Uses sensor.playerNum as the row, not the player spinner index. A mapping value of 1 picks
	/// the blocker labels, 2 picks the no-trigger labels, and anything else picks the default
	/// labels.
	/// </summary>
	public void UpdateInteractPickupLabels(InputSensor sensor)
	{
		int index = authoritativeValues[sensor.playerNum * ConfigurableOptions + 2];

		string[] items;
		if (authoritativeValues[sensor.playerNum * ConfigurableOptions] == 1)
		{
			items = blockerInteractPickupValues;
		}
		else if (authoritativeValues[sensor.playerNum * ConfigurableOptions] == 2)
		{
			items = noTriggerInteractPickupValues;
		}
		else
		{
			items = defaultInteractPickupValues;
		}

		interactPickupSpinner.defaultItems = items;
        interactPickupSpinner.SetItems(items);
		// The index is set after the items so that it selects within the new list.
		interactPickupSpinner.CurrentIndex = index;
	}

	IEnumerator DelayedSelectDefaultOption()
	{
		yield return null;

		optionParent.gameObject.SetActive(true);
		if (EventSystem.current != null)
		{
			// Clearing first makes the next call count as a new selection, since selecting the
			// already-selected object has no effect in EventSystem.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(playerSpinner.gameObject);
		}
	}
}
