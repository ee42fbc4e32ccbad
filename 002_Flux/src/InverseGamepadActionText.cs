/*
 * Lists the generic labels of actions whose gamepad input carries one of the names in
 * gamepadLabel. For each eligible action on the chosen sensor, the code turns the primary and the
 * alternate mapping into a button or axis label through the sensor's binding. It compares that
 * label with each requested name, ignoring case. Matches are deduplicated and joined with commas.
 * If nothing matches, a translation of fallbackText is shown. The override font is applied after
 * every rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

public class InverseGamepadActionText : MonoBehaviour {
	public Text text;
	public bool forceSensorNum;
	public int forcedSensor;
	public bool checkInUpdate;
	//We can pass in multiple button labels separated by a comma
	public string gamepadLabel = "X";
	public string fallbackText = string.Empty;

	private List<string> labels = new List<string>();

	void Awake()
	{
		if (text == null) {
			text = GetComponent<Text>();
		}
	}
	
	// Use this for initialization
	void Start () {
		UpdateActionText();
	}

	void Update()
	{
		if (checkInUpdate) {
			UpdateActionText();
		}
	}
	
	private void UpdateActionText(){
		labels.Clear();

		// Names are split on commas without trimming, so a name written with a leading space, such
		// as " Y", won't equal a label "Y".
		string[] buttonLabels = gamepadLabel.Split(new char[]{','});

		// Sensor 0 is used unless forceSensorNum selects forcedSensor.
		InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(forceSensorNum ? forcedSensor : 0);
		
		if (sensor != null) {
			for (int i=0; i<17; i++) {
				InputManager.ActionType actionType = (InputManager.ActionType)i;
				
				// Cancel, Accept, Next, Previous and Interact are never listed.
				if (actionType == InputManager.ActionType.Cancel ||
				    actionType == InputManager.ActionType.Accept ||
				    actionType == InputManager.ActionType.Next ||
				    actionType == InputManager.ActionType.Previous ||
				    actionType == InputManager.ActionType.Interact)
				{
					continue;
				}

				if (sensor.mappings[i] != null) {
					// A sensor without its own binding uses the manager's FallbackBinding for
					// label lookups.
					InputBinding binding = sensor.Binding == null ? 
						SingletonResource<InputManager>.Instance.FallbackBinding :
							sensor.Binding;

					InputManager.GamepadType gamepadType = sensor.GamepadType;
					if (gamepadType == InputManager.GamepadType.Unknown) {
						gamepadType = InputManager.GamepadType.XboxOne;
					}

					// A mapping counts as a button when its button index is non-negative;
					// otherwise it is read as an axis. The axis label also depends on
					// axisNegative, the direction that is bound.
					if (sensor.mappings[i].button >= 0) {
						string mappedLabel = binding.GetLabelForButton(sensor.mappings[i].button);
						for (int k=0; k<buttonLabels.Length; k++) {
							if (mappedLabel.Equals(buttonLabels[k], System.StringComparison.InvariantCultureIgnoreCase)) {
								string actionLabel = PromptManager.GetGenericActionLabel(actionType);
								if (!labels.Contains(actionLabel)) {
									labels.Add(actionLabel);
								}
							}
						}
					}
					else if (sensor.mappings[i].axis >= 0)
					{
						string mappedLabel = binding.GetLabelForAxis(sensor.mappings[i].axis, sensor.mappings[i].axisNegative);
						for (int k=0; k<buttonLabels.Length; k++) {
							if (mappedLabel.Equals(buttonLabels[k], System.StringComparison.InvariantCultureIgnoreCase)) {
								string actionLabel = PromptManager.GetGenericActionLabel(actionType);
								if (!labels.Contains(actionLabel)) {
									labels.Add(actionLabel);
								}
							}
						}
					}

					// The alternate mapping is checked on its own, so an action matches if either
					// its primary or its alternate input carries a requested name.
					if (sensor.mappings[i].alternateMapping != null && sensor.mappings[i].alternateMapping.button >= 0) {
						string mappedLabel = binding.GetLabelForButton(sensor.mappings[i].alternateMapping.button);
						for (int k=0; k<buttonLabels.Length; k++) {
							if (mappedLabel.Equals(buttonLabels[k], System.StringComparison.InvariantCultureIgnoreCase)) {
								string actionLabel = PromptManager.GetGenericActionLabel(actionType);
								if (!labels.Contains(actionLabel)) {
									labels.Add(actionLabel);
								}
							}
						}
					}
					else if (sensor.mappings[i].alternateMapping != null && sensor.mappings[i].alternateMapping.axis >= 0)
					{
						string mappedLabel = binding.GetLabelForAxis(sensor.mappings[i].alternateMapping.axis, sensor.mappings[i].alternateMapping.axisNegative);
						for (int k=0; k<buttonLabels.Length; k++) {
							if (mappedLabel.Equals(buttonLabels[k], System.StringComparison.InvariantCultureIgnoreCase)) {
								string actionLabel = PromptManager.GetGenericActionLabel(actionType);
								if (!labels.Contains(actionLabel)) {
									labels.Add(actionLabel);
								}
							}
						}
					}
				}
			}
		}
		
		if (labels.Count == 0) {
			// fallbackText is passed both as the translation key and as the default value.
			text.text = LanguageUtils.GetTranslation(fallbackText, fallbackText);
		}
		else {
			StringBuilder textSB = new StringBuilder();
			for (int i=0; i<labels.Count; i++) {
				if (i > 0) {
					textSB.Append(", ");
				}
				textSB.Append(labels[i]);
			}
			text.text = textSB.ToString();
		}
		
		LanguageUtils.ApplyOverrideFont(new Text[]{text});
	}
}
