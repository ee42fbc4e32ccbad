/*
 * Reads keyboard, mouse and Unity's legacy joystick input for one player. LoadDefaultMappings
 * fills the shared mappings array with a fixed layout per player (WASD with mouse alternates for
 * player 0, arrows and number keys with keypad alternates otherwise), points Interact at one of
 * those same mapping objects, loads preset choices from the profile and then calls the base class.
 * GetAction tests mouse, key, gamepad button and gamepad axis in that order, and GetActionAxis
 * returns a processed stick value or NaN. Both axis paths apply the current binding's centre
 * offset, min/max clamp and dead-zone rescale in the same sequence.
 */
using UnityEngine;
using System.Collections.Generic;

public class StandaloneInputSensor : InputSensor
{
	/// <summary>
	/// Index of a preset named by GetPresetBindingName, 0 to PresetBindingCount - 1; loaded per
	/// player from the profile.
	/// </summary>
	private int currentPresetBinding = 0;
	
	private PowerAttackBinding currentPowerAttackBinding;
	
	private WolfCallBinding currentWolfCallBinding;
	
	/// <summary>
	/// Chooses which existing action mapping Interact shares; see ActionMappingFromPickupBinding.
	/// </summary>
	private InteractPickupPresetBinding currentInteractPickupBinding;

	public StandaloneInputSensor()
		: base()
	{
	}

