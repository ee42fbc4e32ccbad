/*
 * Holds the menu back until a first Accept press. Awake hides the profile panels and the follow-up
 * object. Start loads input mappings, profiles, settings and unlocks, binds a gamepad to player 0
 * and starts asset preloading. Update watches for Accept through Rewired players or through the
 * game's own sensors, flashes the matching button graphic, gives the pressing device to player 0
 * and engages after a 0.25 second delay. Engage sets hasEngaged, activates activateOnComplete and
 * disables this object, and later visits engage without waiting for input.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using UnityEngine.SceneManagement;
using Steamworks;
using Rewired.Data;

public class EngagementMenu : MonoBehaviour {

    public GameObject activateOnComplete;
    public GameObject singleButtonPrompt;
    public GameObject doubleButtonPrompt;
    public GameObject switchButtonPrompt;
    public ButtonFlash keyboardButton1;
    public ButtonFlash keyboardButton2;
    public ButtonFlash gamepadButton;
    public string engagedSoundName = "";
    public string buttonPressSoundName = "";
    public MainMenuIdleVideo idleVideo;
    public Image loadingFader;

    public GameObject xboxProfilePanel;
    public GameObject ps4ProfilePanel;
    public GameObject steamProfilePanel;
    public GameObject switchProfilePanel;

    bool waitingForEngage = false;

    void Awake()
    {
        if (xboxProfilePanel != null)
        {
            xboxProfilePanel.SetActive(false);

        }
        if (ps4ProfilePanel != null)
        {
            ps4ProfilePanel.SetActive(false);
        }
        if (steamProfilePanel != null)
        {
            steamProfilePanel.SetActive(false);
        }
        if (switchProfilePanel != null)
        {
            switchProfilePanel.SetActive(false);
        }

        // The object to show after engaging stays hidden until Engage activates it.
        if (activateOnComplete != null)
        {
            activateOnComplete.SetActive(false);
        }
    }

    // Use this for initialization
    void Start () {
        waitingForEngage = false;
        GlobalVariables.pauseMenuActive = false;
        AIBlackboard.Instance.ClearAll();
        GlobalUtils.IsDeviceLost();
        FullscreenVideoPlayer.GlobalVolumeFactor = 1f;
        DialogSystem.Instance.Init(string.Empty);
        VibrationManager vm = VibrationManager.Instance;

		if (InputManager.Instance != null) {
			Debug.Log ("Loading saved input settings");
            // Mappings are loaded and gamepads cleared only before the first engagement, so
            // returning here later keeps the current assignments.
            if (!GlobalVariables.hasEngaged)
            {
                InputManager.Instance.LoadMappings(false);
                InputManager.Instance.ClearGamepads();
                InputManager.Instance.detectNewInput = true;
            }
			InputManager.Instance.MouseEnabled = false;

            switchButtonPrompt.SetActive(false);
            // The two-button prompt is shown when any gamepad is connected, and the single-button
            // prompt otherwise. switchButtonPrompt is hidden here.
            if (InputManager.Instance.HasGamepadsConnected())
            {
                singleButtonPrompt.SetActive(false);
                doubleButtonPrompt.SetActive(true);
            }
            else
            {
                singleButtonPrompt.SetActive(true);
                doubleButtonPrompt.SetActive(false);
            }

            // Profiles are reloaded only when profile 0 is missing or signed out. The settings and
            // unlocks below read profile 0 afterwards.
            if (Singleton<UserProfilesManager>.Instance.GetProfile(0) == null || !Singleton<UserProfilesManager>.Instance.GetProfile(0).IsUserSignedIn())
            {
                Debug.Log("Main profile missing or not signed in");
                Singleton<UserProfilesManager>.Instance.LoadAll();
            }
            SteamFriends.ClearRichPresence();
            GlobalUtils.LoadSettingsFromProfile(Singleton<UserProfilesManager>.Instance.GetProfile(0));
            UnlockManager.Instance.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0));

            if (InputManager.Instance.IsUsingRewired)
            {
                // Under Rewired, saved controller data is loaded through the UserDataStore on the
                // same object as the Rewired InputManager, when both are present.
                Rewired.InputManager riManager = InputManager.Instance.RewiredInputManager.GetComponent<Rewired.InputManager>();
                if(riManager != null)
                {
                    UserDataStore uds = riManager.GetComponent<UserDataStore>();
                    if(uds != null)
                    {
                        uds.Load();
                    }
                }
            }

            if (!MenuMusicManager.Exists)
            {
                MenuMusicManager mmm = MenuMusicManager.Instance;
            }

            // Without Rewired, and when player 0 has no gamepad, the first recognised gamepad not
            // already held by sensor 1 or higher is forced onto sensor 0. Example: types [Unknown,
            // known, known], with sensor 1 holding gamepad 1, skips index 1 and forces gamepad 2.
            // gamepadCount only decides whether any candidate exists.
            if (!InputManager.Instance.IsUsingRewired && InputManager.Instance.GetSensor(0).GamepadNum < 0)
            {
                //force first detected gamepad to the player
                int gamepadCount = 0;
                InputManager.GamepadType[] types = InputManager.Instance.DetectGamepadTypes();
                if (types != null)
                {
                    for (int i = 0; i < types.Length; i++)
                    {
                        if (types[i] != InputManager.GamepadType.Unknown)
                        {
                            gamepadCount++;
                        }
                    }
                    if (gamepadCount > 0)
                    {
                        for(int i = 0; i < types.Length; i++)
                        {
                            if (types[i] != InputManager.GamepadType.Unknown)
                            {
                                bool isForced = false;
                                for (int p = 1; p < InputManager.Instance.SensorCount; p++)
                                {
                                    if (InputManager.Instance.GetSensor(p).GamepadNum == i)
                                    {
                                        isForced = true;
                                    }
                                }
                                if (!isForced)
                                {
                                    Debug.Log("Engagement: auto-forcing player 1 to use gamepad " + i);
                                    InputManager.Instance.ForceGamepadToSensor(0, i);
                                    // Stops after the first assignment, so player 0 gets exactly
                                    // one gamepad.
                                    break;
                                }
                                else
                                {
                                    Debug.Log("Engagement: gamepad is already in use by another player");
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Engagement: no known gamepads connected!");
                    }
                }
            }

            if (steamProfilePanel != null)
            {
                steamProfilePanel.SetActive(true);
            }
        }
        bool immediate = false;
        // Preloading starts only if it is neither running nor finished, so returning here does not
        // restart it. immediate is false.
        if (!AssetLoadManager.Instance.IsLoading && !AssetLoadManager.Instance.IsDone)
        {
            AssetLoadManager.Instance.StartPreload(immediate);
        }

        GameObject cursorData = Resources.Load<GameObject> ("CursorPrefabData");
		if (cursorData != null)
        {
			Cursor.SetCursor (cursorData.GetComponent<CursorPrefabData> ().mainMenuCursor, Vector2.zero, CursorMode.Auto);
		}
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
        // Shadows are switched off on this screen when the camera system has them on.
        if (CameraSystem.Instance != null && CameraSystem.Instance.ShadowsEnabled)
        {
            CameraSystem.Instance.ShadowsEnabled = false;
        }
        if (LeaderboardManager.Instance.Initialized == false)
        {
            LeaderboardManager.Instance.Initialize();
        }

        // This runs even without an InputManager, after the possible profile reload above.
        UnlockManager.Instance.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0));
        ModelessPopup.Instance.ClearMessages(true);
	}

    void Update()
    {
        Shader.SetGlobalFloat("_GlobalTime", Time.time);
        // While the idle video plays, all engagement input is ignored.
        if(idleVideo != null && idleVideo.videoPlayer.gameObject.activeSelf)
        {
            return;
        }
        if (!waitingForEngage)
        {
            // The Rewired path applies only before the first engagement and with no forced menu
            // state. Otherwise the sensor path or the immediate Engage below is used.
            if (InputManager.Instance.IsUsingRewired && !GlobalVariables.hasEngaged && GlobalVariables.forceMainMenuState < 0)
            {
                int rewiredPlayer = -1;
                bool isGamepad = false;
                // The lowest-index Rewired player pressing Accept this frame wins, and a left
                // mouse click with no Accept falls back to player 0. The device type comes from
                // that player's last active controller, where Joystick counts as a gamepad.
                for (int i = 0; i < Rewired.ReInput.players.playerCount; i++)
                {
                    if (Rewired.ReInput.players.GetPlayer(i).GetButtonDown("Accept"))
                    {
                        rewiredPlayer = i;
                        Rewired.Controller lastController = Rewired.ReInput.players.GetPlayer(i).controllers.GetLastActiveController();
                        isGamepad = lastController != null && lastController.type == Rewired.ControllerType.Joystick;
                        break;
                    }
                }
                if (rewiredPlayer < 0 && Input.GetMouseButtonDown(0))
                {
                    rewiredPlayer = 0;
                    Rewired.Controller lastController = Rewired.ReInput.players.GetPlayer(rewiredPlayer).controllers.GetLastActiveController();
                    isGamepad = lastController != null && lastController.type == Rewired.ControllerType.Joystick;
                }
                if (rewiredPlayer >= 0)
                {
                    if (isGamepad)
                    {
                        gamepadButton.Flash();
                    }
                    else
                    {
                        keyboardButton1.Flash();
                        keyboardButton2.Flash();
                    }
                    if (!string.IsNullOrEmpty(buttonPressSoundName))
                    {
                        MasterAudio.PlaySoundAndForget(buttonPressSoundName);
                    }
                    Debug.Log("Assigning rewired player " + rewiredPlayer + " to player 0");
                    InputManager.Instance.GetSensor(0).LoadDefaultMappings(null, rewiredPlayer);
                    // Sensor 1 gets the lowest-index Rewired player other than the one that
                    // pressed. Example: with four players, player 2 pressing gives sensor 0 player
                    // 2 and sensor 1 player 0, while player 0 pressing gives sensor 1 player 1.
                    for (int i = 0; i < Rewired.ReInput.players.playerCount; i++)
                    {
                        if (i != rewiredPlayer)
                        {
                            InputManager.Instance.GetSensor(1).LoadDefaultMappings(null, i);
                            break;
                        }
                    }
                    // waitingForEngage blocks further presses until DelayedEngage runs, so one
                    // press cannot schedule two engagements.
                    waitingForEngage = true;
                    StartCoroutine(DelayedEngage(0.25f));
                }
            }
            else if (InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Accept) || Input.GetMouseButtonDown(0))
            {
                // A negative LastActionSensor falls back to sensor 0. A mouse click never counts
                // as gamepad input, even when the sensor's last input was a gamepad.
                int sensorIndex = InputManager.Instance.LastActionSensor;
                InputSensor sensor = (sensorIndex >= 0) ? InputManager.Instance.GetSensor(sensorIndex) : InputManager.Instance.GetSensor(0);
                bool isGamepad = sensor.LastInput == InputManager.InputType.Gamepad && !Input.GetMouseButtonDown(0);
                if (isGamepad)
                {
                    gamepadButton.Flash();
                }
                else
                {
                    keyboardButton1.Flash();
                    keyboardButton2.Flash();
                }
                if (!string.IsNullOrEmpty(buttonPressSoundName))
                {
                    MasterAudio.PlaySoundAndForget(buttonPressSoundName);
                }
                // When a gamepad on another sensor pressed Accept, that gamepad moves to sensor 0,
                // and sensor 0's old gamepad, if any, goes to the pressing sensor. Example: sensor
                // 0 on gamepad 1 and sensor 2 on gamepad 0 end with sensor 0 on 0 and sensor 2 on
                // 1.
                if(sensorIndex > 0 && isGamepad)
                {
                    int j1Gamepad = InputManager.Instance.GetSensor(0).GamepadNum;
                    int j2Gamepad = InputManager.Instance.GetSensor(sensorIndex).GamepadNum;
                    Debug.Log("Reassigning gamepads " + j2Gamepad + " and " + j1Gamepad);
                    InputManager.Instance.ForceGamepadToSensor(0, j2Gamepad);
                    if(j1Gamepad >= 0)
                    {
                        InputManager.Instance.ForceGamepadToSensor(sensorIndex, j1Gamepad);
                    }
                }
                waitingForEngage = true;
                StartCoroutine(DelayedEngage(0.25f));

            }
            else if(GlobalVariables.hasEngaged || GlobalVariables.forceMainMenuState >= 0)
            {
                Engage();
            }
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus && GlobalUtils.IsDeviceLost())
        {
            Debug.Log("Rebuilding sprites...");
            if(CameraSystem.Instance != null)
            {
                CameraSystem.Instance.ForceResetRendering();
            }
            StartCoroutine(DelayedForceRebuild());
        }
    }

    IEnumerator DelayedForceRebuild()
    {
        yield return null;
        GlobalUtils.ForceRebuildSprites();
    }

    IEnumerator DelayedEngage(float delay)
    {
        yield return new WaitForSeconds(delay);
        waitingForEngage = false;
        Engage();
    }

    /// <summary>
    /// Setting hasEngaged makes later visits skip the Accept wait through the immediate branch in
    /// Update, and skip the mapping reset in Start. Deactivating this object stops its Update and
    /// any running coroutines.
    /// </summary>
    void Engage()
    {
		InputManager.Instance.MouseEnabled = false;
        GlobalVariables.hasEngaged = true;
		if (activateOnComplete != null)
        {
			activateOnComplete.SetActive(true);
		}
		gameObject.SetActive (false);
    }
}
