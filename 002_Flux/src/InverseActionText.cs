/*
 * Shows a comma-separated list of the generic labels of every action whose sensor mapping equals
 * one of the configured mappings. It maps from input back to action. The text is built at Start,
 * and again every frame when checkInUpdate is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

public class InverseActionText : MonoBehaviour {
	public InputManager.ActionMapping[] mappings;
	public Text text;
	public bool forceSensorNum;
	public int forcedSensor;
	public bool checkInUpdate;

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
		// Sensor 0 is used unless forceSensorNum selects forcedSensor; with no sensor the label
		// list stays empty and the text is cleared.
		InputSensor sensor = SingletonResource<InputManager>.Instance.GetSensor(forceSensorNum ? forcedSensor : 0);
		
		if (sensor != null) {
			// Actions are walked by index 0 to 16, which also indexes sensor.mappings.
			for (int i=0; i<17; i++) {
				InputManager.ActionType actionType = (InputManager.ActionType)i;
				
				// Cancel, Next and Previous are never listed.
				if (actionType == InputManager.ActionType.Cancel ||
					actionType == InputManager.ActionType.Next ||
					actionType == InputManager.ActionType.Previous)
				{
					continue;
				}
				
				for (int j=0; j<mappings.Length; j++) {
					if (sensor.mappings[i] != null && sensor.mappings[i].Equals(mappings[j])) {
						string actionLabel = PromptManager.GetGenericActionLabel(actionType);
						// Several mappings can match the same action, so repeats are dropped;
						// labels A and B render as "A, B".
						if (!labels.Contains(actionLabel)) {
							labels.Add(actionLabel);
						}
					}
				}
			}
		}
		
		if (labels.Count == 0) {
			text.text = string.Empty;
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
	}
}
