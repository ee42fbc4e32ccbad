/*
 * Runs one gameplay scene from loading to exit. Awake resets global, physics and session state.
 * The Start coroutine preloads assets in time-sliced steps, may play intro videos, then calls
 * StartAfterLoad, which routes to StartCampaign or StartArena before setting the Ready state.
 * Update does gameplay work only in Ready: it advances level time and handles pause, continue and
 * join input, life stealing, the rage screen effect and the wolf-pack slowdown. The two player
 * slots live in the parallel arrays players, lives and playersActive, which the spawn, despawn,
 * death and continue methods keep in step. Level end goes through NotifyLevelComplete or
 * CheckEveryoneReallyDead to the score screen or menu, and OnScoreContinue then picks the next
 * scene through DelayedLoadLevel.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using WellFired;
using Flux;
using DarkTonic.MasterAudio;
using Steamworks;

/// <summary>
/// Other code reaches the controller through the static Instance. Awake sets it and OnDestroy
/// clears it, so a later Awake in another scene simply overwrites the reference.
/// </summary>
public class LevelController : MonoBehaviour
{
    /// <summary>
    /// Awake sets Initializing and Start moves through Loading to Ready, passing through Cutscene
    /// while intro videos play. PlayCutsceneAsync moves Ready to Cutscene and back. Update,
    /// PlayCutscene, the overlay and pause hooks and the focus rebuild all act only in Ready.
    /// </summary>
    public enum State
    {
        Initializing,
        Loading,
        Ready,
        Cutscene
    }

    /// <summary>
    /// Backing field for Instance. Set first thing in Awake so later Awake and Start calls on other
    /// objects can already reach the controller, and nulled in OnDestroy.
    /// </summary>
    private static LevelController inst = null;

    public Camera mainCamera;
    [HideInInspector]
    public HeroBrain[] players;
    public Transform spawnPoint;
    public Transform checkpointSpawnPoint;
    public Transform bossCheckpointSpawnPoint;
    public Texture2D killedAmplifyLUT;
    public Texture2D rageAmplifyLUT;
    public bool autoSpawnPlayers;
    /// <summary>
    /// StartGeneral plays these when playSequences is true. That happens only on a fresh campaign
    /// start or in the arena, because the checkpoint paths in StartCampaign play
    /// checkpointSequences or bossCheckpointSequences instead.
    /// </summary>
    public USSequencer[] autoPlaySequences;
    public USSequencer[] checkpointSequences;
    public USSequencer[] bossCheckpointSequences;
    /// <summary>
    /// Scanned by PrepareSequenceForPause to find a cutscene that can be skipped at the moment the
    /// menu button is pressed. Awake clears each entry's hasSkipped so a reloaded scene can skip
    /// again.
    /// </summary>
    public SkippableCutscene[] skippableSequences;
    /// <summary>
    /// Flux sequences that StartGeneral plays when playFlux is true, on the same fresh-start and
    /// arena paths as autoPlaySequences.
    /// </summary>
    public FSequence[] autoPlayFluxes;
    public bool playAmbientSounds;
    public string[] ambientSoundNames;
    /// <summary>
    /// Counts open sequences. SetSequenceStarted and SetSequenceFinished must be called in pairs,
    /// because IsSequencing reports true while the count is above zero.
    /// </summary>
    private int sequenceSemaphore;
    public bool isArena;
    /// <summary>
    /// When false, StartGeneral turns the HUD on directly through HUDActive instead of playing
    /// autoPlaySequences.
    /// </summary>
    public bool playSequences = true;
    public bool playFlux = true;
    public bool playSong = true;
    public string songName = string.Empty;
    /// <summary>
    /// Scene name used for the default leaderboard name, the arena and level manifest lookups, and
    /// the scene that OnReload loads again.
    /// </summary>
    public string gameScene = string.Empty;
    public string leaderboardName = string.Empty;
    /// <summary>
    /// When set, DialogSystem is initialised with this level name instead of the current level's
    /// name or the empty string used for arenas.
    /// </summary>
    public string forceDialogLevel = string.Empty;
    public string rageStingerSoundName = string.Empty;
    public GameObject levelEventsPrefab;
    /// <summary>
    /// Deactivated while intro and PlayCutscene videos run, and reactivated once they finish.
    /// </summary>
    public GameObject[] sceneRootsToHide;
    public SequenceReplacer wulverSequenceReplacer;
    public Material secondaryCaradocMaterial;
    public Material secondaryBrennusMaterial;
    public Material secondaryGuinMaterial;
    /// <summary>
    /// Each spawner's waves are preloaded group by group in Start, under preloadWaveSpawnRoot,
    /// unless a boss checkpoint is active.
    /// </summary>
    public CampaignSpawnController[] preloadSpawners;
    public Transform preloadWaveSpawnRoot;
    public string[] preloadDialogVoiceLines;
    public AmbientSoundZone[] preloadSoundZones;
    /// <summary>
    /// When false, or while reloading, Start skips the PreloadManager stage but still runs the
    /// wave, boss, audio and UI preloads.
    /// </summary>
    public bool preloadAssets = true;
    /// <summary>
    /// Only non-empty values overwrite the global walk sound groups in Awake, so an empty field
    /// keeps whatever an earlier scene left there.
    /// </summary>
    public string defaultWalkDrySoundGroup = string.Empty;
    public string defaultWalkMoistSoundGroup = string.Empty;
    /// <summary>
    /// Added to the PreloadManager just before PreloadAll is called in Start.
    /// </summary>
    public PreloadAssetPack[] customPreloadAssetPacks;
    /// <summary>
    /// Start logs an error and skips boss reinforcement preloading when this array is null. An
    /// empty array just skips the loop.
    /// </summary>
    public EnemyBrain[] preloadBosses;
    /// <summary>
    /// The HUD visibility to restore. ShowMenu hides the HUD through HUDActive and then writes the
    /// old value back here, so that HideMenu can reapply it.
    /// </summary>
    private bool hudActive = true;
    private bool activateStartText = true;
    private bool menuActive = false;
    private bool applicationHasFocus = true;
    private bool isBossFight = false;
    /// <summary>
    /// Lives per player slot, always two entries. They are kept in step with each HeroBrain's
    /// Vitals.Lives by the spawn, death, continue and steal code.
    /// </summary>
    private int[] lives;
    /// <summary>
    /// True once SpawnPlayer has finished setting up a slot. AddPlayer sets it false, and
    /// DespawnPlayer clears it at the end of every call.
    /// </summary>
    private bool[] playersActive;
    /// <summary>
    /// Registered through AddDeathHandler. CanRespawn, CanContinue and HasUnlimitedLives combine
    /// every handler's answer, and each handler is told about deaths and despawns.
    /// </summary>
    private List<LevelDeathHandler> deathHandlers = new List<LevelDeathHandler>();
    private List<LevelEventHandler> eventHandlers = new List<LevelEventHandler>();
    /// <summary>
    /// Allocated with one entry per player slot by NotifyStartBossFight. DelayedPlayerDied sets an
    /// entry, and NotifyEndBossFight reads the entries to grant the boss achievements.
    /// </summary>
    private bool[] playersDiedInBossFight;
    /// <summary>
    /// Frame countdown that blocks repeated menu presses. Update decrements it every frame and
    /// accepts menu input only once it is zero or below.
    /// </summary>
    private int menuFrameLock = 0;
    /// <summary>
    /// Replaced in Start by the level's parTime. StartCampaign derives the checkpoint starting
    /// times from it.
    /// </summary>
    private int parTime = 60;
    /// <summary>
    /// Burns counted within the current cooldown window. Update resets it, and
    /// burnInvolvedPlayerBits, once enemyBurnTime runs down to zero.
    /// </summary>
    private int enemyBurnCount = 0;
    /// <summary>
    /// Manifest index of the level, clamped to 0 for campaign scenes and set to -1 for arenas. It
    /// is sent with the analytics events.
    /// </summary>
    private int levelNumber = 0;
    /// <summary>
    /// frameCount and totalFrameTime form a rolling window of about half a second of unscaled time
    /// that AverageFrameTime reads.
    /// </summary>
    private int frameCount = 0;
    private int skippedFrameCount = 0;
    /// <summary>
    /// Bit 1 marks player 0 and bit 2 marks player 1. int.MaxValue marks a burn with no known
    /// player, which sets every bit.
    /// </summary>
    private int burnInvolvedPlayerBits = 0;
    /// <summary>
    /// Advances by world-scaled delta only while levelTimePaused is false. levelRealTime counts
    /// unscaled time in Ready frames and gates input for the first half second.
    /// </summary>
    private float levelTime;
    private float levelRealTime = 0f;
    /// <summary>
    /// Time the players have been raging before the rage effects switch on. Compared against
    /// rageDelay.
    /// </summary>
    private float rageActivateTime = 0f;
    private float enemyBurnTime = 0f;
    private float totalFrameTime = 0f;
    private float lastFrameTime = 0f;
    private Texture2D oldAmplifyLUT;
    private bool isRaging = false;
    private bool levelTimePaused = false;
    /// <summary>
    /// Handle of a running DespawnPlayerWhenPossible. AddPlayer stops it, so a new spawn cancels a
    /// pending despawn.
    /// </summary>
    private Coroutine despawnRoutine = null;
    /// <summary>
    /// Set by CallWolves while a pack is active. Update restores the time scales and clears it when
    /// the pack reports IsFinished.
    /// </summary>
    private WolfPack currentWolfPack = null;
    /// <summary>
    /// Set by PrepareSequenceForPause, and consumed and cleared by SkipCurrentCutscene. OnResume
    /// also clears it.
    /// </summary>
    private SkippableCutscene currentSkipCutscene = null;
    /// <summary>
    /// The note whose fade-in message is showing. Update drops it as soon as the fade-in no longer
    /// shows that note's tag.
    /// </summary>
    private Note unlockedNote = null;
    /// <summary>
    /// Lazily cached environment camera transform that is passed to ParallaxManager each frame.
    /// </summary>
    private Transform parallaxCameraTransform;
    private State currentState = State.Initializing;
    /// <summary>
    /// Preloaded score screen prefab. It stays null when no preload happened, and ShowScoreScreen
    /// then falls back to ScoreScreenUI.Instance.
    /// </summary>
    private GameObject scoreScreenPrefab = null;
    /// <summary>
    /// Steamworks callback handle for overlay activation. Created in Awake, held for the
    /// controller's lifetime and disposed in OnDestroy.
    /// </summary>
    private Callback<GameOverlayActivated_t> steamOverlayActivated;
    [HideInInspector]
    public float rageDelay = 1f;
    private bool screenshotting = false;
    /// <summary>
    /// Guards against starting CheckEveryoneReallyDead twice. ShowMenu, ShowScoreScreen and both
    /// non-terminal branches of the check clear it.
    /// </summary>
    private bool runningDeadCheck = false;

    public static LevelController Instance
    {
        get
        {
            return inst;
        }
    }

    public event System.Action OnCutsceneComplete;

    /// <summary>
    /// Shortcut to the HUD controller's per-player HUD array, indexed by player slot like players
    /// and lives.
    /// </summary>
    public PlayerHUDController[] playerHUDs
    {
        get
        {
            return HUDController.Instance.playerHUDs;
        }
    }

    /// <summary>
    /// True while DespawnPlayer has deferred a despawn through DespawnPlayerWhenPossible and that
    /// coroutine has not finished.
    /// </summary>
    public bool WaitingForDespawn
    {
        get
        {
            return despawnRoutine != null;
        }
    }

	/// <summary>
	/// Runs before Start. It makes sure a game session exists, puts global flags, time scale,
	/// physics and per-level managers back to a clean state, and fills the per-slot lives from the
	/// session.
	/// </summary>
	void Awake ()
    {
        // Set before anything else so that objects whose Awake or Start runs later in the same
        // load can already reach LevelController.Instance.
        inst = this;
        currentState = State.Initializing;
        // Routes overlay open and close events to OnSteamOverlayActivated. That method pauses the
        // game when the overlay opens during play.
        steamOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnSteamOverlayActivated);

        if (spawnPoint == null)
        {
            Debug.LogWarning("No spawn point set in LevelController; defaulting to 0, 0");
        }

        // Make sure game session is created
        if (GlobalVariables.gameSession == null)
        {
            Debug.LogWarning("No game session; Creating one");

            // Falls back to a fresh session of the kind matching this scene, so the level can run
            // when it is loaded directly without going through the menus.
            if (!isArena)
            {
                GlobalVariables.gameSession = CampaignSession.Create(false, false);
            }
            else
            {
                GlobalVariables.gameSession = ArenaSession.Create();
            }
        }

        // Reset object commands
        ObjectCommandData.secondarySelection = null;
        ObjectCommandData.primarySelection = null;

        // Clear skippable sequences
        for (int i = 0; i < skippableSequences.Length; i++)
        {
            // SkippableCutscene entries are serialized data on this component, so the skipped flag
            // is cleared to let every cutscene be skipped once per load.
            skippableSequences[i].hasSkipped = false;
        }

        if (!isArena && GlobalVariables.CurrentLevelInfo == null)
        {
            Debug.LogError("Level info is NULL in non-arena!");
        }

        if (isArena)
        {
            // The arena always starts both slots with three lives. This also overwrites the global
            // counts that the lives loop below reads.
            GlobalVariables.PlayerLivesCount[0] = 3;
            GlobalVariables.PlayerLivesCount[1] = 3;
        }

        Debug.Log("PLAYER LIVES COUNT: " + GlobalVariables.PlayerLivesCount[0]);

        // Marks the session as in play. Campaign sessions are also told which level started, which
        // assumes CurrentLevelInfo was set, as the error above checks.
        GlobalVariables.gameSession.CurrentPhase = GameSession.GamePhase.Game;
        if (!isArena)
        {
            (GlobalVariables.gameSession as CampaignSession).StartLevel(GlobalVariables.CurrentLevelInfo);
        }

        // Rich presence shows "Arena", the level name, or nothing when a campaign scene has no
        // level info.
        if (isArena)
        {
            SteamFriends.SetRichPresence("status", "Arena");
        }
        else if (GlobalVariables.CurrentLevelInfo == null)
        {
            SteamFriends.ClearRichPresence();
        }
        else
        {
            SteamFriends.SetRichPresence("status", GlobalVariables.CurrentLevelInfo.levelName);
        }

        // -Vector3.up * 50 gives a gravity of (0, -50, 0), applied to every physics body in the
        // scene.
        Physics.gravity = -Vector3.up * 50f;
        // Layers 0 and 2 are Unity's built-in Default and Ignore Raycast layers. Layer 2 is also
        // made to ignore itself. SpawnPlayer later removes collisions between layer 2 and more
        // layers.
        Physics.IgnoreLayerCollision(0, 2);
        Physics.IgnoreLayerCollision(2, 2);

        players = null;
        // Fixed at two slots. In campaign mode each slot takes the global lives count, and any
        // other mode starts with 3, for example PlayerLivesCount {2, 0} in campaign gives lives
        // {2, 0}.
        lives = new int[2];
        playersActive = new bool[2];
        for (int i = 0; i < 2; i++)
        {
            lives[i] = GlobalVariables.CurrentGameMode == GameMode.Campaign ? GlobalVariables.PlayerLivesCount[i] : 3;
            playersActive[i] = false;
        }
        // Clears any pause state a previous scene may have left, so the level starts unpaused and
        // the pause menu can open.
        GlobalVariables.canPause = true;
        GlobalVariables.pauseMenuActive = false;
        Time.timeScale = 1.0f;
        TimeUtils.Paused = false;
        menuActive = false;

        // Level time stays frozen through loading and intro videos until StartGeneral clears this
        // flag or other code sets PauseLevelTime.
        levelTimePaused = true;

        // A name set in the inspector wins. Otherwise the arena uses "arena" and a campaign scene
        // derives one from gameScene below.
        GlobalVariables.leaderboardName = leaderboardName;

        GlobalUtils.IsDeviceLost();

        if (isArena)
        {
            if (string.IsNullOrEmpty(GlobalVariables.leaderboardName))
            {
                GlobalVariables.leaderboardName = "arena";
            }

            GlobalVariables.canMove = false;
            HUDController.Instance.ShowStart();

            activateStartText = true;
        }
        else
        {
            if (string.IsNullOrEmpty(GlobalVariables.leaderboardName))
            {
                // Lower-cases the scene name and strips spaces, for example "Level 3" gives
                // "level3".
                GlobalVariables.leaderboardName = gameScene.ToLower().Replace(" ", string.Empty);
            }

            HUDController.Instance.HideStart();
        }

        // Reset walk sounds
        if (!string.IsNullOrEmpty(defaultWalkDrySoundGroup))
        {
            // Each value overwrites the global only when non-empty, so an unset field keeps the
            // previous scene's walk sounds.
            GlobalVariables.walkDrySoundGroup = defaultWalkDrySoundGroup;
        }
        if (!string.IsNullOrEmpty(defaultWalkMoistSoundGroup))
        {
            GlobalVariables.walkMoistSoundGroup = defaultWalkMoistSoundGroup;
        }

        // Reset audio stream manager
        AudioStreamManager streams = AudioStreamManager.Instance;
        // Resets the per-level managers so no streams, tweens, shake entries, utterances or
        // slowdowns carry over from the previous scene.
        streams.Reset();

        // Reset enemy HUD manager
        EnemyHUDManager enemyMgr = EnemyHUDManager.Instance;
        iTween.ClearTweens();
        ShakeEffect.ClearCache();

        UtteranceController.Instance.ClearUtterances();

        SlowdownManager slowMgr = SlowdownManager.Instance;
        slowMgr.Reset();
    }

    /// <summary>
    /// Stops the music stream, removes every event subscription made in Start and StartAfterLoad,
    /// and releases the overlay callback, so a destroyed controller is never called back.
    /// </summary>
    void OnDestroy()
    {
        if (AudioStreamManager.Exists)
        {
            AudioStreamManager.Instance.Stop(0f);
        }

        AchievementManager.OnComplete -= AchievementManager_OnComplete;

        if (InputManager.Exists)
        {
            InputManager.Instance.OnGamepadDetected -= OnGamepadDetected;
        }
        if (NoteManager.Instance != null)
        {
            NoteManager.Instance.OnNote -= OnNote;
        }
        if (ModelessFadeIn.Exists)
        {
            ModelessFadeIn.Instance.OnNoteShown -= OnNoteMessage;
        }
        // During a reload OnReload has moved the PreloadManager to DontDestroyOnLoad so it
        // survives into the new scene. In every other case it is destroyed along with the level.
        if (!GlobalVariables.isReloading && PreloadManager.ExistsInactive)
        {
            Destroy(PreloadManager.Instance.gameObject);
        }

        // Disposing the handle stops overlay events from reaching this destroyed instance.
        steamOverlayActivated.Dispose();

        Debug.Log("LEVEL CONTROLLER DESTROY: " + gameObject.GetInstanceID());

        // Cleared so that Instance reports null between the destruction of one level and the Awake
        // of the next.
        inst = null;
    }

    /// <summary>
    /// Loading coroutine. It initialises profiles and input, then preloads assets, waves, boss
    /// reinforcements, audio and UI prefabs, yielding whenever a step takes more than half a second
    /// of real time. It may then play the level's intro videos before calling StartAfterLoad and
    /// switching to Ready. Gameplay code in Update does nothing until that final step.
    /// </summary>
    IEnumerator Start()
    {
        UserProfilesManager.Instance.LoadAll();

        // Mappings are loaded here only before the first engagement. StartAfterLoad loads them
        // again, reports the scheme and sets hasEngaged.
        if (!GlobalVariables.hasEngaged)
        {
            InputManager.Instance.LoadMappings();
        }

        InputManager.Instance.MouseEnabled = true;
        // Every sensor may claim a gamepad until its player joins. The join code in Update sets
        // canAssignGamepad false for the sensor that joins.
        for (int i = 0; i < InputManager.Instance.SensorCount; i ++)
        {
            InputManager.Instance.GetSensor(i).canAssignGamepad = true;
        }
        UnlockManager.Instance.Init(UserProfilesManager.Instance.GetProfile(0));

        NoteManager.Instance.OnNote += OnNote;

        if (!isArena)
        {
            levelNumber = 0;
            if (GlobalVariables.CurrentLevelInfo != null)
            {
                parTime = GlobalVariables.CurrentLevelInfo.parTime;
                levelNumber = LevelManifest.Instance.GetLevelNumber(GlobalVariables.CurrentLevelInfo);
                // A negative manifest index, for a level missing from the manifest, is clamped to
                // 0 so analytics never get a negative campaign level number.
                if (levelNumber < 0)
                {
                    levelNumber = 0;
                }
            }
            else
            {
                Debug.LogError("Unable to load par time");
            }
        }
        else
        {
            // Arenas use -1 so analytics can tell them apart from campaign levels.
            levelNumber = -1;
        }

        // Both the camera system's shake target and the HUD's shake target are registered.
        ShakeEffect.Init(CameraSystem.Instance.shakeTarget.gameObject);
        ShakeEffect.Init(HUDController.Instance.shakeTarget);

        // Disable threaded updating of skeletons until loading completes
        SkeletonRenderer.canUseThreadedUpdates = false;
        // Threaded and regular skeleton updates stay off for the whole load and are switched back
        // on once preloading and intro videos finish.
        SkeletonRenderer.updatesEnabled = false;
        PooledThreadManager.Instance.EnableSlowMode();

        // Update volumes
        GlobalUtils.UpdateVolumes();

        // Update time scales
        TimeUtils.SetTimeScale(TimeScaleType.Enemy, 1f);
        // Time scales for enemies, players and the world all start at 1. CallWolves and Update's
        // wolf-pack code change them later.
        TimeUtils.SetTimeScale(TimeScaleType.Player, 1f);
        TimeUtils.SetTimeScale(TimeScaleType.World, 1f);

        if (HUDController.Instance != null)
        {
            // Shows an opaque black fade and hides the timer and the start prompts. StartCampaign
            // hides the fade again when players auto-spawn.
            HUDController.Instance.tk2dGUIFade.gameObject.SetActive(true);
            HUDController.Instance.tk2dGUIFade.color = Color.black;
            HUDController.Instance.levelTimerObject.SetActive(false);
            HUDController.Instance.selectCharacterObject.SetActive(false);
            HUDController.Instance.killToStartObject.SetActive(false);
        }

        // From here on OnApplicationFocus and the pause hooks ignore events, because they act only
        // in Ready.
        currentState = State.Loading;
        float preloadStartTime = Time.realtimeSinceStartup;

        if (string.IsNullOrEmpty(forceDialogLevel))
        {
            // Arenas pass an empty level name, as does a campaign scene with no level info.
            DialogSystem.Instance.Init(isArena ? string.Empty : GlobalVariables.CurrentLevelInfo == null ? string.Empty : GlobalVariables.CurrentLevelInfo.levelName);
        }
        else
        {
            DialogSystem.Instance.Init(forceDialogLevel);
        }
        // Voice line preloading runs as a separate coroutine on the DialogSystem. The wait on
        // IsPriorityLoading further down checks on it.
        if (preloadDialogVoiceLines != null && preloadDialogVoiceLines.Length > 0)
        {
            preloadStartTime = Time.realtimeSinceStartup;
            DialogSystem.Instance.StartCoroutine(DialogSystem.Instance.PreloadDialogAudio(preloadDialogVoiceLines));
        }

        // Only handlers that were already added through AddEventHandler before this point are
        // notified.
        for (int i = 0; i < eventHandlers.Count; i++)
        {
            eventHandlers[i].PreloadingStarting();
        }

        // The three cameras and the camera system are disabled during preloading and re-enabled
        // after the intro.
        if (CameraSystem.Instance != null)
        {
            CameraSystem.Instance.environmentCamera.GetComponent<Camera>().enabled = false;
            CameraSystem.Instance.foregroundCamera.GetComponent<Camera>().enabled = false;
            CameraSystem.Instance.obliqueCamera.GetComponent<Camera>().enabled = false;
            CameraSystem.Instance.enabled = false;
        }

        preloadStartTime = Time.realtimeSinceStartup;
        // Skipped on a reload, because the PreloadManager kept through OnReload already holds its
        // assets.
        if (preloadAssets && !GlobalVariables.isReloading)
        {
            float managerLoadStartTime = Time.realtimeSinceStartup;
            PreloadManager preloadManager = null;
            // When a preloaded prefab is already available nothing needs to wait. Otherwise
            // preloading is started and polled once per frame until it reports done.
            if (PreloadManager.PreloadedPrefab != null)
            {
            }
            else
            {
                PreloadManager.StartPreloading();
                while (!PreloadManager.IsPreloadingDone())
                {
                    yield return null;
                }
            }
            
            // Uses the existing manager if there is one, inactive or not, and otherwise creates an
            // instance from the preloaded prefab.
            if (PreloadManager.ExistsInactive)
            {
                preloadManager = PreloadManager.Instance;
            }
            else
            {
                preloadManager = PreloadManager.GetInstanceFromPreload(false);
            }

            preloadManager.gameObject.SetActive(true);
            
            // Custom packs must be added before PreloadAll so that they take part in this load.
            PreloadAssetPack.AddAllToManager(customPreloadAssetPacks);
            preloadManager.PreloadAll(true);
            
            // Gives PreloadAll one frame to start before IsLoading is polled.
            yield return null;
            
            while (preloadManager.IsLoading)
            {
                yield return null;
            }
        }

        // startTime is the time-slice clock. Each loop below yields once more than 0.5 s of real
        // time has passed since the last yield and then restarts the clock.
        float startTime = Time.realtimeSinceStartup;
        // Waves are preloaded unless a campaign session resumes at a boss checkpoint. A
        // non-campaign session always preloads them.
        if (!(GlobalVariables.gameSession is CampaignSession) || !((GlobalVariables.gameSession as CampaignSession).BossCheckpointActive))
        {
            preloadStartTime = Time.realtimeSinceStartup;
            for (int i = 0; i < preloadSpawners.Length; i++)
            {
                for (int j = 0; j < preloadSpawners[i].totalWaveCount; j++)
                {
                    WaveSpawnController.SpawnWave wave = preloadSpawners[i].PreloadWave(j);
                    if (wave != null)
                    {
                        int nextGroup = 0;
                        // PreloadWaveGroup returns the index of the next group to preload, and a
                        // negative value ends the loop for that wave. A wave that PreloadWave
                        // returns as null is skipped.
                        while (nextGroup >= 0)
                        {
                            nextGroup = preloadSpawners[i].PreloadWaveGroup(wave, nextGroup, preloadWaveSpawnRoot);
                            // For example, a batch of groups that takes 0.6 s yields after that
                            // group, so one frame can run up to about 0.5 s plus one group's cost.
                            if (Time.realtimeSinceStartup - startTime > 0.5f)
                            {
                                yield return null;
                                startTime = Time.realtimeSinceStartup;
                            }
                        }
                    }
                }
            }
        }

        preloadStartTime = Time.realtimeSinceStartup;
        startTime = Time.realtimeSinceStartup;
        if (preloadBosses == null)
        {
            Debug.LogError("Preload Bosses is null! none will be preloaded");
        }
        else
        {
            for (int i = 0; i < preloadBosses.Length; i++)
            {
                // Each boss reports how many reinforcements it preloads. They are placed at
                // preloadWaveSpawnRoot, so that root must be set whenever bosses are listed.
                int count = preloadBosses[i].GetPreloadReinforcementCount();
                for (int j = 0; j < count; j++)
                {
                    preloadBosses[i].PreloadReinforcement(j, preloadWaveSpawnRoot.position);
                    if (Time.realtimeSinceStartup - startTime > 0.5f)
                    {
                        yield return null;
                        startTime = Time.realtimeSinceStartup;
                    }
                }
            }
        }

        preloadStartTime = Time.realtimeSinceStartup;
        startTime = Time.realtimeSinceStartup;
        // Records clips already loaded here, so a clip shared by several sources is loaded only
        // once.
        List<AudioClip> loadedClips = new List<AudioClip>();
        for (int i = 0; i < preloadSoundZones.Length; i++)
        {
            for (int j = 0; j < preloadSoundZones[i].ambientSources.Length; j++)
            {
                AudioClip clip = preloadSoundZones[i].ambientSources[j].source != null ? preloadSoundZones[i].ambientSources[j].source.clip : null;
                if (clip != null && !loadedClips.Contains(clip))
                {
                    // A clip is loaded by hand unless it is marked both to preload its audio data
                    // and to load in the background. NotifyLevelUnloading uses the same test to
                    // unload it.
                    if (!clip.preloadAudioData || !clip.loadInBackground)
                    {
                        clip.LoadAudioData();
                        loadedClips.Add(clip);

                        if (Time.realtimeSinceStartup - startTime > 0.5f)
                        {
                            yield return null;
                            startTime = Time.realtimeSinceStartup;
                        }
                    }
                }
            }
        }

        // Starts the message and popup preloads now, so they overlap with the steps below. Each
        // one is waited on and instantiated later in this coroutine.
        LevelMessage.StartPreloading();
        if (isArena)
        {
            WaveCompleteMessage.StartPreloading();
        }
        else
        {
            StageClearMessage.StartPreloading();
        }

        ResourceRequest popupRequest = Resources.LoadAsync<GameObject>("ModelessPopup_Data");

        // A new preload starts only when the pause menu has no instance, no preloaded prefab and
        // no preload in progress. Otherwise it just logs whether an earlier preload has finished.
        if (!PauseMenu.ExistsOrHidden && PauseMenu.PreloadedPrefab == null && !PauseMenu.IsPreloading())
        {
            Debug.Log("Starting pause menu preloading.");
            PauseMenu.StartPreloading();
        }
        else
        {
            Debug.Log("Pause menu already started preloading! Is it done: " + PauseMenu.IsPreloadingDone());
        }

        if (!TabletPopup.ExistsOrHidden && TabletPopup.PreloadedPrefab == null && !TabletPopup.IsPreloading())
        {
            Debug.Log("Starting tablet popup preloading.");
            TabletPopup.StartPreloading();
        }
        else
        {
            Debug.Log("Tablet popup already started preloading! Is it done: " + TabletPopup.IsPreloadingDone());
        }

        if (!ScoreScreenUI.ExistsOrHidden && ScoreScreenUI.PreloadedPrefab == null && !ScoreScreenUI.IsPreloading())
        {
            Debug.Log("Starting score screen preloading.");
            ScoreScreenUI.StartPreloading();
        }
        else
        {
            Debug.Log("Score screen already started preloading! Is it done: " + ScoreScreenUI.IsPreloadingDone());
        }

        // The spawn policy manager is preloaded only when no instance exists yet.
        // LoadSpawnPolicyManager later waits for it or creates it.
        if (!SpawnPolicyManager.Exists)
        {
            if (!SpawnPolicyManager.IsPreloading())
            {
                Debug.Log("Starting spawn policy manager preloading.");
                SpawnPolicyManager.StartPreloading();
            }
            else
            {
                Debug.Log("Spawn policy manager already started preloading! IS it done: " + SpawnPolicyManager.IsPreloadingDone());
            }
        }

        // Load achievement data
        if (!AchievementManager.HasInitialized)
        {
            // The achievement text is loaded asynchronously from an asset bundle only until
            // AchievementManager is initialised. A missing operation or a null asset leaves it
            // uninitialised.
            AssetBundleUtils.AssetBundleAsyncOperation achievLoadOp = AssetBundleUtils.LoadAssetAsync<TextAsset>("Data/LOC_achievements", ".txt");
            if (achievLoadOp != null)
            {
                while (!achievLoadOp.IsDone)
                {
                    yield return null;
                }
                TextAsset textAsset = achievLoadOp.GetAsset<TextAsset>();
                if (textAsset != null)
                {
                    AchievementManager.Init(textAsset.text, true);
                }
            }
        }

        // Load tablet popup
        preloadStartTime = Time.realtimeSinceStartup;
        // There are three cases: build from an already preloaded prefab, wait for a preload in
        // progress and build from it, or create the instance synchronously through Instance. In
        // each case the popup ends up created and inactive.
        if (TabletPopup.PreloadedPrefab != null)
        {
            TabletPopup tabletPopup = TabletPopup.GetInstanceFromPrefab(TabletPopup.PreloadedPrefab, false);
            tabletPopup.gameObject.SetActive(false);
        }
        else if (TabletPopup.IsPreloading())
        {
            while (!TabletPopup.IsPreloadingDone())
            {
                yield return null;
            }
            TabletPopup tabletPopup = TabletPopup.GetInstanceFromPreload(false);
            tabletPopup.gameObject.SetActive(false);
        }
        else
        {
            TabletPopup tabletPopup = TabletPopup.Instance;
            tabletPopup.gameObject.SetActive(false);            
        }

        yield return null;

        // Load score screen
        preloadStartTime = Time.realtimeSinceStartup;
        // Only the prefab is kept. ShowScoreScreen instantiates it at level end. With neither a
        // prefab nor a preload in progress the field stays null.
        if (ScoreScreenUI.PreloadedPrefab != null)
        {
            GameObject prefab = ScoreScreenUI.PreloadedPrefab;
            scoreScreenPrefab = prefab;
        }
        else if (ScoreScreenUI.IsPreloading())
        {
            while (!ScoreScreenUI.IsPreloadingDone())
            {
                yield return null;
            }
            GameObject prefab = ScoreScreenUI.PreloadedPrefab;
            scoreScreenPrefab = prefab;
        }

        yield return null;
        yield return null;

        // Load pause menu
        preloadStartTime = Time.realtimeSinceStartup;
        // Same three-way pattern as the tablet popup. In the waiting branch the local named inst
        // hides the static inst field inside that block, and the static field is not changed.
        if (PauseMenu.PreloadedPrefab != null)
        {
            Debug.Log("Pause menu preloaded prefab exists");
            PauseMenu pauseMenu = PauseMenu.GetInstanceFromPrefab(PauseMenu.PreloadedPrefab, false);
            pauseMenu.gameObject.SetActive(false);
        }
        else if (PauseMenu.IsPreloading())
        {
            Debug.Log("Waiting for pause menu to finish loading");
            while (!PauseMenu.IsPreloadingDone())
            {
                yield return null;
            }
            PauseMenu inst = PauseMenu.GetInstanceFromPreload(false);
            inst.gameObject.SetActive(false);
        }
        else
        {
            Debug.Log("Synchronously instantiating pause menu");
            PauseMenu pauseMenu = PauseMenu.Instance;
            pauseMenu.gameObject.SetActive(false);
        }

        yield return null;

        // Load modeless popup
        preloadStartTime = Time.realtimeSinceStartup;
        // Waits for the async Resources load started earlier and builds the modeless popup from
        // the loaded prefab.
        if (popupRequest != null)
        {
            while (!popupRequest.isDone)
            {
                yield return null;
            }
            GameObject prefab = popupRequest.asset as GameObject;
            ModelessPopup.GetInstanceFromPrefab(prefab, false);
        }

        yield return null;

        // Load level message
        preloadStartTime = Time.realtimeSinceStartup;

        // The level message is created from the preload with auto-play and sounds turned off, kept
        // for one frame and destroyed, so its prefab has been instantiated once before play
        // starts.
        if (LevelMessage.IsPreloading())
        {
            while (!LevelMessage.IsPreloadingDone())
            {
                yield return null;
            }
            LevelMessage levelMessage = LevelMessage.GetInstanceFromPreload(false);
            levelMessage.autoPlay = false;
            levelMessage.playSounds = false;
            yield return null;
            Destroy(levelMessage.gameObject);
        }

        yield return null;

        // Only the message type matching the mode was preloaded: wave-complete for arenas and
        // stage-clear for campaigns. It gets the same create, hold and destroy treatment.
        if (isArena)
        {
            preloadStartTime = Time.realtimeSinceStartup;

            if (WaveCompleteMessage.IsPreloading())
            {
                while (!WaveCompleteMessage.IsPreloadingDone())
                {
                    yield return null;
                }
                WaveCompleteMessage waveComplete = WaveCompleteMessage.GetInstanceFromPreload(false);
                waveComplete.autoPlay = false;
                waveComplete.playSounds = false;
                yield return null;
                Destroy(waveComplete.gameObject);
            }
        }
        else
        {
            preloadStartTime = Time.realtimeSinceStartup;

            if (StageClearMessage.IsPreloading())
            {
                while (!StageClearMessage.IsPreloadingDone())
                {
                    yield return null;
                }
                StageClearMessage stageClear = StageClearMessage.GetInstanceFromPreload(false);
                stageClear.autoPlay = false;
                stageClear.playSounds = false;
                yield return null;
                Destroy(stageClear.gameObject);
            }
        }

        // Waits for the DialogSystem's priority loading to end, which may include the voice lines
        // preloaded above.
        while (DialogSystem.Instance.IsPriorityLoading)
        {
            yield return null;
        }

        preloadStartTime = Time.realtimeSinceStartup;
        PromptManager promptManager = PromptManager.Instance;

        Guid newGuid = Guid.NewGuid();
        double noiseVal = SimplexNoise.noise(0, 0);
        preloadStartTime = Time.realtimeSinceStartup;
        GlobalUtils.InitDropPrefabs();
        preloadStartTime = Time.realtimeSinceStartup;
        // Pools flagged delayPoolInit have their prefab pools built only now, after the other
        // preloading.
        foreach (KeyValuePair<string, PathologicalGames.SpawnPool> entry in PathologicalGames.PoolManager.Pools)
        {
            if (entry.Value.delayPoolInit)
            {
                entry.Value.InitPrefabPools();
            }
        }

        // Delay wait until ready in case another manager caused it to start, like enemy spawns
        foreach (KeyValuePair<string, PathologicalGames.SpawnPool> entry in PathologicalGames.PoolManager.Pools)
        {
            // Every pool is polled until ready, including pools that something else, such as enemy
            // spawning, started initialising.
            while (!entry.Value.isReady)
            {
                yield return null;
            }
        }

        // The three data loaders run as separate coroutines and are not awaited here.
        // DelayedLoadLevel later waits for ScorePrefabData before leaving the scene.
        StartCoroutine(LoadSpawnPolicyManager());
        StartCoroutine(LoadScorePrefabData());
        StartCoroutine(LoadWeaponPrefabData());

        // The preload manager is deactivated once its assets are in place. OnReload reactivates it
        // before a reload.
        PreloadManager.Instance.gameObject.SetActive(false);

        // Messages queued during loading are cleared before OnNoteMessage is subscribed, so
        // unlockedNote tracks only notes shown during play.
        ModelessFadeIn.Instance.ClearMessages(true);
        ModelessFadeIn.Instance.OnNoteShown += OnNoteMessage;
        yield return null;
        preloadStartTime = Time.realtimeSinceStartup;

        // The one-off heap allocation is followed by a full collection, so the large block is
        // collected before play.
        IncreaseMonoHeadRoom();
        GC.Collect();

        // The intro plays only for a campaign level that has an intro, when no checkpoint is
        // active and the session is not isBeast.
        if ((GlobalVariables.gameSession is CampaignSession) && GlobalVariables.CurrentLevelInfo != null &&
            GlobalVariables.CurrentLevelInfo.HasIntro && !(GlobalVariables.gameSession as CampaignSession).CheckpointActive
            && !(GlobalVariables.gameSession as CampaignSession).isBeast)
        {
            // When the loading screen waits for the player, it is faded out and any menu music is
            // faded and destroyed, and the coroutine waits until the loading screen is gone.
            if (LoadingScreen.Exists && LoadingScreen.Instance.WaitToContinue)
            {
                LoadingScreen.Instance.FadeInOutAndActivate();
                if (MenuMusicManager.Exists)
                {
                    MenuMusicManager.Instance.FadeAndDestroy();
                }
                while (LoadingScreen.Exists)
                {
                    yield return null;
                }
            }

            // Cutscene state keeps Update and the pause hooks idle while the videos play.
            Time.timeScale = 1f;
            currentState = State.Cutscene;

            yield return new WaitForSeconds(0.5f);

            if (CameraSystem.Instance != null)
            {
                CameraSystem.Instance.gameObject.SetActive(false);
            }
            
            for (int i = 0; i < sceneRootsToHide.Length; i++)
            {
                sceneRootsToHide[i].SetActive(false);
            }
            // The camera system and scene roots are hidden while videos play. ListenerActive is
            // switched on for the cutscene manager's audio listener.
            bool videoIsPlaying = CutsceneManager.Instance.PlayVideos(GlobalVariables.CurrentLevelInfo.introVideos);
            CutsceneManager.Instance.ListenerActive = true;
            if (videoIsPlaying)
            {
                Debug.Log("Waiting for video to warm up...");
            }
            // The minimum real-time wait is 3 s when a video started and 0.5 s otherwise, and only
            // after it does IsPlaying decide when the intro ends. For example, a 10 s video ends
            // about 10 s after playback begins, while a failed start ends after 0.5 s.
            float waitTime = 0.5f;
            if (videoIsPlaying)
            {
                waitTime = 3f;
            }
            float waitStartTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - waitStartTime < waitTime)
            {
                yield return null;
            }
            while (CutsceneManager.Instance.IsPlaying)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);

            // Restores what the intro hid and destroys the cutscene manager. Update returns early
            // while CutsceneManager exists.
            for (int i = 0; i < sceneRootsToHide.Length; i++)
            {
                sceneRootsToHide[i].SetActive(true);
            }
            if (CameraSystem.Instance != null)
            {
                CameraSystem.Instance.gameObject.SetActive(true);
            }
            Destroy(CutsceneManager.Instance.gameObject);

            // A short real-time pause of 0.25 s follows, then a garbage collection.
            waitTime = 0.25f;
            waitStartTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - waitStartTime < waitTime)
            {
                yield return null;
            }
            GC.Collect();
        }

        yield return null;

        // Stops any dialog still running from loading and tells every registered event handler
        // that loading is complete.
        DialogSystem.Instance.StopDialog();
        for (int i = 0; i < eventHandlers.Count; i++)
        {
            eventHandlers[i].LevelLoadComplete();
        }

        // Turns back on the skeleton updates and the pooled-thread speed that were limited at the
        // start of loading.
        SkeletonRenderer.canUseThreadedUpdates = true;
        SkeletonRenderer.updatesEnabled = true;
        SkeletonRenderer.waitForResetSignal = false;
        PooledThreadManager.Instance.DisableSlowMode();

        if (CameraSystem.Instance != null)
        {
            CameraSystem.Instance.environmentCamera.GetComponent<Camera>().enabled = true;
            CameraSystem.Instance.foregroundCamera.GetComponent<Camera>().enabled = true;
            CameraSystem.Instance.obliqueCamera.GetComponent<Camera>().enabled = true;
            CameraSystem.Instance.enabled = true;
        }

        // Covers the path where no intro ran, or where the loading screen still waits for the
        // player. The coroutine waits until the loading screen has gone.
        if (LoadingScreen.Exists && LoadingScreen.Instance.WaitToContinue)
        {
            LoadingScreen.Instance.FadeInOutAndActivate();
            while (LoadingScreen.Exists)
            {
                yield return null;
            }
        }

        yield return null;
        // StartAfterLoad spawns players and starts the music and sequences while the state is
        // still Loading, so Update's gameplay logic begins only after the next frame.
        StartAfterLoad();

        yield return null;

        // Cleared only after the new level is running, so OnDestroy and the preload skip above see
        // the reload flag for the whole load.
        GlobalVariables.isReloading = false;

        SkeletonRenderer.ForceReset();

        Time.timeScale = 1f;
        currentState = State.Ready;
    }

    /// <summary>
    /// Runs once after loading. It reports the input scheme on first engagement, subscribes to
    /// gamepad and achievement events, sets the cursor, swaps HUD portraits for isBeast sessions,
    /// starts the arena or campaign, and queues a level-load analytics event.
    /// </summary>
    private void StartAfterLoad()
    {
        if (!GlobalVariables.hasEngaged)
        {
            InputManager.Instance.LoadMappings();
            InputSensor sensor = InputManager.Instance.GetSensor(0);
            if (sensor != null)
            {
                // The popup names the scheme from the last input type of player 1's sensor:
                // keyboard and mouse, or gamepad.
                ModelessPopup.Instance.QueueMessage((sensor.LastInput == InputManager.InputType.Keyboard ? "Keyboard and mouse" : "Gamepad") + " control scheme loaded for Player 1", string.Empty);
            }

            GlobalVariables.hasEngaged = true;
        }

        // Removing the handler before adding it keeps a single subscription even if this runs
        // twice on the same instance.
        InputManager.Instance.OnGamepadDetected -= OnGamepadDetected;
        InputManager.Instance.OnGamepadDetected += OnGamepadDetected;

        AchievementManager.OnComplete -= AchievementManager_OnComplete;
        AchievementManager.OnComplete += AchievementManager_OnComplete;
        AchievementManager.GetInstance(UserProfilesManager.Instance.GetProfile(0)).Load();

        GameObject cursorData = Resources.Load<GameObject>("CursorPrefabData");
        if (cursorData != null)
        {
            Cursor.SetCursor(cursorData.GetComponent<CursorPrefabData>().pauseScreenCursor, Vector2.zero, CursorMode.Auto);
        }

        // For isBeast sessions each base portrait is hidden and its slot is pointed at the
        // matching Wulver portrait. Code that indexes profileImages by the base character then
        // shows the Wulver image.
        if (HUDController.Instance != null && GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isBeast)
        {
            for (int i = 0; i < HUDController.Instance.playerHUDs.Length; i++)
            {
                if (HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Caradoc] != null)
                {
                    HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Caradoc].gameObject.SetActive(false);
                }
                if (HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.WulverCaradoc] != null)
                {
                    HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Caradoc] = HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.WulverCaradoc];
                }
                if (HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Brennus] != null)
                {
                    HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Brennus].gameObject.SetActive(false);
                }
                if (HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.WulverBrennus] != null)
                {
                    HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Brennus] = HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.WulverBrennus];
                }
                if (HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Guinevere] != null)
                {
                    HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Guinevere].gameObject.SetActive(false);
                }
                if (HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.WulverGuinevere] != null)
                {
                    HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.Guinevere] = HUDController.Instance.playerHUDs[i].profileImages[(int)PlayerCharacter.WulverGuinevere];
                }
            }
        }

        if (isArena)
        {
            // The arena starts only when the manifest knows gameScene as an arena. Otherwise
            // players are never spawned.
            LevelManifest.ArenaInfo arenaInfo = LevelManifest.Instance.GetArenaFromScene(gameScene);
            if (arenaInfo != null)
            {
                StartArena();
            }
        }
        else
        {
            StartCampaign();
        }

        if (AnalyticsManager.Provider != null)
        {
            AnalyticsEvent analyticsEvent = AnalyticsManager.CreateEvent();
            analyticsEvent.eventType = AnalyticsEventType.LevelLoad;
            analyticsEvent.levelNumber = LevelController.Instance.LevelNumber;
            AnalyticsManager.Provider.QueueEvent(analyticsEvent);
        }
    }

    /// <summary>
    /// Tracks focus for Update's auto-pause. When focus returns during play and the graphics device
    /// was lost, rendering is reset and sprites are rebuilt one frame later.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        applicationHasFocus = hasFocus;
        if (hasFocus)
        {
            if (currentState == State.Ready && GlobalUtils.IsDeviceLost())
            {
                Debug.Log("Rebuilding sprites...");

                if (CameraSystem.Instance != null)
                {
                    CameraSystem.Instance.ForceResetRendering();
                }

                StartCoroutine(DelayedForceRebuild());
            }
        }
    }

    /// <summary>
    /// m_bActive is non-zero when the overlay opens. Outside the editor this opens the pause menu
    /// during play unless it is already open. Closing the overlay does nothing here.
    /// </summary>
    void OnSteamOverlayActivated(GameOverlayActivated_t pCallback)
    {
        if (pCallback.m_bActive > 0)
        {
            if (!GlobalVariables.pauseMenuActive && !Application.isEditor && currentState == State.Ready)
            {
                OnPause();
            }
        }
    }

    /// <summary>
    /// Waits one frame after ForceResetRendering before rebuilding sprites.
    /// </summary>
    private IEnumerator DelayedForceRebuild()
    {
        yield return null;
        GlobalUtils.ForceRebuildSprites();
    }

    /// <summary>
    /// A pause from the OS pauses the game under the same rules as the overlay. Resuming does
    /// nothing here.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (!GlobalVariables.pauseMenuActive && !Application.isEditor && currentState == State.Ready)
            {
                OnPause();
            }
        }
    }

    /// <summary>
    /// After a video finishes, the camera is restored and the cutscene manager destroyed. An arena
    /// outro returns to the menu scene, another arena video starts the arena, a campaign outro
    /// loads the next level, and another campaign video starts the campaign.
    /// </summary>
    void OnVideoComplete(string video, bool canceled)
    {
        if (CameraSystem.Instance != null)
        {
            CameraSystem.Instance.gameObject.SetActive(true);
        }
        bool isOutro = CutsceneManager.Instance.IsOutro;
        Destroy(CutsceneManager.Instance.gameObject);
        if (isArena)
        {
            if (isOutro)
            {
                StartCoroutine(DelayedLoadLevel(GlobalVariables.menuScene, LoadingScreen.Style.FadeToLoadScreen, 1f, false, false));
            }
            else
            {
                StartArena();
            }
        }
        else if (isOutro)
        {
            LoadNextLevel();
        }
        else
        {
            StartCampaign();
        }
    }

    /// <summary>
    /// Shared start for a fresh campaign run and the arena. It unfreezes level time, plays the auto
    /// sequences or shows the HUD, and starts the level song and ambient sounds.
    /// </summary>
    void StartGeneral()
    {
        levelTimePaused = false;
        if (playSequences)
        {
            for (int i = 0; i < autoPlaySequences.Length; i++)
            {
                autoPlaySequences[i].Play();
            }
        }
        else
        {
            HUDActive = true;
        }
        if (playFlux)
        {
            for (int i = 0; i < autoPlayFluxes.Length; i++)
            {
                autoPlayFluxes[i].Play();
            }
        }
        // A level song replaces menu music at once through MenuMusicManager.Destroy. With no song,
        // any menu music fades out instead.
        if (playSong && !string.IsNullOrEmpty(songName))
        {
            if (MenuMusicManager.Exists)
            {
                MenuMusicManager.Destroy();
            }
            AudioStreamManager.Instance.Play(songName, 0f);
        }
        else if (MenuMusicManager.Exists)
        {
            MenuMusicManager.Instance.FadeAndDestroy();
        }

        if (playAmbientSounds)
        {
            for (int i = 0; i < ambientSoundNames.Length; i++)
            {
                // Each ambient sound is played in 3D, following the main camera's transform,
                // without a handle being kept.
                MasterAudio.PlaySound3DFollowTransformAndForget(ambientSoundNames[i], Instance.mainCamera.transform);    
            }
        }
    }

    /// <summary>
    /// Picks the campaign start from the session's checkpoint flags, with the mid checkpoint taking
    /// precedence over the boss checkpoint. On checkpoint paths StartGeneral is not called, so
    /// level time stays frozen until other code sets PauseLevelTime.
    /// </summary>
    void StartCampaign()
    {
        CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
        if (campaignSession.MidCheckpointActive)
        {
            Debug.Log("Checkpoint was active...");
            for (int i = 0; i < checkpointSequences.Length; i++)
            {
                checkpointSequences[i].Play();
            }
            // A mid checkpoint starts the clock at half the par time, for example parTime 60 gives
            // levelTime 30.
            levelTime = parTime * 0.5f;
        }
        else if (campaignSession.BossCheckpointActive)
        {
            Debug.Log("Boss checkpoint was active...");
            for (int i = 0; i < bossCheckpointSequences.Length; i++)
            {
                bossCheckpointSequences[i].Play();
            }
            // A boss checkpoint starts the clock at a quarter of par time, capped at 300. For
            // example, parTime 60 gives 15 and parTime 2000 gives 300.
            levelTime = Mathf.Min(300, parTime * 0.25f);
        }
        else
        {
            Debug.Log("Checkpoint INACTIVE");
            if (GlobalVariables.gameSession != null)
            {
                // A fresh run clears the stored checkpoint scores for both players and the secret
                // count before starting normally.
                GlobalVariables.gameSession.SetInt("checkpoint_score_1", 0);
                GlobalVariables.gameSession.SetInt("checkpoint_score_2", 0);
                GlobalVariables.gameSession.SetInt("secrets", 0);
            }
            StartGeneral();
        }

        // Hides the black loading fade and spawns the players from the session's selections at the
        // spawn point chosen by SpawnAllPlayers.
        if (autoSpawnPlayers)
        {
            if (HUDController.Instance != null)
            {
                HUDController.Instance.tk2dGUIFade.gameObject.SetActive(false);
            }
            SpawnAllPlayers();
        }
    }

    /// <summary>
    /// Arena start: the level timer is hidden and the pre-selected characters are spawned at
    /// spawnPoint. If player 1 has no valid character, that HUD is shown so a character can be
    /// chosen.
    /// </summary>
    void StartArena()
    {
        StartGeneral();

        if (HUDController.Instance.levelTimerObject != null)
        {
            HUDController.Instance.levelTimerObject.SetActive(false);
        }
        // Both slots start as LastCharacter and are spawned only when IsValidCharacter accepts the
        // character read from the local selections.
        PlayerCharacter player1Character = PlayerCharacter.LastCharacter;
        PlayerCharacter player2Character = PlayerCharacter.LastCharacter;
        if (GlobalVariables.LocalPlayerCount > 0 && GlobalVariables.localPlayerCharacters.Count > 0)
        {
            player1Character = GlobalVariables.localPlayerCharacters[0];
        }
        if (GlobalVariables.LocalPlayerCount > 1 && GlobalVariables.localPlayerCharacters.Count > 1)
        {
            player2Character = GlobalVariables.localPlayerCharacters[1];
        }
        if (GlobalUtils.IsValidCharacter(player1Character))
        {
            SpawnPlayer(0, player1Character, true, spawnPoint.position);
            playerHUDs[0].CharacterType = player1Character;
            playerHUDs[0].spawnButtonPrompt.SetActive(false);
        }
        else
        {
            playerHUDs[0].gameObject.SetActive(true);
        }
        if (GlobalUtils.IsValidCharacter(player2Character))
        {
            SpawnPlayer(1, player2Character, true, spawnPoint.position);
            playerHUDs[1].CharacterType = player2Character;
            playerHUDs[1].spawnButtonPrompt.SetActive(false);
        }
        // With at least one player spawned the kill-to-start prompt appears, otherwise the
        // select-character prompt does.
        if (PlayerCount > 0)
        {
            HUDController.Instance.killToStartObject.SetActive(true);
        }
        else
        {
            HUDController.Instance.selectCharacterObject.SetActive(true);
        }

        // The basic controls message is queued once per run, guarded by a global flag.
        if (!GlobalVariables.hasShownBasicControlsMessage)
        {
            ShowControlsMessage();
            GlobalVariables.hasShownBasicControlsMessage = true;
        }
    }

    /// <summary>
    /// Sensor indices are zero-based, so sensor 1 is announced as Player 2.
    /// </summary>
    private void OnGamepadDetected(int gamepadIndex, int sensorIndex)
    {
        ModelessPopup.Instance.QueueMessage("Gamepad control scheme loaded for Player " + (sensorIndex + 1), string.Empty);
    }

    /// <summary>
    /// Builds the unlocked popup text from a translation key, using the trophy wording on PS4 and
    /// the achievement wording elsewhere.
    /// </summary>
    private void AchievementManager_OnComplete(UserProfile profile, Achievement achievement)
    {
        string achievementPrefix;
        if (Application.platform == RuntimePlatform.PS4)
        {
            achievementPrefix = LanguageUtils.GetTranslation("MESSAGE_TROPHY_UNLOCKED", "Trophy unlocked:");
        }
        else
        {
            achievementPrefix = LanguageUtils.GetTranslation("MESSAGE_ACHIEVEMENT_UNLOCKED", "Achievement unlocked:");
        }
        ModelessPopup.Instance.QueueMessage(achievementPrefix + " \"" + achievement.title + "\"", string.Empty);
    }

    /// <summary>
    /// Queues a prompt for unlocked notes, except tips, notes that suppress the message, and
    /// cutscene notes whose media is this level's intro or outro.
    /// </summary>
    private void OnNote(Note note)
    {
        // Queue up a popup even if the note is ignored, cause it may have meta data
        if (note.noteType != NoteType.Tip && !note.suppressUnlockedMessage)
        {
            if (note.noteType != NoteType.Cutscene || GlobalVariables.CurrentLevelInfo == null ||
                (!GlobalVariables.CurrentLevelInfo.ContainsIntro(note.mediaName) && !GlobalVariables.CurrentLevelInfo.ContainsOutro(note.mediaName)))
            {
                ModelessFadeIn.Instance.QueueMessage(note, false, ModelessFadeIn.MessageType.Prompt, LanguageUtils.GetTranslation("MESSAGE_DETAILS", "Details"), InputManager.ActionType.Menu, note.id);
            }
        }
    }

    /// <summary>
    /// Called when the fade-in actually shows a note. Update clears unlockedNote once that message
    /// is gone.
    /// </summary>
    private void OnNoteMessage(Note note)
    {
        unlockedNote = note;
    }

    /// <summary>
    /// Per-frame gameplay driver. It runs only in Ready with no loading screen and no cutscene
    /// manager, and it returns early after actions such as pausing or continuing so that one press
    /// does not trigger two things.
    /// </summary>
    void Update()
    {
        // The lock countdown and the global shader time are updated even during loading and
        // cutscenes. The lock may go far below zero, which the check below treats the same as
        // zero.
        menuFrameLock--;
        Shader.SetGlobalFloat("_GlobalTime", Time.time);
        if (LoadingScreen.Exists || CutsceneManager.Exists || currentState != State.Ready)
        {
            return;
        }

        // While the menu is open only the cursor is freed. Level time, input and effects all wait.
        if (menuActive)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            // Outside the editor, losing focus during play opens the pause menu and ends the
            // frame.
            if (!applicationHasFocus && !GlobalVariables.pauseMenuActive && GlobalVariables.canPause && !Application.isEditor)
            {
                OnPause();
                return;
            }
            if (!levelTimePaused)
            {
                // Level time follows the world time scale, so CallWolves' freeze of World time
                // also stops the level clock.
                levelTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
            }
            levelRealTime += Time.unscaledDeltaTime;

            // The burn window counts down in world time. When it reaches zero the combo count and
            // involved-player bits reset, so only burns within one cooldown add up.
            enemyBurnTime -= TimeUtils.GetDeltaTime(TimeScaleType.World);
            if (enemyBurnTime <= 0f)
            {
                enemyBurnCount = 0;
                burnInvolvedPlayerBits = 0;
            }

            // Restarts the window with the current frame once it passes 0.5 s. At 60 fps, 30
            // frames add up to 0.5 s, and the 31st frame resets the window to frameCount 1.
            frameCount++;
            totalFrameTime += Time.unscaledDeltaTime;
            if (totalFrameTime > 0.5f)
            {
                totalFrameTime = Time.unscaledDeltaTime;
                frameCount = 1;
            }

            // Forgets the note once the fade-in is gone, hidden, or showing a different tag.
            if (unlockedNote != null)
            {
                if (!ModelessFadeIn.Exists || ModelessFadeIn.Instance.IsHidden || ModelessFadeIn.Instance.CurrentTag != unlockedNote.id)
                {
                    unlockedNote = null;
                }
                else
                {

                }
            }

            // The AI blackboard is ticked from here rather than from its own update.
            if (AIBlackboard.Instance != null)
            {
                AIBlackboard.Instance.Update();
            }

            if (CameraSystem.Instance != null)
            {
                if (parallaxCameraTransform == null)
                {
                    parallaxCameraTransform = CameraSystem.Instance.environmentCamera.transform;
                }
                ParallaxManager.Instance.Update(parallaxCameraTransform);
            }

            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = false;

            // Input and effects are ignored until 0.5 s of unscaled Ready time has passed.
            // levelRealTime advances only in frames that reach this point.
            if (levelRealTime < 0.5f)
            {
                return;
            }

            // The menu opens on the global Menu action or Escape, once the lock has run out and
            // the pause menu is not already open.
            if (menuFrameLock <= 0)
            {
                if (!GlobalVariables.pauseMenuActive && (InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Menu) || Input.GetKeyDown(KeyCode.Escape)))
                {
                    // Locks menu input for about 0.1 s worth of frames, for example RoundToInt(0.1
                    // / 0.0167) = 6 frames at 60 fps.
                    menuFrameLock = Mathf.RoundToInt(0.1f / Time.smoothDeltaTime);

                    bool playerRequestedMenu = false;
                    // With players present, only an active slot that still has lives can open the
                    // menu through its own sensor. Before any spawn, sensor 0 can open it if the
                    // blackboard lists no players.
                    if (players != null)
                    {
                        for (int i = 0; i < players.Length; i++)
                        {
                            if (playersActive[i] && lives[i] > 0 && InputManager.Instance.GetSensor(i).GetActionThisFrame(InputManager.ActionType.Menu))
                            {
                                playerRequestedMenu = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (AIBlackboard.Instance.Players.Count == 0 && InputManager.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Menu))
                        {
                            playerRequestedMenu = true;
                        }
                    }

                    if (playerRequestedMenu)
                    {
                        // Records a skippable cutscene, if any, before the pause menu opens. This
                        // happens even when pausing is not allowed.
                        PrepareSequenceForPause();

                        if (GlobalVariables.canPause)
                        {
                            // While the basic controls message is showing, the press opens the
                            // controls panel and fast-forwards the message instead of opening the
                            // normal pause menu.
                            if (ModelessFadeIn.Exists && ModelessFadeIn.Instance.CurrentTag == "__internal_basic_controls")
                            {
                                StartCoroutine(DelayedShowControlsPanel());
                                ModelessFadeIn.Instance.FastForward();
                            }
                            else
                            {
                                OnPause();
                            }
                            return;
                        }
                    }
                }
            }

            // While a slot's continue prompt is up, that slot's Menu action accepts the continue.
            if (playerHUDs[0].continuePrompt.activeSelf && InputManager.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Menu))
            {
                Debug.Log("Continue 0!");
                ContinuePlayer(0);
                return;
            }
            if (playerHUDs[1].continuePrompt.activeSelf && InputManager.Instance.GetSensor(1).GetActionThisFrame(InputManager.ActionType.Menu))
            {
                Debug.Log("Continue 1!");
                ContinuePlayer(1);
                return;
            }

            // While a slot's continue prompt is up, that slot's Cancel action gives up its
            // continues.
            if (playerHUDs[0].continuePrompt.activeSelf && InputManager.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Cancel))
            {
                GiveUpPlayer(0);
                return;
            }
            if (playerHUDs[1].continuePrompt.activeSelf && InputManager.Instance.GetSensor(1).GetActionThisFrame(InputManager.ActionType.Cancel))
            {
                GiveUpPlayer(1);
                return;
            }

            // Joining for player 1 while its slot is inactive and spawning is allowed: the
            // portrait blinks, Accept spawns, and Left or Right cycles the character.
            if (!playersActive[0] && GlobalVariables.canSpawn)
            {
                if (playerHUDs[0].gameObject.activeSelf)
                {
                    // Blinks about every half second of level time: levelTime 1.2 gives
                    // RoundToInt(2.4) = 2, which is even and shows the portrait; 1.3 gives 3,
                    // which is odd and hides it.
                    if (Mathf.RoundToInt(levelTime * 2f) % 2 == 0 && !playerHUDs[0].profileImages[(int)playerHUDs[0].CharacterType].gameObject.activeSelf)
                    {
                        playerHUDs[0].profileImages[(int)playerHUDs[0].CharacterType].gameObject.SetActive(true);
                        playerHUDs[0].spawnButtonPrompt.SetActive(true);
                    }
                    else if (Mathf.RoundToInt(levelTime * 2f) % 2 != 0 && playerHUDs[0].profileImages[(int)playerHUDs[0].CharacterType].gameObject.activeSelf)
                    {
                        playerHUDs[0].profileImages[(int)playerHUDs[0].CharacterType].gameObject.SetActive(false);
                        playerHUDs[0].spawnButtonPrompt.SetActive(false);
                    }
                }

                InputSensor p1Sensor = InputManager.Instance.GetSensor(0);
                if (p1Sensor != null && p1Sensor.GetActionThisFrame(InputManager.ActionType.Accept))
                {
                    // Joining is refused when player 2 is active with the same character once both
                    // are mapped through GetNormalCharacter. A refused join plays an error sound
                    // and a vibration.
                    if (!playersActive[1] || GlobalUtils.GetNormalCharacter(playerHUDs[1].CharacterType) != GlobalUtils.GetNormalCharacter(playerHUDs[0].CharacterType))
                    {
                        playerHUDs[0].profileImages[(int)playerHUDs[0].CharacterType].gameObject.SetActive(true);
                        playerHUDs[0].spawnButtonPrompt.SetActive(false);
                        p1Sensor.canAssignGamepad = false;

                        PlayerCharacter p1Charac = playerHUDs[0].CharacterType;
                        // isBeast sessions spawn the Wulver variant of the three base characters.
                        // Other characters pass unchanged.
                        if (GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isBeast)
                        {
                            if (p1Charac == PlayerCharacter.Caradoc)
                            {
                                p1Charac = PlayerCharacter.WulverCaradoc;
                            }
                            else if (p1Charac == PlayerCharacter.Brennus)
                            {
                                p1Charac = PlayerCharacter.WulverBrennus;
                            }
                            else if (p1Charac == PlayerCharacter.Guinevere)
                            {
                                p1Charac = PlayerCharacter.WulverGuinevere;
                            }
                        }
                        // SpawnPlayer relocates the hero next to the other player if that slot is
                        // filled, so spawnPoint is used only when player 2 is absent.
                        SpawnPlayer(0, p1Charac, true, spawnPoint.position);

                        if (HUDController.Instance.StartActive)
                        {
                            HUDController.Instance.ShowStart();
                        }

                        // With two players present, a P1 or P2 label is hovered over each hero,
                        // with a different color per slot, for 3 s.
                        if (PlayerCount > 1)
                        {
                            for (int i = 0; i < players.Length; i++)
                            {
                                if (players[i] != null)
                                {
                                    PromptManager.Instance.CreateHeadHoverPrompt(players[i].gameObject, "P" + (i + 1), i == 0 ? new Color(0.25f, 0.8125f, 0.875f, 1f) : new Color(0.8125f, 0.0625f, 0.0625f, 1f), Vector3.zero, 3f);
                                }
                            }
                        }
                    }
                    else
                    {
                        MasterAudio.PlaySound("Error");
                        VibrationManager.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
                    }
                }
                else if (p1Sensor != null && playerHUDs[0].gameObject.activeSelf && p1Sensor.GetActionThisFrame(InputManager.ActionType.Left))
                {
                    playerHUDs[0].CharacterType = GlobalUtils.DecrementCharacter(playerHUDs[0].CharacterType);
                    MasterAudio.PlaySound("Menu Sound 2", 0.65f);
                    VibrationManager.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);
                }
                else if (p1Sensor != null && playerHUDs[0].gameObject.activeSelf && p1Sensor.GetActionThisFrame(InputManager.ActionType.Right))
                {
                    playerHUDs[0].CharacterType = GlobalUtils.IncrementCharacter(playerHUDs[0].CharacterType);
                    MasterAudio.PlaySound("Menu Sound 1", 0.65f);
                    VibrationManager.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);
                }
            }


            // Joining for player 2. Menu or Accept first reveals player 2's HUD, then Accept alone
            // spawns. Left and Right cycle the character, and Cancel or Block closes the HUD
            // again.
            if (!playersActive[1] && GlobalVariables.canSpawn)
            {
                if (playerHUDs[1].gameObject.activeSelf)
                {
                    if (Mathf.RoundToInt(levelTime * 2f) % 2 == 0 && !playerHUDs[1].profileImages[(int)playerHUDs[1].CharacterType].gameObject.activeSelf)
                    {
                        playerHUDs[1].profileImages[(int)playerHUDs[1].CharacterType].gameObject.SetActive(true);
                        playerHUDs[1].spawnButtonPrompt.SetActive(true);
                    }
                    else if (Mathf.RoundToInt(levelTime * 2f) % 2 != 0 && playerHUDs[1].profileImages[(int)playerHUDs[1].CharacterType].gameObject.activeSelf)
                    {
                        playerHUDs[1].profileImages[(int)playerHUDs[1].CharacterType].gameObject.SetActive(false);
                        playerHUDs[1].spawnButtonPrompt.SetActive(false);
                    }
                    HUDController.Instance.HideJoin();
                }

                InputSensor p2Sensor = InputManager.Instance.GetSensor(1);
                if (p2Sensor != null)
                {
                    if (p2Sensor.GetActionThisFrame(InputManager.ActionType.Menu) || p2Sensor.GetActionThisFrame(InputManager.ActionType.Accept))
                    {
                        // Accept spawns only when the HUD is already showing and Menu is not also
                        // pressed this frame. That lets Menu open the HUD without spawning.
                        if (playerHUDs[1].gameObject.activeSelf && !p2Sensor.GetActionThisFrame(InputManager.ActionType.Menu) && p2Sensor.GetActionThisFrame(InputManager.ActionType.Accept))
                        {
                            if (!playersActive[0] || GlobalUtils.GetNormalCharacter(playerHUDs[0].CharacterType) != GlobalUtils.GetNormalCharacter(playerHUDs[1].CharacterType))
                            {
                                playerHUDs[1].profileImages[(int)playerHUDs[1].CharacterType].gameObject.SetActive(true);
                                playerHUDs[1].spawnButtonPrompt.SetActive(false);
                                p2Sensor.canAssignGamepad = false;

                                // The Wulver variant is used in isBeast sessions, and also when
                                // player 1 is currently a Wulver, so the pair stays matched.
                                PlayerCharacter p2Charac = playerHUDs[1].CharacterType;
                                if (GlobalVariables.gameSession is CampaignSession && (GlobalVariables.gameSession as CampaignSession).isBeast)
                                {
                                    if (p2Charac == PlayerCharacter.Caradoc)
                                    {
                                        p2Charac = PlayerCharacter.WulverCaradoc;
                                    }
                                    else if (p2Charac == PlayerCharacter.Brennus)
                                    {
                                        p2Charac = PlayerCharacter.WulverBrennus;
                                    }
                                    else if (p2Charac == PlayerCharacter.Guinevere)
                                    {
                                        p2Charac = PlayerCharacter.WulverGuinevere;
                                    }
                                }
                                else if (playersActive[0] && players[0] != null && GlobalUtils.IsWulver(players[0].playerCharacterType))
                                {
                                    if (p2Charac == PlayerCharacter.Caradoc)
                                    {
                                        p2Charac = PlayerCharacter.WulverCaradoc;
                                    }
                                    else if (p2Charac == PlayerCharacter.Brennus)
                                    {
                                        p2Charac = PlayerCharacter.WulverBrennus;
                                    }
                                    else if (p2Charac == PlayerCharacter.Guinevere)
                                    {
                                        p2Charac = PlayerCharacter.WulverGuinevere;
                                    }
                                }
                                SpawnPlayer(1, p2Charac, true, spawnPoint.position);
                                // The session's character list gains player 2 or has its second
                                // entry replaced. numPlayers then follows the list length, for
                                // example one entry becomes two.
                                if (GlobalVariables.gameSession != null)
                                {
                                    if (GlobalVariables.gameSession.playerCharacters.Count < 2)
                                    {
                                        GlobalVariables.gameSession.playerCharacters.Add(p2Charac);
                                    }
                                    else
                                    {
                                        GlobalVariables.gameSession.playerCharacters[1] = p2Charac;
                                    }
                                    GlobalVariables.gameSession.numPlayers = GlobalVariables.gameSession.playerCharacters.Count;
                                }

                                if (HUDController.Instance.StartActive)
                                {
                                    HUDController.Instance.ShowStart();
                                }

                                if (PlayerCount > 1)
                                {
                                    for (int i = 0; i < players.Length; i++)
                                    {
                                        if (players[i] != null)
                                        {
                                            PromptManager.Instance.CreateHeadHoverPrompt(players[i].gameObject, "P" + (i + 1), i == 0 ? new Color(0.25f, 0.8125f, 0.875f, 1f) : new Color(0.8125f, 0.0625f, 0.0625f, 1f), Vector3.zero, 3f);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                MasterAudio.PlaySound("Error");
                                VibrationManager.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
                            }
                        }
                        else if (!playerHUDs[1].gameObject.activeSelf)
                        {
                            // The spawn button prompt image is forced to show sensor 1's binding.
                            playerHUDs[1].gameObject.SetActive(true);
                            playerHUDs[1].spawnButtonPrompt.GetComponentInChildren<ActionImage>().forcedSensor = 1;
                            playerHUDs[1].spawnButtonPrompt.SetActive(true);
                        }
                    }
                    else if (playerHUDs[1].gameObject.activeSelf && p2Sensor.GetActionThisFrame(InputManager.ActionType.Left))
                    {
                        // The cycle also receives player 1's character type along with player 2's
                        // current one.
                        playerHUDs[1].CharacterType = GlobalUtils.DecrementCharacter(playerHUDs[1].CharacterType, playerHUDs[0].CharacterType);
                        MasterAudio.PlaySound("Menu Sound 2", 0.65f);
                    }
                    else if (playerHUDs[1].gameObject.activeSelf && p2Sensor.GetActionThisFrame(InputManager.ActionType.Right))
                    {
                        playerHUDs[1].CharacterType = GlobalUtils.IncrementCharacter(playerHUDs[1].CharacterType, playerHUDs[0].CharacterType);
                        MasterAudio.PlaySound("Menu Sound 1", 0.65f);
                    }
                    else if (p2Sensor.GetActionThisFrame(InputManager.ActionType.Cancel) || p2Sensor.GetActionThisFrame(InputManager.ActionType.Block))
                    {
                        playerHUDs[1].gameObject.SetActive(false);
                        MasterAudio.PlaySound("Menu Sound 1", 0.65f);
                    }
                }
            }


            // Life stealing works only while both slots are active. A slot out of lives can take
            // one life from the other if the other has more than one.
            if (players != null && players.Length == 2 && playersActive.Length == 2 && playersActive[0] && playersActive[1])
            {
                HUDController.Instance.HideJoin();
                // The HUD flag shows whether a steal is possible, for example lives {0, 3} make
                // player 1's canStealLives true, and lives {0, 1} make it false.
                if (lives[0] <= 0)
                {
                    playerHUDs[0].canStealLives = lives[1] > 1;
                }
                if (lives[1] <= 0)
                {
                    playerHUDs[1].canStealLives = lives[0] > 1;
                }

                HeroBrain steal = null;
                Vector3 stealFromPos = Vector3.zero;
                // For example, lives {0, 3} and player 1 pressing Attack2 give {1, 2}. Without the
                // unlimitedLives global the donor loses one, and its HeroBrain's Vitals are
                // updated to match.
                if (lives[0] <= 0 && lives[1] > 1)
                {
                    InputSensor p1Sensor = InputManager.Instance.GetSensor(0);
                    if (p1Sensor != null && p1Sensor.GetActionThisFrame(InputManager.ActionType.Attack2) && !playerHUDs[0].continuePrompt.activeSelf)
                    {
                        lives[0] = 1;
                        if (!GlobalVariables.unlimitedLives)
                        {
                            lives[1]--;
                        }
                        players[1].Vitals.Lives = lives[1];
                        steal = players[0];
                        steal.Vitals.Lives = 1;
                        stealFromPos = players[1].transform.position;
                        playerHUDs[0].HideGameOver();
                    }
                }
                else if (lives[1] <= 0 && lives[0] > 1)
                {
                    InputSensor p2Sensor = InputManager.Instance.GetSensor(1);
                    if (p2Sensor != null && p2Sensor.GetActionThisFrame(InputManager.ActionType.Attack2) && !playerHUDs[1].continuePrompt.activeSelf)
                    {
                        lives[1] = 1;
                        if (!GlobalVariables.unlimitedLives)
                        {
                            lives[0]--;
                        }
                        players[0].Vitals.Lives = lives[0];
                        steal = players[1];
                        steal.Vitals.Lives = 1;
                        stealFromPos = players[0].transform.position;
                        playerHUDs[1].HideGameOver();
                    }
                }

                if (steal != null)
                {
                    // The revived hero is placed at the farthest of four nav positions found
                    // forward, back, left and right of the donor, falling back to the donor's own
                    // position. For example, found distances 2, 4 and 3 pick the one 4 away.
                    Vector3 stealTo = Vector3.zero;
                    Vector3 nearTarget1 = Vector3.zero;
                    Vector3 nearTarget2 = Vector3.zero;
                    Vector3 nearTarget3 = Vector3.zero;
                    Vector3 nearTarget4 = Vector3.zero;
                    Vector3 testPoint = stealFromPos;
                    bool foundTarget1 = NavUtils.FindValidPathPosition(testPoint, testPoint + Vector3.forward, int.MaxValue, 5f, out nearTarget1);
                    bool foundTarget2 = NavUtils.FindValidPathPosition(testPoint, testPoint - Vector3.forward, int.MaxValue, 5f, out nearTarget2);
                    bool foundTarget3 = NavUtils.FindValidPathPosition(testPoint, testPoint - Vector3.right, int.MaxValue, 5f, out nearTarget3);
                    bool foundTarget4 = NavUtils.FindValidPathPosition(testPoint, testPoint + Vector3.right, int.MaxValue, 5f, out nearTarget4);
                    stealTo = foundTarget1 ? nearTarget1 : testPoint;
                    if (foundTarget2 && Vector3.Distance(nearTarget2, testPoint) > Vector3.Distance(stealTo, testPoint)) stealTo = nearTarget2;
                    if (foundTarget3 && Vector3.Distance(nearTarget3, testPoint) > Vector3.Distance(stealTo, testPoint)) stealTo = nearTarget3;
                    if (foundTarget4 && Vector3.Distance(nearTarget4, testPoint) > Vector3.Distance(stealTo, testPoint)) stealTo = nearTarget4;

                    // The revived hero is placed 5 units above the chosen point and reset.
                    steal.transform.position = stealTo + Vector3.up * 5f;
                    steal.ResetHero(false);
                }
            }

            // The rage screen effect is driven here. isRaging is recomputed each frame from
            // whether any player slot reports IsRage.
            isRaging = false;
            if (players != null && players.Length > 0)
            {
                bool playersRaged = false;
                for (int i = 0; i < players.Length; i++)
                {
                    if (players[i] != null)
                    {
                        HeroBrain player = players[i];
                        if (player.IsRage)
                        {
                            playersRaged = true;
                            break;
                        }
                    }
                }
                if (playersRaged)
                {
                    // Once the rage effect is on, it blends in with a per-frame factor of
                    // Clamp01(deltaTime * 10), about 0.17 at 60 fps, toward full LUT blend,
                    // distortion -1.5 and full tendril alpha.
                    if (CameraSystem.Instance.rageColorEffect.enabled)
                    {
                        isRaging = true;
                        CameraSystem.Instance.rageColorEffect.LutTexture = CameraSystem.Instance.colorEffect.LutTexture;
                        CameraSystem.Instance.rageColorEffect.LutBlendTexture = rageAmplifyLUT;
                        CameraSystem.Instance.rageColorEffect.BlendAmount = Mathf.Lerp(CameraSystem.Instance.rageColorEffect.BlendAmount, 1f, Mathf.Clamp01(Time.deltaTime * 10f));

                        Material mat = CameraSystem.Instance.rageDistortionQuad.material;
                        float distortion = mat.GetFloat("_DistortionStrength");
                        mat.SetFloat("_DistortionStrength", Mathf.Lerp(distortion, -1.5f, Mathf.Clamp01(Time.deltaTime * 20f)));
                        CameraSystem.Instance.rageTendrilGroup.GroupAlpha = Mathf.Lerp(CameraSystem.Instance.rageTendrilGroup.GroupAlpha, 1f, Mathf.Clamp01(Time.deltaTime * 10f));
                    }
                    else
                    {
                        // The effects switch on only after rage has been held for rageDelay
                        // seconds, starting at zero blend, distortion and alpha. isRaging stays
                        // false until then.
                        rageActivateTime += Time.deltaTime;
                        if (rageActivateTime >= rageDelay)
                        {
                            rageActivateTime = 0f;
                            isRaging = true;
                            CameraSystem.Instance.rageColorEffect.enabled = true;
                            CameraSystem.Instance.rageColorEffect.BlendAmount = 0f;

                            CameraSystem.Instance.rageDistortionQuad.gameObject.SetActive(true);
                            Material mat = CameraSystem.Instance.rageDistortionQuad.material;
                            mat.SetFloat("_DistortionStrength", 0f);

                            CameraSystem.Instance.rageTendrilGroup.gameObject.SetActive(true);
                            CameraSystem.Instance.rageTendrilGroup.GroupAlpha = 0f;
                        }
                    }
                }
                else if (!playersRaged && CameraSystem.Instance.rageColorEffect.enabled)
                {
                    // With no player raging, the effect fades out, with tendrils fading three
                    // times faster (Clamp01(deltaTime * 30), 0.5 per frame at 60 fps).
                    CameraSystem.Instance.rageColorEffect.LutTexture = CameraSystem.Instance.colorEffect.LutTexture;
                    CameraSystem.Instance.rageColorEffect.LutBlendTexture = rageAmplifyLUT;
                    CameraSystem.Instance.rageColorEffect.BlendAmount = Mathf.Lerp(CameraSystem.Instance.rageColorEffect.BlendAmount, 0f, Mathf.Clamp01(Time.deltaTime * 10f));

                    Material mat = CameraSystem.Instance.rageDistortionQuad.material;
                    float distortion = mat.GetFloat("_DistortionStrength");
                    mat.SetFloat("_DistortionStrength", Mathf.Lerp(distortion, 0f, Mathf.Clamp01(Time.deltaTime * 20f)));
                    CameraSystem.Instance.rageTendrilGroup.GroupAlpha = Mathf.Lerp(CameraSystem.Instance.rageTendrilGroup.GroupAlpha, 0f, Mathf.Clamp01(Time.deltaTime * 10f * 3f));
                    // Everything is switched off once the distortion read this frame is at least
                    // -0.05 and the blend is at most 0.05, which also resets the activation timer.
                    if (distortion >= -0.05 && CameraSystem.Instance.rageColorEffect.BlendAmount <= 0.05f)
                    {
                        rageActivateTime = 0f;
                        CameraSystem.Instance.rageColorEffect.enabled = false;
                        CameraSystem.Instance.rageDistortionQuad.gameObject.SetActive(false);
                        CameraSystem.Instance.rageTendrilGroup.gameObject.SetActive(false);
                    }
                }
            }

            // While a wolf pack is active, the time scales frozen by CallWolves are restored once
            // it finishes. Until then the player scale may be slowed.
            if (currentWolfPack != null)
            {
                if (currentWolfPack.IsFinished)
                {
                    GlobalVariables.pitchSoundsEnabled = true;
                    TimeUtils.SetTimeScale(TimeScaleType.Enemy, 1f);
                    TimeUtils.SetTimeScale(TimeScaleType.World, 1f);
                    TimeUtils.SetTimeScale(TimeScaleType.Player, 1f);
                    currentWolfPack = null;
                }
                else if (currentWolfPack.canSlowPlayers && TimeUtils.GetTimeScale(TimeScaleType.Player) > .1f)
                {
                    // Player time drops by 10 per unscaled second with a floor of 0.1. From 1 at
                    // 60 fps it falls about 0.17 per frame and reaches 0.1 in about six frames.
                    TimeUtils.SetTimeScale(TimeScaleType.Player, Mathf.Max(0.1f, TimeUtils.GetTimeScale(TimeScaleType.Player) - Time.unscaledDeltaTime * 10f));
                }
            }
        }
    }

    /// <summary>
    /// Picks the cutscene to skip when the menu is pressed. A playing, not yet skipped entry
    /// qualifies when the key sequence's running time is at least minSkipTime and, unless
    /// maxSkipTime is negative, below maxSkipTime. When several qualify, the last one wins.
    /// </summary>
    private void PrepareSequenceForPause()
    {
        bool playingSequence = false;
        bool canSkipAll = true;
        SkippableCutscene skipThis = null;
        for (int i = 0; i < skippableSequences.Length; i++)
        {
            if (skippableSequences[i] != null && skippableSequences[i].keySequence != null && skippableSequences[i].keySequence.IsPlaying && !skippableSequences[i].hasSkipped)
            {
                playingSequence = true;
                // For example, minSkipTime 2 and maxSkipTime 10 make running times 2 to just under
                // 10 skippable. A maxSkipTime of -1 removes the upper limit.
                if (skippableSequences[i].keySequence.RunningTime >= skippableSequences[i].minSkipTime)
                {
                    if (skippableSequences[i].maxSkipTime < 0f || skippableSequences[i].keySequence.RunningTime < skippableSequences[i].maxSkipTime)
                    {
                        skipThis = skippableSequences[i];
                    }
                }
                if (skippableSequences[i].maxSkipTime < 0f || skippableSequences[i].keySequence.RunningTime < skippableSequences[i].maxSkipTime)
                {
                    canSkipAll = false;
                }
            }
            else if (skippableSequences[i] == null)
            {
                Debug.LogWarning("LevelController contains a null skippable sequence");
            }
        }
        if (playingSequence && skipThis != null)
        {
            if (skipThis.keySequence.RunningTime >= skipThis.minSkipTime)
            {
                if (skipThis.maxSkipTime < 0f || skipThis.keySequence.RunningTime < skipThis.maxSkipTime)
                {
                    currentSkipCutscene = skipThis;
                }
            }
            else if (!canSkipAll)
            {
                MasterAudio.PlaySound("Error");
                VibrationManager.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
                return;
            }
        }
    }

    /// <summary>
    /// Captures a PNG named by a new GUID into persistentDataPath, with the environment and
    /// foreground cameras off, the battlefield camera cleared to solid green and the vignette
    /// hidden. The coroutine waits until the file exists and then restores the views.
    /// </summary>
    private IEnumerator CaptureScreenshotNoBackground()
    {
        screenshotting = true;
        CameraSystem.Instance.environmentCamera.gameObject.SetActive(false);
        CameraSystem.Instance.foregroundCamera.gameObject.SetActive(false);
        Camera battlefieldCamera = CameraSystem.Instance.obliqueCamera.GetComponent<Camera>();
        battlefieldCamera.clearFlags = CameraClearFlags.Color;
        battlefieldCamera.backgroundColor = Color.green;
        if (HUDController.Instance.vignetteSprite != null)
        {
            HUDController.Instance.vignetteSprite.gameObject.SetActive(false);
        }
        Guid guid = Guid.NewGuid();
        string path = Path.Combine(Application.persistentDataPath, guid.ToString() + ".png");
        Application.CaptureScreenshot(path);
        while (!File.Exists(path))
        {
            yield return null;
        }

        Debug.Log("Captured screenshot: " + path);
        if (HUDController.Instance.vignetteSprite != null)
        {
            HUDController.Instance.vignetteSprite.gameObject.SetActive(true);
        }
        battlefieldCamera.clearFlags = CameraClearFlags.Nothing;
        CameraSystem.Instance.environmentCamera.gameObject.SetActive(true);
        CameraSystem.Instance.foregroundCamera.gameObject.SetActive(true);
        screenshotting = false;
    }

    /// <summary>
    /// Reads the controller's life count for a slot. Valid indices are 0 and 1. The HeroBrain's
    /// Vitals.Lives is a separate value.
    /// </summary>
    public int GetLives(int index)
    {
        return lives[index];
    }

    /// <summary>
    /// Writes only the controller's count. The hero's Vitals.Lives is not changed here.
    /// </summary>
    public void SetLives(int index, int lifeCount)
    {
        lives[index] = lifeCount;
    }

    /// <summary>
    /// Each call must be matched by a later SetSequenceFinished, or IsSequencing stays true.
    /// </summary>
    public void SetSequenceStarted()
    {
        sequenceSemaphore++;
    }

    public void SetSequenceFinished()
    {
        sequenceSemaphore--;
    }

    public bool IsSequencing
    {
        get
        {
            return sequenceSemaphore > 0;
        }
    }

    /// <summary>
    /// Reports whether the slot finished SpawnPlayer and has not since been despawned. It does not
    /// mean the hero is alive.
    /// </summary>
    public bool HasPlayer(int n)
    {
        return playersActive[n];
    }

    public float LevelTime
    {
        get
        {
            return levelTime;
        }
    }

    public int LevelNumber
    {
        get
        {
            return levelNumber;
        }
    }

    /// <summary>
    /// Level time never goes below zero, for example levelTime 10 with -15 added gives 0.
    /// </summary>
    public void AddLevelTime(float time)
    {
        levelTime = Mathf.Max(0, levelTime + time);
    }

    public int ParTime
    {
        get
        {
            return parTime;
        }
    }

    /// <summary>
    /// Average unscaled frame time over the current window of up to about half a second, for
    /// example 30 frames totalling 0.5 s give about 0.0167. With no frames counted yet it reports
    /// 0.1.
    /// </summary>
    public float AverageFrameTime
    {
        get
        {
            if (frameCount == 0)
            {
                return 0.1f;
            }
            return (totalFrameTime / (float)frameCount);
        }
    }

    public bool IsRaging
    {
        get
        {
            return isRaging;
        }
    }

    /// <summary>
    /// True freezes levelTime in Update. Awake sets it true and StartGeneral sets it false.
    /// </summary>
    public bool PauseLevelTime
    {
        get
        {
            return levelTimePaused;
        }
        set
        {
            levelTimePaused = value;
        }
    }

    public bool HasWolfPack
    {
        get
        {
            return currentWolfPack != null;
        }
    }

    public WolfPack CurrentWolfPack
    {
        get
        {
            return currentWolfPack;
        }
    }

    public SkippableCutscene CurrentSkippableCutscene
    {
        get
        {
            return currentSkipCutscene;
        }
    }

    /// <summary>
    /// Counts active slots rather than their indices, so only player 2 active gives 1.
    /// </summary>
    public int PlayerCount
    {
        get
        {
            int servedPlayers = 0;
            for (int i = 0; i < playersActive.Length; i++)
            {
                if (playersActive[i])
                {
                    servedPlayers++;
                }
            }
            return servedPlayers;
        }
    }

    public bool IsBossFight
    {
        get
        {
            return isBossFight;
        }
    }

    public State CurrentState
    {
        get
        {
            return currentState;
        }
    }

    public Note UnlockedNote
    {
        get
        {
            return unlockedNote;
        }
        set
        {
            unlockedNote = value;
        }
    }

    public void ClearUnlockedNote()
    {
        unlockedNote = null;
    }

    /// <summary>
    /// The same handler is never added twice. Removing a handler that was never added does nothing.
    /// </summary>
    public void AddDeathHandler(LevelDeathHandler handler)
    {
        if (!deathHandlers.Contains(handler))
        {
            deathHandlers.Add(handler);
        }
    }

    public void RemoveDeathHandler(LevelDeathHandler handler)
    {
        deathHandlers.Remove(handler);
    }

    public bool HasDeathHandlers
    {
        get
        {
            return deathHandlers.Count > 0;
        }
    }

    /// <summary>
    /// Event handlers are notified when preloading starts and when loading completes in Start, so
    /// they must be added before those points.
    /// </summary>
    public void AddEventHandler(LevelEventHandler handler)
    {
        if (!eventHandlers.Contains(handler))
        {
            eventHandlers.Add(handler);
        }
    }

    public void RemoveEventHandler(LevelEventHandler handler)
    {
        eventHandlers.Remove(handler);
    }

    public bool HasEventHandlers
    {
        get
        {
            return eventHandlers.Count > 0;
        }
    }

    /// <summary>
    /// Cutscenes can start only in Ready. In any other state an error is logged and nothing plays.
    /// </summary>
    public void PlayCutscene(string videoName)
    {
        if (currentState != State.Ready)
        {
            Debug.LogError("Failed to play cutscene \"" + videoName + "\" with level controller in state " + currentState.ToString());
            return;
        }
        StartCoroutine(PlayCutsceneAsync(videoName));
    }

    /// <summary>
    /// The note is queued only if it is not already showing or queued under its id.
    /// </summary>
    public void ShowNote(Note note)
    {
        if (ModelessFadeIn.Instance.CurrentTag != note.id && !ModelessFadeIn.Instance.HasTagQueued(note.id))
        {
            ModelessFadeIn.Instance.QueueMessage(note, false, ModelessFadeIn.MessageType.Prompt, LanguageUtils.GetTranslation("MESSAGE_DETAILS", "Details"), InputManager.ActionType.Menu, note.id);
        }
    }

    /// <summary>
    /// Plays one video over the paused-looking level. It hides the camera and scene roots, mutes
    /// master and music volume and hides the HUD, waits for the video and any loading screen, then
    /// restores each one in turn, returns to Ready and raises OnCutsceneComplete.
    /// </summary>
    private IEnumerator PlayCutsceneAsync(string videoName)
    {
        currentState = State.Cutscene;

        if (CameraSystem.Instance != null)
        {
            CameraSystem.Instance.gameObject.SetActive(false);
        }
        for (int i = 0; i < sceneRootsToHide.Length; i++)
        {
            sceneRootsToHide[i].SetActive(false);
        }

        PooledThreadManager.Instance.EnableSlowMode();

        bool oldHudActive = HUDActive;
        HUDActive = false;
        float oldVolume = MasterAudio.MasterVolumeLevel;
        MasterAudio.MasterVolumeLevel = 0f;
        // The music volume request is added at zero and removed afterward by the id it returned,
        // so other volume requests stay untouched.
        int volumeRequestId = AudioStreamManager.Instance.AddVolumeRequest(0f, AudioStreamManager.VolumeOperation.Modulate, AudioStreamManager.VolumeTargetType.Music);
        AudioStreamManager.Instance.UpdateVolumeOnPlayingStreams();
        CutsceneManager.Instance.PlayVideo(videoName, true);
        CutsceneManager.Instance.ListenerActive = true;

        yield return null;

        while (CutsceneManager.Instance.IsPlaying)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);
        
        while (LoadingScreen.Exists)
        {
            yield return null;
        }

        for (int i = 0; i < sceneRootsToHide.Length; i++)
        {
            sceneRootsToHide[i].SetActive(true);
        }

        HUDActive = oldHudActive;
        MasterAudio.MasterVolumeLevel = oldVolume;
        AudioStreamManager.Instance.RemoveVolumeRequest(volumeRequestId);
        AudioStreamManager.Instance.UpdateVolumeOnPlayingStreams();
        GlobalUtils.UpdateVolumes();

        if (CameraSystem.Instance != null)
        {
            CameraSystem.Instance.gameObject.SetActive(true);
        }

        Destroy(CutsceneManager.Instance.gameObject);
        
        yield return null;
        GC.Collect();
        PooledThreadManager.Instance.DisableSlowMode();
        currentState = State.Ready;

        if (OnCutsceneComplete != null)
        {
            OnCutsceneComplete.Invoke();
        }
    }

    /// <summary>
    /// Skips the cutscene chosen by PrepareSequenceForPause. Without a skipSequence the key and
    /// secondary sequences jump to their end. With one, they pause and stop two frames later while
    /// the skip sequence plays. Voice channels and dialog are stopped as configured, and every
    /// entry sharing the key sequence is marked skipped.
    /// </summary>
    public void SkipCurrentCutscene()
    {
        if (currentSkipCutscene != null)
        {
            if (currentSkipCutscene.skipSequence == null)
            {
                currentSkipCutscene.keySequence.SkipTimelineTo(currentSkipCutscene.keySequence.Duration);
                for (int i = 0; i < currentSkipCutscene.secondarySequences.Length; i++)
                {
                    currentSkipCutscene.secondarySequences[i].SkipTimelineTo(currentSkipCutscene.secondarySequences[i].Duration);
                }
            }
            else
            {
                currentSkipCutscene.keySequence.Pause();
                for (int i = 0; i < currentSkipCutscene.secondarySequences.Length; i++)
                {
                    currentSkipCutscene.secondarySequences[i].Pause();
                }
                StartCoroutine(DelayedStopSkippedCutscene(currentSkipCutscene));
            }
            for (int i = 0; i < currentSkipCutscene.stopChannels.Length; i ++)
            {
                VoiceOverPlayer.Instance.Stop(currentSkipCutscene.stopChannels[i]);
            }
            if (currentSkipCutscene.stopDialog)
            {
                DialogSystem.Instance.StopDialog();
            }
            if (currentSkipCutscene.skipSequence != null && !currentSkipCutscene.skipSequence.IsPlaying)
            {
                currentSkipCutscene.skipSequence.Play();
            }
            for (int i = 0; i < skippableSequences.Length; i++)
            {
                if (skippableSequences[i].keySequence == currentSkipCutscene.keySequence)
                {
                    skippableSequences[i].hasSkipped = true;
                }
            }
            if (currentSkipCutscene.activateBlackFade && HUDController.Instance != null)
            {
                HUDController.Instance.tk2dGUIFade.gameObject.SetActive(true);
                HUDController.Instance.tk2dGUIFade.color = Color.black;
                HUDController.Instance.uGUIFade.gameObject.SetActive(true);
                HUDController.Instance.uGUIFade.color = Color.black;
            }
            currentSkipCutscene = null;
        }
    }

    /// <summary>
    /// Waits two frames after pausing before stopping the key and secondary sequences.
    /// </summary>
    private IEnumerator DelayedStopSkippedCutscene(SkippableCutscene skippable)
    {
        yield return null;
        yield return null;
        skippable.keySequence.Stop();
        for (int i = 0; i < skippable.secondarySequences.Length; i++)
        {
            skippable.secondarySequences[i].Stop();
        }
    }

    /// <summary>
    /// Spawns the session's chosen characters at the spawn point that matches the checkpoint state,
    /// converting them to Wulvers for isBeast sessions, then rebuilds every camera follow around
    /// the spawned heroes.
    /// </summary>
    public void SpawnAllPlayers(bool autoSetCameraFollow = true, bool snapToTargets = true, bool forceSpawn = true)
    {
        PlayerCharacter player1Character = PlayerCharacter.LastCharacter;
        PlayerCharacter player2Character = PlayerCharacter.LastCharacter;
        Debug.Log("Player count: " + GlobalVariables.LocalPlayerCount);
        Debug.Log("Player1: " + GlobalVariables.localPlayerCharacters[0] + " Player2: " + (GlobalVariables.localPlayerCharacters.Count > 1 ? GlobalVariables.localPlayerCharacters[1].ToString() : string.Empty));

        if (GlobalVariables.LocalPlayerCount > 0 && GlobalVariables.localPlayerCharacters.Count > 0)
        {
            // Selections are first mapped through GetNormalCharacter. The Wulver form is applied
            // again below only for isBeast sessions.
            player1Character = GlobalUtils.GetNormalCharacter(GlobalVariables.localPlayerCharacters[0]);
        }
        if (GlobalVariables.LocalPlayerCount > 1 && GlobalVariables.localPlayerCharacters.Count > 1)
        {
            player2Character = GlobalUtils.GetNormalCharacter(GlobalVariables.localPlayerCharacters[1]);
        }
        // With forceSpawn on and neither selection valid, player 1 becomes Caradoc so at least one
        // hero spawns.
        if (forceSpawn)
        {
            if (!GlobalUtils.IsValidCharacter(player1Character) && !GlobalUtils.IsValidCharacter(player2Character))
            {
                player1Character = PlayerCharacter.Caradoc;
            }
        }
        // The mid checkpoint uses checkpointSpawnPoint and the boss checkpoint uses
        // bossCheckpointSpawnPoint. Otherwise spawnPoint is used.
        Transform spawnAt = spawnPoint;
        if (GlobalVariables.gameSession is CampaignSession)
        {
            if ((GlobalVariables.gameSession as CampaignSession).MidCheckpointActive)
            {
                spawnAt = checkpointSpawnPoint;
            }
            else if ((GlobalVariables.gameSession as CampaignSession).BossCheckpointActive)
            {
                spawnAt = bossCheckpointSpawnPoint;
            }

            if ((GlobalVariables.gameSession as CampaignSession).isBeast)
            {
                player1Character = GlobalUtils.GetWulverCharacter(player1Character);
                // Player 2 is converted only when it holds a real character, not the LastCharacter
                // or LastNormalCharacter values, and is not already a Wulver.
                if (player2Character != PlayerCharacter.LastCharacter && player2Character != PlayerCharacter.LastNormalCharacter && !GlobalUtils.IsWulver(player2Character))
                {
                    player2Character = GlobalUtils.GetWulverCharacter(player2Character);
                }
            }
        }
        if (GlobalUtils.IsValidCharacter(player1Character))
        {
            SpawnPlayer(0, player1Character, false, spawnAt.position);
            playerHUDs[0].CharacterType = player1Character;
            playerHUDs[0].spawnButtonPrompt.SetActive(false);
        }
        if (GlobalUtils.IsValidCharacter(player2Character))
        {
            SpawnPlayer(1, player2Character, false, spawnAt.position);
            playerHUDs[1].CharacterType = player2Character;
            playerHUDs[1].spawnButtonPrompt.SetActive(false);
        }
        // Each follow drops its old targets and gets every non-null hero. SnapToTargets moves the
        // camera there at once instead of easing toward it.
        if (autoSetCameraFollow && CameraSystem.Instance != null)
        {
            for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++)
            {
                CameraSystem.Instance.CameraFollows[i].ClearFollowObjects();
                for (int j = 0; j < players.Length; j++)
                {
                    if (players[j] != null)
                    {
                        CameraSystem.Instance.CameraFollows[i].AddFollowObject(players[j].transform);
                    }
                }
                if (snapToTargets)
                {
                    CameraSystem.Instance.CameraFollows[i].SnapToTargets();
                }
            }
        }
        if (HUDActive)
        {
            HUDController.Instance.ShowJoin();
        }
    }

    /// <summary>
    /// Refills both lives and health to 3 lives and max health, but only for active heroes that
    /// still have at least one life. Heroes out of lives stay as they are.
    /// </summary>
    public void RestoreAllLives()
    {
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null && playersActive[i])
            {
                if (players[i].Vitals.Lives > 0)
                {
                    GlobalVariables.PlayerLivesCount[i] = 3;
                    lives[i] = 3;
                    players[i].Vitals.Lives = 3;
                    players[i].Vitals.Health = players[i].Vitals.maxHealth;
                }
            }
        }
    }

    /// <summary>
    /// Polls every frame until spawning is allowed and the hero is alive, then despawns. The
    /// coroutine stops on its own if the hero's lives reach zero while it waits.
    /// </summary>
    private IEnumerator DespawnPlayerWhenPossible(int playerNum, bool fromLogout = true)
    {
        Vitals vitals = players[playerNum].Vitals;
        do
        {
            yield return null;
            if (vitals.Lives == 0)
            {
                yield break;
            }
        } while (!GlobalVariables.canSpawn || vitals.IsDead);
        DespawnPlayer(playerNum, fromLogout);
        despawnRoutine = null;
    }

    /// <summary>
    /// Removes a player. It is deferred while spawning is blocked or the hero is dead. Otherwise it
    /// tears down the HUD and hit streak counter, removes the hero from the camera follows,
    /// destroys it and notifies the death handlers. If no other player remains playable, the pause
    /// menu or level completion follows.
    /// </summary>
    public void DespawnPlayer(int pos, bool fromLogout = true)
    {
        if (HasPlayer(pos))
        {
            if (!GlobalVariables.canSpawn || players[pos].Vitals.IsDead)
            {
                despawnRoutine = StartCoroutine(DespawnPlayerWhenPossible(pos, fromLogout));
                return;
            }

            if (playerHUDs != null && playerHUDs[pos] != null)
            {
                PlayerHUDController hud = playerHUDs[pos].GetComponent<PlayerHUDController>();
                if (hud != null && hud.brain != null)
                {
                    hud.brain.NotifyGrappleBroken();
                }
                hud.OnDespawn();
                hud.gameObject.SetActive(false);
            }
            if (HUDController.Instance.hitStreakCounter != null && HUDController.Instance.hitStreakCounter[pos] != null)
            {
                HitStreakCounter counter = HUDController.Instance.hitStreakCounter[pos];
                counter.ClearHitCount();
                counter.SetHeroBrain(null);
                if (counter.gameObject.activeInHierarchy)
                {
                    counter.gameObject.SetActive(false);
                }
            }
            if (players != null && players[pos] != null)
            {
                for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++)
                {
                    CameraSystem.Instance.CameraFollows[i].RemoveFollowObject(players[pos].transform);
                }
                Destroy(players[pos].gameObject);
                HeroBrain brain = players[pos];
                players[pos] = null;
                for (int i = 0; i < deathHandlers.Count; i++)
                {
                    deathHandlers[i].OnPlayerDied(brain);
                }
            }

            if (fromLogout)
            {
                ModelessPopup.Instance.QueueMessage(LanguageUtils.GetTranslation("MESSAGE_P2_LOGOUT", "Player 2 has been logged out"), string.Empty);
            }

            // The ending check runs only when every death handler allows respawning.
            if (CanRespawn())
            {
                bool anyActivePlayer = false;
                CampaignSession campaign = GlobalVariables.gameSession as CampaignSession;
                // Loops over PlayerCount, not the array length, and stops at the first index other
                // than pos that still has lives or an arcade continue.
                for (int i = 0; i < PlayerCount; i++)
                {
                    if (i != pos)
                    {
                        anyActivePlayer = GetLives(i) > 0 || (campaign != null && campaign.isArcade && campaign.CanContinue(i));
                    }
                    if (anyActivePlayer)
                    {
                        break;
                    }
                }
                // With no other playable slot this slot is set to zero lives. Campaigns open the
                // pause menu, which shows game over when everyone is dead, and other modes
                // complete the level.
                if (!anyActivePlayer)
                {
                    lives[pos] = 0;
                    if (menuActive)
                    {
                        HideMenu();
                    }
                    if (campaign != null)
                    {
                        GlobalVariables.canPause = true;
                        ShowMenu();
                    }
                    else
                    {
                        playersActive[pos] = false;
                        Time.timeScale = 1f;
                        NotifyLevelComplete();
                    }
                }
            }
        }
        // Also runs when the slot was never active. A deferred despawn returns earlier and reaches
        // this line later through DespawnPlayer.
        playersActive[pos] = false;
        UserProfilesManager.DespawnUser(pos);
    }

    /// <summary>
    /// Replaces each hero with its Wulver form in place. The new hero copies position,
    /// restrictions, player number, encoded stats, lives and profile, then takes over the old
    /// hero's HUD, hit streak counter and camera follows.
    /// </summary>
    public void TransformPlayersToWulvers(bool transformDeadPlayers = true)
    {
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null)
            {
                if (transformDeadPlayers || (playersActive[i] && players[i].Vitals.Lives > 0))
                {
                    GameObject heroPrefab = null;
                    if (players[i].playerCharacterType == PlayerCharacter.Caradoc)
                    {
                        heroPrefab = Resources.Load("Characters/PlayerCharacter-WulverCaradoc") as GameObject;
                    }
                    else if (players[i].playerCharacterType == PlayerCharacter.Brennus)
                    {
                        heroPrefab = Resources.Load("Characters/PlayerCharacter-WulverBrennus") as GameObject;
                    }
                    else if (players[i].playerCharacterType == PlayerCharacter.Guinevere)
                    {
                        heroPrefab = Resources.Load("Characters/PlayerCharacter-WulverGuinevere") as GameObject;
                    }
                    if (heroPrefab != null)
                    {
                        GameObject heroObj = Instantiate(heroPrefab) as GameObject;
                        HeroBrain hero = heroObj.GetComponent<HeroBrain>();
                        hero.playerCharacterType = GlobalUtils.GetWulverCharacter(players[i].playerCharacterType);
                        hero.transform.position = players[i].transform.position;
                        hero.ResetHero(false);
                        hero.restrictToCamera = players[i].restrictToCamera;
                        hero.restrictToNavMesh = players[i].restrictToNavMesh;
                        hero.characterInput.playerNum = i;
                        // Stats are carried across by encoding the old hero's stats and decoding
                        // them into the new one.
                        hero.Stats.Decode(players[i].Stats.Encode());
                        // With transformDeadPlayers, a dead hero with no lives comes back with 1
                        // life, otherwise the lives carry over. The controller's lives entry is
                        // then reset from the global count below.
                        hero.Vitals.Lives = transformDeadPlayers && players[i].Vitals.IsDead && players[i].Vitals.Lives <= 0 ? 1 : players[i].Vitals.Lives;
                        hero.userProfile = players[i].userProfile;
                        if (players[i].userProfile != null && GlobalVariables.gameSession is CampaignSession)
                        {
                            if (GlobalVariables.gameSession is CampaignSession && ((GlobalVariables.gameSession as CampaignSession).isArcade || (GlobalVariables.gameSession as CampaignSession).difficulty == GameOption.Medium))
                            {
                                AchievementManager achievements = AchievementManager.GetInstance(players[i].userProfile);
                                if (achievements != null)
                                {
                                    achievements.SetCount("wulver", 1);
                                }
                            }
                        }
                        for (int j = 0; j < CameraSystem.Instance.CameraFollows.Length; j++)
                        {
                            CameraSystem.Instance.CameraFollows[j].RemoveFollowObject(players[i].transform);
                        }
                        Destroy(players[i].gameObject);
                        players[i] = hero;
                        lives[i] = GlobalVariables.PlayerLivesCount[i];
                        playersActive[i] = true;

                        PlayerHUDController hud = playerHUDs[i].GetComponent<PlayerHUDController>();
                        hud.playerVitals = players[i].Vitals;
                        hud.brain = players[i];
                        hud.Init(hud.playerVitals);
                        hud.CharacterType = players[i].playerCharacterType;

                        HUDController.Instance.hitStreakCounter[i].SetHeroBrain(players[i]);

                        for (int j = 0; j < CameraSystem.Instance.CameraFollows.Length; j++)
                        {
                            CameraSystem.Instance.CameraFollows[j].AddFollowObject(players[i].transform);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates a hero through AddPlayer and places it. With the other slot filled, it lands beside
    /// that player instead of at startSpawnPos. The method then marks played characters, applies a
    /// second material when both players use the same character, restores HUD health, wolves and
    /// score from a previous spawn, and binds HUD, hit streak and camera.
    /// </summary>
    public void SpawnPlayer(int pos, PlayerCharacter c, bool autoSetCameraFollow, Vector3 startSpawnPos)
    {
        Vector3 pos1 = Vector3.zero;
        Vector3 pos2 = Vector3.zero;
        Vector3 pos3 = Vector3.zero;
        Vector3 pos4 = Vector3.zero;
        Vector3 spawnPos = startSpawnPos;
        Vector3 otherPlayerPos = startSpawnPos;
        if (players != null && players.Length > 0)
        {
            // The other player's position replaces the given spawn position when that slot is
            // filled.
            if (pos == 0 && players[1] != null)
            {
                spawnPos = players[1].transform.position;
            }
            else if (pos == 1 && players[0] != null)
            {
                spawnPos = players[0].transform.position;
            }

            // Make sure we're actually close to ground
            Vector3 testPos = Vector3.zero;
            // A 10-unit downward cast snaps the position to the ground when it hits.
            if (NavUtils.Cast(spawnPos, spawnPos - (Vector3.up * 10f), int.MaxValue, 0.5f, out testPos))
            {
                spawnPos = testPos;
            }

            bool foundPos1 = NavUtils.FindValidPathPosition(spawnPos, spawnPos + Vector3.forward, int.MaxValue, 5f, out pos1);
            bool foundPos2 = NavUtils.FindValidPathPosition(spawnPos, spawnPos - Vector3.forward, int.MaxValue, 5f, out pos2);
            bool foundPos3 = NavUtils.FindValidPathPosition(spawnPos, spawnPos - Vector3.right, int.MaxValue, 5f, out pos3);
            bool foundPos4 = NavUtils.FindValidPathPosition(spawnPos, spawnPos + Vector3.right, int.MaxValue, 5f, out pos4);
            // Same farthest-of-four nav search as life stealing, falling back to the base position
            // when the forward search fails.
            otherPlayerPos = foundPos1 ? pos1 : spawnPos;
            if (foundPos2 && Vector3.Distance(pos2, spawnPos) > Vector3.Distance(otherPlayerPos, spawnPos)) otherPlayerPos = pos2;
            if (foundPos3 && Vector3.Distance(pos3, spawnPos) > Vector3.Distance(otherPlayerPos, spawnPos)) otherPlayerPos = pos3;
            if (foundPos4 && Vector3.Distance(pos4, spawnPos) > Vector3.Distance(otherPlayerPos, spawnPos)) otherPlayerPos = pos4;
        }

        if (AddPlayer(pos, c))
        {
            if (players.Length == 1)
            {
                RaycastCharacterController controller = players[0].GetComponent<RaycastCharacterController>();
                for (int j = 0; j < controller.backgroundLayerNames.Length; j++)
                {
                    Physics.IgnoreLayerCollision(LayerMask.NameToLayer(controller.backgroundLayerNames[j]), 2);
                }
                Physics.IgnoreLayerCollision(controller.passThroughLayer, 2);
                Physics.IgnoreLayerCollision(controller.climableLayer, 2);
            }

            // Records locally that the base character was played. Wulver variants set no flag.
            if (c == PlayerCharacter.Caradoc)
            {
                UnlockManager.Instance.SetUnlockPref("played_caradoc", true);
            }
            else if (c == PlayerCharacter.Brennus)
            {
                UnlockManager.Instance.SetUnlockPref("played_brennus", true);
            }
            else if (c == PlayerCharacter.Guinevere)
            {
                UnlockManager.Instance.SetUnlockPref("played_guinevere", true);
            }

            HeroBrain hero = players[pos];
            // The hero starts 5 units above the chosen point before ResetHero.
            hero.transform.position = otherPlayerPos + Vector3.up * 5f;
            hero.ResetHero(false);

            if (pos == 0 && players.Length > 1 && players[1] != null)
            {
                hero.restrictToCamera = players[1].restrictToCamera;
            }
            else if (pos == 1 && players.Length > 1 && players[0] != null)
            {
                hero.restrictToCamera = players[0].restrictToCamera;
            }
            hero.characterInput.playerNum = pos;

            // Campaign heroes start with the score stored for their slot in the session's
            // lastScores.
            if (!isArena)
            {
                if (GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession)
                {
                    hero.Stats.CurrentScore = (GlobalVariables.gameSession as CampaignSession).lastScores[pos];
                }
            }

            // When the other slot already holds the same character, the newly spawned hero's
            // skeletons get the secondary material so the two look different.
            SkeletonAnimation[] otherSkeletons = null;
            if (pos == 0 && players.Length > 1 && players[1] != null && players[1].GetComponent<HeroBrain>().playerCharacterType == c)
            {
                otherSkeletons = players[0].GetComponentsInChildren<SkeletonAnimation>();
            }
            else if (pos == 1 && players[0] != null && players[0].GetComponent<HeroBrain>().playerCharacterType == c)
            {
                otherSkeletons = players[1].GetComponentsInChildren<SkeletonAnimation>();
            }
            if (otherSkeletons != null && otherSkeletons.Length > 0)
            {
                Material material = null;
                if (c == PlayerCharacter.Caradoc)
                {
                    material = secondaryCaradocMaterial;
                }
                else if (c == PlayerCharacter.Brennus)
                {
                    material = secondaryBrennusMaterial;
                }
                else if (c == PlayerCharacter.Guinevere)
                {
                    material = secondaryGuinMaterial;
                }
                for (int i = 0; i < otherSkeletons.Length; i++)
                {
                    SkeletonMaterialOverrideManager.MaterialOverride materialOverride = otherSkeletons[i].overrideManager.AddMaterialOverride();
                    materialOverride.materials.Add(material);
                    otherSkeletons[i].overrideManager.NotifyUpdated(materialOverride, true);
                }
            }

            // The HUD is shown only while hudActive is true, so a hero spawned with the HUD hidden
            // gets a hidden HUD.
            if (playerHUDs[pos] != null && hudActive)
            {
                playerHUDs[pos].gameObject.SetActive(true);
            }
            PlayerHUDController hud = playerHUDs[pos].GetComponent<PlayerHUDController>();
            Vitals playerVitals = players[pos].GetComponent<Vitals>();
            HeroBrain playerBrain = players[pos].GetComponent<HeroBrain>();
            // A HUD that has already hosted a hero passes its state on. Health keeps its ratio,
            // for example 50 of 100 on a new maxHealth of 120 gives 60. The wolf count comes from
            // the sprites tinted with wolfIconColor, and the score is added back.
            if (hud.HasSpawnedPlayer())
            {
                if (hud.GetLastHealth() != 0f)
                {
                    playerVitals.Health = playerVitals.maxHealth * (hud.GetLastHealth() / hud.GetMaxHealth());
                }
                int wolfCount = 0;
                for (int i = 0; i < hud.wolfSprites.Length; i++)
                {
                    if (hud.wolfSprites[i].color == hud.wolfIconColor)
                    {
                        wolfCount++;
                    }
                }
                playerBrain.wolfCount = wolfCount;
                playerBrain.AddScore(hud.GetScore(), false);
            }
            hud.playerVitals = playerVitals;
            hud.brain = playerBrain;
            if (!HUDController.Instance.hitStreakCounter[pos].gameObject.activeInHierarchy)
            {
                HUDController.Instance.hitStreakCounter[pos].gameObject.SetActive(false);
            }
            HUDController.Instance.hitStreakCounter[pos].SetHeroBrain(playerBrain);
            hud.Init(playerVitals);
            
            // Only now does the slot count as active for PlayerCount, HasPlayer and Update's join
            // code.
            playersActive[pos] = true;

            // New followers are added and each follow's tightness is animated, so the camera eases
            // toward the new hero.
            if (autoSetCameraFollow)
            {
                for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++)
                {
                    CameraSystem.Instance.CameraFollows[i].AddFollowObject(players[pos].transform);
                    CameraSystem.Instance.CameraFollows[i].AnimateTightness(0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the hero prefab for the character into the slot, creating the two-slot array on
    /// first use and cancelling any pending deferred despawn. Characters not matched below use the
    /// Caradoc prefab. Lives come from the global count and the slot stays inactive until
    /// SpawnPlayer completes. Returns false when the prefab cannot be loaded.
    /// </summary>
    public bool AddPlayer(int pos, PlayerCharacter c)
    {
        if (players == null)
        {
            players = new HeroBrain[2];
        }
        if (WaitingForDespawn)
        {
            StopCoroutine(despawnRoutine);
            despawnRoutine = null;
        }
        string prefabName = "Characters/PlayerCharacter-Caradoc";
        if (c == PlayerCharacter.Brennus)
        {
            prefabName = "Characters/PlayerCharacter-Brennus";
        }
        else if (c == PlayerCharacter.Guinevere)
        {
            prefabName = "Characters/PlayerCharacter-Guinevere";
        }
        else if (c == PlayerCharacter.WulverCaradoc)
        {
            prefabName = "Characters/PlayerCharacter-WulverCaradoc";
        }
        else if (c == PlayerCharacter.WulverBrennus)
        {
            prefabName = "Characters/PlayerCharacter-WulverBrennus";
        }
        else if (c == PlayerCharacter.WulverGuinevere)
        {
            prefabName = "Characters/PlayerCharacter-WulverGuinevere";
        }
        GameObject heroPrefab = Resources.Load(prefabName) as GameObject;
        if (heroPrefab != null)
        {
            GameObject heroObj = Instantiate(heroPrefab) as GameObject;
            players[pos] = heroObj.GetComponent<HeroBrain>();
            lives[pos] = GlobalVariables.PlayerLivesCount[pos];
            players[pos].GetComponent<Vitals>().Lives = lives[pos];
            playersActive[pos] = false;
            players[pos].userProfile = UserProfilesManager.Instance.GetProfile(0);
            return true;
        }
        else
        {
            Debug.LogError("Prefab for character \"" + prefabName + "\" not found");
            return false;
        }
    }

    /// <summary>
    /// An active slot reports its hero's type. Otherwise the session selection is used, where an
    /// invalid first selection and any missing one fall back to Caradoc.
    /// </summary>
    public PlayerCharacter GetPlayerCharacter(int index)
    {
        if (players != null && index < players.Length && playersActive[index])
        {
            return players[index].GetComponent<HeroBrain>().playerCharacterType;
        }
        else if (GlobalVariables.LocalPlayerCount > index && GlobalVariables.localPlayerCharacters.Count > index)
        {
            if (index == 0 && !GlobalUtils.IsValidCharacter(GlobalVariables.localPlayerCharacters[0]))
            {
                return PlayerCharacter.Caradoc;
            }
            return GlobalVariables.localPlayerCharacters[index];
        }
        else
        {
            return PlayerCharacter.Caradoc;
        }
    }

    /// <summary>
    /// Counts burns within a cooldown window. Each call restarts the window and marks the involved
    /// player's bit. Three or more burns in a window award the burn achievement to each marked
    /// player's profile, or to profile 0 when no marked profile resolves.
    /// </summary>
    public void NotifyEnemyBurned(EnemyBrain enemy, float cooldown)
    {
        enemyBurnTime = cooldown;
        enemyBurnCount++;
        HeroBrain lastContact = enemy.LastPlayerToContact == null ? null : enemy.LastPlayerToContact.GetComponent<HeroBrain>();
        if (lastContact == null)
        {
            burnInvolvedPlayerBits = int.MaxValue;
        }
        else
        {
            // Pow(2, playerNum) gives bit 1 for player 0 and bit 2 for player 1. Burns by both set
            // 3, and an unknown burner sets every bit.
            int bits = Mathf.RoundToInt(Mathf.Pow(2, lastContact.characterInput.playerNum));
            if ((burnInvolvedPlayerBits & bits) == 0)
            {
                burnInvolvedPlayerBits += bits;
            }
        }
        // The bits reset after the award, but the burn count does not, so a fourth burn in the
        // same window awards again to whoever caused it.
        if (enemyBurnCount >= 3)
        {
            bool atLeastOnePlayerBurned = false;
            List<AchievementManager> achievements = new List<AchievementManager>();
            int bitCheck = 1;
            for (int i = 0; i < 2; i++)
            {
                if ((burnInvolvedPlayerBits & bitCheck) != 0)
                {
                    AchievementManager profileAchievements = AchievementManager.GetInstance(UserProfilesManager.Instance.GetProfile(i));
                    if (profileAchievements != null)
                    {
                        achievements.Add(profileAchievements);
                        atLeastOnePlayerBurned = true;
                        Debug.Log(string.Format("Player {0} involved burning enemies", i));
                    }
                }
                bitCheck *= 2;
            }
            if (!atLeastOnePlayerBurned)
            {
                achievements.Add(AchievementManager.GetInstance(UserProfilesManager.Instance.GetProfile(0)));
            }

            for (int i = 0; i < achievements.Count; i ++)
            {
                if (achievements[i] != null)
                {
                    achievements[i].SetCount("burn", 1);
                }
            }
            burnInvolvedPlayerBits = 0;
        }
    }

    /// <summary>
    /// Releases level audio before the scene goes. It disables the bus volume manager, unloads the
    /// ambient clips that Start loaded by hand (using the same test, and only if loaded), and stops
    /// and clears dialog and voice-over audio before asking Unity to unload unused assets.
    /// </summary>
    public void NotifyLevelUnloading()
    {
        if (MasterAudio.Instance != null)
        {
            AudioBusVolumeManager busManager = MasterAudio.Instance.GetComponent<AudioBusVolumeManager>();
            if (busManager != null)
            {
                busManager.enabled = false;
            }
        }
        for (int i = 0; i < preloadSoundZones.Length; i++)
        {
            for (int j = 0; j < preloadSoundZones[i].ambientSources.Length; j++)
            {
                AudioClip clip = preloadSoundZones[i].ambientSources[j].source != null ? preloadSoundZones[i].ambientSources[j].source.clip : null;
                if (clip != null)
                {
                    if (!clip.preloadAudioData || !clip.loadInBackground)
                    {
                        if (clip.loadState == AudioDataLoadState.Loaded)
                        {
                            clip.UnloadAudioData();
                        }
                    }
                }
            }
        }
        if (DialogSystem.Exists)
        {
            DialogSystem.Instance.StopAllCoroutines();
            DialogSystem.Instance.ClearPreloadedDialogAudio();
        }
        if (VoiceOverPlayer.Instance != null)
        {
            VoiceOverPlayer.Instance.StopAllCoroutines();
            VoiceOverPlayer.Instance.StopAndUnloadAll();
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// The attribute adds an inspector context menu item that completes the level while playing.
    /// </summary>
    [ContextMenu("Auto Complete Level")]
    public void NotifyLevelComplete()
    {
        // Ends any running boss fight first, so its no-death achievement is checked before the
        // score screen.
        NotifyEndBossFight();

        for (int i = 0; i < players.Length; i ++)
        {
            if (playersActive[i])
            {
                HeroBrain player = players[i];
                if (player != null)
                {
                    player.CancelLunge();
                    player.characterInput.CancelDash();
                    player.characterController.controllerActive = false;

                    if (player.userProfile != null)
                    {
                        // Each hero's wolf count is saved to its profile under its player number,
                        // or 1 when unlimited wolves are on.
                        player.userProfile.SetInt("wolf_count_" + player.characterInput.playerNum, GlobalVariables.unlimitedWolfs ? 1 : player.wolfCount);
                    }
                }
            }
        }

        // Campaign only: the session is told the level is complete and the level is unlocked.
        // Arcade and character achievements are granted, then the held weapons are saved.
        if (!isArena)
        {
            CampaignSession session = GlobalVariables.gameSession as CampaignSession;
            session.LevelComplete();

            LevelManifest.LevelInfo level = LevelManifest.Instance.GetLevelFromScene(gameScene);
            if (level.isMainLevel)
            {
                int lvlNum = LevelManifest.Instance.GetLevelNumber(level);
                // The unlock key uses the one-based level number, for example manifest index 0
                // gives "level_1_complete".
                UnlockManager.Instance.SetUnlockPref("level_" + (lvlNum + 1) + "_complete", true);

                // Complete arcade levels individually for achievement
                if (session.isArcade && lvlNum < 7)
                {
                    for (int i = 0; i < PlayerCount; i++)
                    {
                        AchievementManager achievements = AchievementManager.GetInstance(players[i].userProfile);
                        if (achievements != null)
                        {
                            // For example, manifest index 2 gives the "arcade_3" achievement,
                            // granted only for indices below 7 in arcade runs.
                            achievements.SetCount("arcade_" + (lvlNum + 1), 1);
                        }
                    }
                }

                int mainLevelCount = LevelManifest.Instance.GetLinkedLevelCount(LevelManifest.Instance.GetFirstMainLevel());

                UserProfile profile = UserProfilesManager.Instance.GetProfile(0);
                if (session.isArcade && level.sceneName == "Level 8")
                {
                    if (session.isArcade || session.difficulty == GameOption.Medium)
                    {
                        for (int i = 0; i < PlayerCount; i++)
                        {
                            AchievementManager achievements = AchievementManager.GetInstance(players[i].userProfile);
                            if (achievements != null)
                            {
                                achievements.SetCount("campaign_master", 1);
                            }
                        }
                    }
                }

                // Finishing the scene named "Level 8" in arcade or on Medium difficulty grants
                // each hero a character-specific achievement and a per-character completion
                // unlock. Base and Wulver forms count as the same character.
                if (level.sceneName == "Level 8")
                {
                    if (session.isArcade || session.difficulty == GameOption.Medium)
                    {
                        for (int i = 0; i < PlayerCount; i++)
                        {
                            AchievementManager achievements = AchievementManager.GetInstance(players[i].userProfile);
                            if (achievements != null)
                            {
                                string eldestAchievementID = "eldest";
                                if (players[i].playerCharacterType == PlayerCharacter.Brennus || players[i].playerCharacterType == PlayerCharacter.WulverBrennus)
                                {
                                    eldestAchievementID = "little_brother";
                                }
                                else if (players[i].playerCharacterType == PlayerCharacter.Guinevere || players[i].playerCharacterType == PlayerCharacter.WulverGuinevere)
                                {
                                    eldestAchievementID = "little_sister";
                                }

                                achievements.SetCount(eldestAchievementID, 1);

                                if (players[i].playerCharacterType == PlayerCharacter.Caradoc || players[i].playerCharacterType == PlayerCharacter.WulverCaradoc)
                                {
                                    UnlockManager.Instance.SetUnlockPref("campaign_complete_caradoc", true);
                                }
                                else if (players[i].playerCharacterType == PlayerCharacter.Brennus || players[i].playerCharacterType == PlayerCharacter.WulverBrennus)
                                {
                                    UnlockManager.Instance.SetUnlockPref("campaign_complete_brennus", true);
                                }
                                else if (players[i].playerCharacterType == PlayerCharacter.Guinevere || players[i].playerCharacterType == PlayerCharacter.WulverGuinevere)
                                {
                                    UnlockManager.Instance.SetUnlockPref("campaign_complete_guinevere", true);
                                }

                                // All three per-character completion flags together unlock
                                // campaign_complete_all.
                                if (UnlockManager.Instance.Profile.GetBool("campaign_complete_caradoc", false) &&
                                                UnlockManager.Instance.Profile.GetBool("campaign_complete_brennus", false) &&
                                                UnlockManager.Instance.Profile.GetBool("campaign_complete_guinevere", false))
                                {
                                    UnlockManager.Instance.SetUnlockPref("campaign_complete_all", true);
                                }
                            }
                        }
                    }
                }
            }

            SavePlayerWeapons();
        }

        UserProfilesManager.Instance.SaveAll();

        if (AnalyticsManager.Provider != null && AnalyticsManager.Provider.HasQueuedEvents())
        {
            AnalyticsManager.Provider.ProcessAllEvents();
        }

        // The score screen waits 0.55 s plus the total duration of queued fade-in messages, for
        // example 0.55 + 2 = 2.55 s.
        float messageShowTime = 0f;
        if (ModelessFadeIn.Exists)
        {
            messageShowTime = ModelessFadeIn.Instance.TotalShowDuration;
        }
        Debug.Log("Waiting extra time for game to end while we show messages! " + messageShowTime.ToString("N1"));
        StartCoroutine(DelayedShowScoreScreen(.55f + messageShowTime));
    }

    /// <summary>
    /// Records this level's completion time for the given profile when it is new or faster, then
    /// checks every main level. highRanks needs a stored grade of at least 3 everywhere, and
    /// fastTimes needs a stored time at or under that level's par time everywhere. Achievements go
    /// only to arcade or Medium runs.
    /// </summary>
    public void CheckForCampaignRankingAchievements(int forUser, int withProfile, int rank)
    {
        // GetMainLevel gives us the first main level and count the links
        LevelManifest.LevelInfo currentLevel = LevelManifest.Instance.GetLevelFromScene(gameScene);
        int mainLevelCount = LevelManifest.Instance.GetLinkedLevelCount(LevelManifest.Instance.GetFirstMainLevel());

        UserProfile user = UserProfilesManager.Instance.GetProfile(withProfile);
        // The key comes from the level name lower-cased with spaces made underscores, for example
        // "Level Two" gives "level_fast_time_level_two".
        string levelKeyName = currentLevel.levelName.ToLower().Replace(' ', '_');

        string levelTimeCountKey = "level_fast_time_" + levelKeyName;
        int currFastestTime = user.GetInt(levelTimeCountKey, -1);
        // Time is stored in whole seconds, for example 95.8 s becomes 95. The stored -1 default
        // means no time yet.
        int newTime = Mathf.FloorToInt(levelTime);

        Debug.Log("Comparing fastest completion time " + newTime + " to " + currFastestTime);
        if (currFastestTime < 0 || newTime < currFastestTime)
        {
            user.SetInt(levelTimeCountKey, newTime);
        }

        bool highRanks = true;
        bool fastTimes = true;
        // Levels are scanned by main-level number from 1. A missing level fails both checks, and
        // the scan stops once both have failed.
        for (int i = 1; i <= mainLevelCount; i ++)
        {
            LevelManifest.LevelInfo level = LevelManifest.Instance.GetMainLevel(i);
            if (level == null)
            {
                highRanks = false;
                fastTimes = false;
                break;
            }

            levelKeyName = level.levelName.ToLower().Replace(' ', '_');
            string levelRankCountKey = "level_high_grade_" + levelKeyName;
            int levelRankCount = user.GetInt(levelRankCountKey, 0);
            Debug.Log("Testing level grade \"" + levelKeyName + "\": " + levelRankCount);
            if (levelRankCount < 3)
            {
                highRanks = false;
                if (!fastTimes)
                {
                    break;
                }
            }

            levelTimeCountKey = "level_fast_time_" + levelKeyName;
            levelRankCount = user.GetInt(levelTimeCountKey, -1);
            Debug.Log("Testing level grade \"" + levelKeyName + "\": " + levelRankCount);
            // A time of 0 or less counts as missing, for example par 120 with a stored 110 passes
            // and a stored 130 fails.
            if (levelRankCount <= 0 || levelRankCount > level.parTime)
            {
                fastTimes = false;
                if (!highRanks)
                {
                    break;
                }
            }
        }

        if (highRanks || fastTimes)
        {
            CampaignSession session = GlobalVariables.gameSession as CampaignSession;
            if (session.isArcade || session.difficulty == GameOption.Medium)
            {
                AchievementManager achievements = AchievementManager.GetInstance(players[forUser].userProfile);
                if (achievements != null)
                {
                    // The rank achievement also needs this run's rank to be at least 3.
                    if (highRanks && rank >= 3)
                    {
                        achievements.SetCount("highest_rank", 1);
                    }
                    if (fastTimes)
                    {
                        achievements.SetCount("fastest_time", 1);
                    }
                }
            }
        }
	}

    /// <summary>
    /// Starts tracking deaths for the boss-fight achievement with one false entry per player slot.
    /// </summary>
    public void NotifyStartBossFight()
    {
        isBossFight = true;
        playersDiedInBossFight = new bool[players.Length];
        for (int i = 0; i < playersDiedInBossFight.Length; i ++)
        {
            playersDiedInBossFight[i] = false;
        }
    }

    /// <summary>
    /// Ends the fight once. In arcade or Medium campaign runs, when no present hero died during the
    /// fight, each counted player gets the boss achievement for this level.
    /// </summary>
    public void NotifyEndBossFight()
    {
        if (isBossFight)
        {
            isBossFight = false;

            if (GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession && GlobalVariables.CurrentLevelInfo != null)
            {
                if ((GlobalVariables.gameSession as CampaignSession).isArcade || (GlobalVariables.gameSession as CampaignSession).difficulty == GameOption.Medium)
                {
                    // This local hides the levelNumber field. For example, manifest index 1 grants
                    // "boss_2".
                    int levelNumber = LevelManifest.Instance.GetLevelNumber(GlobalVariables.CurrentLevelInfo);
                    bool noPlayersDied = true;
                    for (int i = 0; i < players.Length; i++)
                    {
                        if (players[i] != null && playersDiedInBossFight[i])
                        {
                            noPlayersDied = false;
                            break;
                        }
                    }
                    if (noPlayersDied)
                    {
                        for (int i = 0; i < LevelController.Instance.PlayerCount; i ++)
                        {
                            AchievementManager achievements = AchievementManager.GetInstance(LevelController.Instance.players[i].userProfile);
                            if (achievements != null)
                            {
                                achievements.SetCount("boss_" + (levelNumber + 1), 1);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Campaign only: it counts the secret for this level and in total, and grants the explorer
    /// achievements when the total reaches exactly 1 or 8. The message and utterance are then shown
    /// through a delayed coroutine.
    /// </summary>
    public void NotifySecretFound(bool showMessage = true, bool playUtterances = true, float messageAndUtteranceDelay = 0f)
    {
        if (GlobalVariables.gameSession is CampaignSession)
        {
            CampaignSession session = GlobalVariables.gameSession as CampaignSession;
            session.secretsFound++;
            session.totalSecretsFound++;
            if (session.totalSecretsFound == 1 || session.totalSecretsFound == 8)
            {
                for (int i = 0; i < PlayerCount; i ++)
                {
                    AchievementManager achievements = AchievementManager.GetInstance(players[i].userProfile);
                    if (achievements != null)
                    {
                        if (session.totalSecretsFound == 1)
                        {
                            achievements.SetCount("explorer_1", 1);
                        }
                        if (session.totalSecretsFound == 8)
                        {
                            achievements.SetCount("explorer_2", 1);
                        }
                    }
                }
            }
            StartCoroutine(DelayedShowSecretMessage(((GlobalVariables.gameSession as CampaignSession).secretsFound), showMessage, playUtterances, messageAndUtteranceDelay));
        }
    }

    /// <summary>
    /// Stores each hero's held weapon, strong weapon and projectile in the session by player
    /// number, with cleaned names and use counts. Empty hands delete the name key and leave the
    /// uses key as it was.
    /// </summary>
    public void SavePlayerWeapons()
    {
        if (GlobalVariables.gameSession == null)
        {
            Debug.LogError("Game session is null!");
            return;
        }
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null)
            {
                if (players[i].HeldWeapon != null)
                {
                    GlobalVariables.gameSession.SetString("player_weapon_" + players[i].characterInput.playerNum, CleanWeaponName(players[i].HeldWeapon.name));
                    GlobalVariables.gameSession.SetInt("player_weapon_uses_" + players[i].characterInput.playerNum, players[i].HeldWeapon.uses);
                }
                else
                {
                    GlobalVariables.gameSession.DeleteKey("player_weapon_" + players[i].characterInput.playerNum);
                }
                if (players[i].HeldStrongWeapon != null)
                {
                    GlobalVariables.gameSession.SetString("player_strong_weapon_" + players[i].characterInput.playerNum, CleanWeaponName(players[i].HeldStrongWeapon.name));
                    GlobalVariables.gameSession.SetInt("player_strong_weapon_uses_" + players[i].characterInput.playerNum, players[i].HeldStrongWeapon.uses);
                }
                else
                {
                    GlobalVariables.gameSession.DeleteKey("player_strong_weapon_" + players[i].characterInput.playerNum);
                }
                if (players[i].HeldProjectile != null)
                {
                    GlobalVariables.gameSession.SetString("player_projectile_" + players[i].characterInput.playerNum, CleanWeaponName(players[i].HeldProjectile.name));
                    GlobalVariables.gameSession.SetInt("player_projectile_uses_" + players[i].characterInput.playerNum, players[i].HeldProjectile.uses);
                }
                else
                {
                    GlobalVariables.gameSession.DeleteKey("player_projectile_" + players[i].characterInput.playerNum);
                }
            }
        }
    }

    /// <summary>
    /// Strips Unity's seven-character "(Clone)" suffix, for example "Axe(Clone)" gives "Axe". Other
    /// names are returned unchanged.
    /// </summary>
    private string CleanWeaponName(string name)
    {
        if (name.EndsWith("(Clone)"))
        {
            return name.Substring(0, name.Length - 7);
        }
        return name;
    }

    /// <summary>
    /// Recreates the weapons saved by SavePlayerWeapons at each hero. A drop flag leaves that item
    /// on the ground. Otherwise the hero's current item is forced out and the restored one is
    /// dropped in place and picked up a frame later.
    /// </summary>
    public void RestorePlayerWeapons(bool dropWeapon, bool dropProjectile, bool dropStrongWeapon)
    {
        if (GlobalVariables.gameSession == null)
        {
            Debug.LogError("Game session is null!");
            return;
        }
        WeaponPrefabData prefabData = WeaponPrefabData.Instance;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null && players[i].userProfile != null)
            {
                string weaponName = GlobalVariables.gameSession.GetString("player_weapon_" + players[i].characterInput.playerNum, string.Empty);
                if (!string.IsNullOrEmpty(weaponName))
                {
                    Debug.Log("Restoring " + weaponName);
                    GameObject weaponPrefab = prefabData.FindPrefab(weaponName);
                    if (weaponPrefab != null && Weapon.IsWeapon(weaponPrefab))
                    {
                        GameObject weaponObj = Instantiate(weaponPrefab, players[i].transform.position, Quaternion.identity) as GameObject;
                        Weapon weapon = weaponObj.GetComponent<Weapon>();
                        // Stops the new weapon from dropping itself on start, so this method
                        // decides whether it is dropped or picked up.
                        weapon.dropOnStart = false;
                        if (dropWeapon)
                        {
                            weapon.Drop(players[i].transform.position, 1f, Quaternion.identity, false);
                        }
                        else
                        {
                            if (players[i].HeldWeapon != null)
                            {
                                players[i].ForceDropWeapon();
                                players[i].StopAllCoroutines();
                            }
                            weapon.Drop(players[i].transform.position, 0f, Quaternion.identity, true);
                            StartCoroutine(DelayedPickupWeapon(weapon, players[i]));
                        }
                        // Saved uses are applied right away, before the delayed pickup runs next
                        // frame. A missing key keeps the prefab's own use count.
                        weapon.uses = GlobalVariables.gameSession.GetInt("player_weapon_uses_" + players[i].characterInput.playerNum, weapon.uses);
                    }
                    else if (weaponPrefab == null)
                    {
                        Debug.LogError("Weapon not found");
                    }
                }
                weaponName = GlobalVariables.gameSession.GetString("player_strong_weapon_" + players[i].characterInput.playerNum, string.Empty);
                if (!string.IsNullOrEmpty(weaponName))
                {
                    Debug.Log("Restoring " + weaponName);
                    GameObject weaponPrefab = prefabData.FindPrefab(weaponName);
                    if (weaponPrefab != null && Weapon.IsWeapon(weaponPrefab))
                    {
                        GameObject weaponObj = Instantiate(weaponPrefab, players[i].transform.position, Quaternion.identity) as GameObject;
                        Weapon weapon = weaponObj.GetComponent<Weapon>();
                        weapon.dropOnStart = false;
                        if (dropStrongWeapon)
                        {
                            weapon.Drop(players[i].transform.position, 1f, Quaternion.identity, false);
                        }
                        else
                        {
                            if (players[i].HeldStrongWeapon != null)
                            {
                                players[i].ForceDropStrongWeapon();
                                players[i].StopAllCoroutines();
                            }
                            weapon.Drop(players[i].transform.position, 0f, Quaternion.identity, true);
                            StartCoroutine(DelayedPickupWeapon(weapon, players[i]));
                        }
                        weapon.uses = GlobalVariables.gameSession.GetInt("player_strong_weapon_uses_" + players[i].characterInput.playerNum, weapon.uses);
                    }
                    else if (weaponPrefab == null)
                    {
                        Debug.LogError("Weapon not found");
                    }
                }
                weaponName = GlobalVariables.gameSession.GetString("player_projectile_" + players[i].characterInput.playerNum, string.Empty);
                if (!string.IsNullOrEmpty(weaponName))
                {
                    Debug.Log("Restoring " + weaponName);
                    GameObject weaponPrefab = prefabData.FindPrefab(weaponName);
                    Projectile projectile = weaponPrefab != null ? weaponPrefab.GetComponent<Projectile>() : null;
                    // Only prefabs with a Projectile component that is not an OverheadProjectile
                    // are restored. Other found prefabs are skipped without an error.
                    if (weaponPrefab != null && projectile != null && !(projectile is OverheadProjectile))
                    {
                        GameObject weaponObj = Instantiate(weaponPrefab, players[i].transform.position, Quaternion.identity) as GameObject;
                        Projectile weapon = weaponObj.GetComponent<Projectile>();
                        weapon.dropOnStart = false;
                        if (dropProjectile)
                        {
                            weapon.Drop(players[i].transform.position, 1f, Quaternion.identity, false);
                        }
                        else
                        {
                            if (players[i].HeldProjectile != null)
                            {
                                players[i].ForceDropProjectile();
                                players[i].StopAllCoroutines();
                            }
                            weapon.Drop(players[i].transform.position, 0f, Quaternion.identity, true);
                            StartCoroutine(DelayedPickupProjectile(weapon, players[i]));
                        }
                        weapon.uses = GlobalVariables.gameSession.GetInt("player_projectile_uses_" + players[i].characterInput.playerNum, weapon.uses);
                    }
                    else if (weaponPrefab == null)
                    {
                        Debug.LogError("Projectile not found");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes the saved weapon names for player numbers 0 to 3. The uses keys are left in place.
    /// </summary>
    public void ClearPlayerWeapons()
    {
        if (GlobalVariables.gameSession != null)
        {
            GlobalVariables.gameSession.DeleteKey("player_weapon_0");
            GlobalVariables.gameSession.DeleteKey("player_strong_weapon_0");
            GlobalVariables.gameSession.DeleteKey("player_projectile_0");
            GlobalVariables.gameSession.DeleteKey("player_weapon_1");
            GlobalVariables.gameSession.DeleteKey("player_strong_weapon_1");
            GlobalVariables.gameSession.DeleteKey("player_projectile_1");
            GlobalVariables.gameSession.DeleteKey("player_weapon_2");
            GlobalVariables.gameSession.DeleteKey("player_strong_weapon_2");
            GlobalVariables.gameSession.DeleteKey("player_projectile_2");
            GlobalVariables.gameSession.DeleteKey("player_weapon_3");
            GlobalVariables.gameSession.DeleteKey("player_strong_weapon_3");
            GlobalVariables.gameSession.DeleteKey("player_projectile_3");
        }
        else
        {
            Debug.LogError("GlobalVariables.gameSession is null!");
        }
    }

    /// <summary>
    /// Starts a wolf pack only if none is active. Targets are living, damageable, active enemies
    /// that wolves can attack and that lie within the camera's x range. When wolves spawn, world
    /// and enemy time freeze and pitched sounds are disabled until Update sees the pack finish.
    /// Returns the target count, or 0 when a pack already exists.
    /// </summary>
    public int CallWolves(HeroBrain source, float moveLockTime = .25f)
    {
        if (currentWolfPack == null)
        {
            currentWolfPack = new WolfPack();
            // The returned vector's x and y are used as the low and high x bounds for target
            // selection.
            Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-3f);
            for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
            {
                EnemyBrain enemy = AIBlackboard.Instance.Enemies[i] as EnemyBrain;
                Vitals enemyVitals = enemy.Vitals;
                Transform enemyTransform = (enemy as MonoBehaviour).transform;
                if (enemy != null && enemy.wolfCanAttack && enemy.gameObject.activeInHierarchy)
                {
                    if (enemyTransform.position.x >= cameraBounds.x && enemyTransform.position.x <= cameraBounds.y)
                    {
                        if (!enemyVitals.IsDead && enemyVitals.canDamage)
                        {
                            currentWolfPack.AddTarget(enemy);
                        }
                    }
                }
            }
            if (currentWolfPack.TargetCount > 0 && currentWolfPack.SpawnWolves(source, moveLockTime) > 0)
            {
                GlobalVariables.pitchSoundsEnabled = false;
                TimeUtils.SetTimeScale(TimeScaleType.Enemy, 0f);
                TimeUtils.SetTimeScale(TimeScaleType.World, 0f);
            }
            return currentWolfPack.TargetCount;
        }
        return 0;
    }

    /// <summary>
    /// True only when some slot holds a hero and no active slot has lives left. A null players
    /// array gives false, as do lives {0, 2} with slot 1 active. Lives {0, 0} with a hero present
    /// give true.
    /// </summary>
    public bool EveryoneReallyDead
    {
        get
        {
            bool playersActuallyDead = true;
            bool wasActive = false;
            if (players != null && playersActive != null && lives != null)
            {
                for (int i = 0; i < players.Length; i++)
                {
                    if (players[i] != null)
                    {
                        wasActive = true;
                    }
                    if (playersActive[i] && lives[i] > 0)
                    {
                        playersActuallyDead = false;
                        break;
                    }
                }
            }
            return playersActuallyDead && wasActive;
        }
    }

    /// <summary>
    /// Only arcade campaigns have continues. The check covers the session's numPlayers slots.
    /// </summary>
    public bool AnyPlayerHasContinues
    {
        get
        {
            CampaignSession session = GlobalVariables.gameSession as CampaignSession;
            if (session != null && session.isArcade)
            {
                for (int i = 0; i < session.numPlayers; i ++)
                {
                    if (session.CanContinue(i))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Setting the HUD shows the HUDs of active players or hides all of them, shows the timer in
    /// campaigns, and toggles the parent canvas and fade-in messages.
    /// </summary>
    public bool HUDActive
    {
        get
        {
            return hudActive;
        }
        set
        {
            hudActive = value;
            // With no active player, turning the HUD on also shows player 1's HUD, so a character
            // can still be chosen.
            bool wasActive = true;
            for (int i = 0; i < playersActive.Length; i ++)
            {
                if (playersActive[i])
                {
                    wasActive = false;
                }
                if (value && playersActive[i])
                {
                    playerHUDs[i].gameObject.SetActive(value);
                    playerHUDs[i].rageFullObject.SetActive(value);
                }
                else if (!value)
                {
                    playerHUDs[i].gameObject.SetActive(value);
                    playerHUDs[i].rageFullObject.SetActive(value);
                }
            }
            if (wasActive && value)
            {
                playerHUDs[0].gameObject.SetActive(value);
            }
            if (hudActive && GlobalVariables.gameSession is CampaignSession)
            {
                HUDController.Instance.levelTimerObject.SetActive(true);
            }
            HUDController.Instance.SetParentCanvasActive(value);
            if (ModelessFadeIn.Exists)
            {
                ModelessFadeIn.Instance.Active = value;
            }
        }
    }

    public bool MenuActive
    {
        get
        {
            return menuActive;
        }
    }

    /// <summary>
    /// Pauses the level and shows the game-over popup when everyone is dead, otherwise the pause
    /// menu. It hides the HUD, pauses voice-over and slows threaded work. Nothing happens unless
    /// pausing is allowed.
    /// </summary>
    public void ShowMenu(InputSensor sensor = null)
    {
        if (GlobalVariables.canPause)
        {
            GlobalVariables.pauseMenuActive = true;
            menuActive = true;
            TimeUtils.Paused = true;
            // HUDActive hides the HUDs and sets hudActive to false, so the old value is written
            // back for HideMenu to restore.
            bool oldHud = hudActive;
            HUDActive = false;
            hudActive = oldHud;
            if (VoiceOverPlayer.Instance != null)
            {
                VoiceOverPlayer.Instance.PauseAll();
            }

            SkeletonRenderer.canUseThreadedUpdates = false;
            PooledThreadManager.Instance.EnableSlowMode();
            if (EveryoneReallyDead)
            {
                GameOverPopup.Instance.Show();
            }
            else
            {
                PauseMenu.Instance.Show();
            }
            runningDeadCheck = false;
        }
    }

    /// <summary>
    /// Hides the pause menu and restores threaded work. Unpausing, the HUD and voice-over wait
    /// while a console popup exists.
    /// </summary>
    public void HideMenu()
    {
        PauseMenu.Instance.Hide();
        PooledThreadManager.Instance.DisableSlowMode();
        SkeletonRenderer.canUseThreadedUpdates = true;
        if (!ConsolePopup.Exists)
        {
            menuActive = false;
            TimeUtils.Paused = false;
            HUDActive = hudActive;
            if (VoiceOverPlayer.Instance != null)
            {
                VoiceOverPlayer.Instance.ResumeAll();
            }
        }
    }

    public IEnumerator DelayedShowMenu(float delay)
    {
        yield return new WaitForSeconds(delay);
        ShowMenu();
    }

    public IEnumerator DelayedShowScoreScreen(float delay)
    {
        yield return new WaitForSeconds(delay);
        ShowScoreScreen();
    }

    /// <summary>
    /// Opens the score screen at level end, from the preloaded prefab when there is one. It
    /// subscribes once to the continue event and fills in data, with the second argument true when
    /// someone is still alive, then hides the HUD and pauses.
    /// </summary>
    public void ShowScoreScreen()
    {
        if (HUDController.Instance != null)
        {
            SkeletonRenderer.canUseThreadedUpdates = false;
            PooledThreadManager.Instance.EnableSlowMode();
            ScoreScreenUI scoreUI = null;
            if (scoreScreenPrefab == null)
            {
                scoreUI = ScoreScreenUI.Instance;
            }
            else
            {
                scoreUI = ScoreScreenUI.GetInstanceFromPrefab(scoreScreenPrefab, false);
            }
            scoreUI.OnScoreContinue -= OnScoreContinue;
            scoreUI.OnScoreContinue += OnScoreContinue;
            scoreUI.SetData(ScoreScreenUI.BuildScoreScreenData(this, !EveryoneReallyDead));
            HUDActive = false;
            TimeUtils.Paused = true;
            GlobalVariables.pauseMenuActive = true;
            runningDeadCheck = false;
        }
    }

    /// <summary>
    /// Chooses where to go after the score screen. An arena plays its outro videos or returns to
    /// the menu. A campaign where everyone is dead goes to the menu in arcade and to the map
    /// otherwise. Outside isBeast sessions an auto-play outro plays first, and every other case
    /// loads the next level.
    /// </summary>
    public void OnScoreContinue()
    {
        TimeUtils.Paused = false;
        if (isArena)
        {
            GlobalVariables.forceMainMenuState = 1;
            LevelManifest.ArenaInfo arena = LevelManifest.Instance.GetArenaFromScene(gameScene);
            if (arena != null)
            {
                if (arena.HasOutro)
                {
                    GlobalVariables.videoPlaybackQueue.Clear();
                    for (int i = 0; i < arena.outroVideos.Length; i++)
                    {
                        GlobalVariables.videoPlaybackQueue.Add(arena.outroVideos[i]);
                    }
                    // The video scene plays the queued videos and then loads the scene named here.
                    GlobalVariables.videoPlaybackNextScene = GlobalConstants.MenuScene;
                    StartCoroutine(DelayedLoadLevel(GlobalConstants.VideoScene, LoadingScreen.Style.OnlyFadeBlack, 1f, false, false));
                }
                else
                {
                    StartCoroutine(DelayedLoadLevel(GlobalVariables.menuScene, LoadingScreen.Style.FadeToLoadScreen, 1f, false, false));
                }
            }
            else
            {
                Debug.LogError("No arena info found for current scene.");
            }
        }
        else if (EveryoneReallyDead)
        {
            if ((GlobalVariables.gameSession as CampaignSession).isArcade)
            {
                StartCoroutine(DelayedLoadLevel(GlobalVariables.menuScene, LoadingScreen.Style.FadeToLoadScreen, 1f, false, false));
            }
            else
            {
                StartCoroutine(DelayedLoadLevel(GlobalConstants.MapScene, LoadingScreen.Style.FadeToLoadScreen, 1f, false, false));
            }
        }
        else if (GlobalVariables.CurrentLevelInfo.HasOutro && GlobalVariables.CurrentLevelInfo.autoPlayOutro && !(GlobalVariables.gameSession as CampaignSession).isBeast)
        {
            GlobalVariables.videoPlaybackQueue.Clear();
            for (int i = 0; i < GlobalVariables.CurrentLevelInfo.outroVideos.Length; i ++)
            {
                GlobalVariables.videoPlaybackQueue.Add(GlobalVariables.CurrentLevelInfo.outroVideos[i]);
            }
            bool waitToContinue = false;
            GlobalVariables.videoPlaybackNextScene = GetNextLevel(out waitToContinue);
            StartCoroutine(DelayedLoadLevel(GlobalConstants.VideoScene, LoadingScreen.Style.OnlyFadeBlack, 1f, false, false));
        }
        else
        {
            LoadNextLevel();
        }
    }

    /// <summary>
    /// Chooses the scene after a campaign level. The demo menu returns to itself, a side level goes
    /// to the map, and the last main level goes to the menu. Any other main level ends on the map
    /// scene whether or not an unlocked next level is found; the loop only logs the locked levels
    /// it passes.
    /// </summary>
    private string GetNextLevel(out bool waitToContinue)
    {
        waitToContinue = false;
        if (GlobalVariables.menuScene == "DemoMenuUGUI")
        {
            return GlobalVariables.menuScene;
        }
        LevelManifest.LevelInfo currentLevel = GlobalVariables.CurrentLevelInfo != null ? GlobalVariables.CurrentLevelInfo : LevelManifest.Instance.GetLevelFromScene(gameScene);
        if (!currentLevel.isMainLevel)
        {
            return GlobalConstants.MapScene;
        }
        else
        {
            if (currentLevel.isMainLevel && LevelManifest.Instance.IsLastLevel(currentLevel))
            {
                Debug.Log(currentLevel.levelName + " is last level so campaign is OVER");
                return GlobalVariables.menuScene;
            }
        }
    
        LevelManifest.LevelInfo nextLevel = LevelManifest.Instance.GetNextLevel(currentLevel);
        while (nextLevel != null && nextLevel.IsLocked)
        {
            if (nextLevel.IsLocked)
            {
                Debug.Log("Skipping LOCKED level \"" + nextLevel.levelName + "\"");
            }
            nextLevel = LevelManifest.Instance.GetNextLevel(nextLevel);
        }
        if (nextLevel != null)
        {
            return GlobalConstants.MapScene;
        }

        Debug.LogWarning("All next levels were locked!");
        return GlobalConstants.MapScene;
    }

    /// <summary>
    /// Without auto-start the game returns to the menu, otherwise to the scene GetNextLevel picks.
    /// </summary>
    private void LoadNextLevel()
    {
        if (!GlobalVariables.autoStartLevels)
        {
            StartCoroutine(DelayedLoadLevel(GlobalVariables.menuScene, LoadingScreen.Style.FadeToLoadScreen, 1f, false, false));
        }
        else
        {
            bool waitToContinue = false;
            string nextScene = GetNextLevel(out waitToContinue);
            StartCoroutine(DelayedLoadLevel(nextScene, LoadingScreen.Style.FadeToLoadScreen, 1f, waitToContinue, false));
        }
    }

    /// <summary>
    /// Starts the loading screen. While ScorePrefabData is still loading, the load is told to wait,
    /// and once loading ends TriggerLevelLoad releases it.
    /// </summary>
    private IEnumerator DelayedLoadLevel(string sceneName, LoadingScreen.Style style, float fadeTime, bool waitToContinue, bool waitToLoad, AsyncOperation asyncOp = null)
    {
        LoadingScreen.Instance.LoadLevel(sceneName, style, fadeTime, waitToContinue, ScorePrefabData.Exists && ScorePrefabData.Instance.IsLoading ? true : waitToLoad, asyncOp);
        if (ScorePrefabData.Exists && ScorePrefabData.Instance.IsLoading)
        {
            while (ScorePrefabData.Exists && ScorePrefabData.Instance.IsLoading)
            {
                yield return null;
            }
            LoadingScreen.Instance.TriggerLevelLoad();
        }
    }

    /// <summary>
    /// Handles a hero death. It takes a life unless lives are unlimited, informs the session,
    /// analytics and death handlers, and notes boss-fight deaths. If respawning is allowed, after
    /// the delay it shows continue or game over for a hero with no lives left, or revives the hero,
    /// then starts the everyone-dead check.
    /// </summary>
    public IEnumerator DelayedPlayerDied(float delay, HeroBrain brain)
    {
        PlayerHUDController controller = null;
        controller = playerHUDs[brain.characterInput.playerNum];
        if (!GlobalVariables.unlimitedLives && !HasUnlimitedLives(brain))
        {
            // Decrements the hero's lives first and copies the result, for example 2 becomes 1 in
            // both places.
            lives[brain.characterInput.playerNum] = --brain.Vitals.Lives;
        }
        if (GlobalVariables.gameSession != null)
        {
            GlobalVariables.gameSession.OnPlayerLifeLost(brain.characterInput.playerNum);
        }

        // Out of lives, each camera follow's tightness is animated, the same call ContinuePlayer
        // makes when the player returns.
        if (lives[brain.characterInput.playerNum] <= 0 && CameraSystem.Instance != null)
        {
            LockedCameraFollow[] follows = CameraSystem.Instance.CameraFollows;
            for (int i = 0; i < follows.Length; i++)
            {
                follows[i].AnimateTightness(0.5f);
            }
        }
        if (isBossFight)
        {
            for (int i = 0; i < players.Length; i++)
            {
                // Marks the boss-fight death for the slot holding this hero, if tracking was set
                // up with a matching length.
                if (players[i] == brain && playersDiedInBossFight != null && i < playersDiedInBossFight.Length)
                {
                    playersDiedInBossFight[i] = true;
                    break;
                }
            }
        }

        if (AnalyticsManager.Provider != null)
        {
            AnalyticsEvent analyticsEvent = AnalyticsManager.CreateEvent();
            analyticsEvent.eventType = AnalyticsEventType.PlayerKilled;
            analyticsEvent.position = brain.transform.localPosition;
            analyticsEvent.levelNumber = LevelController.Instance.LevelNumber;
            analyticsEvent.intValue1 = brain.Vitals.Lives;
            analyticsEvent.intValue2 = GlobalVariables.LastWaveNumber;
            AnalyticsManager.Provider.QueueEvent(analyticsEvent);
        }

        for (int i = 0; i < deathHandlers.Count; i++)
        {
            deathHandlers[i].OnPlayerDied(brain);
        }
        // When any death handler refuses respawning, the method ends here and leaves the rest to
        // the handlers.
        if (CanRespawn())
        {
            // Delay till after hit strak stuff
            yield return new WaitForSeconds(delay);
            if (lives[brain.characterInput.playerNum] <= 0)
            {
                Debug.Log("Player " + brain.characterInput.playerNum + " is really dead dead");
                CampaignSession session = GlobalVariables.gameSession as CampaignSession;
                if (session != null && session.isArcade && session.CanContinue(brain.characterInput.playerNum))
                {
                    playerHUDs[brain.characterInput.playerNum].ShowContinue(session.continues[brain.characterInput.playerNum]);
                }
                else
                {
                    playerHUDs[brain.characterInput.playerNum].ShowGameOver();
                }
            }
            else
            {
                // A hero with lives left is moved 5 units up and reset.
                brain.transform.position += Vector3.up * 5f;
                brain.ResetHero(true);
            }
            // The check starts only when no score screen or pause menu exists and none is already
            // running. It is started by name so StopCoroutine by name can cancel an earlier one.
            if (EveryoneReallyDead && !ScoreScreenUI.Exists && !PauseMenu.Exists)
            {
                Debug.Log("Dead check: " + runningDeadCheck + " - " + Time.frameCount);
                if (!runningDeadCheck)
                {
                    runningDeadCheck = true;
                    StopCoroutine("CheckEveryoneReallyDead");
                    StartCoroutine("CheckEveryoneReallyDead");
                }
                Debug.Log("Dead check: " + runningDeadCheck + " - " + Time.frameCount);
            }
        }
    }

    /// <summary>
    /// Re-checks one frame later. An arena blends to the killed LUT and shows the score screen
    /// after 0.65 s. An arcade campaign shows continue prompts for active players that have
    /// continues. Otherwise the killed LUT is blended and the menu opens after 0.65 s.
    /// </summary>
    private IEnumerator CheckEveryoneReallyDead()
    {
        yield return null;
        Debug.Log("CheckEveryoneReallyDead");
        if (EveryoneReallyDead)
        {
            if (isArena)
            {
                if (killedAmplifyLUT != null)
                {
                    oldAmplifyLUT = CameraSystem.Instance.CurrentLUT;
                    CameraSystem.Instance.BlendLUT(killedAmplifyLUT, .5f);
                }
                StopCoroutine("DelayedShowScoreScreen");
                StartCoroutine("DelayedShowScoreScreen", .65f);
            }
            else
            {
                CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;
                bool canContinue = false;
                // Each active slot with continues left gets its prompt, replacing game over unless
                // the prompt is already visible.
                if (campaignSession.isArcade)
                {
                    for (int i = 0; i < campaignSession.continues.Count; i++)
                    {
                        if (playersActive[i] && campaignSession.continues[i] > 0)
                        {
                            canContinue = true;
                            if (!playerHUDs[i].continuePrompt.activeInHierarchy)
                            {
                                playerHUDs[i].HideGameOver();
                                playerHUDs[i].ShowContinue(campaignSession.continues[i]);
                            }
                        }
                    }
                }
                if (canContinue)
                {
                    // With a continue available the guard clears after 0.25 s, so a later death or
                    // give-up can run the check again.
                    yield return new WaitForSeconds(0.25f);
                    runningDeadCheck = false;
                }
                else
                {
                    if (killedAmplifyLUT != null)
                    {
                        oldAmplifyLUT = CameraSystem.Instance.CurrentLUT;
                        CameraSystem.Instance.BlendLUT(killedAmplifyLUT, .5f);
                    }
                    StopCoroutine("DelayedShowMenu");
                    StartCoroutine("DelayedShowMenu", .65f);
                }
            }
        }
        else
        {
            runningDeadCheck = false;
        }
    }

    /// <summary>
    /// Picks the weapon up one frame after it was dropped. A one-handed weapon is holstered two
    /// frames after pickup.
    /// </summary>
    private IEnumerator DelayedPickupWeapon(Weapon weapon, HeroBrain brain)
    {
        yield return null;
        brain.ForcePickup(weapon, false, false);
        if (weapon.attackType == Weapon.AttackType.OneHanded)
        {
            yield return null;
            yield return null;
            brain.HolsterWeapon();
        }
    }

    /// <summary>
    /// Picks the projectile up one frame after it was dropped, then starts the hero's coroutine
    /// that hides the held-weapon slots.
    /// </summary>
    private IEnumerator DelayedPickupProjectile(Projectile projectile, HeroBrain brain)
    {
        yield return null;
        brain.ForcePickup(projectile, false, false);
        yield return null;
        brain.StartCoroutine(brain.DelayedHideWeaponHeldSlots());
    }

    /// <summary>
    /// Pauses the sequencer and plays it again after the given scaled-time delay, 1 s by default.
    /// </summary>
    public IEnumerator AutoPauseSequencer(USSequencer sequencer, float time = 1f)
    {
        sequencer.Pause();
        yield return new WaitForSeconds(time);
        sequencer.Play();
    }

    /// <summary>
    /// Waits in real time, so a zero time scale does not stall it. It then opens the pause menu
    /// with this note set, unless the pause menu is already up.
    /// </summary>
    public IEnumerator DelayedShowNotePopup(Note note, float delay)
    {
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < delay)
        {
            yield return null;
        }
        if (!GlobalVariables.pauseMenuActive)
        {
            unlockedNote = note;
            OnPause();
        }
        else
        {
            Debug.LogError("Tried to show note popup: " + note.id + " but pause menu was already showing");
        }
    }

    /// <summary>
    /// Waits the delay in real time and then until the pause menu closes. It then queues the
    /// secrets count message and has a random present player react.
    /// </summary>
    public IEnumerator DelayedShowSecretMessage(int secretCount, bool showMessage, bool playUtterances, float delay)
    {
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < delay)
        {
            yield return null;
        }
        while (GlobalVariables.pauseMenuActive)
        {
            yield return null;
        }
        if (showMessage)
        {
            ModelessFadeIn.Instance.QueueMessage(LanguageUtils.GetTranslation("SECRET_FOUND_MESSAGE", "Secrets Found:") + " " + secretCount, false, ModelessFadeIn.MessageType.Normal, string.Empty, InputManager.ActionType.LastAction, string.Empty);
        }
        if (playUtterances)
        {
            // The int overload of Random.Range excludes the upper bound, so with PlayerCount 2 the
            // result is 0 or 1.
            int utterer = UnityEngine.Random.Range(0, PlayerCount);
            players[utterer].StartCoroutine(players[utterer].WaitTriggerUtterance(UtteranceTrigger.FoundSecret, string.Empty, false, true));
        }
    }

    void OnApplicationQuit()
    {

    }

    /// <summary>
    /// Stops Unity time and opens the menu. Callers check pauseMenuActive and canPause before this.
    /// </summary>
    public void OnPause()
    {
        Time.timeScale = 0;
        ShowMenu();
    }

    /// <summary>
    /// Resumes unless everyone is dead with no continues and the resume is not forced. Time and the
    /// pause flag come back only when no console popup exists.
    /// </summary>
    public void OnResume(bool forceResume = false)
    {
        if (!EveryoneReallyDead || forceResume || AnyPlayerHasContinues)
        {
            HideMenu();
            if (!ConsolePopup.Exists)
            {
                Time.timeScale = 1f;
                GlobalVariables.pauseMenuActive = false;
                currentSkipCutscene = null;
            }
        }
    }

    /// <summary>
    /// Restarts the current scene. The current heroes' characters are saved as the session
    /// selection, AI state is cleared, and isReloading is set so Start skips the PreloadManager
    /// stage. The kept manager is moved to DontDestroyOnLoad. The scene loads asynchronously, held
    /// back until the loading screen activates it.
    /// </summary>
    public void OnReload()
    {
        Debug.Log("LevelController: OnReload");
        GlobalVariables.LocalPlayerCount = PlayerCount;
        List<PlayerCharacter> characters = new List<PlayerCharacter>();
        for (int i = 0; i < PlayerCount; i ++)
        {
            if (players[i] != null)
            {
                characters.Add(players[i].playerCharacterType);
            }
        }
        GlobalVariables.localPlayerCharacters = characters;

        AIBlackboard.Instance.ClearAll();
        GlobalVariables.isReloading = true;

        if (PreloadManager.ExistsInactive)
        {
            PreloadManager.Instance.gameObject.SetActive(true);
            DontDestroyOnLoad(PreloadManager.Instance.gameObject);
        }

        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(gameScene);
        asyncOp.allowSceneActivation = false;
        StartCoroutine(DelayedLoadLevel(gameScene, LoadingScreen.Style.FadeToLoadScreen, 1f, true, false, asyncOp));
    }

    public void OnMainMenu()
    {
        Debug.Log("LevelController: OnMainMenu");
        StartCoroutine(DelayedLoadLevel(GlobalVariables.menuScene, LoadingScreen.Style.FadeToLoadScreen, 1f, false, false));
    }

    public void OnMenuBtnClick(InputSensor sensor)
    {
        if (GlobalVariables.canPause)
        {
            ShowMenu(sensor);
        }
    }

    /// <summary>
    /// Spends a continue for an arcade player and gives it 3 lives. A hero outside the camera
    /// bounds is moved above the first active hero found inside them, otherwise it is raised 5
    /// units, then it is reset. Outside arcade, score is cleared and at least one wolf is given.
    /// The continue prompt is dismissed after a flash.
    /// </summary>
    private void ContinuePlayer(int playerNum)
    {
        CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;

        campaignSession.OnContinueUsed(playerNum);
        lives[playerNum] = 3;

        HeroBrain enlivened = null;
        for (int i = 0; i < playersActive.Length; i ++)
        {
            if (playersActive[i])
            {
                HeroBrain player = players[i] as HeroBrain;
                if (enlivened == null && CameraSystem.Instance != null && CameraSystem.Instance.InsideCameraBounds(player.transform))
                {
                    enlivened = player;
                    break;
                }
            }
        }

        int playerIndex = playerNum;
        if (playersActive[playerIndex])
        {
            HeroBrain player = players[playerIndex] as HeroBrain;
            player.Vitals.Lives = 3;
            if (CameraSystem.Instance != null && !CameraSystem.Instance.InsideCameraBounds(player.transform))
            {
                if (enlivened != null)
                {
                    player.transform.position = enlivened.transform.position + Vector3.up * 5f;
                }
                else
                {
                    Debug.LogError("Failed to find a position to respawn the hero (out of camera bounds)");
                }
            }
            else
            {
                player.transform.position += Vector3.up * 5f;
            }
            player.ResetHero(true);

            if (!campaignSession.isArcade)
            {
                player.Stats.CurrentScore = player.Stats.bonusScore = 0;
                if (player.wolfCount <= 0)
                {
                    player.wolfCount = 1;
                }
            }
        }

        if (CameraSystem.Instance != null)
        {
            LockedCameraFollow[] follows = CameraSystem.Instance.CameraFollows;
            for (int i = 0; i < follows.Length; i++)
            {
                follows[i].AnimateTightness(0.5f);
            }
        }

        playerHUDs[playerNum].continueYesFlash.Flash();
        StartCoroutine(DelayedHideContinuePrompt(playerNum));
    }

    /// <summary>
    /// Clears the slot's continues, flashes No, hides the prompt after 0.25 s and shows game over
    /// after 0.2 s, then starts the everyone-dead check if it is not running.
    /// </summary>
    public void GiveUpPlayer(int playerNum)
    {
        CampaignSession campaignSession = GlobalVariables.gameSession as CampaignSession;

        campaignSession.continues[playerNum] = 0;

        playerHUDs[playerNum].continueNoFlash.Flash();
        StartCoroutine(DelayedHideContinuePrompt(playerNum));
        StartCoroutine(DelayedShowGameOverPrompt(playerNum, .2f));

        if (!runningDeadCheck)
        {
            runningDeadCheck = true;
            StopCoroutine("CheckEveryoneReallyDead");
            StartCoroutine("CheckEveryoneReallyDead");
        }
    }

    private IEnumerator DelayedHideContinuePrompt(int playerNum)
    {
        yield return new WaitForSeconds(.25f);
        playerHUDs[playerNum].continuePrompt.SetActive(false);
    }

    private IEnumerator DelayedShowGameOverPrompt(int playerNum, float delay)
    {
        yield return new WaitForSeconds(delay);
        playerHUDs[playerNum].ShowGameOver();
    }

    private IEnumerator DelayedHideGameOverPrompt(int playerNum, float delay)
    {
        yield return new WaitForSeconds(delay);
        playerHUDs[playerNum].HideGameOver();
    }

    /// <summary>
    /// Every registered handler is asked and every one must allow respawning. With no handlers the
    /// answer is true.
    /// </summary>
    private bool CanRespawn()
    {
        bool allowed = true;
        for (int i = 0; i < deathHandlers.Count; i++)
        {
            if (!deathHandlers[i].CanRespawn())
            {
                allowed = false;
            }
        }

        return allowed;
    }

    /// <summary>
    /// Same all-must-agree rule as CanRespawn, applied to continues.
    /// </summary>
    private bool CanContinue()
    {
        bool allowed = true;
        for (int i = 0; i < deathHandlers.Count; i++)
        {
            if (!deathHandlers[i].CanContinue())
            {
                allowed = false;
            }
        }
        return allowed;
    }

    /// <summary>
    /// Any handler that grants unlimited lives for this hero is enough. With no handlers the answer
    /// is false.
    /// </summary>
    private bool HasUnlimitedLives(HeroBrain heroBrain)
    {
        bool unlimited = false;
        for (int i = 0; i < deathHandlers.Count; i++)
        {
            if (deathHandlers[i].HasUnlimitedLives(heroBrain))
            {
                unlimited = true;
            }
        }

        return unlimited;
    }

    /// <summary>
    /// Outside the editor, and once per run as recorded in a global flag, allocates a 100 MB block
    /// and writes 0xFF through all of it, so the managed heap grows by that much before play. The
    /// block then becomes garbage that the following GC.Collect reclaims.
    /// </summary>
    private void IncreaseMonoHeadRoom()
    {
        long m1 = GC.GetTotalMemory(false);
        Debug.Log("Current memory size: " + m1);
        if (!Application.isEditor && !GlobalVariables.hasAllocatedHeadRoom)
        {
            using (HeapBlock block = new HeapBlock())
            {
                byte[] seedValue = new byte[] { 0xFF };
                Array.Copy(seedValue, block.bytes, seedValue.Length);

                int halfLength = block.bytes.Length / 2;
                // Fills by doubling: the seed byte is copied to 1, then 2 bytes to 2, 4 to 4 and
                // so on. Once i passes half the length (i = 67108864 of 104857600), only the
                // remaining 37748736 bytes are copied, which completes the array.
                for (int i = seedValue.Length; i < block.bytes.Length; i *= 2)
                {
                    int lengthToCopy = i;
                    if (i > halfLength)
                    {
                        lengthToCopy = (block.bytes.Length - i);
                    }
                    Array.Copy(block.bytes, 0, block.bytes, i, lengthToCopy);
                }
            }
            GlobalVariables.hasAllocatedHeadRoom = true;
        }
    }

    /// <summary>
    /// The fixed tag is checked in Update, so the menu button opens the controls panel while this
    /// message shows.
    /// </summary>
    public void ShowControlsMessage()
    {
        ModelessFadeIn.Instance.QueueMessage(LanguageUtils.GetTranslation("MESSAGE_BASIC_CONTROLS", "Basic Controls"), false, ModelessFadeIn.MessageType.Prompt, LanguageUtils.GetTranslation("MESSAGE_DETAILS", "Details"), InputManager.ActionType.Menu, "__internal_basic_controls");
    }

    /// <summary>
    /// Opens the pause menu on the controls panel and keeps time running while the fade clears.
    /// When the panel closes it resumes, with movement, jumping, dashing and pausing blocked for
    /// 0.25 s so the closing press does not act in game.
    /// </summary>
    private IEnumerator DelayedShowControlsPanel()
    {
        while (LoadingScreen.Exists && currentState != State.Ready)
        {
            yield return null;
        }
        OnPause();
        if (PauseMenu.Exists)
        {
            PauseMenu.Instance.ShowPanel(PauseMenu.PanelType.Controls);
        }
        Time.timeScale = 1f;
        TimeUtils.Paused = false;
        float lastTime = Time.realtimeSinceStartup;
        // The fade alpha drops by 2 per real second, so an opaque fade clears in 0.5 s. The tk2d
        // fade's alpha is used as the source and written to both fades.
        while (HUDController.Instance != null && HUDController.Instance.uGUIFade.color.a > 0f)
        {
            float dt = Time.realtimeSinceStartup - lastTime;
            Color clr = HUDController.Instance.tk2dGUIFade.color;
            clr.a = Mathf.Clamp01(clr.a - (dt * 2f));
            HUDController.Instance.tk2dGUIFade.color = clr;
            HUDController.Instance.uGUIFade.color = clr;
            lastTime = Time.realtimeSinceStartup;
            yield return null;
        }
        while (PauseMenu.Exists && PauseMenu.Instance.CurrentPanel == PauseMenu.PanelType.Controls)
        {
            yield return null;
        }
        yield return null;
        // These flags stay false through OnResume and the 0.25 s wait, then all four are restored.
        GlobalVariables.canJump = false;
        GlobalVariables.canPause = false;
        GlobalVariables.canDash = false;
        GlobalVariables.canMove = false;
        OnResume();
        yield return new WaitForSeconds(0.25f);
        GlobalVariables.canJump = true;
        GlobalVariables.canPause = true;
        GlobalVariables.canDash = true;
        GlobalVariables.canMove = true;
    }

    /// <summary>
    /// Gets the spawn policy manager by waiting on a preload in progress, building from a finished
    /// preload, or creating it through Instance, then starts its loading.
    /// </summary>
    private IEnumerator LoadSpawnPolicyManager()
    {
        SpawnPolicyManager spawnManager = null;
        if (!SingletonResource<SpawnPolicyManager>.Exists)
        {
            float preloadStartTime = Time.realtimeSinceStartup;
            if (SingletonResource<SpawnPolicyManager>.IsPreloading() && !SingletonResource<SpawnPolicyManager>.IsPreloadingDone())
            {
                while (!SingletonResource<SpawnPolicyManager>.IsPreloadingDone())
                {
                    yield return null;
                }
                spawnManager = SingletonResource<SpawnPolicyManager>.GetInstanceFromPreload();
            }
            else if (SingletonResource<SpawnPolicyManager>.PreloadedPrefab != null)
            {
                spawnManager = SingletonResource<SpawnPolicyManager>.GetInstanceFromPreload();
            }
            else
            {
                spawnManager = SpawnPolicyManager.Instance;
            }
        }
        else
        {
            spawnManager = SpawnPolicyManager.Instance;
        }
        spawnManager.StartLoading();
    }

    /// <summary>
    /// Same pattern for ScorePrefabData. Its loading state is what DelayedLoadLevel waits on before
    /// leaving the scene.
    /// </summary>
    private IEnumerator LoadScorePrefabData()
    {
        ScorePrefabData inst = null;
        if (!ScorePrefabData.Exists)
        {
            float preloadStartTime = Time.realtimeSinceStartup;
            if (ScorePrefabData.IsPreloading() && !ScorePrefabData.IsPreloadingDone())
            {
                while (!ScorePrefabData.IsPreloadingDone())
                {
                    yield return null;
                }
                inst = ScorePrefabData.GetInstanceFromPreload();
            }
            else
            {
                inst = ScorePrefabData.Instance;
            }
        }
        else
        {
            inst = ScorePrefabData.Instance;
        }
        inst.StartLoading();
    }

    /// <summary>
    /// Same pattern for WeaponPrefabData, whose FindPrefab RestorePlayerWeapons uses.
    /// </summary>
    private IEnumerator LoadWeaponPrefabData()
    {
        WeaponPrefabData inst = null;
        if (!WeaponPrefabData.Exists)
        {
            float preloadStartTime = Time.realtimeSinceStartup;
            if (WeaponPrefabData.IsPreloading() && !WeaponPrefabData.IsPreloadingDone())
            {
                while (!WeaponPrefabData.IsPreloadingDone())
                {
                    yield return null;
                }
                inst = WeaponPrefabData.GetInstanceFromPreload();
            }
            else
            {
                inst = WeaponPrefabData.Instance;
            }
        }
        else
        {
            inst = WeaponPrefabData.Instance;
        }
        inst.StartLoading();
    }

    /// <summary>
    /// Inspector data for one skippable cutscene. PrepareSequenceForPause selects entries by
    /// keySequence and the skip window, and SkipCurrentCutscene acts on the other fields.
    /// </summary>
    [Serializable]
    public class SkippableCutscene
    {
        [Tooltip("If this seqeuence is playing skipping is enabled")]
        public USSequencer keySequence;
        [Tooltip("If null then the playing sequences are skipped forward, if not null then this sequence is played instead of them")]
        public USSequencer skipSequence;
        public USSequencer[] secondarySequences;
        [Tooltip("Force stop audio playing on these voice channels")]
        public VoiceOverChannelType[] stopChannels;
        [Tooltip("Immediately end any dialogs that are playing")]
        public bool stopDialog = true;
        [Tooltip("You can only skip this cutscene after this amount of time has past in the key sequence")]
        public float minSkipTime = 0f;
        [Tooltip("You can't skip this cutscene if the time is past this in the key sequence")]
        public float maxSkipTime = -1f;
        [Tooltip("Force black fade on when skip begins")]
        public bool activateBlackFade = true;
        /// <summary>
        /// Reset in Awake and set by SkipCurrentCutscene for every entry sharing the skipped key
        /// sequence, so each cutscene can be skipped once per load.
        /// </summary>
        [HideInInspector]
        public bool hasSkipped = false;
    }

    /// <summary>
    /// Holder for the one-off heap block. Dispose does nothing, so the using block in
    /// IncreaseMonoHeadRoom only limits the array's scope.
    /// </summary>
    private class HeapBlock : IDisposable
    {
        /// <summary>
        /// 1024 * 1024 * 100 = 104857600 bytes.
        /// </summary>
        public byte[] bytes = new byte[1024 * 1024 * 100]; // 100 MB

        public void Dispose()
        {
        }
    }
}
