/*
 * Feeds game input through Rewired. LoadDefaultMappings fetches the Rewired player for a player
 * number, caches one action-name string per InputManager.ActionType and blanks the base-class
 * mappings, so button and axis queries go to Rewired by name. The cached names are the enum member
 * names, so Rewired actions must carry those same names. The gamepad properties read the first
 * joystick the player owns. Apart from GetAction, members expect LoadDefaultMappings to have run,
 * since currentPlayer is null until then.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewiredInputSensor : InputSensor
{
	private Rewired.Player currentPlayer;
	
	/// <summary>
	/// Indexed by the ActionType cast to int; built once in LoadDefaultMappings and reused on later
	/// calls.
	/// </summary>
	private string[] actionNames;
	
	private WolfCallBinding currentWolfCallBinding;
	
	public RewiredInputSensor()
		: base()
	{
	}
	
	public Rewired.Player RewiredPlayer
	{
		get
		{
			return currentPlayer;
		}
	}
	
	public string GetRewiredActionName(InputManager.ActionType action)
	{
		return actionNames[(int)action];
	}

	public override int GamepadNum
	{
		get
		{
			return currentPlayer.controllers.joystickCount > 0 ? currentPlayer.controllers.Joysticks[0].id : -1;
		}
		set
		{
		}
	}
	
	public override string GamepadName
	{
		get
		{
			return currentPlayer.controllers.joystickCount > 0 ? currentPlayer.controllers.Joysticks[0].name : string.Empty;
		}
	}
	
	public override InputManager.GamepadType GamepadType
	{
		get
		{
			return currentPlayer.controllers.joystickCount > 0 ? InputManager.GetGamepadType(currentPlayer.controllers.Joysticks[0].name, null) : InputManager.GamepadType.Unknown;
		}
	}

	public override bool HasMapping(InputManager.ActionType actionType)
	{
		// Passing true skips disabled maps, so an action bound only in a disabled map reports no
		// mapping.
		Rewired.ActionElementMap map = currentPlayer.controllers.maps.GetFirstElementMapWithAction(GetRewiredActionName(actionType), true);
		return map != null;
	}
	
	public override void LoadDefaultMappings(List<InputBinding> bindings = null, int playerNum = 0)
	{
		currentPlayer = Rewired.ReInput.players.GetPlayer(playerNum);

		if (actionNames == null || actionNames.Length == 0)
		{
			actionNames = new string[(int)InputManager.ActionType.LastAction];
			for (int i = 0; i < (int)InputManager.ActionType.LastAction; ++i)
			{
				actionNames[i] = ((InputManager.ActionType)i).ToString();
			}
		}

		for (int i = 0; i < (int)InputManager.ActionType.LastAction; ++i)
		{
			// Each mapping is reset to an empty ActionMapping, because Rewired resolves the
			// bindings for this sensor.
			mappings[i] = new InputManager.ActionMapping();
		}

		if (currentPlayer.controllers.joystickCount > 0)
		{
			gamepadNum = currentPlayer.controllers.Joysticks[0].id;
			gamepadName = currentPlayer.controllers.Joysticks[0].name;
			gamepadType = InputManager.GetGamepadType(gamepadName, null);
		}

		if (profile != null)
		{
			// The key ends with the player number, e.g. player 1 reads Input_Preset_WolfCall_1,
			// and the value already held is the fallback.
			currentWolfCallBinding = (WolfCallBinding)profile.GetInt("Input_Preset_WolfCall_" + playerNum, (int)currentWolfCallBinding);
		}
		
		base.LoadDefaultMappings(bindings, playerNum);
	}
	
	protected override bool GetAction(InputManager.ActionType action, InputManager.ActionMapping mapping)
	{
		if (currentPlayer != null && currentPlayer.isPlaying)
		{
			Rewired.Controller cntr = currentPlayer.controllers.GetLastActiveController();

			// Only a joystick counts as Gamepad; keyboard, mouse or no active controller all
			// report Keyboard.
			if (cntr != null && cntr.type == Rewired.ControllerType.Joystick)
				lastInput = InputManager.InputType.Gamepad;
			else
				lastInput = InputManager.InputType.Keyboard;
			// Button state is read from Rewired by the cached action name.
			return currentPlayer.GetButton(actionNames[(int)action]);
		}
		return false;
	}
	
	public override InputBinding GetBindingForGamepad(int gamepad)
	{
		// Returns null for any pad, so callers must cope with no binding object.
		return null;
	}
	
	public override InputBinding GetDefaultBindingsForGamepad(int gamepad)
	{
		return null;
	}
	
	public override InputSensor.WolfCallBinding CurrentWolfCallBinding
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
	
	public override float GetActionAxis(InputManager.ActionType action, bool rawOutput = false)
	{
		if (rawOutput)
		{
			return currentPlayer.GetAxisRaw(actionNames[(int)action]);
		}
		return currentPlayer.GetAxis(actionNames[(int)action]);
	}
}
