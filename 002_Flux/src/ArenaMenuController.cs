/*
 * Drives the arena selection menu through Intro, Idle, Outro and Loading states. Start plays the
 * intro sequences and menu sounds, clears the AI blackboard, reloads saved input mappings and
 * unpauses time. A button callback records the chosen arena and moves to Outro. Update then plays
 * the load sequence, or loads the scene directly when none is set. OnLoadPlayLevel hands the scene
 * to the loading screen and enters Loading.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using WellFired;

public class ArenaMenuController : MonoBehaviour
{
	public enum MenuState
	{
		Intro,
		Idle,
		Outro,
		Loading
	}

	public string[] arenaScenes;

	public bool playSequences = true;

	public USSequencer[] autoPlaySequences;

	public USSequencer playLoadSequence;

	public UIOptionsList uiOptions;

	public string[] menuSoundGroups;

	private MenuState currentState;

	private InputManager.InputType lastDetectInput = InputManager.InputType.LastType;

	private int arenaToLoad;

	private void Start()
	{
		currentState = MenuState.Intro;
		if (playSequences)
		{
			for (int i = 0; i < autoPlaySequences.Length; i++)
			{
				autoPlaySequences[i].Play();
			}
		}
		AIBlackboard.Instance.ClearAll();
		Debug.Log("Loading saved input settings");
		SingletonResource<InputManager>.Instance.LoadMappings(false);
		GlobalVariables.pauseMenuActive = false;
		Time.timeScale = 1f;
		for (int j = 0; j < menuSoundGroups.Length; j++)
		{
			MasterAudio.PlaySound(menuSoundGroups[j]);
		}
	}

	private void Update()
	{
		// Intro lasts a single Update before becoming Idle.
		if (currentState == MenuState.Intro)
		{
			currentState = MenuState.Idle;
			return;
		}
		if (currentState == MenuState.Outro)
		{
			if (playLoadSequence != null)
			{
				playLoadSequence.Play();
			}
			else
			{
				Application.LoadLevel(arenaScenes[arenaToLoad]);
			}
		}
	}

	private void ExecuteCurrentItem()
	{
		if (uiOptions.CurrentIndex == 0)
		{
		}
	}

	public void OnArena1Clock()
	{
		LoadArena(0);
	}

	public void OnArena2Clock()
	{
		LoadArena(1);
	}

	public void OnArena3Clock()
	{
		LoadArena(2);
	}

	public void OnArena4Clock()
	{
		LoadArena(3);
	}

	public void OnExitClick()
	{
		Exit();
	}

	private void LoadArena(int index)
	{
		if (!StartupDataLoader.Instance.IsLoading)
		{
			// Only the first pick counts: once in Outro or Loading the chosen index is locked,
			// though the click sounds still play whenever startup data is not loading.
			if (currentState != MenuState.Outro && currentState != MenuState.Loading)
			{
				arenaToLoad = index;
				currentState = MenuState.Outro;
			}
			MasterAudio.PlaySound("Cinematic_Low_Hit_01");
			MasterAudio.PlaySound("01_Large_Swoosh_Normal");
		}
	}

	private void Exit()
	{
		// Quitting happens only in the Windows and macOS standalone players; on every other
		// platform this does nothing.
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			Application.Quit();
		}
	}

	public void OnLoadPlayLevel()
	{
		SceneManagerResource<LoadingScreen>.Instance.LoadLevel(arenaScenes[arenaToLoad]);
		// Update has no branch for Loading, so from here on it stops acting on the Outro state.
		currentState = MenuState.Loading;
	}
}
