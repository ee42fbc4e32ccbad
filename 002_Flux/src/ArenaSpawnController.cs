/*
 * Runs an arena match on top of the base wave spawner. It waits in Idle until a starting target is
 * finished, then runs waves and raises layers of intense music. It picks one weighted random wave
 * event per wave and, in timed mode, spawns allies and forces a final wave once level time passes
 * a limit. The base class drives the flow by calling the Spawn, OnWavePicked, NotifyWaveStart and
 * NotifyWaveEnd overrides. currentWaveEvent is set when a wave is picked and cleared at wave end.
 * musicLevel and lastMusicLevelSwitch are shared by the low-health and every-fifth-wave music
 * triggers, which share one 30 second cooldown.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ArenaSpawnController : WaveSpawnController
{
    /// <summary>
    /// Pairs a wave custom event with an inclusive wave range and a relative weight for the draw in
    /// OnWavePicked.
    /// </summary>
    [Serializable]
    public class WaveEvent
    {
        public WaveCustomEvent customEvent;
        /// <summary>
        /// A negative minWave or maxWave means no bound on that side; both are compared with
        /// ModifiedWave, inclusive.
        /// </summary>
        public int minWave = -1;
        public int maxWave = -1;
        /// <summary>
        /// Relative weight: two valid events with priorities 1 and 3 are picked about 25% and 75%
        /// of the time.
        /// </summary>
        public float priority = 1;
    }
    
    /// <summary>
    /// In timed mode this wave replaces the next wave once level time reaches finalWaveTimeLimit,
    /// and its event is always finalWaveEvent rather than a draw from waveEvents.
    /// </summary>
    public WaveSpawnController.SpawnWave finalWave;
    public ArenaSpawnController.WaveEvent finalWaveEvent;
    public WaveEvent[] waveEvents;
    /// <summary>
    /// Level time in seconds; a negative value turns off both the ally spawn and the final wave.
    /// </summary>
    public float finalWaveTimeLimit = -1;
    /// <summary>
    /// Idle ends as soon as any of these is dead with no lives left; if the array is null or empty,
    /// the arena leaves Idle on the first Update.
    /// </summary>
    public Vitals[] startingVitals;
    
    public GameObject waveNumberObject;
    public Text waveNumberText;
    public Text arenaTimeText;
    
    // State
    bool hornPlayed = false;
    bool musicPlayed = false;
    
    /// <summary>
    /// Count of intense layers turned on; Start sets it to 0 and IncrementMusicLevel increments
    /// before playing, so the first layer played is "intense1".
    /// </summary>
    int musicLevel = -1;
    bool isFinalWave = false;
    bool alliesSpawned = false;
    bool isTimedMode = false;
    
    /// <summary>
    /// realtimeSinceStartup of the last music increase; both music triggers require more than 30
    /// seconds since then.
    /// </summary>
    float lastMusicLevelSwitch = 0;
    /// <summary>
    /// Lowest player health fraction from the previous Spawning frame, used to detect a drop across
    /// 0.25.
    /// </summary>
    float lastMinHealth = 0;
    
    /// <summary>
    /// Chosen in OnWavePicked, told the wave has ended in NotifyWaveEnd, and then set back to null.
    /// </summary>
    WaveEvent currentWaveEvent;
    /// <summary>
    /// Kept as a list of pairs rather than a dictionary, so categories stay in the order they are
    /// first met.
    /// </summary>
    List<KeyValuePair<string, int> > waveEnemyCounts = new List<KeyValuePair<string, int>>();
    
    /// <summary>
    /// Seconds spent in the Dead state; the wave number is hidden after 2.
    /// </summary>
    float deadTime = 0;
    /// <summary>
    /// Last whole second written to arenaTimeText, so the text is only rebuilt when the second
    /// changes.
    /// </summary>
    int lastArenaTime = 0;
    
    /// <summary>
    /// Async loads started in Start; Update falls back to a synchronous load if any of them has not
    /// finished.
    /// </summary>
    ResourceRequest[] allyPrefabRequests = null;
    /// <summary>
    /// The index order Caradoc, Brennus, Guinevere must match the slots cleared for characters that
    /// players already use.
    /// </summary>
    GameObject[] allyPrefabs = new GameObject[3];
    
    #region Getters and setters
    
    /// <summary>
    /// Returns the base list itself, so callers see and can change the live list of spawned vitals.
    /// </summary>
    public List<Vitals> SpawnedEnemies {
        get {
            return spawned;
        }
    }

    #endregion
    
    
    #region Mono behaviour functions
    

    void Start()
    {
        // starting wave is (currentWave + 1)
        currentWave = 0;
        // currentWave is zero-based, and the next wave shown is currentWave + 1, so a session
        // startingWave of 4 shows "5".
        if (GlobalVariables.gameSession != null)
            currentWave = (GlobalVariables.gameSession as ArenaSession).startingWave;

        if (waveNumberObject != null)
            waveNumberObject.SetActive(false);
        
        waveNumberText.text = (currentWave + 1).ToString();
        
        if (arenaTimeText != null)
            arenaTimeText.text = "0:00";
        
        musicLevel = 0;
        
        // Preloads the three ally prefabs so they are likely ready when the time limit is reached.
        if (isTimedMode) {
            allyPrefabRequests = new ResourceRequest[] {
                Resources.LoadAsync<GameObject>("Characters/FriendlyCharacter-Caradoc"),
                Resources.LoadAsync<GameObject>("Characters/FriendlyCharacter-Brennus"),
                Resources.LoadAsync<GameObject>("Characters/FriendlyCharacter-Guinevere")
            };
        }
    }
    
    
    void OnDestroy()
    {

        if (AudioStreamManager.Exists)
            AudioStreamManager.Instance.Stop();
    }
    
    
    public override void Update()
    {
        // The base update runs first, so any state change it makes this frame is seen by the
        // switch below.
        base.Update ();
        
        // The wave number is hidden while the pause menu is open, and it is shown again afterwards
        // except while Idle.
        if (waveNumberObject != null && GlobalVariables.pauseMenuActive && waveNumberObject.activeSelf)
            waveNumberObject.SetActive(false);
        else if (waveNumberObject != null && !GlobalVariables.pauseMenuActive && !waveNumberObject.activeSelf && currentState != ControllerState.Idle)
            waveNumberObject.SetActive(true);

        switch (currentState)
        {
        case ControllerState.Idle:
            {
                if (startingVitals != null && startingVitals.Length > 0)
                {
                    for (int i = 0; i < startingVitals.Length; ++i)
                    {
                        // The break only leaves the for loop; one finished starting target is
                        // enough to begin.
                        if (startingVitals[i].IsDead && startingVitals[i].Lives <= 0)
                        {
                            currentState = ControllerState.BetweenWaves;
                            break;
                        }
                    }
                }
                else
                {
                    currentState = ControllerState.BetweenWaves;
                }

                // This runs on a single frame, because the next frame is no longer in Idle; it
                // resets the base timers, enables dashing, hides the start prompt and sounds the
                // horn after 1 second.
                if (currentState == ControllerState.BetweenWaves)
                {
                    this.currentTime = 0;
                    this.waveCountdown = 3;
                    
                    GlobalVariables.canDash = true;
                    
                    HUDController.Instance.HideStart();

                    StartCoroutine(DelayedPlayHorn(1));
                    
                    if (LevelController.Instance != null)
                        LevelController.Instance.PauseLevelTime = false;
                }
                else
                {
                    // PauseLevelTime stays set for as long as the arena waits in Idle, and it is
                    // cleared above once the arena starts.
                    if (LevelController.Instance != null)
                        LevelController.Instance.PauseLevelTime = true;
                }
            }
            break;

        case ControllerState.Dead:
            {
                deadTime += Time.deltaTime;
                
                if (deadTime >= 2 && waveNumberObject != null && waveNumberObject.activeSelf)
                {
                    waveNumberObject.SetActive(false);
                }
            }
            break;
            
        case ControllerState.BetweenWaves:
            break;
            
        case ControllerState.Spawning:
            {
                // Check for dead
                if (LevelController.Instance != null && LevelController.Instance.EveryoneReallyDead)
                {
                    // When everyone is really dead, the loop calls StopLayer on intense layers and
                    // the state moves to Dead; the return skips the ally and timer code for this
                    // frame.
                    for (int i = 0; i < musicLevel - 1; ++i)
                    {
                        AudioStreamManager.Instance.StopLayer("intense" + i, 0.5f);
                    }
                    
                    currentState = ControllerState.Dead;
                    return;
                }

                // If there are no players, minHealth stays at float.MaxValue, so the crossing test
                // below cannot fire.
                float minHealth = float.MaxValue;
                for (int i = 0; i < LevelController.Instance.players.Length; ++i)
                {
                    if (LevelController.Instance.players[i] != null)
                        minHealth = Mathf.Min(minHealth, LevelController.Instance.players[i].Vitals.Health / LevelController.Instance.players[i].Vitals.maxHealth);
                }
                
                // The music fires only on the frame health crosses the line: a health fraction of
                // 0.3 last frame and 20/100 now raises the music if more than 30 seconds have
                // passed since the last raise.
                if (lastMinHealth > 0.25f && minHealth <= 0.25f && Time.realtimeSinceStartup - lastMusicLevelSwitch > 30)
                {
                    IncrementMusicLevel();
                    lastMusicLevelSwitch = Time.realtimeSinceStartup;
                }
                
                lastMinHealth = minHealth;
            }
            break;
        }

        
        // alliesSpawned makes this run at most once per arena.
        if (isTimedMode && finalWaveTimeLimit > 0 && LevelController.Instance.LevelTime >= finalWaveTimeLimit && !alliesSpawned)
        {
            // Check the resource requests
            if (allyPrefabRequests == null || allyPrefabRequests.Length != 3 || !allyPrefabRequests[0].isDone || !allyPrefabRequests[1].isDone || !allyPrefabRequests[2].isDone)
            {
                // A synchronous load is used when the async requests are missing or not yet done.
                allyPrefabs = new GameObject[] {
                    Resources.Load<GameObject>("Characters/FriendlyCharacter-Caradoc"),
                    Resources.Load<GameObject>("Characters/FriendlyCharacter-Brennus"),
                    Resources.Load<GameObject>("Characters/FriendlyCharacter-Guinevere")
                };
            }
            else
            {
                allyPrefabs = new GameObject[] {
                    allyPrefabRequests[0].asset as GameObject,
                    allyPrefabRequests[1].asset as GameObject,
                    allyPrefabRequests[2].asset as GameObject
                };
            }

            // Remove prefabs for existing players
            for (int i = 0; i < LevelController.Instance.PlayerCount; ++i)
            {
                if (LevelController.Instance.players[i] != null)
                {
                    // Each character already played by a player clears the matching slot, so no
                    // duplicate of that character is spawned as an ally.
                    if (LevelController.Instance.players[i].playerCharacterType == PlayerCharacter.Caradoc)
                        allyPrefabs[0] = null;
                    else if (LevelController.Instance.players[i].playerCharacterType == PlayerCharacter.Brennus)
                        allyPrefabs[1] = null;
                    else if (LevelController.Instance.players[i].playerCharacterType == PlayerCharacter.Guinevere)
                        allyPrefabs[2] = null;
                }
            }
            
            // Only the first ally that spawns gets the dialog caption prompt.
            bool showCaption = false;
            for (int i = 0; i < allyPrefabs.Length; ++i)
            {
                if (allyPrefabs[i] != null)
                {
                    GameObject ally = Spawn(allyPrefabs[i], true);
                    Debug.Log("Spawned ally: " + ally.name);
                    
                    PlayerAllyBrain pab = ally.GetComponent<PlayerAllyBrain>();
                    // Each ally is marked essential and told to avoid killing its targets.
                    pab.isEssential = true;
                    pab.avoidKillingTargets = true;
                    
                    // only show one caption for all allies
                    if (showCaption == false)
                    {
                        SingletonResource<PromptManager>.Instance.CreateDialogCaptionPrompt(ally, "Dialog_Shared_Ally_Arena_Help");
                        showCaption = true;
                    }
                }
            }

            alliesSpawned = true;
        }

        if (LevelController.Instance != null && arenaTimeText != null)
        {
            // The time is floored to whole seconds: 75.6 gives "1:15". ts.Minutes drops whole
            // hours, so 3725 seconds shows "2:05".
            int arenaTime = Mathf.FloorToInt(LevelController.Instance.LevelTime);
            
            if (lastArenaTime != arenaTime)
            {
                System.TimeSpan ts = System.TimeSpan.FromSeconds(arenaTime);
                
                arenaTimeText.text = string.Format("{0}:{1:D2}", ts.Minutes, ts.Seconds);
            }
            
            lastArenaTime = arenaTime;
        }
    }
    
    
    void OnDrawGizmosSelected()
    {
        if (spawnPoints != null)
        {
            for (int i = 0; i < spawnPoints.Length; ++i)
            {
                Gizmos.color = Color.blue;
                // The blue sphere shows spawnOffsetDistance and the red sphere shows
                // spawnBlockingDistance around each spawn point.
                Gizmos.DrawWireSphere(spawnPoints[i].position, spawnOffsetDistance);
                
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(spawnPoints[i].position, spawnBlockingDistance);
            }
        }
    }

    #endregion

    /// <summary>
    /// After the base spawns a group, the loop goes over every entry in spawned, including enemies
    /// from earlier groups. Each enemy not targeting the closest enemy gets a fresh 50% roll to
    /// prefer allies, and none of them can fall.
    /// </summary>
    protected override void Spawn(WaveSpawnController.SpawnWave wave, WaveSpawnController.SpawnGroup spawnGroup)
    {
        base.Spawn(wave, spawnGroup);

        // If closest enemy is checked, do nothing, if spawner capabilities are checked, 50 percent chance to cap attack to ally
        for (int i = 0; i < spawned.Count; i++)
        {
            EnemyBrain brain = spawned[i].GetComponent<EnemyBrain>();
            
            if (brain != null &&
                brain.targetingType != EnemyBrain.TargetingType.ClosestEnemy &&
                brain.targetingType != EnemyBrain.TargetingType.ClosestEnemyOnScreen)
            {
                if (UnityEngine.Random.value < 0.5f)
                    brain.targetingType = EnemyBrain.TargetingType.PreferAllyAnywhere;
            }
            
            if (brain != null)
                brain.canFall = false;
        }
    }

    /// <summary>
    /// For a regular wave, the method sums the priorities of events that are valid, in range, and
    /// pass IsValid, then draws one number and walks the same filter until the running sum passes
    /// it. For example, valid priorities 1, 2 and 1 give a total of 4; a draw of 2.5 gives running
    /// sums of 1 and 3, so the second event is chosen. If no event passes, currentWaveEvent is left
    /// as it was.
    /// </summary>
    protected override void OnWavePicked(WaveSpawnController.SpawnWave spawnWave)
    {
        if (spawnWave == finalWave)
        {
            currentWaveEvent = finalWaveEvent;
        }
        else
        {
            Debug.Log("-----------------------------------------------------\nChoosing special wave event...");
            // Tally up the probabilities of each event being valid
            float randomRange = 0;
            for (int i = 0; i < waveEvents.Length; ++i)
            {
                if (waveEvents[i].customEvent.IsValid(this))
                {
                    if (waveEvents[i].minWave < 0 || waveEvents[i].minWave <= this.ModifiedWave)
                    {
                        if (waveEvents[i].maxWave < 0 || waveEvents[i].maxWave >= this.ModifiedWave)
                        {
                            randomRange += waveEvents[i].priority;
                        }
                    }
                }
            }
            
            // Generate one random number within the total range
            float random = UnityEngine.Random.Range(0.0f, randomRange);
            
            // Count down until we hit the event
            float currentRange = 0;
            // This pass repeats the same filter as the first, so the running sums line up with the
            // range drawn from.
            for (int i = 0; i < waveEvents.Length; ++i)
            {
                if (waveEvents[i].customEvent.IsValid(this))
                {
                    if (waveEvents[i].minWave < 0 || waveEvents[i].minWave <= this.ModifiedWave)
                    {
                        if (waveEvents[i].maxWave < 0 || waveEvents[i].maxWave >= this.ModifiedWave)
                        {
                            currentRange += waveEvents[i].priority;
                            
                            // The comparison is strict, so an event with priority 0 is never
                            // selected.
                            if (currentRange > random)
                            {
                                Debug.Log("Selected wave event (" + i + ")");
                                currentWaveEvent = waveEvents[i];
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        // Starting the event is left to the event itself; the events shown here create their own
        // object with a copy of their settings.
        if (currentWaveEvent != null && currentWaveEvent.customEvent != null)
        {
            currentWaveEvent.customEvent.NotifyEventStart(this);
        }
    }

    protected override void NotifyWaveStart()
    {
        isFinalWave = false;
        
        // The final wave must be swapped in before base.NotifyWaveStart, so that the base starts
        // the forced wave.
        if (isTimedMode && finalWaveTimeLimit >= 0 && LevelController.Instance.LevelTime >= finalWaveTimeLimit && finalWave != null)
        {
            Debug.Log("Final wave limit reached, spawning final wave!");
            // Override wave prior to notifying that the wave has started.
            spawnWave = finalWave;
            isFinalWave = true;
            
            // Calling OnWavePicked again makes currentWaveEvent become finalWaveEvent.
            OnWavePicked(spawnWave);
            
            // Objects pooled for the replaced wave are destroyed, and a new pool is generated for
            // the final wave.
            if (pooledSpawns != null && pooledSpawns.Count > 0)
            {
                for (int i = 0; i < pooledSpawns.Count; ++i)
                {
                    Destroy(pooledSpawns[i]);
                }
                pooledSpawns.Clear();
            }

            pooledSpawns = null;
            spawnWave.hasSpawned = true;
            nextSpawnGroup = -1;
            StartCoroutine(GenerateSpawnPool(spawnWave, pooledSpawnPoint));
        }

        base.NotifyWaveStart();
        GlobalVariables.LastWaveNumber = currentWave;
        
        
        if (LevelController.Instance != null)
        {
            for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
            {
                // The maxWave stat is recorded only for players who still have lives.
                if (LevelController.Instance.players[i] != null &&
                    LevelController.Instance.players[i].Vitals.Lives > 0)
                {
                    LevelController.Instance.players[i].Stats.maxWave = currentWave;
                }
            }
        }
        
        if (waveNumberObject != null)
            waveNumberObject.SetActive(true);
        
        waveNumberText.text = (currentWave + 1).ToString();
        
        // The music rises on waves 5, 10, 15 and so on, but only after the shared 30 second
        // cooldown, so a recent low-health raise can suppress it.
        if (currentWave > 0 && currentWave % 5 == 0 && Time.realtimeSinceStartup - lastMusicLevelSwitch > 30)
        {
            IncrementMusicLevel();
            
            lastMusicLevelSwitch = Time.realtimeSinceStartup;
        }
    }

    protected override void NotifyWaveEnd()
    {
        base.NotifyWaveEnd();

        // The event is told the wave has ended before it is cleared, so the next OnWavePicked
        // starts from null.
        if (currentWaveEvent != null && currentWaveEvent.customEvent != null)
        {
            currentWaveEvent.customEvent.NotifyWaveEnd(this);
            currentWaveEvent = null;
        }
        
        string countAchievement = string.Empty;
        // The achievement key is chosen only when currentWave is exactly 10, 20 or 30.
        if (currentWave == 10)
            countAchievement = "arena_1";
        else if (currentWave == 20)
            countAchievement = "arena_2";
        else if (currentWave == 30)
            countAchievement = "arena_3";
        
        if (!string.IsNullOrEmpty(countAchievement) && LevelController.Instance != null)
        {
            for (int i = 0; i < LevelController.Instance.PlayerCount; ++i)
            {
                AchievementManager a = LevelController.Instance.players[i] != null ? AchievementManager.GetInstance(LevelController.Instance.players[i].userProfile) : null;
                
                if (a != null)
                {
                    a.SetCount(countAchievement, 1, false);
                }
            }
        }

        // A finished final wave puts the controller in Dead and ends the arena; any other wave
        // plays the between-wave presentation.
        if (isFinalWave)
        {
            currentState = ControllerState.Dead;
            StartCoroutine(DelayedEndArena());
        }
        else
        {
            StartCoroutine(DelayedPlayEndWave());
        }
    }
    
    /// <summary>
    /// Each call turns on one more layer, named "intense" plus the new level.
    /// </summary>
    void IncrementMusicLevel()
    {
        musicLevel++;
        Debug.Log("Turning on music level " + musicLevel);
        AudioStreamManager.Instance.PlayLayer("intense" + musicLevel, 0.5f);
    }
    
    /// <summary>
    /// Tallies prefab entries across all groups into categories; entries without an EnemyBrain, or
    /// of a type not listed, are skipped. For example, two Tribesman entries and one
    /// HammerAndShield entry give ("tribesman", 3). This counts prefab entries, not spawn counts.
    /// </summary>
    void CountEnemies(WaveSpawnController.SpawnWave spawnWave)
    {
        waveEnemyCounts.Clear();
        for (int i = 0; i < spawnWave.groups.Length; ++i)
        {
            for (int p = 0; p < spawnWave.groups[i].prefabs.Length; ++p)
            {
                GameObject enemy = spawnWave.groups[i].prefabs[p];
                EnemyBrain eb = enemy.GetComponent<EnemyBrain>();
                if (eb != null)
                {
                    string type = string.Empty;
                    switch (eb.enemyType)
                    {
                    case EnemyType.Auxiliary: 
                    case EnemyType.AuxiliarySword:
                    case EnemyType.AuxiliaryDual:
                    case EnemyType.AuxiliaryCenturion:
                        type = "auxiliary";
                        break;
                        
                    case EnemyType.Tribesman:
                    case EnemyType.HammerAndShield:
                        type = "tribesman";
                        break;
                        
                    case EnemyType.Tribeswoman:
                        type = "tribeswoman";
                        break;
                        
                    case EnemyType.TribalArcher:
                        type = "tribalarcher";
                        break;
                        
                    case EnemyType.TribalCourier:
                        type = "tribalcourier";
                        break;
                        
                    case EnemyType.KnifeThrower:
                        type = "knifethrower";
                        break;
                    }
                    
                    if (!string.IsNullOrEmpty(type))
                    {
                        bool wasSet = false;
                        for (int w = 0; w < waveEnemyCounts.Count; w++)
                        {
                            if (waveEnemyCounts[w].Key == type)
                            {
                                // KeyValuePair cannot be changed in place, so the entry is
                                // replaced with a new pair that holds the incremented count.
                                KeyValuePair<string, int> wec = waveEnemyCounts[w];
                                waveEnemyCounts[w] = new KeyValuePair<string, int>(type, wec.Value + 1);
                                wasSet = true;
                                break;
                            }
                        }
                        
                        if (!wasSet)
                        {
                            KeyValuePair<string, int> kvp = new KeyValuePair<string, int>(type, 1);
                            waveEnemyCounts.Add(kvp);
                        }
                    }
                }
            }
        }
    }
    
    
    /// <summary>
    /// After one frame and a wait of waveCountdown minus timeBetweenWaves, the method shows the
    /// wave-complete message and plays its sound. The horn plays 1.3 seconds later, and the wave
    /// number changes to the next wave after 1.5 seconds.
    /// </summary>
    IEnumerator DelayedPlayEndWave()
    {
        yield return null;
        yield return new WaitForSeconds (waveCountdown - timeBetweenWaves);
        
        StartCoroutine(DelayedSetWaveNumberText(1.5f, currentWave + 1));
        
        SceneManagerResource<WaveCompleteMessage>.Instance.autoPlay = SceneManagerResource<WaveCompleteMessage>.Instance.autoDestroy = true;
        SceneManagerResource<WaveCompleteMessage>.Instance.WaveNumber = currentWave + 1;
        MasterAudio.PlaySound("Wave Clear");
        StartCoroutine(DelayedPlayHorn(1.3f));
        
        hornPlayed = false;
    }
    
    IEnumerator DelayedSetWaveNumberText(float delay, int waveNumber)
    {
        yield return new WaitForSeconds(delay);
        // The punch-scale tween and the new number are applied together, so the change is
        // animated.
        LeanTween.scale(waveNumberText.gameObject, Vector3.one * 0.1f, 0.3f).setEase(LeanTween.punch);
        waveNumberText.text = waveNumber.ToString();
    }
    
    IEnumerator DelayedPlayHorn(float delay)
    {
        yield return new WaitForSeconds(delay);
        MasterAudio.PlaySound("War Horn");
    }
    
    IEnumerator DelayedEndArena()
    {
        yield return null;
        // The wait is at least 1 second, even when waveCountdown minus timeBetweenWaves is
        // smaller.
        yield return new WaitForSeconds (Mathf.Max(1, waveCountdown - timeBetweenWaves));
        SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = SceneManagerResource<LevelMessage>.Instance.playSounds = true;
        SceneManagerResource<LevelMessage>.Instance.Message = LanguageUtils.GetTranslation("MESSAGE_ARENA_CONQUERED", "Arena Conquered");
        MasterAudio.PlaySound("Wave Clear");
        
        yield return new WaitForSeconds(4);
        
        // Four seconds after the conquered message, every ally with an EnemyBrain is stopped,
        // stunned and disabled, and looped in its animation before the level is completed.
        for (int i = 0; i < AIBlackboard.Instance.Allies.Count; ++i)
        {
            EnemyBrain eb = AIBlackboard.Instance.Allies[i].GetComponent<EnemyBrain>();
            if (eb != null)
            {
                eb.StopMoving(0.25f);
                eb.Stun(1);
                eb.enabled = false;
                eb.enemyAnimation.ForceLooped();
            }
        }

        LevelController.Instance.NotifyLevelComplete();
    }
}
