/*
 * Shows which input actions are active on sensor 0 by turning on one GameObject per action,
 * indexed by the action enum's integer value.
 */
using UnityEngine;

public class InputMapController : MonoBehaviour {

	public GameObject[] actionObjects = new GameObject[17];

	private InputSensor sensor;

	void Update () {
		// The sensor is looked up lazily and tried again each frame until the manager returns one.
		if (sensor == null) {
			sensor = SingletonResource<InputManager>.Instance.GetSensor(0);
		}

		if (sensor != null && actionObjects != null) {
			for (int i=0; i<actionObjects.Length; i++) {
				if (actionObjects[i] != null) {
					bool active = sensor.GetActionActive((InputManager.ActionType)i);
					// SetActive is called only when the state changes.
					if (active && !actionObjects[i].activeSelf) {
						actionObjects[i].SetActive(true);
					} else if (!active && actionObjects[i].activeSelf) {
						actionObjects[i].SetActive(false);
					}
				}
			}
		}
	}
}
