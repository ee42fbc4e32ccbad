/*
 * Updates the wolf-call button prompt for one input sensor. Depending on its wolf-call binding, it
 * shows either the single-button or the two-button prompt and fills the images with gamepad button
 * textures. The prompt sprite data is loaded from Resources once and shared across all instances
 * through a static field.
 */
using UnityEngine;

using UnityEngine.UI;

public class WolfCallPromptController : MonoBehaviour 
{
	public RawImage singleImage;
    public RawImage[] doubleImages;
    public GameObject singlePromptText;
    public GameObject doublePromptText;

    static PromptSpriteData spriteData = null;

    public void SetSprite(InputSensor sensor)
    {
        if (spriteData == null) {
            // Cached in the static field after the first load, so later calls skip Resources.
            var obj = (GameObject)Resources.Load("PromptSpriteData");
            spriteData = obj.GetComponent<PromptSpriteData>();
		}

		if (spriteData != null)
		{
			// Bindings not listed here leave the prompts and images unchanged.
			switch( sensor.CurrentWolfCallBinding )
			{
				case InputSensor.WolfCallBinding.SpecialPlusOne:
					singlePromptText.SetActive(false);
					doublePromptText.SetActive(true);
					// SpecialPlusOne shows two buttons: Jump in the first image and Attack1 in the
					// second.
					doubleImages[0].texture = spriteData.GetButtonPrompt(PromptManager.GetButtonPromptId(InputManager.ActionType.Jump, sensor, false, InputManager.InputType.Gamepad) );
		            doubleImages[1].texture = spriteData.GetButtonPrompt(PromptManager.GetButtonPromptId(InputManager.ActionType.Attack1, sensor, false, InputManager.InputType.Gamepad) );
					break;

				// Single-button bindings map Attack to Attack1, Jump to Jump and Strong to
				// Attack2.
				case InputSensor.WolfCallBinding.SpecialAndAttack:
					singlePromptText.SetActive(true);
					doublePromptText.SetActive(false);
					singleImage.texture = spriteData.GetButtonPrompt(PromptManager.GetButtonPromptId(InputManager.ActionType.Attack1, sensor, false, InputManager.InputType.Gamepad) );
					break;

				case InputSensor.WolfCallBinding.SpecialAndJump:
					singlePromptText.SetActive(true);
					doublePromptText.SetActive(false);
					singleImage.texture = spriteData.GetButtonPrompt(PromptManager.GetButtonPromptId(InputManager.ActionType.Jump, sensor, false, InputManager.InputType.Gamepad) );
					break;

                case InputSensor.WolfCallBinding.SpecialAndStrong:
                    singlePromptText.SetActive(true);
                    doublePromptText.SetActive(false);
                    singleImage.texture = spriteData.GetButtonPrompt(PromptManager.GetButtonPromptId(InputManager.ActionType.Attack2, sensor, false, InputManager.InputType.Gamepad));
                    break;
            }
        }
    }    
}
