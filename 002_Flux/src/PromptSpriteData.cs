/*
 * Finds a button prompt texture by its asset name, or returns null when none matches.
 */
using UnityEngine;

public class PromptSpriteData : MonoBehaviour
{
	public Texture[] buttonPrompts;

	public Texture GetButtonPrompt(string promptId)
	{
		for (int i = 0; i < buttonPrompts.Length; i++)
		{
			// Null slots are skipped, and the first texture whose name equals promptId is
			// returned.
			if (!object.ReferenceEquals(buttonPrompts[i], null) && buttonPrompts[i].name == promptId)
			{
				return buttonPrompts[i];
			}
		}

		return null;
	}
}
