using Rewired;
using System;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

public class InputBinding
{
	public Dictionary<InputManager.ActionType, InputManager.ActionMapping> bindings = new Dictionary<InputManager.ActionType, InputManager.ActionMapping>();
	public Dictionary<InputManager.ActionType, InputManager.ActionMapping> altBindings = new Dictionary<InputManager.ActionType, InputManager.ActionMapping>();
	public List<KeyValuePair<InputManager.ActionMapping, string>> labelList = new List<KeyValuePair<InputManager.ActionMapping, string>>();

	public float[] deadZoneCenters = new float[10];
	public float[] axisMins = new float[10];
	public float[] axisMaxes = new float[10];

	public string id = string.Empty;
	public string regexPattern = string.Empty;
	public string osRegexPattern = string.Empty;

	public InputManager.GamepadType gamepadType = InputManager.GamepadType.Unknown;
		
	public List<RuntimePlatform> platforms = new List<RuntimePlatform>();

	public bool HasPlatform(RuntimePlatform platform)
	{
		return platforms.Contains(platform);
	}

	public string GetLabelForButton(int button)
	{
		for (int i = 0; i < labelList.Count; ++i)
		{
			if (labelList[i].Key.button == button)
			{
				return labelList[i].Value;
			}
		}

		return string.Empty;
	}

	public string GetLabelForAxis(int axis, bool negative)
	{
		for (int i = 0; i < labelList.Count; ++i)
		{
			if (labelList[i].Key.axis == axis)
			{
				if (labelList[i].Key.axisNegative == negative)
				{
					return labelList[i].Value;
				}
			}
		}

		return string.Empty;
	}

	/// Returns true if successfully loaded
	public bool Load(TextReader reader)
	{
		var line = reader.ReadLine();

		try
		{
			// Throws on an empty reader, which the catch turns into a false return.
			var entries = line.Split(',');
			for (int i = 0; i < entries.Length; ++i)
			{
				// Any unknown platform name rejects the whole profile; platforms added before the
				// failure stay in the list.
				platforms.Add((RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), entries[i]));
			}
		}
		catch (Exception)
		{
			Debug.LogError("Failed to read platform from string \"" + line + "\"");
			return false;
		}

		// Clear custom axis settings
		for (int i = 0; i < deadZoneCenters.Length; ++i)
		{
			deadZoneCenters[i] = 0f;
		}
	
		for (int i = 0; i < axisMins.Length; ++i)
		{
			axisMins[i] = float.MinValue;
		}

		for (int i = 0; i < axisMaxes.Length; ++i)
		{
			axisMaxes[i] = float.MaxValue;
		}

		// Load joystick name
		id = reader.ReadLine();
		if (id == null)
		{
			return false;
		}

		// If joystick name is empty, we don't want a match anyway
		if (string.IsNullOrEmpty(id.Trim()))
		{
			id = string.Empty;
		}
		else
		{
			// We want to support ? and * characters for DOS-style wildcards
			// Escape everything
			regexPattern = '^' + "(?i)" + Regex.Escape(id);

			// Then unescape all the wildcard characters and convert to their regex equivalents
			regexPattern = regexPattern.Replace(@"\*", ".*");
			regexPattern = regexPattern.Replace(@"\?", ".");

			regexPattern += '$';
		}
		
		// Load os string		
		line = reader.ReadLine();
		// Throws if the profile ends after the name line; the os line is optional, and when absent
		// this line is parsed as the first setting.
		if (line.StartsWith("os="))
		{
			line = line.Substring(3);

			// We want to support ? and * characters for DOS-style wildcards
			// Escape everything
			osRegexPattern = '^' + "(?i)" + Regex.Escape(line);

			// Then unescape all the wildcard characters and convert to their regex equivalents
			osRegexPattern = osRegexPattern.Replace(@"\*", ".*");
			osRegexPattern = osRegexPattern.Replace(@"\?", ".");

			osRegexPattern += '$';

			// load next line
			line = reader.ReadLine();
		}

