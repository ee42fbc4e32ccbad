/*
 * Shows the button prompt texture for one input action on a RawImage. PromptManager builds a
 * prompt id from the action, a sensor and an optional forced input type. The sensor is
 * forcedSensor when forceSensorNum is set, otherwise sensor 0. That id picks a texture from the
 * shared PromptSpriteData. Awake sets the first texture, Update re-queries only when checkInUpdate
 * is set, and the Action setter refreshes at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionImage : MonoBehaviour
{
	public RawImage image;

	public InputManager.ActionType action = InputManager.ActionType.Attack1;

	public bool forceSensorNum;

	public int forcedSensor;

	public bool checkInUpdate;

	public bool forceInputType;

	public InputManager.InputType inputType = InputManager.InputType.Gamepad;

	/// <summary>
	/// Shared by all instances and loaded from Resources once, on the first Awake that finds at
	/// least one sensor or the first Update that needs it.
	/// </summary>
	private static PromptSpriteData spriteData = null;

	/// <summary>
	/// Prompt id now shown; Update compares against it so the texture is swapped only when the id
	/// changes. The Action setter leaves it as it is.
	/// </summary>
	private string lastButtonId = string.Empty;

	public InputManager.ActionType Action
	{
		get
		{
			return action;
		}
		set
		{
			action = value;
			// Until the shared data has loaded, for example when Awake found no sensors, only the
			// field changes and the image keeps its texture.
			if (image != null && spriteData != null)
			{
				string buttonPromptId = PromptManager.GetButtonPromptId(action, SingletonResource<InputManager>.Instance.GetSensor(forceSensorNum ? forcedSensor : 0), forceInputType, inputType);
				image.texture = spriteData.GetButtonPrompt(buttonPromptId);
			}
		}
	}

	private void Awake()
	{
		if (image == null)
		{
			image = GetComponent<RawImage>();
		}
		// With no sensors no id is computed and the image keeps whatever texture it had; Update
		// can still load the data later.
		if (SingletonResource<InputManager>.Instance.SensorCount <= 0)
		{
			return;
		}
		if (spriteData == null)
		{
			GameObject gameObject = (GameObject)Resources.Load("PromptSpriteData");
			spriteData = gameObject.GetComponent<PromptSpriteData>();
		}
		lastButtonId = PromptManager.GetButtonPromptId(action, SingletonResource<InputManager>.Instance.GetSensor(forceSensorNum ? forcedSensor : 0), forceInputType, inputType);
		image.texture = spriteData.GetButtonPrompt(lastButtonId);
	}

	private void Update()
	{
		if (checkInUpdate)
		{
			string buttonPromptId = PromptManager.GetButtonPromptId(action, SingletonResource<InputManager>.Instance.GetSensor(forceSensorNum ? forcedSensor : 0), forceInputType, inputType);
			if (buttonPromptId != lastButtonId)
			{
				if (spriteData == null)
				{
					GameObject gameObject = (GameObject)Resources.Load("PromptSpriteData");
					spriteData = gameObject.GetComponent<PromptSpriteData>();
				}
				image.texture = spriteData.GetButtonPrompt(buttonPromptId);
				lastButtonId = buttonPromptId;
			}
		}
	}
}
