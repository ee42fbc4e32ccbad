/*
 * Loads gamepad binding definitions, owns two per-player input sensors and answers game-wide
 * action queries by combining what those sensors report. Awake reads "gamepad" binding files from
 * the persistent data folder and then from Resources, and keeps one matching binding with an empty
 * id as the fallback. It then finds or creates the Rewired manager and builds the sensors with
 * their default and saved mappings. Each frame, Update advances the sensors and tracks mouse
 * movement. Without Rewired, it also uses Unity joystick names and button key codes to assign pads
 * to free sensors and to drop pads that have disconnected. A sensor's GamepadNum of -1 means no
 * pad is assigned, and the detection, disconnect and query code all depend on that.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InputManager : SingletonResource<InputManager> {
    public const string RewiredManagerPrefab = "RewiredInputManager";

    /// <summary>
    /// Raised with (gamepad index, player number) whenever a pad is bound to a sensor, whether by a
    /// button press or by ForceGamepadToSensor.
    /// </summary>
    public event Action<int, int> OnGamepadDetected;
    public event Action<Vector3> OnMouseMoved;

    public enum GamepadType {
        Xbox360 = 0,
        XboxOne = 1,
        PS4 = 2,
        Switch = 3,
        Unknown = 4
    }

    public enum InputType {
        Keyboard = 0,
        Gamepad = 1,
        LastType = 2
    }

    public enum ActionMappingType {
        Keyboard = 0,
        Mouse = 1,
        Axis = 2,
        Button = 3
    }

    public enum ActionType {
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3,
        Jump = 4,
        Attack1 = 5,    // primary
        Attack2 = 6,    // secondary
        Special = 7,
        Menu = 8,
        Cancel = 9,
        Dash = 10,
        Block = 11,
        Previous = 12,
        Next = 13,
        Rage = 14,
        Accept = 15,
        Interact = 16,
        LastAction = 17
    }

    public enum AxisAccessMethod {
        First,
        Highest,
        Average
    }

    [Serializable]
    public class ActionMapping {
        public KeyCode key;
        public int button;
        public int axis;
        public bool axisNegative;
        public int mouseButton;
        public ActionMapping alternateMapping;  // just a simple alternating mapping for now

        /// <summary>
        /// Every slot starts unused. axisNegative stays false until an axis mapping sets it.
        /// </summary>
        public ActionMapping() {
            this.mouseButton = -1;
            this.key = KeyCode.None;
            this.button = -1;
            this.axis = -1;
        }
        public static ActionMapping CreateKeyMapping(KeyCode code) {
            return new ActionMapping() {
                key = code,
                mouseButton = -1,
                button = -1,
                axis = -1
            };
        }
        public static ActionMapping CreateButtonMapping(int button) {
            return new ActionMapping() {
                button = button,
                key = KeyCode.None,
                mouseButton = -1,
                axis = -1
            };
        }
        public static ActionMapping CreateAxisMapping(int axis, bool negative) {
            return new ActionMapping() {
                axis = axis,
                axisNegative = negative,
                key = KeyCode.None,
                mouseButton = -1,
                button = -1
            };
        }
        public static ActionMapping CreateMouseMapping(int button) {
            return new ActionMapping() {
                mouseButton = button,
                key = KeyCode.None,
                button = -1,
                axis = -1
            };
        }
        /// <summary>
        /// Use a new mapping along with an old to create a mix of the two
        /// </summary>
        /// <param name="oldMapping"></param>
        /// <param name="newMapping"></param>
        /// <returns></returns>
        public static ActionMapping MixMapping(ActionMapping oldMapping, ActionMapping newMapping) {
            ActionMapping am = new ActionMapping();
            am.key = oldMapping.key;
            am.mouseButton = oldMapping.mouseButton;
            am.button = oldMapping.button;
            am.axis = oldMapping.axis;
            am.axisNegative = oldMapping.axisNegative;
            if (newMapping.key != KeyCode.None)
                am.key = newMapping.key;
            if (newMapping.mouseButton >= 0)
                am.mouseButton = newMapping.mouseButton;
            if (newMapping.button >= 0)
                am.button = newMapping.button;
            if (newMapping.axis >= 0) {
                am.axis = newMapping.axis;
                am.axisNegative = newMapping.axisNegative;
            }
            return am;
        }
        /// <summary>
        /// Compares only the first slot this instance uses, checked in the order key, mouse,
        /// button, axis. If this mapping has key A and button 3, another mapping with key A and
        /// button 7 counts as equal. Only when no other slot is used are the axis and its sign
        /// compared.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is ActionMapping) {
                ActionMapping am = (ActionMapping)obj;
                if (key != KeyCode.None)
                    return key == am.key;
                if (mouseButton >= 0)
                    return mouseButton == am.mouseButton;
                if (button >= 0)
                    return button == am.button;
                return axis == am.axis && axisNegative == am.axisNegative;
            }
            return base.Equals(obj);
        }
        public override string ToString() {
            return "Axis " + axis + "; Button " + button + "; Key " + key + "; Mouse " + mouseButton;
        }
        public bool IsKey {
            get { return key != KeyCode.None; }
        }
        public bool IsMouseButton {
            get { return mouseButton >= 0; }
        }
        public bool IsButton {
            get { return button >= 0; }
        }
        public bool IsAxis {
            get { return axis >= 0; }
        }
        public bool IsEmpty {
            get { return key == KeyCode.None && mouseButton < 0 && button < 0 && axis < 0; }
        }
    }

    /// <summary>
    /// Copied into each sensor only when it is created in Awake, so changing it later does not
    /// reach the existing sensors.
    /// </summary>
    public float axisDeadZone = 0.1f;
    /// <summary>
    /// Seconds of unscaled time between disconnect checks, which run only when Rewired is absent.
    /// </summary>
    public float detectGamepadDisconnectCooldown = 0.5f;
    /// <summary>
    /// Turns automatic pad assignment on button press on or off when Rewired is absent.
    /// </summary>
    public bool detectNewInput = true;

    private List<InputSensor> sensors = new List<InputSensor>();
    /// <summary>
    /// Every loaded binding that did not become the fallback. The list is in load order: persistent
    /// files first, then Resources assets, and FindGamepadBinding returns the first match in that
    /// order.
    /// </summary>
    private List<InputBinding> bindings = new List<InputBinding>();
    private InputBinding fallbackBinding;

    private float detectGamepadDisconnectTime;
    private float detectNewGampadTime;

    private Vector3 lastMousePos = Vector3.zero;
    private Vector3 deltaMousePos = Vector3.zero;
    private bool trackMouse;

    /// <summary>
    /// Set by LoadMappings only. Awake loads mappings itself without setting it, so the first
    /// LoadMappings call still reloads.
    /// </summary>
    private bool hasLoadedMappings;

    private GameObject rewiredInputManager;

    /// <summary>
    /// Joystick names from Unity's input, refreshed by DetectGamepad at most every half second of
    /// real time.
    /// </summary>
    private string[] cachedGamepadNames;
    private float lastRefreshGamepadTime;   // for testing

    public static string[][] _AxisNames = new string[][] {
        // Joystick 1 axes
        new string[] { "Joystick1_1", "Joystick1_2", "Joystick1_3", "Joystick1_4", "Joystick1_5", "Joystick1_6", "Joystick1_7", "Joystick1_8", "Joystick1_9", "Joystick1_10" },
        // Joystick 2 axes
        new string[] { "Joystick2_1", "Joystick2_2", "Joystick2_3", "Joystick2_4", "Joystick2_5", "Joystick2_6", "Joystick2_7", "Joystick2_8", "Joystick2_9", "Joystick2_10" },
        // Joystick 3 axes
        new string[] { "Joystick3_1", "Joystick3_2", "Joystick3_3", "Joystick3_4", "Joystick3_5", "Joystick3_6", "Joystick3_7", "Joystick3_8", "Joystick3_9", "Joystick3_10" },
        // Joystick 4 axes
        new string[] { "Joystick4_1", "Joystick4_2", "Joystick4_3", "Joystick4_4", "Joystick4_5", "Joystick4_6", "Joystick4_7", "Joystick4_8", "Joystick4_9", "Joystick4_10" }
    };

    /// <summary>
    /// Everything here runs once, before the singleton is used. The bindings have to be loaded
    /// before the sensors are built, because each sensor reads the bindings list in
    /// LoadDefaultMappings.
    /// </summary>
    void Awake() {
        Debug.Log("=== Running input on " + SystemInfo.operatingSystem + " ===");
        string[] files;
        files = Directory.GetFiles(Application.persistentDataPath);
        for (int i = 0; i < files.Length; i++) {
            // Any file whose name without extension starts with "gamepad" is parsed as a binding.
            // Files that fail to load are skipped.
            if (Path.GetFileNameWithoutExtension(files[i]).StartsWith("gamepad")) {
                Debug.Log("Reading from " + Path.GetFileName(files[i]));
                FileStream fs = File.OpenRead(files[i]);
                InputBinding ib = new InputBinding();
                if (ib.Load(new StreamReader(fs))) {
                    // A binding with an empty id for the current platform is a fallback candidate.
                    // A later candidate replaces an earlier one, so a fallback from Resources
                    // overrides one from the persistent folder. Bindings with an empty id for
                    // another platform fall through to the regular list.
                    if (string.IsNullOrEmpty(ib.id) && ib.HasPlatform(Application.platform)) {
                        if (string.IsNullOrEmpty(ib.osRegexPattern)) {
                            // can only be one of these default bindings
                            fallbackBinding = ib;
                        } else {
                            // OS-specific regex pattern
                            Regex r = new Regex(ib.osRegexPattern);
                            Match m = r.Match(SystemInfo.operatingSystem);
                            if (m.Success) {
                                Debug.Log("Loaded fallback binding");
                                fallbackBinding = ib;
                            }
                        }
                    } else {
                        bindings.Add(ib);
                    }
                }
                fs.Close();
            }
        }
        // load default mapping from resources
        for (int i = 0; i < 1000; i++) {
            UnityEngine.Object resource = Resources.Load("gamepad" + i);
            if (resource == null)
                break;
            TextAsset textAsset = (TextAsset)resource;
            InputBinding ib = new InputBinding();
            if (ib.Load(new StringReader(textAsset.text))) {
                if (string.IsNullOrEmpty(ib.id) && ib.HasPlatform(Application.platform)) {
                    if (string.IsNullOrEmpty(ib.osRegexPattern)) {
                        fallbackBinding = ib;
                    } else {
                        Regex r = new Regex(ib.osRegexPattern);
                        Match m = r.Match(SystemInfo.operatingSystem);
                        if (m.Success) {
                            Debug.Log("Loaded fallback binding");
                            fallbackBinding = ib;
                        }
                    }
                } else {
                    bindings.Add(ib);
                }
            }
        }
        trackMouse = true;

        // An existing Rewired manager is reused. Otherwise the prefab is instantiated, and if the
        // prefab is missing the field stays null and the Unity joystick paths are used instead.
        if (rewiredInputManager == null) {
            Rewired.InputManager rewiredInstance = FindObjectOfType<Rewired.InputManager>();
            if (rewiredInstance == null) {
                Debug.Log("Creating rewired input manager");
                GameObject rewiredPrefab = Resources.Load<GameObject>(RewiredManagerPrefab);
                if (rewiredPrefab != null) {
                    rewiredInputManager = Instantiate(rewiredPrefab);
                } else {
                    Debug.LogError("Failed to create rewired input manager");
                }
            } else {
                Debug.Log("Rewired already exists");
                rewiredInputManager = rewiredInstance.gameObject;
            }
        }
        // create two sensors
        for (int i = 0; i < 2; i++) {
            InputSensor sensor = new RewiredInputSensor();
            sensor.playerNum = i;
            sensor.profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
            sensor.axisDeadZone = axisDeadZone;
            sensor.LoadDefaultMappings(bindings, i);
            sensor.LoadMappings();
            sensors.Add(sensor);
        }

        // Removed again in OnDestroy, so a destroyed manager no longer gets scene callbacks.
        SceneManager.sceneLoaded += OnSceneWasLoaded;
    }

    /// <summary>
    /// Uses unscaled time, so detection and disconnect checks keep running when the time scale is
    /// zero.
    /// </summary>
    private void Update() {
        if (rewiredInputManager == null) {
            detectGamepadDisconnectTime += Time.unscaledDeltaTime;
            if (detectGamepadDisconnectTime > detectGamepadDisconnectCooldown) {
                detectGamepadDisconnectTime = 0f;
                for (int i = 0; i < sensors.Count; i++) {
                    if (sensors[i].GamepadNum >= 0) {
                        CheckDisconnectedGamepads(sensors[i]);
                    }
                }
            }
        }
        detectNewGampadTime += Time.unscaledDeltaTime;
        for (int i = 0; i < sensors.Count; i++) {
            // Only sensors without a pad that allow assignment listen for a new pad. Sensors are
            // visited in index order, so if a press is seen in the same frame, sensor 0 claims the
            // pad before sensor 1 can.
            if (rewiredInputManager == null && detectNewInput && sensors[i].GamepadNum < 0 && sensors[i].canAssignGamepad) {
                DetectGamepad(sensors[i]);
            }
            sensors[i].Update();
        }
        if (trackMouse) {
            // The delta is measured every frame. The event fires only when the cursor has moved at
            // least one pixel on x or y, so sub-pixel jitter is ignored.
            deltaMousePos = Input.mousePosition - lastMousePos;
            lastMousePos = Input.mousePosition;
            if (OnMouseMoved != null) {
                if (Mathf.Abs(deltaMousePos.x) >= 1.0f || Mathf.Abs(deltaMousePos.y) >= 1.0f) {
                    OnMouseMoved(deltaMousePos);
                }
            }
        }
    }

    public override void OnDestroy() {
        SceneManager.sceneLoaded -= OnSceneWasLoaded;
        base.OnDestroy();
    }

    /// <summary>
    /// Every non-null sensor has ClearInputs called after each scene load, in both single and
    /// additive mode.
    /// </summary>
    void OnSceneWasLoaded(Scene scene, LoadSceneMode loadMode) {
        for (int i = 0; i < sensors.Count; i++) {
            if (sensors[i] != null) {
                sensors[i].ClearInputs();
            }
        }
    }

    /// <summary>
    /// Unassigns every sensor. Without Rewired, Update then lets the next button press on any pad
    /// claim a sensor again.
    /// </summary>
    public void ClearGamepads() {
        for (int i = 0; i < sensors.Count; i++) {
            sensors[i].GamepadNum = -1;
        }
    }

    public void RefreshGamepads() {
    }

    /// <summary>
    /// Counts only sensors that currently have a pad assigned, so a stale GamepadType on an
    /// unassigned sensor is ignored.
    /// </summary>
    public bool HasGamepadType(GamepadType gamepadType) {
        for (int i = 0; i < sensors.Count; i++) {
            if (sensors[i].GamepadNum >= 0 && sensors[i].GamepadType == gamepadType) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Prefixes a key for this manager, so that "Jump" becomes "__InputManager_Jump".
    /// </summary>
    public static string GetPrefKey(string key) {
        return "__InputManager_" + key;
    }

    #region "Properties"

    public bool TrackMouse {
        get { return trackMouse; }
    }

    public Vector3 MouseDelta {
        get { return deltaMousePos; }
    }

    public int SensorCount {
        get { return sensors.Count; }
    }

    public List<InputBinding> Bindings {
        get { return bindings; }
    }

    public InputBinding FallbackBinding {
        get { return fallbackBinding; }
    }

    public bool IsUsingRewired {
        get { return rewiredInputManager != null; }
    }

    public GameObject RewiredInputManager {
        get { return rewiredInputManager; }
    }

    /// <summary>
    /// The getter reads sensor 0 only, and false when there are no sensors. The setter writes every
    /// sensor.
    /// </summary>
    public bool MouseEnabled {
        get {
            return sensors.Count > 0 ? sensors[0].mouseEnabled : false;
        }
        set {
            for (int i = 0; i < sensors.Count; i++) {
                sensors[i].mouseEnabled = value;
            }
        }
    }

    /// <summary>
    /// Returns the index of the sensor with the largest LastActionTime. Ties go to the lower index
    /// because the comparison is strict. The result is -1 when there are no sensors or no sensor's
    /// time is above -1.
    /// </summary>
    public int LastActionSensor {
        get {
            int recentSensor = -1;
            float recentTime = -1.0f;
            for (int i = 0; i < sensors.Count; i++) {
                if (sensors[i].LastActionTime > recentTime) {
                    recentSensor = i;
                    recentTime = sensors[i].LastActionTime;
                }
            }
            return recentSensor;
        }
    }

    #endregion "Properties"

    #region "Sensor Input"

    /// <summary>
    /// Get the sensor for the given player
    /// </summary>
    /// <param name="playerNum"></param>
    /// <returns></returns>
    public InputSensor GetSensor(int playerNum) {
        if (playerNum >= 0 && playerNum < sensors.Count) {
            return sensors[playerNum];
        }
        return null;
    }

    /// <summary>
    /// Rebuilds each sensor's mappings from the bindings list and then applies its saved mappings,
    /// in that order. Reversing the order would let the defaults overwrite the saved ones.
    /// </summary>
    public void LoadMappings(bool forceReload = false) {
        if (!forceReload && hasLoadedMappings) return;
        for (int i = 0; i < sensors.Count; i++) {
            sensors[i].LoadDefaultMappings(bindings, i);
            sensors[i].LoadMappings();
        }
        hasLoadedMappings = true;
    }

    /// <summary>
    /// Returns true if the specified action button is being pressed (including hold)
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    public bool GetActionActive(ActionType action) {
        // True if any sensor reports the action, so all players' inputs are pooled.
        for (int i = 0; i < sensors.Count; i++) {
            if (sensors[i].GetActionActive(action)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the specified action button trigger occurs during this frame
    /// </summary>
    /// <param name="action"></param>
    /// <param name="menuMode"></param>
    /// <returns></returns>
    public bool GetActionThisFrame(ActionType action, bool menuMode = false) {
        for (int i = 0; i < sensors.Count; i++) {
            if (sensors[i].GetActionThisFrame(action)) {
                return true;
            }
        }
        // The hard-coded menu keys are checked only after no sensor has reported the action.
        // Return counts as Attack1 and Escape as Cancel, even when those keys are not mapped.
        if (menuMode) {
            if (action == ActionType.Attack1 && Input.GetKeyDown(KeyCode.Return))
                return true;
            if (action == ActionType.Cancel && Input.GetKeyDown(KeyCode.Escape))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A negative index means any sensor, without the menu keys. An index at or past SensorCount
    /// gives false.
    /// </summary>
    public bool GetActionThisFrame(ActionType action, int sensorIndex) {
        if (sensorIndex >= 0) {
            if (sensorIndex < sensors.Count) {
                return sensors[sensorIndex].GetActionThisFrame(action);
            }
            return false;
        } else {
            return GetActionThisFrame(action, false);
        }
    }

    /// <summary>
    /// Returns true on the first frame the specified action is not active any more (trigger release)
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    public bool GetActionReleased(ActionType action) {
        for (int i = 0; i < sensors.Count; i++) {
            if (sensors[i].GetActionReleased(action)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Input axes
    /// </summary>
    /// <param name="action"></param>
    /// <param name="method"></param>
    /// <param name="rawOutput"></param>
    /// <returns></returns>
    public float GetActionAxis(ActionType action, AxisAccessMethod method = AxisAccessMethod.First, bool rawOutput = false) {
        // NaN marks "no sensor reported a value". It is returned unchanged when no sensor reports
        // one.
        float axisVal = float.NaN;
        int axisCount = 0;
        for (int i = 0; i < sensors.Count; i++) {
            float sensorAxis = sensors[i].GetActionAxis(action, rawOutput);
            if (!float.IsNaN(sensorAxis)) {
                // First returns the first sensor in index order that reports a value, even when
                // that value is zero.
                if (method == AxisAccessMethod.First) {
                    return sensorAxis;
                } else if (method == AxisAccessMethod.Highest) {
                    // Highest keeps the value with the largest magnitude and keeps its sign, so
                    // -0.8 beats 0.5. Because it starts from 0, a lone reported 0 stays 0.
                    if (float.IsNaN(axisVal))
                        axisVal = 0.0f;
                    if (Mathf.Abs(sensorAxis) > Mathf.Abs(axisVal))
                        axisVal = sensorAxis;
                } else if (method == AxisAccessMethod.Average) {
                    // Average sums the reported values and counts them. For example, 0.5 and -0.1
                    // become 0.4 over 2, which gives 0.2. Sensors that report NaN do not add to
                    // the count.
                    if (float.IsNaN(axisVal))
                        axisVal = 0.0f;
                    axisVal += sensorAxis;
                    axisCount += 1;
                }
            }
        }
        if (axisCount > 0) {
            axisVal /= (float)axisCount;
        }
        return axisVal;
    }
    #endregion "Sensor Input"

    #region "Input Utilities"

    /// <summary>
    /// True only when the key went down this frame and none of the given sensor's action mappings
    /// uses that key, apart from allowedAction when one is given. sensorIndex must be a valid
    /// sensor index, because it is used directly. Only the key slot of each mapping is compared.
    /// </summary>
    public bool GetNonCollidingKeyDown(KeyCode keyCode, int sensorIndex, ActionType allowedAction = ActionType.LastAction) {
        if (Input.GetKeyDown(keyCode)) {
            InputSensor sensor = sensors[sensorIndex];
            for (int i = 0; i < (int)ActionType.LastAction; i++) {
                ActionMapping am = sensor.mappings[i];
                // ignore this action, or if LastAction, don't ignore any actions
                if ((allowedAction == ActionType.LastAction || i != (int)allowedAction) && am.key == keyCode) {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Searches sensors in index order, then actions in enum order, and reports the first mapping
    /// whose key slot equals the key. On a miss, the out values are -1 and LastAction.
    /// </summary>
    public bool HasBinding(KeyCode key, out int sensorIndex, out ActionType action) {
        sensorIndex = -1;
        action = ActionType.LastAction;
        for (int s = 0; s < sensors.Count; s++) {
            for (int i = 0; i < (int)ActionType.LastAction; i++) {
                ActionMapping am = sensors[s].mappings[i];
                if (am.key == key) {
                    sensorIndex = s;
                    action = (ActionType)i;
                    return true;
                }
            }
        }
        return false;
    }

    #endregion "Input Utilities"

    #region "Gamepads"

    public bool HasGamepadsConnected() {
        if (rewiredInputManager == null) {
            return Input.GetJoystickNames().Length > 0;
        } else {
            return ReInput.controllers.joystickCount > 0;
        }
    }

    /// <summary>
    /// Compares the number of connected joysticks with the number of sensors that have a pad. For
    /// example, 3 pads with 2 assigned gives true.
    /// </summary>
    public bool HasExtraGamepadsConnected() {
        int count = 0;
        for (int i = 0; i < sensors.Count; i++) {
            if (sensors[i].GamepadNum >= 0) {
                count++;
            }
        }
        if (rewiredInputManager == null) {
            return Input.GetJoystickNames().Length > count;
        } else {
            return ReInput.controllers.joystickCount > count;
        }
    }

    /// <summary>
    /// Returns the first binding in list order for the current platform whose name pattern matches
    /// the device name. A binding that also has an OS pattern must match the OS string as well;
    /// otherwise the search moves on. Returns null when nothing matches, and the fallback binding
    /// is never returned here.
    /// </summary>
    public InputBinding FindGamepadBinding(string name) {
        for (int i = 0; i < bindings.Count; i++) {
            if (bindings[i].HasPlatform(Application.platform)) {
                Regex r = new Regex(bindings[i].regexPattern);
                Match m = r.Match(name);
                if (m.Success) {
                    if (string.IsNullOrEmpty(bindings[i].osRegexPattern)) {
                        // found match without specific OS code
                        return bindings[i];
                    } else {
                        r = new Regex(bindings[i].osRegexPattern);
                        m = r.Match(SystemInfo.operatingSystem);
                        if (m.Success) {
                            return bindings[i];
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Without Rewired, every joystick name is resolved through its binding first, and the result
    /// is empty when no names exist. With Rewired, no binding is passed, so only the name rules in
    /// GetGamepadType apply, and the result is null when there are no joysticks.
    /// </summary>
    public GamepadType[] DetectGamepadTypes() {
        if (rewiredInputManager == null) {
            int count = Input.GetJoystickNames().Length;
            GamepadType[] gt = new GamepadType[count];
            for (int i = 0; i < count; i++) {
                string name = Input.GetJoystickNames()[i];
                InputBinding ib = FindGamepadBinding(name);
                gt[i] = GetGamepadType(name, ib);
            }
            return gt;
        } else {
            if (ReInput.controllers.joystickCount > 0) {
                GamepadType[] gt = new GamepadType[ReInput.controllers.joystickCount];
                for (int i = 0; i < ReInput.controllers.joystickCount; i++) {
                    gt[i] = GetGamepadType(ReInput.controllers.Joysticks[i].name, null);
                }
                return gt;
            } else {
                return null;
            }
        }
    }

    /// <summary>
    /// If another sensor is forced to use this gamepad, clear it
    /// </summary>
    /// <param name="sensorIndex"></param>
    /// <param name="gamepadIndex"></param>
    public void ForceGamepadToSensor(int sensorIndex, int gamepadIndex) {
        // Any sensor already holding the pad is released first, including the target sensor
        // itself. This keeps a pad assigned to at most one sensor.
        for (int i = 0; i < sensors.Count; i++) {
            if (sensors[i].GamepadNum == gamepadIndex) {
                sensors[i].ForceGamepad(-1);
            }
        }
        sensors[sensorIndex].GamepadNum = gamepadIndex;
        // Mappings are reloaded after GamepadNum is set, so the defaults are chosen for the newly
        // assigned pad. sensorIndex must be a valid sensor index.
        sensors[sensorIndex].LoadDefaultMappings(bindings, sensors[sensorIndex].playerNum);
        sensors[sensorIndex].LoadMappings();
        sensors[sensorIndex].ForceGamepad(gamepadIndex);
        if (OnGamepadDetected != null) {
            OnGamepadDetected(gamepadIndex, sensors[sensorIndex].playerNum);
        }
    }

    /// <summary>
    /// A binding's own type wins unless it is Unknown. After that, the checks run in order: the
    /// exact name for PS4, then the "XInput Gamepad" prefix for XboxOne, then the patterns below.
    /// The first match decides.
    /// </summary>
    public static GamepadType GetGamepadType(string name, InputBinding binding) {
        if (binding != null && binding.gamepadType != GamepadType.Unknown) {
            return binding.gamepadType;
        }
        if (name == "Sony DualShock 4") {
            return GamepadType.PS4;
        }
        if (name.StartsWith("XInput Gamepad")) {
            return GamepadType.XboxOne;
        }
        // Turns a wildcard pattern into an anchored, case-insensitive regex. Escaping turns * into
        // \*, and that is then replaced by .*, so "Controller (XBOX 360 For Windows)" matches.
        // "Wireless Controller" has no wildcards, so the whole name must equal it, ignoring case.
        string regexPattern = "^(?i)" + Regex.Escape("*XBOX 360*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        Regex r = new Regex(regexPattern);
        Match m = r.Match(name);
        if (m.Success) {
            return GamepadType.Xbox360;
        }
        regexPattern = "^(?i)" + Regex.Escape("*XBOX One*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        r = new Regex(regexPattern);
        m = r.Match(name);
        if (m.Success) {
            return GamepadType.XboxOne;
        }
        regexPattern = "^(?i)" + Regex.Escape("Wireless Controller").Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        r = new Regex(regexPattern);
        m = r.Match(name);
        if (m.Success) {
            return GamepadType.PS4;
        }
        return GamepadType.Unknown;
    }

    /// <summary>
    /// Scan the buttons on a gamepad to see if one gets pressed
    /// </summary>
    /// <param name="sensor"></param>
    private void DetectGamepad(InputSensor sensor) {
        if (cachedGamepadNames == null || Time.realtimeSinceStartup - lastRefreshGamepadTime > 0.5f) {
            cachedGamepadNames = Input.GetJoystickNames();
            lastRefreshGamepadTime = Time.realtimeSinceStartup;
        }
        for (int i = 0, n = cachedGamepadNames.Length; i < n; i++) {
            bool fcontinue = false;
            // A pad already owned by any sensor is skipped, so the same press cannot assign one
            // pad to two sensors in the same frame.
            for (int j = 0; j < sensors.Count; j++) {
                if (sensors[j].GamepadNum == i) {
                    fcontinue = true;
                    break;
                }
            }
            if (fcontinue) {
                continue;
            }
            // Each joystick index gets a window of 20 consecutive key codes, cast to KeyCode and
            // polled with GetKeyDown. For example, index 1 scans 369 to 388.
            int buttonMin = 350;
            int buttonMax = 369;
            buttonMin = buttonMin + i * 19;
            buttonMax = buttonMax + i * 19;
            for (int b = buttonMin; b <= buttonMax; b++) {
                if (Input.GetKeyDown((KeyCode)b)) {
                    Debug.Log("Button pressed on \"" + cachedGamepadNames[i] + "\"(" + i + ") for sensor " + sensor.playerNum);
                    // The first press found wins and ends the scan. The sensor is then bound in
                    // the same order as in ForceGamepadToSensor: set the index, reload the
                    // mappings, force the pad, raise the event.
                    sensor.GamepadNum = i;
                    sensor.LoadDefaultMappings(bindings, sensor.playerNum);
                    sensor.LoadMappings();
                    sensor.ForceGamepad(i);
                    if (OnGamepadDetected != null) {
                        OnGamepadDetected(i, sensor.playerNum);
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A pad counts as gone when its index is now out of range or when the name at that index
    /// differs from the one the sensor stored. Resetting to -1 makes the sensor eligible for
    /// DetectGamepad again.
    /// </summary>
    private void CheckDisconnectedGamepads(InputSensor sensor) {
        string[] gamepadNames = Input.GetJoystickNames();
        if (sensor.GamepadNum >= 0 && sensor.GamepadNum < gamepadNames.Length) {
            if (sensor.GamepadName != gamepadNames[sensor.GamepadNum]) {
                Debug.LogWarning("Gamepad \"" + sensor.GamepadName + "\" disconnected");
                sensor.GamepadNum = -1;
            }
        } else {
            Debug.LogWarning("Gamepad \"" + sensor.GamepadName + "\" disconnected");
            sensor.GamepadNum = -1;
        }
    }

    #endregion "Gamepads"
}
