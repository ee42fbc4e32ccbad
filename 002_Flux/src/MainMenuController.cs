/*
 * Runs the main menu as a small state machine. Start plays the intro sequences and menu sounds,
 * resets shared game and input state, and shows the main panel, and Update leaves Intro on the
 * first frame. Button handlers swap panels through ShowPanel, or store a scene name and enter
 * Outro, where Update plays the load sequence or loads the scene directly. OnLoadPlayLevel hands
 * the stored scene to the loading screen and moves to Loading, after which clicks are ignored.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using WellFired;

public class MainMenuController : MonoBehaviour
{
    public enum MenuState
    {
        Intro,
        Idle,
        Outro,
        Loading
    }
    public USSequencer[] autoPlaySequences;

    public USSequencer playLoadSequence;

    public string[] menuSoundGroups;

    public GameObject mainPanel;

    public GameObject optionCategoriesPanel;

    public GameObject graphicsOptionsPanel;

    public GameObject soundOptionsPanel;

    public GameObject gameplayOptionsPanel;
    
    public GameObject inputOptionsPanel;
    public GameObject keyboardOptionsPanel;
    public GameObject gamepadOptionsPanel;

    public GameObject continuePanel;

    public GameObject difficultyPanel;

    public string campaignScene = string.Empty;

    public string arenaScene = string.Empty;

    public bool playSequences = true;

    MenuState currentState;

    /// <summary>
    /// Starts at LastType, so the first sensor reading that differs from it gets logged.
    /// </summary>
    InputManager.InputType lastDetectInput = InputManager.InputType.LastType;

    /// <summary>
    /// Set by the campaign or arena handler before entering Outro, and read by Update and
    /// OnLoadPlayLevel.
    /// </summary>
    string sceneToLoad = string.Empty;

    void Start()
    {
        currentState = MenuState.Intro;
        
        if (playSequences)
        {
            for (int i = 0; i < autoPlaySequences.Length; i++)
            {
                autoPlaySequences [i].Play();
            }
        }

        AIBlackboard.Instance.ClearAll();

        // Load the input settings
        Debug.Log("Loading saved input settings");
        SingletonResource<InputManager>.Instance.LoadMappings(false);
        SingletonResource<InputManager>.Instance.MouseEnabled = false;
        // Resets the pause flag and time scale so the menu runs unpaused even if it was entered
        // with them set.
        GlobalVariables.pauseMenuActive = false;
        Time.timeScale = 1.0f;

	    for (int i = 0; i < menuSoundGroups.Length; i++)
	    {
		    MasterAudio.PlaySound(menuSoundGroups[i]);
	    }

        ShowPanel(mainPanel);
    }
    
    void Update()
    {
        if (currentState == MenuState.Intro)
        {
            currentState = MenuState.Idle;
        }
        else if (currentState == MenuState.Outro)
        {
            // Play is issued on every frame spent in Outro. The state only leaves Outro when
            // OnLoadPlayLevel sets Loading.
            if (playLoadSequence != null)
            {
                playLoadSequence.Play();
            }
            else
            {
                Application.LoadLevel(sceneToLoad);
            }
        }
        else if (currentState == MenuState.Idle)
        {
            if (SingletonResource<InputManager>.Instance.SensorCount > 0 && SingletonResource<InputManager>.Instance.GetSensor(0).LastInput != lastDetectInput)
            {
                // Records and logs whenever sensor 0 reports a different input type than last
                // seen.
                lastDetectInput = SingletonResource<InputManager>.Instance.GetSensor(0).LastInput;
                Debug.Log("Detected input: " + SingletonResource<InputManager>.Instance.GetSensor(0).LastInput);
            }

            // New-input detection is off while the input options panel is open.
            SingletonResource<InputManager>.Instance.detectNewInput = !inputOptionsPanel.activeSelf;
        }
        else if (currentState == MenuState.Loading)
        {

        }
    }

    public void OnMainClick()
    {
        // Each panel and mode handler does nothing while startup data is loading or once a scene
        // has been chosen.
        if (StartupDataLoader.Instance.IsLoading)
            return;

        if (currentState != MenuState.Outro && currentState != MenuState.Loading)
        {
            ShowPanel(mainPanel);
        }
    }

    public void OnOptionsClick()
    {
        if (StartupDataLoader.Instance.IsLoading)
            return;

        if (currentState != MenuState.Outro && currentState != MenuState.Loading)
        {
            ShowPanel(optionCategoriesPanel);
        }
    }

    public void OnInputOptionsClick()
    {
        if (StartupDataLoader.Instance.IsLoading)
            return;

        if (currentState != MenuState.Outro && currentState != MenuState.Loading)
        {
            ShowPanel(inputOptionsPanel);
        }
    }

    public void OnKeyboardOptionsClick()
    {
        if (StartupDataLoader.Instance.IsLoading)
            return;

        if (currentState != MenuState.Outro && currentState != MenuState.Loading)
        {
            ShowPanel(keyboardOptionsPanel);
        }
    }

    public void OnGamepadOptionsClick()
    {
        if (StartupDataLoader.Instance.IsLoading)
            return;

        if (currentState != MenuState.Outro && currentState != MenuState.Loading)
        {
            ShowPanel(gamepadOptionsPanel);
        }
    }

    public void OnCampaignClick()
    {
        if (StartupDataLoader.Instance.IsLoading)
            return;

        if (currentState != MenuState.Outro && currentState != MenuState.Loading)
        {
            sceneToLoad = campaignScene;
            // Entering Outro makes Update start the load on the next frame.
            currentState = MenuState.Outro;
        }
    }

    public void OnArenaClick()
    {
        if (StartupDataLoader.Instance.IsLoading)
            return;

        if (currentState != MenuState.Outro && currentState != MenuState.Loading)
        {
            sceneToLoad = arenaScene;
            currentState = MenuState.Outro;
        }
    }

    public void OnExitClick()
    {
        // Quitting is only attempted in the standalone Windows and macOS players.
        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Application.Quit();
        }
    }

    void ShowPanel(GameObject panel)
    {
        // Deactivates all ten menu panels and then activates the given one, so exactly one shows
        // when the argument is among them.
        mainPanel.SetActive(false);
        graphicsOptionsPanel.SetActive(false);
        soundOptionsPanel.SetActive(false);
        inputOptionsPanel.SetActive(false);
        keyboardOptionsPanel.SetActive(false);
        gamepadOptionsPanel.SetActive(false);
        gameplayOptionsPanel.SetActive(false);
        optionCategoriesPanel.SetActive(false);
        continuePanel.SetActive(false);
        difficultyPanel.SetActive(false);

        panel.SetActive(true);
    }

    public void OnLoadPlayLevel()
    {
		SceneManagerResource<LoadingScreen>.Instance.LoadLevel(sceneToLoad, LoadingScreen.Style.FadeToLoadScreen);
		// This is the only method that moves the menu from Outro to Loading, which ends Update's
		// Outro handling and blocks the click handlers.
		currentState = MenuState.Loading;
    }
}
