/*
 * Shows only the tutorial text matching the wolf call binding of the input sensor that acted last,
 * falling back to sensor 0.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class TutorialPanelCallWolves : MonoBehaviour
{
	
	/// <summary>
	/// Ordered to match the WolfCallBinding values, since the binding is used as the index.
	/// </summary>
	public GameObject[] tutorialTexts;
	
	void OnEnable()
	{
		// Figure out which input the user is currently using (falls back to sensor 0)
		int lastActionSensor = SingletonResource<InputManager>.Instance.LastActionSensor;
		InputSensor sensor = null;
		if (lastActionSensor >= 0)
		{
			sensor = SingletonResource<InputManager>.Instance.GetSensor(lastActionSensor);
		}

		if (sensor == null)
		{
			sensor = SingletonResource<InputManager>.Instance.GetSensor(0);
		}

		InputSensor.WolfCallBinding callBinding = sensor.CurrentWolfCallBinding;
		
		for (int i = 0; i < tutorialTexts.Length; i++)
		{
			if (i != (int) callBinding)
			{
				tutorialTexts[i].SetActive(false);
			}
		}
		
		tutorialTexts[(int) callBinding].SetActive(true);

	}
}