		while (line != null)
		{
			var parts = line.Split('=');
			// Lines with no '=' or more than one are skipped silently.
			if (parts.Length == 2)
			{
				// Axis settings
				if (parts[0].StartsWith("deadzone"))
				{
					int index = 0;
					int.TryParse(parts[0].Substring(8), out index);

					// A missing or unparsable suffix leaves index at 0, so "deadzone" or
					// "deadzoneX" writes slot 0; a negative index passes this check and throws.
					if (index < deadZoneCenters.Length)
					{
						var value = 0f;
						if (float.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
						{
							deadZoneCenters[index] = value;
						}
					}
				}
				else if (parts[0].StartsWith("axis_min"))
				{
					int index = 0;
					// "axis_min" and "axis_max" are both eight characters, so Substring(8) yields
					// the index, e.g. "axis_max3=0.9" sets axisMaxes[3] to 0.9.
					int.TryParse(parts[0].Substring(8), out index);
					
					if (index < axisMins.Length)
					{
						var value = 0f;
						if (float.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
						{
							axisMins[index] = value;
						}
					}
				}
				else if (parts[0].StartsWith("axis_max"))
				{
					int index = 0;
					int.TryParse(parts[0].Substring(8), out index);
					
					if (index < axisMaxes.Length)
					{
						var value = 0f;
						if (float.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
						{
							axisMaxes[index] = value;
						}
					}
				}

				// Label for input, mainly used for Debug Controls screen
				else if (parts[0].StartsWith("label"))
				{
					// Skips "label" plus one separator, so "label_Left_Stick" becomes "Left
					// Stick".
					string label = parts[0].Substring(6);
					label = label.Replace("_", " "); // I feel like spaces are easier to read, but can't include them in the key

					if (parts[1].StartsWith("button"))
					{
						int button = 0;
						int.TryParse(parts[1].Substring(6), out button);
						InputManager.ActionMapping mapping = InputManager.ActionMapping.CreateButtonMapping(button);
						labelList.Add(new KeyValuePair<InputManager.ActionMapping, string>(mapping, label));
					}
					else if (parts[1].StartsWith("axis"))
					{
						int axis = 0;
						int.TryParse(parts[1].Substring(4), out axis);
						InputManager.ActionMapping mapping = InputManager.ActionMapping.CreateAxisMapping(axis, false);
						labelList.Add(new KeyValuePair<InputManager.ActionMapping, string>(mapping, label));
					}
					else if (parts[1].StartsWith("-axis"))
					{
						int axis = 0;
						int.TryParse(parts[1].Substring(5), out axis);
						InputManager.ActionMapping mapping = InputManager.ActionMapping.CreateAxisMapping(axis, true);
						labelList.Add(new KeyValuePair<InputManager.ActionMapping, string>(mapping, label));
					}
				}

				// Gamepad type
				else if (parts[0].StartsWith("gamepad_type"))
				{
					// An unknown type name throws here; it is outside any try, so Load fails with
					// an exception instead of returning false.
					gamepadType = (InputManager.GamepadType)Enum.Parse(typeof(InputManager.GamepadType), parts[1]);
				}

				// Is this a primary or alt bind?
				else
				{
					try
					{
						bool alt = false;
						if (parts[0].StartsWith("alt"))
						{
							// Substring(4) drops "alt" plus one separator character, e.g.
							// "alt_Jump" becomes "Jump".
							parts[0] = parts[0].Substring(4);
							alt = true;
						}

						InputManager.ActionType type = (InputManager.ActionType)Enum.Parse(typeof(InputManager.ActionType), parts[0]);
						InputManager.ActionMapping mapping = null;

						// A value matching none of these prefixes leaves mapping null, and the
						// line is then ignored, keeping any earlier binding for the action.
						if (parts[1].StartsWith("button"))
						{
							int button = 0;
							int.TryParse(parts[1].Substring(6), out button);
							mapping = InputManager.ActionMapping.CreateButtonMapping(button);
						}
						else if (parts[1].StartsWith("axis"))
						{
							int axis = 0;
							int.TryParse(parts[1].Substring(4), out axis);
							mapping = InputManager.ActionMapping.CreateAxisMapping(axis, false);
						}
						else if (parts[1].StartsWith("-axis"))
						{
							int axis = 0;
							int.TryParse(parts[1].Substring(5), out axis);
							mapping = InputManager.ActionMapping.CreateAxisMapping(axis, true);
						}
						else if (parts[1].StartsWith("key"))
						{
							string keyStr = parts[1].Substring(4);
							var key = (KeyCode)Enum.Parse(typeof(KeyCode), keyStr);
							mapping = InputManager.ActionMapping.CreateKeyMapping(key);
						}
						else if (parts[1].StartsWith("mouse"))
						{
							int button = 0;
							int.TryParse(parts[1].Substring(5), out button);
							mapping = InputManager.ActionMapping.CreateMouseMapping(button);
						}

						if (mapping != null && alt)
						{
							// A later line for the same action overwrites the earlier one rather
							// than adding a second binding.
							altBindings[type] = mapping;
						}
						else if (mapping != null)
						{
							bindings[type] = mapping;
						}
					}
					catch (Exception) // Invalid enum string means invalid bind
					{
					}
				}
			}

			line = reader.ReadLine();
		}

		return true;
	}

	public void CacheLabels(InputSensor sensor)
	{
		// Replaces labels read by Load; primary labels come before alternates, so lookups by
		// button or axis prefer the primary one.
		labelList.Clear();

		foreach (InputManager.ActionType actionType in bindings.Keys)
		{
			var id = PromptManager.GetButtonPromptId(actionType, sensor, false, InputManager.InputType.Gamepad);

			// button_x = X
			// Offset by one to remove the "button_" prefix and keep undescores
			var label = id.Substring(id.IndexOf('_') + 1);

			InputManager.ActionMapping mapping = bindings[actionType];

			labelList.Add(new KeyValuePair<InputManager.ActionMapping, string>(mapping, label));
		}

		foreach (InputManager.ActionType actionType in altBindings.Keys)
		{
			var id = PromptManager.GetButtonPromptId(actionType, sensor, false, InputManager.InputType.Gamepad);

			// button_x = X
			// Offset by one to remove the "button_" prefix and keep undescores
			var label = id.Substring(id.IndexOf('_') + 1);

			InputManager.ActionMapping mapping = altBindings[actionType];

			labelList.Add(new KeyValuePair<InputManager.ActionMapping, string>(mapping, label));
		}
	}
}
