/*
 * Prepares the expo main menu: clears AI blackboard data, loads input mappings, disables the
 * mouse, records this menu scene and unpauses time.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using WellFired;

public class MainMenuExpoController : MonoBehaviour
{
	void Start()
	{
		AIBlackboard.Instance.ClearAll();
		
		// Load the input settings
		Debug.Log("Loading saved input settings");
		SingletonResource<InputManager>.Instance.LoadMappings(false);
		SingletonResource<InputManager>.Instance.MouseEnabled = false;
		GlobalVariables.menuScene = "MainMenuExpo";
		GlobalVariables.pauseMenuActive = false;
		Time.timeScale = 1.0f;
	}
}
