/*
 * Collects the direct children once, then moves the event system's selection through them on the
 * input manager's Down and Up actions, wrapping at both ends.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionList : MonoBehaviour {

	List<GameObject> objects;
	int index;

	void Awake() {
		objects = new List<GameObject>();
		for (int i = 0; i < transform.childCount; i++) {
			objects.Add(transform.GetChild(i).gameObject);
		}
	}

	void Update() {

		if (objects == null || objects.Count == 0) {
			return;
		}

		// Up, down
		if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down)) {
			index++;
			UpdateSelectedChild();
		} else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up)) {
			index--;
			UpdateSelectedChild();
		}

		if (EventSystem.current.currentSelectedGameObject != null) {
			Debug.Log("CURR: " + EventSystem.current.currentSelectedGameObject.name);
		} else {
			Debug.Log("NONE");
		}
	}

	/// <summary>
	/// Wraps the index, so with 3 children an index of 3 becomes 0 and an index of -1 becomes 2.
	/// </summary>
	void UpdateSelectedChild() {
		if (index < 0) {
			index = objects.Count - 1;
		} else if (index >= objects.Count) {
			index = 0;
		}
		EventSystem.current.SetSelectedGameObject(objects[index]);
	}
}
