/*
 * Lets the player rebind the actions of input sensor 0 to gamepad buttons or axes through Unity's
 * immediate-mode GUI. Start loads the saved mappings and turns on new-input detection. OnGUI shows
 * a prompt until sensor 0 has a gamepad, then draws one row per action; clicking a row sets the
 * selecting flag and currentAction. Update sees that flag and polls each frame for the first
 * button press or axis push. It writes the result into that action's slot in sensor.mappings and
 * clears both fields. Those two fields are the only state OnGUI and Update share.
 */
using Rewired;
using UnityEngine;

public class GamepadBindingController : MonoBehaviour
{
	private void Start()
	{
		Debug.Log("Loading saved input settings");
		SingletonResource<InputManager>.Instance.LoadMappings(false);
		SingletonResource<InputManager>.Instance.MouseEnabled = false;
		// Detection stays on until OnGUI finds sensor 0 with a gamepad number of 0 or more; from
		// then on it is switched off on every GUI pass.
		SingletonResource<InputManager>.Instance.detectNewInput = true;
	}

	private void OnGUI()
	{
		// A negative GamepadNum means no gamepad is attached to the sensor yet, so the prompt in
		// the else branch is drawn instead of the binding rows.
		if (SingletonResource<InputManager>.Instance.GetSensor(0) != null && SingletonResource<InputManager>.Instance.GetSensor(0).GamepadNum >= 0)
		{
			SingletonResource<InputManager>.Instance.detectNewInput = false;
			InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(0);
			// LastAction is the "nothing clicked on this pass" value. A row button replaces it
			// with its own action, and the check after EndArea starts a selection only when it
			// changed.
			InputManager.ActionType actionType = InputManager.ActionType.LastAction;
			GUILayout.BeginArea(new Rect(0f, 10f, (float)Screen.width, (float)(Screen.height - 10)));
			// While a selection is pending, every row is drawn disabled, so no second action can
			// be picked until Update captures input. Enabling is restored after the last row so
			// later GUI is unaffected.
			GUI.enabled = !this.selecting;
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.Label("Gamepad settings", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			// Integer division indents each row by a quarter of the screen width, e.g. 1920 / 4 =
			// 480 pixels.
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Left", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			// The row being rebound shows "?" in place of its current binding, which tells the
			// player the game is waiting for input.
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Left) ? this.GetActionLabel(sensor, InputManager.ActionType.Left) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Left;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Right", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Right) ? this.GetActionLabel(sensor, InputManager.ActionType.Right) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Right;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Up", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Up) ? this.GetActionLabel(sensor, InputManager.ActionType.Up) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Up;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Down", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Down) ? this.GetActionLabel(sensor, InputManager.ActionType.Down) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Down;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Attack", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Attack1) ? this.GetActionLabel(sensor, InputManager.ActionType.Attack1) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Attack1;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Block", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Block) ? this.GetActionLabel(sensor, InputManager.ActionType.Block) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Block;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Jump", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Jump) ? this.GetActionLabel(sensor, InputManager.ActionType.Jump) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Jump;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Run", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Dash) ? this.GetActionLabel(sensor, InputManager.ActionType.Dash) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Dash;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Rage", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Attack2) ? this.GetActionLabel(sensor, InputManager.ActionType.Attack2) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Attack2;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Special", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Special) ? this.GetActionLabel(sensor, InputManager.ActionType.Special) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Special;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Back", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Cancel) ? this.GetActionLabel(sensor, InputManager.ActionType.Cancel) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Cancel;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.Space((float)(Screen.width / 4));
			GUILayout.Label("Menu", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button((this.currentAction != InputManager.ActionType.Menu) ? this.GetActionLabel(sensor, InputManager.ActionType.Menu) : "?", new GUILayoutOption[0]))
			{
				actionType = InputManager.ActionType.Menu;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUI.enabled = true;
			GUILayout.EndArea();
			// Starting the selection here, after all rows are drawn, leaves every row in this pass
			// in the same enabled state; Update begins polling on its next call.
			if (actionType != InputManager.ActionType.LastAction)
			{
				this.selecting = true;
				this.currentAction = actionType;
			}
		}
		else
		{
			GUILayout.BeginArea(new Rect(0f, 10f, (float)Screen.width, (float)(Screen.height - 10)));
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.Label("Plug in and press any button on gamepad to begin", new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}
	}

	private void Update()
	{
		// A button press is checked before any axis, so if both happen in one frame the button
		// wins. Either path writes sensor.mappings at the action's enum value and then clears the
		// selection; if nothing is pressed the selection simply waits for the next frame.
		if (this.selecting)
		{
			InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(0);
			int selectedButton = this.GetSelectedButton(sensor);
			if (selectedButton >= 0)
			{
				sensor.mappings[(int)this.currentAction] = InputManager.ActionMapping.CreateButtonMapping(selectedButton);
				this.selecting = false;
				this.currentAction = InputManager.ActionType.LastAction;
			}
			else
			{
				bool isNegative;
				int selectedAxis = this.GetSelectedAxis(sensor, out isNegative);
				if (selectedAxis >= 0)
				{
					sensor.mappings[(int)this.currentAction] = InputManager.ActionMapping.CreateAxisMapping(selectedAxis, isNegative);
					this.selecting = false;
					this.currentAction = InputManager.ActionType.LastAction;
				}
			}
		}
	}

	/// <summary>
	/// Builds the text shown on a row. A button index of 0 or more takes precedence; otherwise the
	/// axis is shown with a leading "-" when negative, e.g. axis 2 negative gives "-Axis 2".
	/// </summary>
	private string GetActionLabel(InputSensor sensor, InputManager.ActionType actionType)
	{
		InputManager.ActionMapping actionMapping = sensor.mappings[(int)actionType];
		if (actionMapping.button >= 0)
		{
			return "Button " + actionMapping.button;
		}
		return ((!actionMapping.axisNegative) ? string.Empty : "-") + "Axis " + actionMapping.axis;
	}

	private int GetSelectedButton(InputSensor sensor)
	{
		// Each gamepad number picks a KeyCode base 20 apart, and the button index is added to it.
		// For example, gamepad 1 pressing button 3 matches KeyCode 373 and returns 3. A GamepadNum
		// outside 0 to 3 leaves the base at 0.
		int keyCodeBase = 0;
		switch (sensor.GamepadNum)
		{
		case 0:
			keyCodeBase = 350;
			break;
		case 1:
			keyCodeBase = 370;
			break;
		case 2:
			keyCodeBase = 390;
			break;
		case 3:
			keyCodeBase = 410;
			break;
		}
		// Input.GetKeyDown is true only in the frame a key goes down, so a held button is not
		// captured again. The lowest-numbered button pressed wins, and -1 means none was pressed
		// this frame.
		for (int i = 0; i < 20; i++)
		{
			if (Input.GetKeyDown((KeyCode)(keyCodeBase + i)))
			{
				return i;
			}
		}
		return -1;
	}

	private int GetSelectedAxis(InputSensor sensor, out bool negative)
	{
		negative = false;
		// Scans ten axes whose names come from the _AxisNames row for this gamepad.
		// sensor.GamepadNum is used directly as the row index.
		for (int i = 0; i < 10; i++)
		{
			string axisName = InputManager._AxisNames[sensor.GamepadNum][i];
			float axis = Input.GetAxis(axisName);
			// The dead-zone center is pulled out of the reading toward zero. With a center of 0.1,
			// a raw 0.5 becomes 0.4 and a raw -0.5 becomes -0.4. This correction and the clamp
			// below run only when the sensor's Binding has an entry for this axis index.
			if (sensor.Binding != null && i < sensor.Binding.deadZoneCenters.Length)
			{
				if (axis > 0f)
				{
					axis -= sensor.Binding.deadZoneCenters[i];
				}
				else
				{
					axis += sensor.Binding.deadZoneCenters[i];
				}
			}
			// The clamp applies only when both the minimum and maximum arrays reach this index.
			if (sensor.Binding != null && i < sensor.Binding.axisMins.Length && i < sensor.Binding.axisMaxes.Length)
			{
				axis = Mathf.Clamp(axis, sensor.Binding.axisMins[i], sensor.Binding.axisMaxes[i]);
			}
			// The first axis whose corrected value is past the global dead zone wins. Its sign
			// sets the out flag, e.g. -0.6 returns that axis with negative = true, and -1 means no
			// axis moved far enough.
			if (Mathf.Abs(axis) > SingletonResource<InputManager>.Instance.axisDeadZone)
			{
				Debug.Log(string.Empty + i + ": " + axis);
				if (axis < 0f)
				{
					negative = true;
					return i;
				}
				negative = false;
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// True from a row click until Update captures a button or axis.
	/// </summary>
	private bool selecting;

	/// <summary>
	/// Holds the action being rebound, or LastAction when none is.
	/// </summary>
	private InputManager.ActionType currentAction = InputManager.ActionType.LastAction;
}
