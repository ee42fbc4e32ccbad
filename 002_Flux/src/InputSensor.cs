/*
 * Tracks one player's input actions. Each Update reads every action, either by polling its mapping
 * through the GetAction hooks or by taking the value set with InjectInputAction when updateActive
 * is false. From that reading it derives held, pressed-this-frame and released flags and a
 * timestamped history of changes. Mappings come from gamepad bindings matched by platform,
 * operating-system pattern and joystick-name pattern, with InputManager's fallback binding used
 * when nothing matches. They are saved to and restored from the UserProfile under keys built from
 * the action, the player number and, for pad-specific fields, the escaped pad name. The base class
 * returns neutral defaults for presets, axis values and polling, which subclasses override to read
 * real devices.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
public class InputSensor
{
    /// <summary>
    /// One history entry: the synced time at which a single action changed state and whether it
    /// became active. The action field defaults to LastAction, the count sentinel, rather than a
    /// real action.
    /// </summary>
    [Serializable]
    public class InputAction
    {
        public float time;

        public InputManager.ActionType action = InputManager.ActionType.LastAction;

        public bool active;
    }

    /// <summary>
    /// The base getter always returns AttackAndJump and its setter ignores the value; only
    /// overriding subclasses change this.
    /// </summary>
    public enum PowerAttackBinding
    {
        AttackAndJump,
        AttackAndHeavy
    }

    public enum WolfCallBinding
    {
        SpecialPlusOne,
        BlockAndDash,
        SpecialOnly,
        SpecialAndAttack,
        SpecialAndJump,
        SpecialAndStrong
    }

    /// <summary>
    /// Unsupported is pinned to -1 so the real presets number from 0. The base property returns
    /// Unsupported and ignores assignments.
    /// </summary>
    public enum InteractPickupPresetBinding
    {
        Unsupported = -1,
        Attack,
        StrongAttack,
        VariableLeftTrigger,
        VariableRightTrigger
    }

    [HideInInspector]
    public UserProfile profile;

    /// <summary>
    /// When true, Update stops appending to and pruning HistoryQueue but still updates every
    /// per-action flag.
    /// </summary>
    public bool lockHistory;

    public float axisDeadZone = 0.1f;

    public bool mouseEnabled = true;

    /// <summary>
    /// Chooses Update's source: true polls mappings through GetAction, false reads the values
    /// stored by InjectInputAction.
    /// </summary>
    public bool updateActive = true;

    /// <summary>
    /// Part of every profile key and passed to VibrationManager; stays -1 until assigned.
    /// </summary>
    public int playerNum = -1;

    /// <summary>
    /// Gates only the GamepadNum setter; ForceGamepad does not check it.
    /// </summary>
    public bool canAssignGamepad = true;

    private float replayTime;

    /// <summary>
    /// Change history in insertion order. Entries older than 30 seconds of synced time are pruned
    /// only when a new entry is recorded.
    /// </summary>
    private List<InputAction> inputQueue = new List<InputAction>();

    /// <summary>
    /// Real time since startup of the latest press edge of any action; releases do not update it.
    /// </summary>
    protected float lastActionTime;

    protected InputManager.InputType lastInput;

    protected int gamepadNum = -1;

    protected string gamepadName = string.Empty;

    protected InputManager.GamepadType gamepadType = InputManager.GamepadType.Unknown;

    protected bool needsVibrationUpdate;

    /// <summary>
    /// Indexed by ActionType. Slots start null until a binding or saved profile fills them.
    /// </summary>
    public InputManager.ActionMapping[] mappings = new InputManager.ActionMapping[(int)InputManager.ActionType.LastAction];

    /// <summary>
    /// Held state from the previous Update pass, compared with the new reading to find edges.
    /// </summary>
    protected bool[] actionsActive = new bool[(int)InputManager.ActionType.LastAction];

    /// <summary>
    /// True for exactly one Update pass after a press edge.
    /// </summary>
    protected bool[] actionsThisFrame = new bool[(int)InputManager.ActionType.LastAction];

    /// <summary>
    /// Values set by InjectInputAction. Update reads them only while updateActive is false.
    /// </summary>
    protected bool[] actionsQueued = new bool[(int)InputManager.ActionType.LastAction];

    /// <summary>
    /// True only for the pass in which an action goes from active to inactive.
    /// </summary>
    protected bool[] actionsReleased = new bool[(int)InputManager.ActionType.LastAction];

    protected InputBinding currentBinding;

    protected VibrationPlayer vibrationPlayer;

    public List<InputAction> HistoryQueue => inputQueue;

    public InputManager.InputType LastInput => lastInput;

    public float LastActionTime => lastActionTime;

    /// <summary>
    /// The setter clears the name first. A negative index, or one beyond the connected joystick
    /// list, therefore leaves an empty name while keeping the previous gamepadType. Nothing changes
    /// when canAssignGamepad is false.
    /// </summary>
    public virtual int GamepadNum
    {
        get
        {
            return gamepadNum;
        }
        set
        {
            if (canAssignGamepad)
            {
                gamepadNum = value;
                gamepadName = string.Empty;
                if (gamepadNum >= 0)
                {
                    string[] joystickNames = Input.GetJoystickNames();
                    if (gamepadNum < joystickNames.Length)
                    {
                        gamepadName = joystickNames[gamepadNum];
                        UpdateGamepadType(gamepadName);
                    }
                }
            }
        }
    }

    public virtual string GamepadName => gamepadName;

    public virtual InputManager.GamepadType GamepadType => gamepadType;

    public bool NeedsVibrationUpdate => needsVibrationUpdate;

    public InputBinding Binding => currentBinding;

    /// <summary>
    /// The base sensor has no presets: zero count, index -1 and empty names, and ApplyPresetBinding
    /// and ApplyWolfCallBinding do nothing. Subclasses override these members.
    /// </summary>
    public virtual int PresetBindingCount => 0;

    public virtual int CurrentPresetBinding => -1;

    public virtual PowerAttackBinding CurrentPowerAttackBinding
    {
        get
        {
            return PowerAttackBinding.AttackAndJump;
        }
        set
        {
        }
    }

    public virtual WolfCallBinding CurrentWolfCallBinding => WolfCallBinding.SpecialPlusOne;

    public virtual InteractPickupPresetBinding CurrentInteractPickupPresetBinding
    {
        get
        {
            return InteractPickupPresetBinding.Unsupported;
        }
        set
        {
        }
    } 

    public virtual string GetPresetBindingName(int index)
    {
        return string.Empty;
    }

    public virtual void ApplyPresetBinding(int index)
    {
    }

    public virtual void ApplyWolfCallBinding(WolfCallBinding wolfCallBinding)
    {

    }

    /// <summary>
    /// The value stays set until overwritten or cleared by ClearInjectedActions or ClearInputs,
    /// because Update never resets actionsQueued.
    /// </summary>
    public void InjectInputAction(InputManager.ActionType action, bool active)
    {
        actionsQueued[(int)action] = active;
    }

    public bool GetInjectedInputAction(InputManager.ActionType action)
    {
        return actionsQueued[(int)action];
    }

    public void ClearInjectedActions()
    {
        for (int i = 0; i < (int)InputManager.ActionType.LastAction; i++)
        {
            actionsQueued[i] = false;
        }
    }

    /// <summary>
    /// Per action, finds edges against the previous pass. Example: readings false, true, true,
    /// false over four passes set thisFrame only on pass 2 and released only on pass 4, and add
    /// history entries on passes 2 and 4.
    /// </summary>
    public void Update()
    {
        // LastAction here and in the arrays must stay the number of action types; an action value
        // of LastAction (17) or more indexes past every per-action array.
        for (int i = 0; i < (int)InputManager.ActionType.LastAction; i++)
        {
            // With updateActive false, the injected value replaces polling, so injected input goes
            // through the same edge detection as polled input.
            bool isActive = updateActive ? GetAction((InputManager.ActionType)i) : actionsQueued[i];
            if (!actionsActive[i] && isActive)
            {
                actionsThisFrame[i] = true;
                // Only press edges stamp lastActionTime.
                lastActionTime = Time.realtimeSinceStartup;
            }
            else if (actionsThisFrame[i])
            {
                actionsThisFrame[i] = false;
            }
            if (actionsActive[i] && !isActive)
            {
                actionsReleased[i] = true;
            }
            else
            {
                actionsReleased[i] = false;
            }
            // History records state changes only, not every pass in which an action is held.
            if (!lockHistory && actionsActive[i] != isActive)
            {
                // Walks the whole list and steps j back after each RemoveAt so the element shifted
                // into slot j is not skipped. Age is measured on TimeUtils.SyncedTime, the same
                // clock used to stamp entries.
                for (int j = 0; j < inputQueue.Count; j++)
                {
                    if (TimeUtils.SyncedTime - inputQueue[j].time > 30f)
                    {
                        inputQueue.RemoveAt(j);
                        j--;
                    }
                }

                InputAction inputAction = new InputAction();
                inputAction.time = TimeUtils.SyncedTime;
                inputAction.action = (InputManager.ActionType)i;
                inputAction.active = isActive;
                inputQueue.Add(inputAction);
            }
            // Stored last so the next pass compares against this reading.
            actionsActive[i] = isActive;
        }
    }

    /// <summary>
    /// Resets held, pressed-this-frame and injected flags but leaves actionsReleased and the
    /// history alone. Because actionsActive is now false, an action still held reads as a fresh
    /// press on the next Update.
    /// </summary>
    public void ClearInputs()
    {
        for (int i = 0; i < (int)InputManager.ActionType.LastAction; i++)
        {
            actionsActive[i] = false;
            actionsThisFrame[i] = false;
            actionsQueued[i] = false;
        }
    }

    /// <summary>
    /// Ignores canAssignGamepad. A negative index clears the pad and resets the type to Unknown,
    /// while an index beyond the connected joysticks leaves all gamepad state unchanged.
    /// </summary>
    public virtual void ForceGamepad(int index)
    {
        if (index < 0)
        {
            gamepadNum = index;
            gamepadName = string.Empty;
            gamepadType = InputManager.GamepadType.Unknown;
            return;
        }

        string[] joystickNames = Input.GetJoystickNames();
        if (index < joystickNames.Length)
        {
            gamepadNum = index;
            gamepadName = joystickNames[gamepadNum];
            UpdateGamepadType(gamepadName);
        }
    }

    /// <summary>
    /// Goes through the VibrationManager singleton with this sensor's playerNum rather than through
    /// the vibrationPlayer field.
    /// </summary>
    public virtual void PlayVibration(VibrationType vib)
    {
        Singleton<VibrationManager>.Instance.PlayVibration(vib, playerNum);
    }

    /// <summary>
    /// Does nothing unless a connected gamepad is assigned. Otherwise it takes the first binding in
    /// list order that supports the current platform, passes its optional OS pattern and matches
    /// the trimmed joystick name. With no match or a null list it uses InputManager's fallback
    /// binding, or logs an error when there is none.
    /// </summary>
    public virtual void LoadDefaultMappings(List<InputBinding> bindings = null, int playerNum = 0)
    {
        if (gamepadNum < 0 || Input.GetJoystickNames().Length <= gamepadNum)
        {
            return;
        }

        bool bindingFound = false;
        string joystickName = Input.GetJoystickNames()[gamepadNum].Trim();
        if (bindings != null)
        {
            for (int i = 0; i < bindings.Count; i++)
            {
                if (!bindings[i].HasPlatform(Application.platform))
                {
                    continue;
                }

                // An empty OS pattern lets the binding apply on any operating system.
                if (!string.IsNullOrEmpty(bindings[i].osRegexPattern))
                {
                    Regex osRegex = new Regex(bindings[i].osRegexPattern);
                    Match osMatch = osRegex.Match(SystemInfo.operatingSystem);
                    if (!osMatch.Success)
                    {
                        continue;
                    }
                }
                // Regex.Match finds the pattern anywhere in the name unless the pattern is
                // anchored, so a broad pattern early in the list takes precedence over later, more
                // specific ones.
                Regex nameRegex = new Regex(bindings[i].regexPattern);
                Match nameMatch = nameRegex.Match(joystickName);
                if (nameMatch.Success)
                {
                    bindingFound = true;
                    LoadBindingMapping(bindings[i]);
                    break;
                }
            }
        }

        if (!bindingFound)
        {
            if (SingletonResource<InputManager>.Instance.FallbackBinding == null)
            {
                Debug.LogError("No bindings found for gamepad \"" + joystickName + "\"");
            }
            else
            {
                LoadBindingMapping(SingletonResource<InputManager>.Instance.FallbackBinding);
            }
        }
    }

    /// <summary>
    /// Merges into the existing mappings rather than replacing them. For each listed action, a
    /// button of 0 or more overwrites only the button; otherwise only the axis and its direction
    /// are copied. Example: a slot with button 3 given an entry with button -1 and axis 2 ends with
    /// button 3 and axis 2. Key and mouse fields, and actions the binding omits, keep their
    /// previous values.
    /// </summary>
    public virtual void LoadBindingMapping(InputBinding binding)
    {
        currentBinding = binding;
        using Dictionary<InputManager.ActionType, InputManager.ActionMapping>.Enumerator enumerator = binding.bindings.GetEnumerator();
        while (enumerator.MoveNext())
        {
            KeyValuePair<InputManager.ActionType, InputManager.ActionMapping> entry = enumerator.Current;
            InputManager.ActionMapping actionMapping = mappings[(int)entry.Key];
            if (actionMapping == null)
            {
                actionMapping = new InputManager.ActionMapping();
            }

            if (entry.Value.button >= 0)
            {
                actionMapping.button = entry.Value.button;
                mappings[(int)entry.Key] = actionMapping;
            }
            else
            {
                actionMapping.axis = entry.Value.axis;
                actionMapping.axisNegative = entry.Value.axisNegative;
                mappings[(int)entry.Key] = actionMapping;
            }
        }
        // Alternates attach only to actions whose primary slot exists after the first loop; an
        // alternate for an empty slot is dropped. Each alternate replaces any earlier
        // alternateMapping object.
        if (binding.altBindings.Count <= 0)
        {
            return;
        }

        using Dictionary<InputManager.ActionType, InputManager.ActionMapping>.Enumerator altEnumerator = binding.altBindings.GetEnumerator();
        while (altEnumerator.MoveNext())
        {
            KeyValuePair<InputManager.ActionType, InputManager.ActionMapping> altEntry = altEnumerator.Current;
            InputManager.ActionMapping primaryMapping = mappings[(int)altEntry.Key];
            if (primaryMapping != null)
            {
                if (altEntry.Value.button >= 0)
                {
                    primaryMapping.alternateMapping = InputManager.ActionMapping.CreateButtonMapping(altEntry.Value.button);
                }
                else
                {
                    primaryMapping.alternateMapping = InputManager.ActionMapping.CreateAxisMapping(altEntry.Value.axis, altEntry.Value.axisNegative);
                }
                mappings[(int)altEntry.Key] = primaryMapping;
            }
        }
    }
    /// <summary>
    /// A null slot counts as unmapped; otherwise the result comes from ActionMapping.IsEmpty.
    /// </summary>
    public virtual bool HasMapping(InputManager.ActionType actionType)
    {
        InputManager.ActionMapping actionMapping = mappings[(int)actionType];
        if (actionMapping == null)
        {
            return false;
        }

        return !actionMapping.IsEmpty;
    }

    /// <summary>
    /// Requires a profile. For each non-null slot it writes the generic keys, then, when a gamepad
    /// is assigned, a second set whose keys contain the escaped pad name, so each controller's
    /// layout is kept apart in one profile.
    /// </summary>
    public virtual void SaveMappings()
    {
        if (profile == null)
        {
            return;
        }

        for (int i = 0; i < mappings.Length; i++)
        {
            InputManager.ActionMapping actionMapping = mappings[i];
            if (actionMapping == null)
            {
                Debug.LogWarning("Mapping for " + (InputManager.ActionType)i + " is null");
                continue;
            }

            SaveMapping((InputManager.ActionType)i, actionMapping, false);
            if (actionMapping.alternateMapping != null && !actionMapping.alternateMapping.IsEmpty)
            {
                SaveMapping((InputManager.ActionType)i, actionMapping.alternateMapping, true);
            }
            if (gamepadNum >= 0)
            {
                SaveMappingGamepad((InputManager.ActionType)i, actionMapping, false, gamepadName);
                if (actionMapping.alternateMapping != null && !actionMapping.alternateMapping.IsEmpty)
                {
                    SaveMappingGamepad((InputManager.ActionType)i, actionMapping.alternateMapping, true, gamepadName);
                }
            }
        }
    }

    /// <summary>
    /// Removes the five generic keys of one action and slot; pad-specific keys are left alone. Key
    /// names join action, player and field, so action X for player 0 gives X_0_key_ for the primary
    /// slot and X_0_key_alt for the alternate, before GetPrefKey is applied.
    /// </summary>
    private void DeleteMapping(InputManager.ActionType actionType, bool isAlt)
    {
        string keyName = string.Concat("" + actionType, "_", playerNum, "_key_", isAlt ? "alt" : string.Empty);
        string prefKey = InputManager.GetPrefKey(keyName);
        if (profile.HasKey(prefKey))
        {
            profile.DeleteKey(prefKey);
        }

        keyName = string.Concat("" + actionType, "_", playerNum, "_mouse_", isAlt ? "alt" : string.Empty);
        prefKey = InputManager.GetPrefKey(keyName);
        if (profile.HasKey(prefKey))
        {
            profile.DeleteKey(prefKey);
        }

        keyName = string.Concat("" + actionType, "_", playerNum, "_button_", isAlt ? "alt" : string.Empty);
        prefKey = InputManager.GetPrefKey(keyName);
        if (profile.HasKey(prefKey))
        {
            profile.DeleteKey(prefKey);
        }

        keyName = string.Concat("" + actionType, "_", playerNum, "_axis_", isAlt ? "alt" : string.Empty);
        prefKey = InputManager.GetPrefKey(keyName);
        if (profile.HasKey(prefKey))
        {
            profile.DeleteKey(prefKey);
        }

        keyName = string.Concat("" + actionType, "_", playerNum, "_axis_negative_", isAlt ? "alt" : string.Empty);
        prefKey = InputManager.GetPrefKey(keyName);
        if (profile.HasKey(prefKey))
        {
            profile.DeleteKey(prefKey);
        }
    }

    /// <summary>
    /// Writes all five fields, including gamepad button and axis, under the generic keys, then
    /// recurses into any alternate with isAlt set.
    /// </summary>
    private void SaveMapping(InputManager.ActionType actionType, InputManager.ActionMapping mapping, bool isAlt)
    {
        string keyName = string.Concat("" + actionType, "_", playerNum, "_key_", isAlt ? "alt" : string.Empty);
        profile.SetInt(InputManager.GetPrefKey(keyName), (int)mapping.key);
        keyName = string.Concat("" + actionType, "_", playerNum, "_mouse_", isAlt ? "alt" : string.Empty);
        profile.SetInt(InputManager.GetPrefKey(keyName), mapping.mouseButton);
        keyName = string.Concat("" + actionType, "_", playerNum, "_button_", isAlt ? "alt" : string.Empty);
        profile.SetInt(InputManager.GetPrefKey(keyName), mapping.button);
        keyName = string.Concat("" + actionType, "_", playerNum, "_axis_", isAlt ? "alt" : string.Empty);
        profile.SetInt(InputManager.GetPrefKey(keyName), mapping.axis);
        keyName = string.Concat("" + actionType, "_", playerNum, "_axis_negative_", isAlt ? "alt" : string.Empty);
        profile.SetBool(InputManager.GetPrefKey(keyName), mapping.axisNegative);
        if (mapping.alternateMapping != null)
        {
            SaveMapping(actionType, mapping.alternateMapping, true);
        }
    }

    /// <summary>
    /// Writes the same five fields with the trimmed, escaped gamepadName field inserted after the
    /// player number. Example: pad Pad 2 for player 1 turns the button key for action X into
    /// X_1_Pad_2_button_.
    /// </summary>
    private void SaveMappingGamepad(InputManager.ActionType actionType, InputManager.ActionMapping mapping, bool isAlt, string name)
    {
        string padName = gamepadName.Trim();
        padName = EscapeGamepadName(padName);

        string keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_key_", isAlt ? "alt" : string.Empty);
        profile.SetInt(InputManager.GetPrefKey(keyName), (int)mapping.key);
        keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_mouse_", isAlt ? "alt" : string.Empty);
        profile.SetInt(InputManager.GetPrefKey(keyName), mapping.mouseButton);
        keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_button_", isAlt ? "alt" : string.Empty);
        profile.SetInt(InputManager.GetPrefKey(keyName), mapping.button);
        keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_axis_", isAlt ? "alt" : string.Empty);
        profile.SetInt(InputManager.GetPrefKey(keyName), mapping.axis);
        keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_axis_negative_", isAlt ? "alt" : string.Empty);
        profile.SetBool(InputManager.GetPrefKey(keyName), mapping.axisNegative);
        if (mapping.alternateMapping != null)
        {
            SaveMappingGamepad(actionType, mapping.alternateMapping, true, name);
        }
    }

    /// <summary>
    /// Backslashes are doubled first so the ones added before quotes and colons are not doubled
    /// again; spaces become underscores last. Example: A "B":1 becomes A_\"B\"\:1.
    /// </summary>
    private string EscapeGamepadName(string name)
    {
        string escaped = name.Replace("\\", "\\\\");
        escaped = escaped.Replace("\"", "\\\"");
        escaped = escaped.Replace(":", "\\:");
        return escaped.Replace(" ", "_");
    }

    /// <summary>
    /// Loads into the existing mapping objects in place. It passes the trimmed current joystick
    /// name, or an empty string with no gamepad, so pad-specific keys are read only when a pad is
    /// assigned.
    /// </summary>
    public virtual void LoadMappings()
    {
        if (profile == null)
        {
            return;
        }

        for (int i = 0; i < mappings.Length; i++)
        {
            LoadMapping((InputManager.ActionType)i, false, (gamepadNum < 0) ? string.Empty : Input.GetJoystickNames()[gamepadNum].Trim(), mappings[i]);
        }
    }

    /// <summary>
    /// Works like LoadMappings but fills a caller-supplied array for a given pad name. The name is
    /// escaped but not trimmed, so it matches what SaveMappingGamepad writes only when passed
    /// already trimmed.
    /// </summary>
    public virtual void FillMappings(InputManager.ActionMapping[] map, string gamepadName)
    {
        if (profile == null)
        {
            return;
        }

        for (int i = 0; i < map.Length; i++)
        {
            LoadMapping((InputManager.ActionType)i, false, gamepadName, map[i]);
        }
    }

    /// <summary>
    /// Overwrites a field only when its key exists, so missing keys keep the current value. Key and
    /// mouse come from generic keys; button, axis and direction come from pad-specific keys, and
    /// only when gamepadName is non-empty.
    /// </summary>
    protected void LoadMapping(InputManager.ActionType actionType, bool isAlt, string gamepadName, InputManager.ActionMapping oldMapping)
    {
        string keyName = string.Concat("" + actionType, "_", playerNum, "_key_", isAlt ? "alt" : string.Empty);
        string prefKey = InputManager.GetPrefKey(keyName);
        if (profile.HasKey(prefKey))
        {
            oldMapping.key = (KeyCode)profile.GetInt(prefKey, (oldMapping != null) ? ((int)oldMapping.key) : 0);
        }

        keyName = string.Concat("" + actionType, "_", playerNum, "_mouse_", isAlt ? "alt" : string.Empty);
        prefKey = InputManager.GetPrefKey(keyName);
        if (profile.HasKey(prefKey))
        {
            oldMapping.mouseButton = profile.GetInt(prefKey, (oldMapping != null) ? oldMapping.mouseButton : (-1));
        }

        if (!string.IsNullOrEmpty(gamepadName))
        {
            string padName = EscapeGamepadName(gamepadName);
            keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_button_", isAlt ? "alt" : string.Empty);
            prefKey = InputManager.GetPrefKey(keyName);
            if (profile.HasKey(prefKey))
            {
                oldMapping.button = profile.GetInt(prefKey, (oldMapping != null) ? oldMapping.button : (-1));
            }

            keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_axis_", isAlt ? "alt" : string.Empty);
            prefKey = InputManager.GetPrefKey(keyName);
            if (profile.HasKey(prefKey))
            {
                oldMapping.axis = profile.GetInt(prefKey, (oldMapping != null) ? oldMapping.axis : (-1));
            }

            keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_axis_negative_", isAlt ? "alt" : string.Empty);
            prefKey = InputManager.GetPrefKey(keyName);
            if (profile.HasKey(prefKey))
            {
                oldMapping.axisNegative = profile.GetBool(prefKey, (oldMapping != null) ? oldMapping.axisNegative : false);
            }
        }

        // The alternate slot loads only when a generic key_alt entry exists, even though its
        // button and axis come from pad-specific keys. Because isAlt is true on the inner call,
        // the recursion stops after one level.
        keyName = string.Concat("" + actionType, "_", playerNum, "_key_alt");
        prefKey = InputManager.GetPrefKey(keyName);
        if (!isAlt && profile.HasKey(prefKey))
        {
            if (oldMapping.alternateMapping == null)
            {
                oldMapping.alternateMapping = new InputManager.ActionMapping();
            }
            LoadMapping(actionType, true, gamepadName, oldMapping.alternateMapping);
        }
    }

    /// <summary>
    /// Reads only the pad-specific button, axis and direction for a gamepad index, using UNKNOWN
    /// for a blank name before escaping. Key and mouse fields are untouched, and a negative index
    /// skips the pad keys entirely.
    /// </summary>
    protected void LoadMappingForGamepad(InputManager.ActionType actionType, bool isAlt, InputManager.ActionMapping oldMapping, int gamepad)
    {
        if (gamepad >= 0)
        {
            string padName = Input.GetJoystickNames()[gamepad].Trim();
            if (string.IsNullOrEmpty(padName))
            {
                padName = "UNKNOWN";
            }
            padName = EscapeGamepadName(padName);

            string keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_button_", isAlt ? "alt" : string.Empty);
            string prefKey = InputManager.GetPrefKey(keyName);
            if (profile.HasKey(prefKey))
            {
                oldMapping.button = profile.GetInt(prefKey, (oldMapping != null) ? oldMapping.button : (-1));
            }

            keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_axis_", isAlt ? "alt" : string.Empty);
            prefKey = InputManager.GetPrefKey(keyName);
            if (profile.HasKey(prefKey))
            {
                oldMapping.axis = profile.GetInt(prefKey, (oldMapping != null) ? oldMapping.axis : (-1));
            }

            keyName = string.Concat("" + actionType, "_", playerNum, "_", padName, "_axis_negative_", isAlt ? "alt" : string.Empty);
            prefKey = InputManager.GetPrefKey(keyName);
            if (profile.HasKey(prefKey))
            {
                oldMapping.axisNegative = profile.GetBool(prefKey, (oldMapping != null) ? oldMapping.axisNegative : false);
            }
        }

        // Uses the same alternate trigger as LoadMapping: the presence of the generic key_alt
        // entry.
        string altKeyName = "" + actionType + "_" + playerNum + "_key_alt";
        string altPrefKey = InputManager.GetPrefKey(altKeyName);
        if (!isAlt && profile.HasKey(altPrefKey))
        {
            if (oldMapping.alternateMapping == null)
            {
                oldMapping.alternateMapping = new InputManager.ActionMapping();
            }
            LoadMappingForGamepad(actionType, true, oldMapping.alternateMapping, gamepad);
        }
    }

    /// <summary>
    /// Returns null for an index outside the connected joysticks. If the profile has the marker key
    /// made of the escaped pad name, _player_ and the player number, it builds a new binding with
    /// primary and alternate mappings for every action from saved pad keys. Otherwise it returns
    /// the default binding for that pad.
    /// </summary>
    public virtual InputBinding GetBindingForGamepad(int gamepad)
    {
        if (gamepad >= 0 && Input.GetJoystickNames().Length > gamepad)
        {
            string joystickName = Input.GetJoystickNames()[gamepad].Trim();
            if (profile.HasKey(InputManager.GetPrefKey(EscapeGamepadName(joystickName) + "_player_" + playerNum)))
            {
                InputBinding inputBinding = new InputBinding();
                for (int i = 0; i < (int)InputManager.ActionType.LastAction; i++)
                {
                    InputManager.ActionType actionType = (InputManager.ActionType)i;
                    inputBinding.bindings[actionType] = new InputManager.ActionMapping();
                    inputBinding.altBindings[actionType] = new InputManager.ActionMapping();
                    LoadMappingForGamepad(actionType, false, inputBinding.bindings[actionType], gamepad);
                    LoadMappingForGamepad(actionType, true, inputBinding.altBindings[actionType], gamepad);
                }
                return inputBinding;
            }
            return GetDefaultBindingsForGamepad(gamepad);
        }
        return null;
    }

    /// <summary>
    /// Matches only platform and name pattern, with no OS check, unlike LoadDefaultMappings. A
    /// match returns InputManager's own binding object rather than a new one. With no match and no
    /// fallback it returns a new binding with an empty id, so the result is never null.
    /// </summary>
    public virtual InputBinding GetDefaultBindingsForGamepad(int gamepad)
    {
        if (gamepad >= 0 && Input.GetJoystickNames().Length > gamepad)
        {
            string joystickName = Input.GetJoystickNames()[gamepad].Trim();
            if (SingletonResource<InputManager>.Instance.Bindings != null)
            {
                for (int i = 0; i < SingletonResource<InputManager>.Instance.Bindings.Count; i++)
                {
                    if (SingletonResource<InputManager>.Instance.Bindings[i].HasPlatform(Application.platform))
                    {
                        Regex regex = new Regex(SingletonResource<InputManager>.Instance.Bindings[i].regexPattern);
                        Match match = regex.Match(joystickName);
                        if (match.Success)
                        {
                            return SingletonResource<InputManager>.Instance.Bindings[i];
                        }
                    }
                }
            }

        }
        if (SingletonResource<InputManager>.Instance.FallbackBinding == null)
        {
            return new InputBinding
            {
                id = string.Empty
            };
        }

        return SingletonResource<InputManager>.Instance.FallbackBinding;
    }

    /// <summary>
    /// These return the flags computed by the latest Update; before any Update they are all false.
    /// </summary>
    public bool GetActionActive(InputManager.ActionType action)
    {
        return actionsActive[(int)action];
    }

    public bool GetActionThisFrame(InputManager.ActionType action)
    {
        return actionsThisFrame[(int)action];
    }

    public bool GetActionReleased(InputManager.ActionType action)
    {
        return actionsReleased[(int)action];
    }

    /// <summary>
    /// The base returns NaN. NaN compares unequal even to itself, so callers can detect it only
    /// with float.IsNaN.
    /// </summary>
    public virtual float GetActionAxis(InputManager.ActionType action, bool rawOutput = false)
    {
        return float.NaN;
    }

    /// <summary>
    /// An action is active if its primary mapping reports active or, failing that, its alternate
    /// does; a null slot is inactive.
    /// </summary>
    private bool GetAction(InputManager.ActionType action)
    {
        if (mappings[(int)action] != null && GetAction(action, mappings[(int)action]))
        {
            return true;
        }

        if (mappings[(int)action] != null && mappings[(int)action].alternateMapping != null)
        {
            return GetAction(action, mappings[(int)action].alternateMapping);
        }

        return false;
    }

    /// <summary>
    /// Device-specific polling hook. The base always reports inactive, so polled actions register
    /// only when a subclass overrides it.
    /// </summary>
    protected virtual bool GetAction(InputManager.ActionType action, InputManager.ActionMapping mapping)
    {
        return false;
    }

    protected virtual void UpdateVibration()
    {
        vibrationPlayer.Vibrate(1);
    }

    /// <summary>
    /// Classification uses currentBinding, so the result depends on which binding was loaded when
    /// the pad was assigned.
    /// </summary>
    protected void UpdateGamepadType(string name)
    {
        gamepadType = GetGameType(name);
    }

    public virtual InputManager.GamepadType GetGameType(string name)
    {
        return InputManager.GetGamepadType(name, currentBinding);
    }
}
