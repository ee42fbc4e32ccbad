/*
 * Sends the player back to the menu scene with a fade to black when player one presses Attack1,
 * unless a loading screen already exists.
 */
using UnityEngine;

public class CreditsScreen : MonoBehaviour
{
	void Update()
	{
		if(!SceneManagerResource<LoadingScreen>.Exists)
		{
            if (SingletonResource<InputManager>.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Attack1))
			{
				SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.MenuScene, LoadingScreen.Style.OnlyFadeBlack);
			}
		}
	}
}