	public override void LoadDefaultMappings(List<InputBinding> bindings = null, int playerNum = 0)
	{
		if (playerNum == 0)
		{
			mappings[(int)InputManager.ActionType.Left] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.A);
			mappings[(int)InputManager.ActionType.Right] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.D);
			mappings[(int)InputManager.ActionType.Up] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.W);
			mappings[(int)InputManager.ActionType.Down] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.S);
			mappings[(int)InputManager.ActionType.Jump] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Space);
			// The chained assignment stores the new mapping and keeps a reference to that same
			// object, so setting alternateMapping below changes the stored entry. In Unity's
			// numbering mouse button 0 is left, 1 right and 2 middle.
			var mapping = mappings[(int)InputManager.ActionType.Attack1] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.K);
			mapping.alternateMapping = InputManager.ActionMapping.CreateMouseMapping(0);
			mapping = mappings[(int)InputManager.ActionType.Attack2] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Semicolon);
			mapping.alternateMapping = InputManager.ActionMapping.CreateMouseMapping(2);
			mapping = mappings[(int)InputManager.ActionType.Special] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.I);
			mapping = mappings[(int)InputManager.ActionType.Rage] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.O);
			mapping = mappings[(int)InputManager.ActionType.Block] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.L);
			mapping.alternateMapping = InputManager.ActionMapping.CreateMouseMapping(1);
			mappings[(int)InputManager.ActionType.Menu] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Escape);
			mappings[(int)InputManager.ActionType.Dash] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.LeftShift);
			mappings[(int)InputManager.ActionType.Previous] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.PageDown);
			mappings[(int)InputManager.ActionType.Next] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.PageUp);
			// Cancel reuses L, the Block key, and Accept reuses Space and K, the Jump and Attack1
			// keys, so one press can satisfy both a gameplay and a menu action.
			mappings[(int)InputManager.ActionType.Cancel] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.L);
			mapping = mappings[(int)InputManager.ActionType.Accept] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Space);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.K);
		}
		else
		{
			mappings[(int)InputManager.ActionType.Left] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.LeftArrow);
			mappings[(int)InputManager.ActionType.Right] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.RightArrow);
			mappings[(int)InputManager.ActionType.Up] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.UpArrow);
			mappings[(int)InputManager.ActionType.Down] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.DownArrow);
			// Every player number other than 0 gets this layout, so players 1 and up share the
			// same keys.
			var mapping = mappings[(int)InputManager.ActionType.Jump] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha0);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad0);
			mapping = mappings[(int)InputManager.ActionType.Attack1] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha1);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad1);
			mapping = mappings[(int)InputManager.ActionType.Attack2] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha3);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad3);
			mapping = mappings[(int)InputManager.ActionType.Block] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha2);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad2);
			mapping = mappings[(int)InputManager.ActionType.Special] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha4);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad4);
			mapping = mappings[(int)InputManager.ActionType.Rage] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha5);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad5);
			mappings[(int)InputManager.ActionType.Menu] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Home);
			mappings[(int)InputManager.ActionType.Dash] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.RightShift);
			mappings[(int)InputManager.ActionType.Previous] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.KeypadMinus);
			mappings[(int)InputManager.ActionType.Next] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.KeypadPlus);
			
			mapping = mappings[(int)InputManager.ActionType.Cancel] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha2);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad2);
			mapping = mappings[(int)InputManager.ActionType.Accept] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha0);
			mapping.alternateMapping = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad0);
		}

		// Set after the other actions because it returns one of their mapping objects rather than
		// a copy; assigning it earlier would keep a mapping that is replaced a few lines later.
		mappings[(int)InputManager.ActionType.Interact] = ActionMappingFromPickupBinding();

		if (profile != null)
		{
			// Keys end with the player number (player 1 reads Input_Preset_Binding_1), and the
			// values already held are the fallbacks when the profile has none.
			currentPresetBinding = profile.GetInt("Input_Preset_Binding_" + playerNum, currentPresetBinding);
			currentPowerAttackBinding = (PowerAttackBinding)profile.GetInt("Input_Preset_PowerAttack_" + playerNum, (int)currentPowerAttackBinding);
			currentWolfCallBinding = (WolfCallBinding)profile.GetInt("Input_Preset_WolfCall_" + playerNum, (int)currentWolfCallBinding);
		}
		
		base.LoadDefaultMappings(bindings, playerNum);
	}
	
	protected override bool GetAction(InputManager.ActionType action, InputManager.ActionMapping mapping)
	{
		// Mouse clicks count as keyboard input for lastInput. Sources are tried in order and the
		// first one held wins, so a mapping with both a key and a pad button reports whichever is
		// found first.
		if (mouseEnabled && mapping.mouseButton >= 0 && Input.GetMouseButton(mapping.mouseButton))
		{
			lastInput = InputManager.InputType.Keyboard;
			return true;
		}
		else if (mapping.key != KeyCode.None && Input.GetKey(mapping.key))
		{
			lastInput = InputManager.InputType.Keyboard;
			return true;
		}
		else if (gamepadNum >= 0)
		{
			KeyCode gamepadKey = mapping.button >= 0 ? GetJoystickKey(mapping.button) : KeyCode.None;

			if (gamepadKey != KeyCode.None && Input.GetKey(gamepadKey))
			{
				lastInput = InputManager.InputType.Gamepad;
				return true;
			}
			else if (mapping.axis >= 0)
			{
				float axis = Input.GetAxis(GetAxisName(mapping.axis));

				// The centre offset moves the value toward zero by the stored drift: with a centre
				// of 0.05, 0.5 becomes 0.45 and -0.5 becomes -0.45. Each step checks the array
				// length first, so a binding with shorter per-axis arrays just skips that step.
				if (currentBinding != null && mapping.axis < currentBinding.deadZoneCenters.Length)
				{
					if (axis > 0)
						axis -= currentBinding.deadZoneCenters[mapping.axis];
					else
						axis += currentBinding.deadZoneCenters[mapping.axis];
				}
				
				if (currentBinding != null && mapping.axis < currentBinding.axisMins.Length && mapping.axis < currentBinding.axisMaxes.Length)
				{
					axis = Mathf.Clamp(axis, currentBinding.axisMins[mapping.axis], currentBinding.axisMaxes[mapping.axis]);
				}
				
				// Values past the dead zone are rescaled to span 0 to 1 again: with a dead zone of
				// 0.2, 0.6 becomes (0.6 - 0.2) / 0.8 = 0.5; values inside it become 0.
				if (Mathf.Abs(axis) > axisDeadZone && axisDeadZone > 0f)
				{
					if (axis > 0)
						axis = (axis - axisDeadZone) / (1 - axisDeadZone);
					else
						axis = (axis + axisDeadZone) / (1 - axisDeadZone);
				}
				else if (Mathf.Abs(axis) <= axisDeadZone && axisDeadZone > 0f)
					axis = 0;

				// The rescaled value must still reach the dead zone: with 0.2, a raw 0.3 gives
				// 0.125 and does not count, while a raw 0.36 or more gives at least 0.2 and does.
				// axisNegative mappings test the same threshold on the negative side; with no dead
				// zone any nonzero value in the mapped direction counts.
				if (mapping.axisNegative)
				{
					if (axis <= -axisDeadZone && axis < 0f)
					{
						lastInput = InputManager.InputType.Gamepad;
						return true;
					}
				}
				else if (axis >= axisDeadZone && axis > 0f)
				{
					lastInput = InputManager.InputType.Gamepad;
					return true;
				}
			}
		}
		return false;
	}
	
	string GetAxisName(int axis)
	{
		// Indexed by pad first, then axis; both callers check that gamepadNum is not negative
		// before calling.
		return InputManager._AxisNames[gamepadNum][axis];
	}
	
	string GetGamepadName()
	{
		// Returns the trimmed name Unity reports for this pad, or an empty string when the index
		// is outside the connected list.
		string[] gamepads = Input.GetJoystickNames();
		if (gamepadNum >= 0 && gamepadNum < gamepads.Length)
			return gamepads[gamepadNum].Trim();
		return string.Empty;
	}
	
	KeyCode GetJoystickKey(int button)
	{
		// Unity numbers each joystick's buttons consecutively from its Button0 key code, so pad 1
		// with button 3 gives Joystick2Button3. Only pads 0 to 3 are covered; any other index
		// yields None and its buttons are not read.
		if (gamepadNum == 0)
		{
			return (KeyCode)((int)KeyCode.Joystick1Button0 + button);
		}
		else if (gamepadNum == 1)
		{
			return (KeyCode)((int)KeyCode.Joystick2Button0 + button);
		}
		else if (gamepadNum == 2)
		{
			return (KeyCode)((int)KeyCode.Joystick3Button0 + button);
		}
		else if (gamepadNum == 3)
		{
			return (KeyCode)((int)KeyCode.Joystick4Button0 + button);
		}
		else
		{
			return KeyCode.None;
		}
	}

	public override InputBinding GetBindingForGamepad(int gamepad)
	{
		// A negative pad index stands for the keyboard: the keyboard defaults are built and each
		// primary and alternate entry is passed to LoadMappingForGamepad; real pads go to the base
		// class.
		if (gamepad < 0)
		{
			InputBinding binding = GetDefaultBindingsForGamepad(gamepad);
			
			// Set keyboard bindings
			for (int i = 0; i < (int)InputManager.ActionType.LastAction; ++i)
			{
				InputManager.ActionType action = (InputManager.ActionType)i;
				InputManager.ActionMapping bindingMapping = null;
				// Actions missing from the defaults table log a warning and skip the primary load.
				if (binding.bindings.TryGetValue(action, out bindingMapping))
				{
					LoadMappingForGamepad(action, false, binding.bindings[action], gamepad);
				}
				else
				{
					Debug.LogWarning("No binding found for gamepad " + gamepad + "; action=" + action);
				}
				
				// Actions with no alternate get an empty mapping first, so the alternate load
				// always has an entry and the returned binding holds one for every action up to
				// LastAction.
				if (!binding.altBindings.ContainsKey(action))
					binding.altBindings[action] = new InputManager.ActionMapping();
				LoadMappingForGamepad(action, true, binding.altBindings[action], gamepad);
			}
			return binding;
		}
		return base.GetBindingForGamepad(gamepad);
	}
		
	public override InputBinding GetDefaultBindingsForGamepad(int gamepad)
	{
		if (gamepad < 0)
		{
			InputBinding binding = new InputBinding();
			binding.id = "KEYBOARD";
			
			// The same two layouts as LoadDefaultMappings, written as binding tables with
			// alternates in altBindings; playerNum here is a member, since this method takes no
			// player parameter.
			if (playerNum == 0)
			{
				binding.bindings[InputManager.ActionType.Left] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.A);
				binding.bindings[InputManager.ActionType.Right] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.D);
				binding.bindings[InputManager.ActionType.Up] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.W);
				binding.bindings[InputManager.ActionType.Down] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.S);
				binding.bindings[InputManager.ActionType.Jump] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Space);
				binding.bindings[InputManager.ActionType.Attack1] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.K);
				binding.altBindings[InputManager.ActionType.Attack1] = InputManager.ActionMapping.CreateMouseMapping(0);
				binding.bindings[InputManager.ActionType.Attack2] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Semicolon);
				binding.altBindings[InputManager.ActionType.Attack2] = InputManager.ActionMapping.CreateMouseMapping(2);
				binding.bindings[InputManager.ActionType.Special] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.I);
				binding.bindings[InputManager.ActionType.Rage] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.O);
				binding.bindings[InputManager.ActionType.Block] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.L);
				binding.altBindings[InputManager.ActionType.Block] = InputManager.ActionMapping.CreateMouseMapping(1);
				binding.bindings[InputManager.ActionType.Menu] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Escape);
				binding.bindings[InputManager.ActionType.Dash] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.LeftShift);
				binding.bindings[InputManager.ActionType.Previous] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.PageDown);
				binding.bindings[InputManager.ActionType.Next] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.PageUp);
				binding.bindings[InputManager.ActionType.Cancel] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.L);
				binding.bindings[InputManager.ActionType.Accept] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Space);
				binding.altBindings[InputManager.ActionType.Accept] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.K);
			}
			else
			{
				binding.bindings[InputManager.ActionType.Left] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.LeftArrow);
				binding.bindings[InputManager.ActionType.Right] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.RightArrow);
				binding.bindings[InputManager.ActionType.Up] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.UpArrow);
				binding.bindings[InputManager.ActionType.Down] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.DownArrow);
				binding.bindings[InputManager.ActionType.Jump] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha0);
				binding.altBindings[InputManager.ActionType.Jump] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad0);
				binding.bindings[InputManager.ActionType.Attack1] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha1);
				binding.altBindings[InputManager.ActionType.Attack1] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad1);
				binding.bindings[InputManager.ActionType.Attack2] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha3);
				binding.altBindings[InputManager.ActionType.Attack2] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad3);
				binding.bindings[InputManager.ActionType.Block] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha2);
				binding.altBindings[InputManager.ActionType.Block] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad2);
				binding.bindings[InputManager.ActionType.Special] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha4);
				binding.altBindings[InputManager.ActionType.Special] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad4);
				binding.bindings[InputManager.ActionType.Rage] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha5);
				binding.altBindings[InputManager.ActionType.Rage] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad5);
				binding.bindings[InputManager.ActionType.Menu] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Home);
				binding.bindings[InputManager.ActionType.Dash] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.RightShift);
				binding.bindings[InputManager.ActionType.Previous] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.KeypadMinus);
				binding.bindings[InputManager.ActionType.Next] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.KeypadPlus);
				binding.bindings[InputManager.ActionType.Cancel] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha2);
				binding.altBindings[InputManager.ActionType.Cancel] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad2);
				binding.bindings[InputManager.ActionType.Accept] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Alpha0);
				binding.altBindings[InputManager.ActionType.Accept] = InputManager.ActionMapping.CreateKeyMapping(KeyCode.Keypad0);
			}
			return binding;
		}
		return base.GetDefaultBindingsForGamepad(gamepad);
	}
	
	public override int PresetBindingCount
	{
		get
		{
			// Kept in step with the indexes GetPresetBindingName names: 0, 1 and 2.
			return 3;
		}
	}
	
	public override string GetPresetBindingName(int index)
	{
		if (index == 0)
			return LanguageUtils.GetTranslation("MAIN_OPTIONS_MAP_TYPE_DEFAULT", "Default");
		else if (index == 1)
			return LanguageUtils.GetTranslation("MAIN_OPTIONS_MAP_TYPE_BLOCKER", "Blocker");
		else if (index == 2)
			return LanguageUtils.GetTranslation("MAIN_OPTIONS_MAP_TYPE_NO_TRIGGER", "No Trigger");
		// Indexes outside 0 to 2 get an empty name.
		return string.Empty;
	}
	
	public override void ApplyPresetBinding(int index)
	{
		// After the index is stored, Interact is rebuilt from the interact-pickup choice.
		currentPresetBinding = index;
		mappings[(int)InputManager.ActionType.Interact] = ActionMappingFromPickupBinding();
	}
	
	public override int CurrentPresetBinding
	{
		get
		{
			return currentPresetBinding;
		}
	}
	
	public override PowerAttackBinding CurrentPowerAttackBinding
	{
		get
		{
			return currentPowerAttackBinding;
		}
		
		set
		{
			currentPowerAttackBinding = value;
		}
	}
	
	public override WolfCallBinding CurrentWolfCallBinding
	{
		get
		{
			return currentWolfCallBinding;
		}
	}
	
	public override void ApplyWolfCallBinding(InputSensor.WolfCallBinding wolfCallBinding)
	{
		currentWolfCallBinding = wolfCallBinding;
	}
	
	public override InteractPickupPresetBinding CurrentInteractPickupPresetBinding
	{
		get
		{
			return currentInteractPickupBinding;
		}
		set
		{
			currentInteractPickupBinding = value;
		}
	}
	
	public InputManager.ActionMapping ActionMappingFromPickupBinding()
	{
		// Returns the other action's own mapping object, not a copy, so Interact triggers whenever
		// that action does and later edits to that object reach both. Any value without its own
		// case falls back to Attack1.
		switch (currentInteractPickupBinding)
		{
		case InteractPickupPresetBinding.StrongAttack: return mappings[(int)InputManager.ActionType.Attack2];
		case InteractPickupPresetBinding.VariableLeftTrigger: return mappings[(int)InputManager.ActionType.Dash];
		case InteractPickupPresetBinding.VariableRightTrigger: return mappings[(int)InputManager.ActionType.Block];
		default: return mappings[(int)InputManager.ActionType.Attack1];
		}
	}
	
	public override float GetActionAxis(InputManager.ActionType action, bool rawOutput = false)
	{
		// Returns NaN when no pad is assigned, when neither the mapping nor its alternate has an
		// axis, or when the processed value does not pass a positive dead zone. NaN compares
		// unequal to everything, so callers need float.IsNaN to detect it.
		if (gamepadNum >= 0)
		{
			var mapping = mappings[(int)action];
			if (mapping.axis >= 0)
			{
				float axis = Input.GetAxis(GetAxisName(mapping.axis));

				// Raw output skips centring, clamping and the dead zone.
				if (rawOutput)
					return axis;
				
				if (currentBinding != null && mapping.axis < currentBinding.deadZoneCenters.Length)
				{
					if (axis > 0)
						axis -= currentBinding.deadZoneCenters[mapping.axis];
					else
						axis += currentBinding.deadZoneCenters[mapping.axis];
				}
			 
				if (currentBinding != null && mapping.axis < currentBinding.axisMins.Length && mapping.axis < currentBinding.axisMaxes.Length)
				{
					axis = Mathf.Clamp(axis, currentBinding.axisMins[mapping.axis], currentBinding.axisMaxes[mapping.axis]);
				}
				
				// Same rescale as GetAction: a dead zone of 0.2 turns 0.6 into 0.5 and -0.6 into
				// -0.5. There is no second threshold test here; any value past the dead zone is
				// returned.
				if (Mathf.Abs(axis) > axisDeadZone && axisDeadZone > 0f)
				{
					if (axis > 0)
						axis = (axis - axisDeadZone) / (1 - axisDeadZone);
					else
						axis = (axis + axisDeadZone) / (1 - axisDeadZone);
					return axis;
				}
			}
			else if (mapping.alternateMapping != null && mapping.alternateMapping.axis >= 0)
			{
				float axis = Input.GetAxis(GetAxisName(mapping.alternateMapping.axis));

				if (rawOutput)
					return axis;
				
				if (currentBinding != null && mapping.alternateMapping.axis < currentBinding.deadZoneCenters.Length)
				{
					if (axis > 0)
						axis -= currentBinding.deadZoneCenters[mapping.alternateMapping.axis];
					else
						axis += currentBinding.deadZoneCenters[mapping.alternateMapping.axis];
				}
				
				if (currentBinding != null && mapping.alternateMapping.axis < currentBinding.axisMins.Length && mapping.alternateMapping.axis < currentBinding.axisMaxes.Length)
				{
					axis = Mathf.Clamp(axis, currentBinding.axisMins[mapping.alternateMapping.axis], currentBinding.axisMaxes[mapping.alternateMapping.axis]);
				}
				
				if (Mathf.Abs(axis) > axisDeadZone && axisDeadZone > 0f)
				{
					if (axis > 0)
						axis = (axis - axisDeadZone) / (1 - axisDeadZone);
					else
						axis = (axis + axisDeadZone) / (1 - axisDeadZone);
					return axis;
				}
			}
		}
		return float.NaN;
	}
}
