/*
 * Base session state shared by the game modes: mode, difficulty, player count, chosen characters,
 * per-player lives, current and previous phase, and a string-keyed store of loose values. Init
 * fills in the defaults and attaches a profile. Subclasses override Init, ShouldSave and
 * ClearProfile and call the base first. XmlSerializer writes the public fields without XmlIgnore,
 * while lives, phases and the key store stay in memory only.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class GameSession
{
    public enum GamePhase
    {
        None,
        CharacterSelect,
        Map,
        Game,
        Score
    }

    public static readonly string PrefGameMode = PrefsKey + "gameMode";
    public static readonly string PrefNumPlayers = PrefsKey + "numPlayers";
    public static readonly string PrefCharSelect = PrefsKey + "charSelect";
    public static readonly string PrefDifficulty = PrefsKey + "difficulty";
    public static readonly string PrefPhase = PrefsKey + "phase";

    /// <summary>
    /// A const, so the static readonly keys above can use it even though it is declared after them.
    /// As a static readonly field it would still be null when they were initialized, and they would
    /// lose the prefix.
    /// </summary>
    public const string PrefsKey = "com.bratara.wulverblade.gamesession";

    // saved vars
    public string primaryPlayerID;
    public GameMode gameMode;
    public GameOption difficulty;
    public int numPlayers;
    public List<PlayerCharacter> playerCharacters;
    public List<string> oneTimeUtterances;

    [XmlIgnore]
    public List<int> lives = new List<int> { GlobalConstants.ArenaLives, GlobalConstants.ArenaLives };

    [XmlIgnore]
    public GamePhase CurrentPhase
    {
        get { return _currentPhase; }
        set
        {
            // Assigning the current phase again is ignored, so LastPhase always names a different
            // phase. Going from Map to Game sets LastPhase to Map, and a second Game assignment
            // keeps it at Map.
            if (_currentPhase != value)
            {
                LastPhase = _currentPhase;
                _currentPhase = value;
            }
        }
    }
    [XmlIgnore]
    public GamePhase LastPhase { get; protected set; }

    public UserProfile profile;

    [XmlIgnore]
    public GamePhase _currentPhase;
    [XmlIgnore]
    public bool isEditorSession;

    /// <summary>
    /// Private, so it is not serialized, and one map holds values of every type under shared keys.
    /// </summary>
    private Dictionary<string, object> dataMap = new Dictionary<string, object>();

    public virtual bool ShouldSave()
    {
        return false;
    }

    public virtual void Init(UserProfile p)
    {
        gameMode = GameMode.Campaign;
        difficulty = GameOption.Medium;
        numPlayers = 1;

        // Both character slots start as LastCharacter. The profile may be null, and subclasses
        // check for that before reading it.
        playerCharacters = new List<PlayerCharacter>() { PlayerCharacter.LastCharacter, PlayerCharacter.LastCharacter };
        oneTimeUtterances = new List<string>();

        profile = p;
    }

    public virtual void ClearProfile(UserProfile p)
    {
        // NOOP
    }

    public static T LoadFromEditor<T>() where T : GameSession, new()
    {
        return LoadFromEditor<T>(null);
    }

    /// <summary>
    /// A session passed in is returned as it is, without Init; only a missing one is created and
    /// initialized with no profile.
    /// </summary>
    public static T LoadFromEditor<T>(T session) where T : GameSession, new()
    {
        if (session == null)
        {
            session = new T();
            session.Init(null);
        }

        return session;
    }

    public void OnPlayerLifeLost(int playerIndex)
    {
        // There is no clamping, so lives can go below zero or above the starting count.
        lives[playerIndex]--;
    }

    public void OnPlayerLifeGained(int playerIndex)
    {
        lives[playerIndex]++;
    }

    /// <summary>
    /// Session states
    /// </summary>
    public void SetInt(string key, int val)
    {
        dataMap[key] = val;
    }

    public int GetInt(string key, int defVal = 0)
    {
        object obj = null;
        if (dataMap.TryGetValue(key, out obj))
            return (int)obj;
        return defVal;
    }

    public void SetFloat(string key, float val)
    {
        dataMap[key] = val;
    }

    public float GetFloat(string key, float defVal = 0.0f)
    {
        object obj = null;
        if (dataMap.TryGetValue(key, out obj))
            return (float)obj;
        return defVal;
    }

    public void SetBool(string key, bool val)
    {
        dataMap[key] = val;
    }

    public bool GetBool(string key, bool defVal = false)
    {
        object obj = null;
        if (dataMap.TryGetValue(key, out obj))
            return (bool)obj;
        return defVal;
    }

    public void SetString(string key, string val)
    {
        // SetString with null stores a null entry, which GetString then returns instead of defVal.
        // SetObject removes the key on null instead.
        dataMap[key] = val;
    }

    public string GetString(string key, string defVal = "")
    {
        object obj = null;
        if (dataMap.TryGetValue(key, out obj))
            return (string)obj;
        return defVal;
    }

    public void SetObject(string key, object obj)
    {
        if (obj == null)
            dataMap.Remove(key);
        else
            dataMap[key] = obj;
    }

    public object GetObject(string key, object defVal = null)
    {
        object obj = null;
        if (dataMap.TryGetValue(key, out obj))
            return obj;
        return defVal;
    }

    public void DeleteKey(string key)
    {
        // Removing a key that is not present does nothing.
        dataMap.Remove(key);
    }
}
