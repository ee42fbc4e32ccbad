/*
 * Runs an arena mode in waves. It waits until the starting enemies are finished, or none are
 * configured, then alternates between a short countdown and a live wave. When the countdown runs
 * out it picks a weighted area, activates it, moves the players to the area's start points and
 * spawns one enemy per spawn point into the shared spawned list. Update prunes that list each
 * frame and ends the wave once it is empty, unless lockWaves is held. An optional sequencer plays
 * during area changes, and DelayedTransitionArea keeps the enemies still until it finishes;
 * currentWave, NotifyWaveStart and NotifyWaveEnd come from SpawnController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using WellFired;

public class GauntletController : SpawnController
{
    /// <summary>
    /// Enemies that must be defeated before the first wave begins; the gauntlet starts as soon as
    /// any one of them is dead with no lives left.
    /// </summary>
    public Vitals[] startingVitals;
    public GameObject startingAreaObject;
    public GameObject waveNumberObject;
    public tk2dTextMesh[] waveNumberTexts;
    public USSequencer areaTransitionSequence;
    public GameObject messagePrefab;
    public GameObject profileMessagePrefab;
    public GameObject waveCompletePrefab;
    public Transform messageRoot;
    public string arenaSong = string.Empty;
    public GauntletArea[] areas;

    /// <summary>
    /// One selectable arena. priority is its weight in PickNextArea, minWave is the first wave it
    /// may be used on, and waveLimit is the number of waves that must pass before it can repeat; -1
    /// turns off either rule. startPoints is indexed by player, and spawnPoints is paired by index
    /// with spawnPrefabs.
    /// </summary>
    [System.Serializable]
    public class GauntletArea
    {
        public Transform[] startPoints;
        public Transform[] spawnPoints;
        public GameObject[] spawnPrefabs;
        public GameObject areaParent;
        public float priority = 1;
        public int minWave = -1;
        public int waveLimit = -1;
        public float cameraBoundsMin = 0;
        public float cameraBoundsMax = 0;
        [HideInInspector] public int lastWave = 0;
    }

    /// <summary>
    /// Set by other components, such as the treasure room countdown, so that an empty enemy list
    /// does not end the wave.
    /// </summary>
    [HideInInspector]
    public bool lockWaves = false;

    private GauntletArea currentArea;

    /// <summary>
    /// Area parent to close when DelayedTransitionArea runs; it is captured before PickNextArea
    /// replaces currentArea.
    /// </summary>
    private GameObject lastAreaParent = null;

    private List<Vitals> spawned = new List<Vitals>();
    private bool started;
    private bool allDead;
    private bool betweenWaves;
    private bool hornPlayed;
    private bool musicPlayed;

    private float currentTime;
    private float waveCountdown;

    private int nextSpawnGroup;

    /// <summary>
    /// Index of the last chosen area, so PickNextArea never picks the same one twice in a row; it
    /// stays -1 until the first pick.
    /// </summary>
    private int lastPicked = -1;

    // Properties/Indexers
    public List<Vitals> SpawnedEnemies { get { return spawned; } }

    // Private Methods

    // Use this for initialization
    void Start()
    {
        currentWave = 0;

        if (waveNumberObject != null)
        {
            waveNumberObject.SetActive(false);
        }

        for (int i = 0; i < waveNumberTexts.Length; i++)
        {
            waveNumberTexts[i].text = "0";
        }
    }

    // Update is called once per frame
    void Update()
    {
        bool remove = false;
        // The index only advances when nothing was removed, so the element that shifts into slot i
        // is checked too. An entry counts as gone when it is destroyed, or dead with no lives
        // left.
        for (int i = 0; i < spawned.Count;)
        {
            if (spawned[i] == null || (spawned[i].IsDead && spawned[i].Lives <= 0))
            {
                remove = true;
                spawned.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        if (!started)
        {
            if (startingVitals == null || startingVitals.Length == 0)
            {
                started = true;
            }
            else
            {
                for (int i = 0; i < startingVitals.Length; i++)
                {
                    if (startingVitals[i].IsDead && startingVitals[i].Lives <= 0)
                    {
                        started = true;
                        break;
                    }
                }
            }

            // The first wave starts after a 3 second countdown, and the horn sounds one second in.
            if (started)
            {
                betweenWaves = true;
                waveCountdown = 3;

                GlobalVariables.canDash = true;

                HUDController.Instance.HideStart();

                StartCoroutine(DelayedPlayHorn(1f));
            }
        }
        else
        {
            //if everyone is dead, switch over to a dummy state until the reset
            if (!allDead)
            {
                //If waiting for the next wave...
                if (betweenWaves)
                {
                    waveCountdown -= TimeUtils.deltaTime;
                    //Get ready for the next wave
                    if (waveCountdown <= 0)
                    {
                        // While a transition sequence is still playing, this check repeats each
                        // frame until it stops.
                        if (areaTransitionSequence == null || !areaTransitionSequence.IsPlaying)
                        {
                            Debug.Log("Starting transition areas");
                            if (currentArea != null)
                            {
                                lastAreaParent = currentArea.areaParent;
                            }

                            PickNextArea();

                            if (currentArea == null)
                            {
                                Debug.LogWarning("No gauntlet area selected; picking at random");
                                // Only reached when no area has ever been picked, because a
                                // PickNextArea call that rejects every draw leaves currentArea at
                                // its previous value.
                                currentArea = areas[UnityEngine.Random.Range(0, areas.Length)];
                            }

                            if (areaTransitionSequence == null)
                            {
                                TransitionToArea(true);
                            }
                            else
                            {
                                areaTransitionSequence.Stop();
                                areaTransitionSequence.Play();
                                // The area swap waits 0.8 seconds into the sequence. Resetting
                                // waveCountdown below keeps this branch from firing again before
                                // TransitionToArea clears betweenWaves.
                                StartCoroutine(DelayedTransitionArea((.8f)));
                            }

                            waveCountdown = 3;
                        }
                    }
                }
                else
                {
                    // Once every player is gone, allDead freezes wave handling; only the list
                    // pruning above keeps running.
                    if (LevelController.Instance != null && LevelController.Instance.EveryoneReallyDead)
                    {
                        allDead = true;
                        return;
                    }

                    currentTime += TimeUtils.deltaTime;

                    //If we've got all the enemies, spawn more sometimes
                    if (spawned.Count == 0)
                    {
                        if (!lockWaves)
                        {
                            NotifyWaveEnd();

                            // Shows the one-based number of the next wave. After the first wave is
                            // cleared currentWave is still 0, so the text and the message both
                            // show 2, and currentWave then becomes 1.
                            StartCoroutine(DelayedSetWaveNumberText(1.5f, currentWave + 2));

                            SceneManagerResource<WaveCompleteMessage>.Instance.autoPlay = SceneManagerResource<WaveCompleteMessage>.Instance.autoDestroy = true;
                            SceneManagerResource<WaveCompleteMessage>.Instance.WaveNumber = ((int)currentWave) + 2;

                            //Play the wave clear SFX
                            MasterAudio.PlaySound("Wave Clear");
                            StartCoroutine(DelayedPlayHorn(1.3f));

                            waveCountdown = 3;
                            currentWave++;
                            betweenWaves = true;
                            hornPlayed = false;

                        }
                    }
                }
            }
        }
    }

    IEnumerator DelayedSetWaveNumberText(float delay, int waveNumber)
    {
        yield return new WaitForSeconds(delay);
        for (int i = 0; i < waveNumberTexts.Length; i++)
            waveNumberTexts[i].text = waveNumber.ToString();
    }

    //Play the horn but with a slight delay to prevent the player from immediately hearing it
    IEnumerator DelayedPlayHorn(float delay)
    {
        yield return new WaitForSeconds(delay);
        MasterAudio.PlaySound("War Horn");
    }

    IEnumerator DelayedTransitionArea(float delay)
    {
        yield return new WaitForSeconds(delay);

        //Make sure the last spawn area is closed
        if (lastAreaParent != null)
        {
            // The old area is told to reset before it is hidden, and the yield below leaves one
            // frame between closing it and opening the next.
            lastAreaParent.SendMessage("OnReset", SendMessageOptions.DontRequireReceiver);
            lastAreaParent.SetActive(false);
            lastAreaParent = null;
        }

        yield return null;

        //Make sure the new spawn area is active and working
        TransitionToArea(areaTransitionSequence == null);

        if (areaTransitionSequence != null)
        {
            Debug.Log("Waiting for sequence to finish");
            // Enemies were spawned with canMove false while the sequence plays, and they are
            // released only after it ends.
            while (areaTransitionSequence.IsPlaying)
            {
                yield return null;
            }

            Debug.Log("Enemies can move");

            for (int i = 0; i < spawned.Count; i++)
            {
                EnemyBrain brain = spawned[i].GetComponent<EnemyBrain>();
                brain.canMove = true;
            }
        }
    }

    /// <summary>
    /// canMove is passed to every spawned EnemyBrain. The first call also switches the playlist to
    /// arenaSong, and this happens only once per controller.
    /// </summary>
    void TransitionToArea(bool canMove = true)
    {
        if (!musicPlayed && !String.IsNullOrEmpty(arenaSong))
        {
            MasterAudio.ChangePlaylistByName(arenaSong, true);
            MasterAudio.PlaylistMasterVolume = GlobalVariables.musicVolume;
            musicPlayed = true;
        }

        GlobalVariables.LastWaveNumber = currentWave;

        if (waveNumberObject != null)
        {
            waveNumberObject.SetActive(true);
        }

        for (int i = 0; i < waveNumberTexts.Length; i++)
        {
            // currentWave is zero-based, so wave 0 is shown as 1.
            waveNumberTexts[i].text = ((int) (currentWave + 1)).ToString();
        }

        betweenWaves = false;

        NotifyWaveStart();

        if (startingAreaObject.activeSelf)
        {
            startingAreaObject.SetActive(false);
        }

        currentArea.areaParent.SetActive(true);
        currentArea.areaParent.SendMessage("OnStart", SendMessageOptions.DontRequireReceiver);

        // The area's X bounds become both the camera defaults and the current camera lock.
        CameraSystem.Instance.defaultMinX = currentArea.cameraBoundsMin;
        CameraSystem.Instance.defaultMaxX = currentArea.cameraBoundsMax;

        CameraSystem.Instance.SetCameraLocking(true, currentArea.cameraBoundsMin, currentArea.cameraBoundsMax);
        
        //Move all the player(s) to the start point of the new area.
        for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
        {
            // Player i goes to startPoints[i], so each area needs at least as many start points as
            // there are players.
            AIBlackboard.Instance.Players[i].transform.position = currentArea.startPoints[i].position;
        }

        //Spawn the enemies
        for (int i = 0; i < currentArea.spawnPoints.Length; i++)
        {
            // Spawn points past the end of the prefab list are skipped, so the shorter of the two
            // arrays sets the enemy count.
            if (i < currentArea.spawnPrefabs.Length)
            {
                GameObject obj = Instantiate(currentArea.spawnPrefabs[i], currentArea.spawnPoints[i].position, Quaternion.identity) as GameObject;
                EnemyBrain brain = obj.GetComponent<EnemyBrain>();
                brain.canMove = canMove;
                Vitals vitals = obj.GetComponent<Vitals>();
                spawned.Add(vitals);
            }
        }
    }

    /// <summary>
    /// Weighted pick: a random value between 0 and the total priority selects the first area whose
    /// running sum exceeds it. With priorities 1, 2, 1 the total is 4; a draw of 2.5 passes area 0
    /// (sum 1) and stops at area 1 (sum 3 &gt; 2.5). Up to ten draws are tried, and if all are
    /// rejected currentArea is left unchanged.
    /// </summary>
    void PickNextArea()
    {
        int pick = -1;
        float totalPriority = 0;
        for (int i = 0; i < areas.Length; i++)
        {
            totalPriority += areas[i].priority;
        }

        for (int j = 0; j < 10; j++)
        {
            float random = UnityEngine.Random.Range(0, totalPriority);
            float priority = 0;

            Debug.Log("Area chance: " + totalPriority + ", " + random);

            for (int i = 0; i < areas.Length; i++)
            {
                priority += areas[i].priority;
                if (priority > random)
                {
                    pick = i;
                    break;
                }
            }

            var isLast = pick == lastPicked;
            var isMin = pick >= 0 && areas[pick].minWave >= 0 && currentWave < areas[pick].minWave;
            // Rejects an area used too recently. With waveLimit 3, lastWave 2 and currentWave 4, 4
            // - 2 = 2 < 3, so the area is skipped. lastWave starts at 0, so such an area also
            // waits until wave 3 for its first use.
            var isBetween = pick >= 0 && areas[pick].waveLimit >= 0 && ((currentWave - areas[pick].lastWave) < areas[pick].waveLimit);

            if (pick >= 0 && !isLast && !isMin && !isBetween)
            {
                currentArea = areas[pick];
                lastPicked = pick;
                // Recorded so that the waveLimit check above measures from this pick.
                currentArea.lastWave = (int)currentWave;
                break;
            }
            else
            {
                Debug.Log("Skipping area " + pick + " last picked: " + isLast + " min wave limit: " + isMin + " between wave limit: " + isBetween);
                pick = -1;
            }
        }
    }
}
