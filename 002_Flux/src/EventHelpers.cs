/*
 * Checks every frame whether the event system's selected GameObject or the screen size has
 * changed. A selection change raises an event with the new and previous objects, and a resize
 * raises one with the new width and height.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

public class EventHelpers : SceneManagerResource<EventHelpers> {

	public event Action<GameObject, GameObject> OnSelectedObjectChanged;
	public event Action<int, int> OnScreenSizeChanged;

	GameObject currentSelectedGameObject;
	Vector2 _screenSize;

	void Update() {

		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != currentSelectedGameObject) {
			// The new selection is stored only while something is subscribed.
			if (OnSelectedObjectChanged != null) {
				GameObject prevSelectedObject = currentSelectedGameObject;
				currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
				OnSelectedObjectChanged(currentSelectedGameObject, prevSelectedObject);
			}
		}

		// A zero size means nothing has been recorded yet, so the current size is stored without
		// raising a resize event.
		if (_screenSize == Vector2.zero) {
			_screenSize = new Vector2(Screen.width, Screen.height);
		}

		if (Screen.width != _screenSize.x || Screen.height != _screenSize.y) {
			_screenSize.x = Screen.width;
			_screenSize.y = Screen.height;
			if (OnScreenSizeChanged != null) {
				OnScreenSizeChanged((int)_screenSize.x, (int)_screenSize.y);
			}
		}
	}

}
