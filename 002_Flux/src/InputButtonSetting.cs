/*
 * Stores an input action type and an isAlt flag on a GameObject for other code to read.
 */
using UnityEngine;

public class InputButtonSetting : MonoBehaviour {
	public bool isAlt;
	public InputManager.ActionType actionType = InputManager.ActionType.Attack1;
}
