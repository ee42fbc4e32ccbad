/*
 * Sprite-based version of the prompt image: it computes the same PromptManager id and passes it
 * straight to tk2dSprite.SetSprite, so each prompt id has to match a sprite name in the
 * collection. The id is first read in Start, and Update re-reads it only when checkInUpdate is
 * set, swapping the sprite when it changes.
 */
using UnityEngine;

public class ActionSprite : MonoBehaviour
{
	public tk2dSprite sprite;

	public InputManager.ActionType action = InputManager.ActionType.Attack1;

	public bool forceSensorNum;

	public int forcedSensor;

	public bool checkInUpdate;

	public bool forceInputType;

	public InputManager.InputType inputType = InputManager.InputType.Gamepad;

	private string lastButtonId = string.Empty;

	private void Awake()
	{
		if (sprite == null)
		{
			sprite = GetComponent<tk2dSprite>();
		}
	}

	private void Start()
	{
		lastButtonId = PromptManager.GetButtonPromptId(action, SingletonResource<InputManager>.Instance.GetSensor(forceSensorNum ? forcedSensor : 0), forceInputType, inputType);
		sprite.SetSprite(lastButtonId);
	}

	private void Update()
	{
		if (checkInUpdate)
		{
			string buttonPromptId = PromptManager.GetButtonPromptId(action, SingletonResource<InputManager>.Instance.GetSensor(forceSensorNum ? forcedSensor : 0), forceInputType, inputType);
			if (buttonPromptId != lastButtonId)
			{
				sprite.SetSprite(buttonPromptId);
				lastButtonId = buttonPromptId;
			}
		}
	}
}
