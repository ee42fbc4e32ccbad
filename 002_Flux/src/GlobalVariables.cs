/*
 * Process-wide settings and game state are held in static fields, read and written by gameplay,
 * menus and GlobalUtils. Many properties forward to the current gameSession and fall back to fixed
 * defaults when there is none: campaign mode, one local player, medium difficulty, and three lives
 * and three continues for each of two slots. Setters on those properties do nothing while no
 * session exists. DebugVariable tags the cheat flags with a display label.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attribute that attaches a display label to a field; here it tags the cheat flags below.
/// </summary>
public class DebugVariable : Attribute
{
    public DebugVariable(string label)
    {
        this.Label = label;
    }

    public string Label { get; private set; }
}

public static class GlobalVariables
{
    public static bool canDash = true;
    public static bool canJump = true;
    public static bool canMove = true;
    public static bool canPause = true;
    public static bool showCaptions = true;
    public static bool developerMode = false;
    public static bool showFPS = false;
    public static bool bloomEnabled = true;
    public static bool distortionEnabled = true;
    public static bool shadowsEnabled = true;
    public static bool bloodEnabled = true;
    public static bool crtEnabled = false;
    public static bool dismembermentEnabled = true;
    public static bool dialogueEnabled = false;
    public static bool utterancesEnabled = true;
    public static bool canSpecial = true;
    public static bool canRage = true;
    public static bool canSpawn = true;
    public static bool canDaze = false;
    public static bool hasEngaged = false;
    public static bool pitchSoundsEnabled = true;
    public static bool autoStartLevels = true;
    public static bool eventLogEnabled = true;
    public static bool debugMenuEnabled = false;
    public static bool alwaysFatigue = false;
    public static bool showPickupPrompts = true;
    public static bool forceHighQualityVideo = false;
    public static bool disableOptions = false;
    public static bool darkenDeadEnemies = true;
    public static bool isReloading = false;
    public static bool clearSkeletonDefaultAnimation = false;
    public static bool hasAllocatedHeadRoom = false;
    public static bool hasShownBasicControlsMessage = false;

    [DebugVariable("God Mode")]
    public static bool godMode = false;

    [DebugVariable("Unlimited Lives")]
    public static bool unlimitedLives = false;

    [DebugVariable("Unlimited Rage")]
    public static bool unlimitedRage = false;

    [DebugVariable("Unlimited Wolfs")]
    public static bool unlimitedWolfs = false;

    [DebugVariable("Uber Damage")]
    public static bool uberDamage = false;

    public static string menuScene = "MainMenuUGUI";
    public static int forceMainMenuState = -1;
    public static GameSession gameSession = null;
    public static LevelManifest.LevelInfo CurrentLevelInfo = null;
    public static Color effectTint = Color.white;
    /// <summary>
    /// Null until GlobalUtils.IsDeviceLost first creates it; GlobalUtils.ForceRebuildSprites
    /// recreates it after a loss.
    /// </summary>
    public static RenderTexture deviceLostRTT = null;
    public static int targetFramerate = -1;
    public static GameMode CurrentGameMode { get { return gameSession == null ? GameMode.Campaign : gameSession.gameMode; } set { if (gameSession != null) { gameSession.gameMode = value; } } }
    public static float musicVolume = 1.0f;
    public static float sfxVolume = 1.0f;
    public static float voiceVolume = 1.0f;
    public static float gammaCorrection = 1.0f;
    public static int forceCampaignProgress = -1;
    public static string leaderboardName = "arena";
    public static string walkDrySoundGroup = "Footstep_Dry";
    public static string walkMoistSoundGroup = "Footstep_Moist";
    public static string videoPlaybackNextScene = string.Empty;
    public static List<string> videoPlaybackQueue = new List<string>();    
    public static GameOption textureQuality = GameOption.High;
    public static GameOption environmentDetail = GameOption.High;
    public static GameOption antiAliasing = GameOption.Low;
    /// <summary>
    /// Worker count from the processor count: 1 core gives 0, 2 or 3 cores give 1, and 4 or more
    /// give half, so 8 cores give 4 and 6 give 3.
    /// </summary>
    public static int PooledThreadCount 
    { 
        get 
        {
            int processorCount = SystemInfo.processorCount;

            if (processorCount <= 1)
            {
                return 0;
            }
            else
            {
                return processorCount >= 4 ? (processorCount / 2) : 1;
            }
        } 
    }
    public static int maxSkeletonThreads = 4;
    public static int LocalPlayerCount { get { return gameSession == null ? 1 : gameSession.numPlayers; } set { if (gameSession != null) { gameSession.numPlayers = value; } } }
    public static GameOption Difficulty { get { return gameSession == null ? GameOption.Medium : gameSession.difficulty; } }
    /// <summary>
    /// Without a session the getter returns a new empty list each time, so anything added to it is
    /// not kept.
    /// </summary>
    public static List<PlayerCharacter> localPlayerCharacters { get { return gameSession == null ? new List<PlayerCharacter>() : gameSession.playerCharacters; } set { if (gameSession != null) { gameSession.playerCharacters = value; } } }
    /// <summary>
    /// The no-session fallback is likewise a fresh list of three lives for each of two slots on
    /// every read.
    /// </summary>
    public static List<int> PlayerLivesCount { get { return gameSession == null ? new List<int>() { 3, 3 } : gameSession.lives; } set { if (gameSession != null) { gameSession.lives = value; } } }
    /// <summary>
    /// The fallback applies unless the session is a CampaignSession, so any other session type also
    /// reports three continues for each of two slots.
    /// </summary>
    public static List<int> PlayerContinuesCount { get { return gameSession == null || !(gameSession is CampaignSession) ? new List<int>() { 3, 3 } : ((CampaignSession)gameSession).continues; } set { if (gameSession != null) { ((CampaignSession)gameSession).continues = value; } } }

    public static int LastWaveNumber 
    { 
        // -1 means no wave; it is returned when there is no session or the session is not an
        // ArenaSession.
        get { return gameSession == null || !(gameSession is ArenaSession) ? -1 : ((ArenaSession)gameSession).wave; } 
        set { if (gameSession != null) { ((ArenaSession)gameSession).wave = value; } } 
    }

    /// <summary>
    /// Backed by pauseMenuActiveValue, which starts true.
    /// </summary>
    public static bool pauseMenuActive 
    { 
        get { return pauseMenuActiveValue; } 
        set
        {
            pauseMenuActiveValue = value;
        }            
    }

    public static FriendlyFireOption friendlyFire = FriendlyFireOption.Off;
    public static float MinGravityReductionFactor = 0.3f;
    public static float GravityReductionThreshold = 5.0f;
    /// <summary>
    /// Filled from Resources by GlobalUtils.InitDropPrefabs when null or empty.
    /// </summary>
    public static GameObject[] rageChunkPrefabs;
    public static GameObject[] healthChunkPrefabs;
    public static bool isSferrinTraining = false;
    // True while a level video plays, so heroes are placed at their start rather than walked in.
    public static bool IsShowingCutscene { get { return SceneManagerResource<CutsceneManager>.Exists && CutsceneManager.Instance.IsPlaying; } }

    // Voice clips are loaded by VoiceOverPlayer as each is played, so there is nothing to load ahead.
    public static void EnsureVoiceBanksLoaded() { }

    private static bool pauseMenuActiveValue = true;    
}
