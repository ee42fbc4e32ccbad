/*
 * Runs enemy waves as a per-frame state machine. After a countdown it picks a wave: the oldest one
 * queued by PreloadWave, or else a priority-weighted random draw among waves whose minWave/maxWave
 * range admits ModifiedWave. It then fills a pool of inactive instances over several frames and
 * releases the wave's groups one by one as each group's trigger is met. Update prunes destroyed or
 * finally dead Vitals from the spawned list each frame, and that list drives the count-based
 * triggers and the end of a wave. Spawn takes pooled instances first, places them near points from
 * PickSpawnPoint and can warp them onto the navmesh at the camera edge.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;


public class WaveSpawnController : SpawnController
{
	/// <summary>
	/// Condition that releases a group after the first; Update checks it only for the group at
	/// nextSpawnGroup, once per frame. A wave's first group ignores its trigger and spawns as soon
	/// as the pool is ready.
	/// </summary>
	public enum SpawnTrigger
	{
		Time,
		FirstDead,
		AllDead,
		OneLeft,
		TwoLeft
	}

	/// <summary>
	/// One batch of a wave. Every prefab spawns once in order, and with more than one player,
	/// extraSpawnsPerAddedPlayer times the player count more are picked at random from prefabs;
	/// e.g. 3 prefabs, 2 extra and 2 players give 3 + 4 = 7 enemies, while one player gives 3.
	/// </summary>
	[System.Serializable]
	public class SpawnGroup
	{
		public GameObject[]     prefabs;
		public SpawnTrigger     trigger;
		/// <summary>
		/// Seconds counted in the group's own currentTime, read only by the Time trigger; the timer
		/// is reset when the wave's first group spawns and advances only while this group is the
		/// next one waiting.
		/// </summary>
		public float            spawnTriggerTime;
		
		//Customization of the way they spawn
		public bool             spawnInFormation;
		public Formation        formationPrefab = null;
		/// <summary>
		/// Must be an array, possibly empty, because Spawn and Update iterate it directly; each
		/// entry gets NotifyEventStart when the group spawns and NotifyWaveEnd when the wave ends.
		/// </summary>
		public WaveCustomEvent[] customEvents = null;
		
		[HideInInspector]
		public float            currentTime = 0.0f;
		public float			healthBonusFactor = 1f;
		public float			damageBonusFactor = 1f;
		/// <summary>
		/// When true and at least one player exists, Spawn tries to move each enemy to a navmesh
		/// spot at the camera edge that is not on a Hazard area.
		/// </summary>
		public bool				teleportToEdge = true;
		public int				extraSpawnsPerAddedPlayer = 2;
	}
	
	/// <summary>
	/// Selectable wave definition; a negative minWave or maxWave leaves that side of the range
	/// open, and priority is its weight in the random pick, so priorities 1, 1 and 2 give the third
	/// wave a one-in-two chance.
	/// </summary>
	[System.Serializable]
	public class SpawnWave
	{
		public string name = string.Empty;
		public SpawnGroup[] groups = null;
		public int minWave = -1; //The minimum wave index required to spawn this wave
		public int maxWave = -1; //The maximum wave index allowed to spawn this wave
		public float priority = 1.0f; //The priority of spawning this wave given that its conditions are fulfilled
		/// <summary>
		/// Together with hasSpawned, keeps a used wave out of later picks; PreloadWave also
		/// excludes it while it sits in the queue.
		/// </summary>
		public bool canOnlySpawnOnce = false;
		
		[HideInInspector]
		public bool hasSpawned = false;
		/// <summary>
		/// Pre-built inactive instances carried over from the preload queue; GenerateSpawnPool
		/// takes them as the pool and clears this field.
		/// </summary>
		[HideInInspector] public List<GameObject>	preloads = null;
	}


	/// <summary>
	/// A spawn point is rejected when any player is within this many units of it.
	/// </summary>
	public float spawnBlockingDistance = 10.0f;
	/// <summary>
	/// Length of the random horizontal offset from the spawn point given to each enemy.
	/// </summary>
	public float spawnOffsetDistance = 1.0f;
    /// <summary>
    /// Length of the BetweenWaves countdown in seconds; AddExtraTimeBetweenWaves can lengthen a
    /// running countdown.
    /// </summary>
    public float timeBetweenWaves = 5.0f;
	/// <summary>
	/// Probability from 0 to 1 that an enemy spawned outside a formation leaps on screen, if its
	/// brain has a leap animation name.
	/// </summary>
	public float leapOnScreenChance = 0.25f;
	
    public Transform[] spawnPoints;
	/// <summary>
	/// Where pool and preload instances are created before Spawn moves and activates them; when
	/// null, Instantiate keeps the prefab's own transform.
	/// </summary>
	public Transform pooledSpawnPoint;
    public SpawnWave[] waves;
	/// <summary>
	/// When true, PickSpawnPoint rejects points inside the camera bounds.
	/// </summary>
	public bool spawnOffScreen = true;

	/// <summary>
	/// Vitals of enemies this controller tracks; Update removes entries that are null or dead with
	/// no lives left, and the triggers and the end-of-wave check read its count.
	/// </summary>
	protected List<Vitals>			spawned				= new List<Vitals>();
    /// <summary>
    /// Inactive instances for the current wave, consumed from the front by Spawn. Null means the
    /// pool is still being built, and Update holds back the first group until it is set.
    /// </summary>
    protected List<GameObject>      pooledSpawns        = null;
	protected List<KeyValuePair<SpawnWave, List<GameObject>>> preloadedWaves = new List<KeyValuePair<SpawnWave, List<GameObject>>>(); //An array of waves that have been preloaded in the background (for faster loading times)
	
    //Internal
    public enum ControllerState
    {
        Idle,
        BetweenWaves,
        Spawning,
        Dead
    }
    /// <summary>
    /// Update only moves BetweenWaves to Spawning and back; in Idle and Dead it does nothing but
    /// prune the spawned list.
    /// </summary>
    protected ControllerState   currentState        = ControllerState.Idle;
    protected SpawnWave         spawnWave           = null;
    /// <summary>
    /// Index of the next group to release; -1 means a wave is picked but its pool is not ready yet.
    /// </summary>
    protected int               nextSpawnGroup      = 0;
    protected float             currentTime         = 0.0f;
    protected float			waveCountdown       = 0.0f;
	/// <summary>
	/// Hidden object created on the first KillAll and reused as the source of its damage.
	/// </summary>
	protected GameObject		damageSource		= null;
	protected DamageData		damageData			= new DamageData();
	
    public virtual void Update()
    {
        // Set when any tracked enemy was removed this frame; the FirstDead trigger reads it.
        bool anyDead = false;
        // The index advances only when nothing is removed, so the entry shifted into slot i is
        // checked too. An enemy that is dead but still has lives stays tracked.
        for (int i = 0; i < spawned.Count;)
        {
            if (spawned[i] == null || (spawned[i].IsDead && spawned[i].Lives <= 0))
            {
                anyDead = true;
                spawned.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        if (currentState == ControllerState.Idle)
        {
            //Do nothing
        }
        else if (currentState == ControllerState.Dead)
        {
            //Do nothing
        }
        else if (currentState == ControllerState.BetweenWaves)
        {
            // When the countdown reaches zero, clearing spawnWave makes the Spawning branch pick a
            // new wave on the next frame.
            waveCountdown -= TimeUtils.deltaTime;
            if (waveCountdown <= 0.0f)
            {
                spawnWave = null;
                NotifyWaveStart();
                currentState = ControllerState.Spawning;
            }
        }
        else if (currentState == ControllerState.Spawning)
        {
            //Time
            currentTime += TimeUtils.deltaTime;

            //Handling spawning
            if (spawnWave == null)
            {
                // A queued preload wins over a random pick, taken in the order PreloadWave added
                // them, and its built instances travel with it through preloads.
                if (preloadedWaves != null && preloadedWaves.Count > 0)
                {
                    Debug.Log("Found a preloaded wave");
                    KeyValuePair<SpawnWave, List<GameObject>> kvp = preloadedWaves[0];
                    spawnWave = kvp.Key;
                    spawnWave.preloads = kvp.Value;

                    preloadedWaves.RemoveAt(0);
                }
                else
                {
                    Debug.Log("Selecting and new wave");
                    //Select a random wave that meets our conditions
                    float totalPriority = 0.0f;
                    // First pass sums the priority of every eligible wave: not an already used
                    // once-only wave, and ModifiedWave inside its minWave/maxWave range.
                    for (int i = 0; i < waves.Length; ++i)
                    {
                        if (!waves[i].hasSpawned || !waves[i].canOnlySpawnOnce)
                        {
                            if ((waves[i].minWave < 0 || waves[i].minWave <= ModifiedWave) && (waves[i].maxWave < 0 || waves[i].maxWave >= ModifiedWave))
                            {
                                totalPriority += waves[i].priority;
                            }
                        }
                    }

                    // Roulette pick: the second pass takes the first eligible wave whose running
                    // sum exceeds the draw. With priorities 1 and 3 and a draw of 2.2, the sums
                    // are 1 then 4, so the second wave wins. With no eligible wave, spawnWave
                    // stays null and the pick is tried again next frame.
                    float chosenPriority = UnityEngine.Random.Range(0.0f, totalPriority);
                    float currentPriority = 0.0f;
                    for (int i = 0; i < waves.Length; ++i)
                    {
                        if (!waves[i].hasSpawned || !waves[i].canOnlySpawnOnce)
                        {
                            if ((waves[i].minWave < 0 || waves[i].minWave <= ModifiedWave) && (waves[i].maxWave < 0 || waves[i].maxWave >= ModifiedWave))
                            {
                                currentPriority += waves[i].priority;
                                if (currentPriority > chosenPriority)
                                {
                                    spawnWave = waves[i];
                                    break;
                                }
                            }
                        }
                    }

                    if (spawnWave != null)
                    {
                        // A randomly picked wave carries no preloads, so GenerateSpawnPool builds
                        // its pool from scratch.
                        spawnWave.preloads = null;
                    }
                }

                if (spawnWave != null)
                {
                    OnWavePicked(spawnWave);
                    // Instances left in the previous pool are destroyed before the new pool is
                    // started.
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
                    // -1 holds group spawning until the coroutine assigns pooledSpawns.
                    nextSpawnGroup = -1;
                    StartCoroutine(GenerateSpawnPool(spawnWave, pooledSpawnPoint));
                }
            }
            else if (spawnWave != null && nextSpawnGroup < 0)
            {
                // Once the pool exists, every group's timer is reset and group 0 spawns regardless
                // of its trigger, so groups must hold at least one entry.
                if (pooledSpawns != null)
                {
                    for (int i = 0; i < spawnWave.groups.Length; ++i)
                    {
	                    spawnWave.groups[i].currentTime = 0.0f;
	                }

	                Spawn(spawnWave, spawnWave.groups[0]);
	                nextSpawnGroup = 1;
	            }
            }
            else if (spawnWave != null)
            {
                // Only the next group's trigger is tested, so groups release strictly in order and
                // at most one per frame.
                if (nextSpawnGroup < spawnWave.groups.Length)
                {
                    spawnWave.groups[nextSpawnGroup].currentTime += TimeUtils.deltaTime;
                    if (spawnWave.groups[nextSpawnGroup].trigger == SpawnTrigger.AllDead && spawned.Count == 0)
                    {
                        Spawn(spawnWave, spawnWave.groups[nextSpawnGroup]);
                        ++nextSpawnGroup;
                    }
		            else if (spawnWave.groups[nextSpawnGroup].trigger == SpawnTrigger.FirstDead && anyDead)
                    {
                        Spawn(spawnWave, spawnWave.groups[nextSpawnGroup]);
                        ++nextSpawnGroup;
                    }
		            else if (spawnWave.groups[nextSpawnGroup].trigger == SpawnTrigger.Time && spawnWave.groups[nextSpawnGroup].currentTime >= spawnWave.groups[nextSpawnGroup].spawnTriggerTime)
		            {
		                Spawn(spawnWave, spawnWave.groups[nextSpawnGroup]);
		                ++nextSpawnGroup;
                    }
                    else if (spawnWave.groups[nextSpawnGroup].trigger == SpawnTrigger.OneLeft && spawned.Count <= 1)
                    {
                        Spawn(spawnWave, spawnWave.groups[nextSpawnGroup]);
                        ++nextSpawnGroup;
                    }
                    else if (spawnWave.groups[nextSpawnGroup].trigger == SpawnTrigger.TwoLeft && spawned.Count <= 2)
                    {
                        Spawn(spawnWave, spawnWave.groups[nextSpawnGroup]);
                        ++nextSpawnGroup;
                    }
                }
                else if (spawned.Count == 0)
                {
                    waveCountdown = timeBetweenWaves;
                    ++currentWave;
                    currentState = ControllerState.BetweenWaves;
                    if (spawnWave != null)
                    {
                        // Every group's custom events get NotifyWaveEnd, including groups whose
                        // events already had NotifyEventStart earlier in the wave.
                        for (int i = 0; i < spawnWave.groups.Length; ++i)
                        {
                            for (int j = 0; j < spawnWave.groups[i].customEvents.Length; ++j)
                            {
                                spawnWave.groups[i].customEvents[j].NotifyWaveEnd(this);
                            }
                        }
                    }
                    NotifyWaveEnd();
                }
            }
        }
    }

    public ControllerState CurrentState
    {
        get { return currentState; }
    }

    public List<Vitals> Spawned
    {
        get { return spawned; }
    }
    public SpawnWave CurrentSpawnWave
    {
        get { return spawnWave; }
    }
    public int CurrentSpawnGroup
    {
        // Index of the group spawned most recently; it reads 0 both before any group has spawned
        // and after the first.
        get { return nextSpawnGroup > 0 ? nextSpawnGroup - 1 : 0; }
    }

    /// <summary>
    /// Starts at a random index and walks every point once, wrapping around, returning the first
    /// one neither inside the camera bounds (when spawnOffScreen) nor within spawnBlockingDistance
    /// of a player; with 4 points and a start of 2 it tries 2, 3, 0, 1. Returns null when no point
    /// qualifies or there are none.
    /// </summary>
    public virtual Transform PickSpawnPoint()
    {
        if (spawnPoints == null || spawnPoints.Length == 0) { return null; }
        int index = UnityEngine.Random.Range(0, spawnPoints.Length);
        
        for (int i = 0; i < spawnPoints.Length; ++i)
        {
            Transform spawnPoint = spawnPoints[index];
            ++index;
            if (index >= spawnPoints.Length)
            {
                index = 0;
            }

            bool withinBlockingDistance = false;

            // If we're forcing spawn off-screen then check the gameplay camera bounds
            if (spawnOffScreen && CameraSystem.Instance != null && CameraSystem.Instance.InsideCameraBounds(spawnPoint, -1f))
            {
                withinBlockingDistance = true;
            }

            // If it's still ok then check for any players too close to that spawn point
            if (!withinBlockingDistance)
            {
                for (int p = 0; p < AIBlackboard.Instance.Players.Count; ++p)
                {
                    if (Vector3.Distance(AIBlackboard.Instance.Players[p].transform.position, spawnPoint.position) <= spawnBlockingDistance)
                    {
                        withinBlockingDistance = true;
                        break;
                    }
                }
            }

            if (!withinBlockingDistance)
            {
                return spawnPoint;
            }
        }
        return null;
    }

	/// <summary>
	/// Picks a wave for a later wave index with the same weighted draw as Update and queues it with
	/// an empty instance list for PreloadWaveGroup to fill; the index is scaled by waveMultiplier
	/// and rounded, so 1.5 and 2 give 3. Returns null when nothing is eligible.
	/// </summary>
	public SpawnWave PreloadWave(int waveIndex)
	{
		int index = Mathf.RoundToInt(waveMultiplier * waveIndex);
		SpawnWave preload = null;
		float totalPriority = 0.0f;
		for (int i = 0; i < waves.Length; ++i)
		{
			if ((waves[i].minWave < 0 || waves[i].minWave <= index) && (waves[i].maxWave < 0 || waves[i].maxWave >= index))
			{
				// A once-only wave is excluded while it sits in the preload queue and once it
				// has spawned.
				if ((!HasPreloadedWave(waves[i]) && !waves[i].hasSpawned) || !waves[i].canOnlySpawnOnce)
				{
					totalPriority += waves[i].priority;
				}
			}
		}

		float chosenPriority = UnityEngine.Random.Range(0.0f, totalPriority);
		float currentPriority = 0.0f;
		for (int i = 0; i < waves.Length; ++i)
		{
			if ((waves[i].minWave < 0 || waves[i].minWave <= index) && (waves[i].maxWave < 0 || waves[i].maxWave >= index))
			{
				if ((!HasPreloadedWave(waves[i]) && !waves[i].hasSpawned) || !waves[i].canOnlySpawnOnce)
				{
					currentPriority += waves[i].priority;
					if (currentPriority > chosenPriority)
					{
						preload = waves[i];
						break;
					}
				}
			}
		}

		if (preload != null)
		{
			KeyValuePair<SpawnWave, List<GameObject>> kvp = new KeyValuePair<SpawnWave, List<GameObject>>(preload, new List<GameObject>());
			preloadedWaves.Add(kvp);
		}

		return preload;
	}

	/// <summary>
	/// Matches queue entries by reference.
	/// </summary>
	protected bool HasPreloadedWave(SpawnWave wave)
	{
		for (int i = 0; i < preloadedWaves.Count; ++i)
		{
			if (preloadedWaves[i].Key == wave)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Builds one group's inactive instances into the queued list for wave and returns the next
	/// group index, so calling it again with that result walks the groups until -1. It also returns
	/// -1 when the wave was never queued by PreloadWave.
	/// </summary>
	public int PreloadWaveGroup(SpawnWave wave, int groupIndex, Transform placementRoot)
	{
		if (wave == null || groupIndex >= wave.groups.Length)
		{
			return -1;
		}

		List<GameObject> preloads = null;
		// If the same wave is queued more than once, the last matching entry is filled.
		for (int i = 0; i < preloadedWaves.Count; ++i)
		{
			if (preloadedWaves[i].Key == wave)
			{
				preloads = preloadedWaves[i].Value;
			}
		}

		if (preloads == null)
		{
			return -1;
		}

		// Sized with the player scaling Spawn uses, for the session's players (the level has not
		// spawned them yet).
		int maxPreloads = (GlobalVariables.LocalPlayerCount > 1 ? wave.groups[groupIndex].extraSpawnsPerAddedPlayer * GlobalVariables.LocalPlayerCount : 0) + wave.groups[groupIndex].prefabs.Length;
		for (int i = 0; i < maxPreloads; ++i)
		{
			// The first prefabs.Length instances follow the prefab order; the rest are random
			// picks from prefabs.
			GameObject prefab = (i < wave.groups[groupIndex].prefabs.Length ? wave.groups[groupIndex].prefabs[i] : wave.groups[groupIndex].prefabs[UnityEngine.Random.Range(0, wave.groups[groupIndex].prefabs.Length)]);
			if (prefab == null)
			{
				Debug.LogError("Preload wave prefab is NULL!");
				// A null still takes a slot, keeping one entry per planned instance; Spawn skips
				// null pool entries.
				preloads.Add(null);
				continue;
			}

			GameObject go = (placementRoot == null ? Instantiate(prefab) : Instantiate(prefab, placementRoot.position, placementRoot.rotation)) as GameObject;
			// Kept inactive until Spawn takes it from the pool.
			go.SetActive(false);

			preloads.Add(go);
		}
		return groupIndex + 1;
	}
	
	/// <summary>
	/// Coroutine that sets pooledSpawns. Preloaded instances are taken at once; otherwise each
	/// group's instances are created in group order, one per at least 0.05 s of real time, so a
	/// wave of 10 instances takes at least about half a second.
	/// </summary>
	protected IEnumerator GenerateSpawnPool(SpawnWave wave, Transform placementRoot)
	{
		if (wave.preloads != null)
		{
			pooledSpawns = wave.preloads;
			wave.preloads = null;
			yield break;
		}

		List<GameObject> pool = new List<GameObject>();
		for (int i = 0; i < wave.groups.Length; ++i)
		{
			int prefabCount = (LevelController.Instance.PlayerCount > 1 ? wave.groups[i].extraSpawnsPerAddedPlayer * LevelController.Instance.PlayerCount : 0) + wave.groups[i].prefabs.Length;
			for (int j = 0; j < prefabCount; ++j)
			{
				// The flag is raised only around this Instantiate call and lowered right after.
				GlobalVariables.clearSkeletonDefaultAnimation = true;
				GameObject prefab = (j < wave.groups[i].prefabs.Length ? wave.groups[i].prefabs[j] : wave.groups[i].prefabs[UnityEngine.Random.Range(0, wave.groups[i].prefabs.Length)]);
				GameObject go = (placementRoot == null ? Instantiate(prefab) : Instantiate(prefab, placementRoot.position, placementRoot.rotation)) as GameObject;
				go.SetActive(false);

				pool.Add(go);
				GlobalVariables.clearSkeletonDefaultAnimation = false;

				// Waits on real time, yielding each frame until 0.05 s have passed, which spreads
				// the instantiation cost over frames.
				float startTime = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup - startTime < 0.05f)
				{
					yield return null;
				}
			}
		}

		pooledSpawns = pool;
	}

	//Spawn random prefabs within the designated locations
	protected virtual void Spawn(SpawnWave wave, SpawnGroup spawnGroup)
	{
		// Releases one group: a single formation instance when requested, shared by all its units,
		// then each enemy taken from the front of pooledSpawns or instantiated fresh once it is
		// empty, then the group's custom events. pooledSpawns must be non-null here.
		Transform spawnPoint = null;
		GameObject prefab = null;
		
		if (spawnGroup.spawnInFormation && spawnGroup.formationPrefab == null)
		{
			Debug.LogError("Formation prefab is null: \"" + wave.name + "\"");
		}
		
		// The formation is created at the origin and moved to the spawn point as units are added.
		Formation formation =(spawnGroup.spawnInFormation && spawnGroup.formationPrefab != null ? ((Formation)Instantiate(spawnGroup.formationPrefab, Vector3.zero, Quaternion.identity)) : null);
			
		// Same count rule as the pool; e.g. 2 prefabs, 3 extra per player and 3 players give 2 + 9
		// = 11 enemies.
		int totalSpawnCounts = (AIBlackboard.Instance.Players.Count > 1 ? spawnGroup.extraSpawnsPerAddedPlayer * AIBlackboard.Instance.Players.Count : 0) + spawnGroup.prefabs.Length;
		bool spawnBuffed = false;
		// With more than one player and a positive extra count, every enemy of the group gets +25%
		// attack damage and +50% max health, so 40 health becomes 60.
		if (spawnGroup.extraSpawnsPerAddedPlayer > 0 && AIBlackboard.Instance.Players.Count > 1)
		{
			spawnBuffed = true;
		}
		for (int i = 0; i < totalSpawnCounts; ++i)
		{
			//Pick a random spawn point (keep it specific to each formation), unless we're spawning one at a time
			spawnPoint = (spawnPoint != null && spawnGroup.spawnInFormation ? spawnPoint : PickSpawnPoint());
			
			//If we couldn't pick a spawn point then we literally couldn't find a spawnable one
			int retries = 0;
			// In formation mode the first point found is kept for all units, otherwise each enemy
			// gets a fresh pick; after all picks fail, a random point is used that skips the
			// camera and player checks, which needs spawnPoints to be non-empty.
			while (spawnPoint == null && retries < 9) //MAX 10
			{
				spawnPoint = (spawnPoint != null && spawnGroup.spawnInFormation ? spawnPoint : PickSpawnPoint());
				++retries;
			}
			
			if (spawnPoint == null)
			{
				Debug.Log("Spawn: forced to spawn at a random spawn point!!!!!!");
				spawnPoint = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];

			}
				
			//Pick a prefab
			prefab = (i < spawnGroup.prefabs.Length ? spawnGroup.prefabs[i] : spawnGroup.prefabs[UnityEngine.Random.Range(0, spawnGroup.prefabs.Length)]);
				
			if (spawnPoint != null && prefab != null)
			{
				//Random XZ offset
				Vector3 offset = UnityEngine.Random.onUnitSphere;
				// Flattening a random unit-sphere vector and renormalising it gives a random
				// horizontal direction at exactly spawnOffsetDistance.
				offset.y = 0.0f;
				offset = offset.normalized * spawnOffsetDistance;
				
				//Instantiate
				GameObject go = null;
				bool pooled = false;
				if (pooledSpawns.Count > 0)
				{
					//Bring in from the pool
					go = pooledSpawns[0];
					pooledSpawns.RemoveAt(0);
					// A null pool slot is skipped and not replaced, so the group spawns one fewer
					// enemy.
					if (go == null) { continue; }
					go.transform.position = spawnPoint.position + offset;
					go.transform.rotation = Quaternion.identity;
					go.SetActive(true);
				}
				else
				{
					go = Instantiate(prefab, spawnPoint.position + offset, Quaternion.identity) as GameObject;
				}

				EnemyBrain enemyBrain = go.GetComponent<EnemyBrain>();
				if (enemyBrain != null)
				{
					enemyBrain.canMove = true;
					// Each spawned brain reports its death through OnEnemyKilled.
					enemyBrain.OnKilled += OnEnemyKilled;
					enemyBrain.isPooled = pooled;
					enemyBrain.poolName = "Enemies";
					if (spawnBuffed)
					{
						for (int j = 0; j < enemyBrain.attackActionData.Length; ++j)
						{
							enemyBrain.attackActionData[j].damage += enemyBrain.attackActionData[j].damage * 0.25f;
						}
						if (enemyBrain.Vitals != null)
						{
							enemyBrain.Vitals.maxHealth = enemyBrain.Vitals.maxHealth + (enemyBrain.Vitals.maxHealth * 0.5f);
						}
					}
				}
				
				Vitals vitals = (enemyBrain == null ? go.GetComponent<Vitals>() : enemyBrain.Vitals);
				// Every spawn starts at full health with at least one life, so Update's removal
				// check, which needs Lives <= 0, does not drop it at once.
				vitals.Health = vitals.maxHealth;
				if (vitals.Lives <= 0)
				{
					vitals.Lives = 1;
				}
                spawned.Add(vitals);
				
				//Teleport to the destination
				if (LevelController.Instance.PlayerCount > 0 && spawnGroup.teleportToEdge)
				{
					Vector3 closestPosInCameraView = Vector3.zero;
					if (NavUtils.GetTeleportPos(go.transform.position, LevelController.Instance.players[0].CachedTransform.localPosition, int.MaxValue, CameraSystem.Instance.GetCameraBounds(-3.5f), out closestPosInCameraView))
					{
						float minZ = 0.0f;
						float maxZ = 0.0f;
						if (NavUtils.GetNavDepth(closestPosInCameraView, int.MaxValue, 0.25f, out minZ, out maxZ))
						{
							for (int tries = 0; tries < 10; ++tries)
							{
								float z = UnityEngine.Random.Range(minZ, maxZ);
								Vector3 toPos = new Vector3(closestPosInCameraView.x, closestPosInCameraView.y, z);
								int hazardMask = 1 << NavMesh.GetAreaFromName("Hazard");
								int hitMask = NavUtils.GetLayerMask(toPos, 0.5f);
								if ((hitMask & hazardMask) == 0)
								{
									NavMeshAgent agent = (enemyBrain == null ? go.GetComponent<NavMeshAgent>() : enemyBrain.NavAgent);
									if (agent != null && agent.enabled)
									{
										agent.Warp(toPos);
									}
									else
									{
										go.transform.position = toPos; //We can do this because its agent or CC is disabled
									}
									break;
								}
							}
						}
					}
				}
				
				
				//If we're spawning in a formation then set it to that unit group and set to follow it
				if (formation != null)
				{
					// The formation is moved to the spawn point again for every unit added.
					formation.transform.position = spawnPoint.position;
					formation.AddUnit(go);
					go.SendMessage("OnSetFormation", formation, SendMessageOptions.DontRequireReceiver);
				}
                else
                {
	                // Only enemies outside a formation can leap on screen.
	                if (UnityEngine.Random.value < leapOnScreenChance)
	                {
		                if (enemyBrain != null && !string.IsNullOrEmpty(enemyBrain.leapAnimName))
		                {
			                enemyBrain.LeapOnScreen(UnityEngine.Random.Range(14.0f, 16.0f), 2f, UnityEngine.Random.Range(-1.5f, -2.5f));
		                }
	                }
                }
			}
		}
		
		// Custom events start once, after all of the group's enemies are placed.
		for (int i = 0; i < spawnGroup.customEvents.Length; ++i)
		{
			spawnGroup.customEvents[i].NotifyEventStart(this);
		}
	}
	
	//Spawn a specific prefab at a random location, teleport close by offscreen (used for challenges, etc.)
	public virtual GameObject Spawn(GameObject prefab, bool teleportToEdge, bool addToEnemyList = true)
	{
		//Pick a spawn point
		Transform spawnPoint = PickSpawnPoint();
		// Single-enemy variant with no pooling, buffs, health reset or formation; it tries up to
		// 10 spawn points before falling back to a random one.
		int retries = 0;
		while (spawnPoint == null && retries < 9) //MAX 10
		{
			spawnPoint = PickSpawnPoint();
			++retries;
		}

		if (spawnPoint == null)
		{
			spawnPoint = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
		}

		if (spawnPoint != null && prefab != null)
		{
			//Random XZ offset
			Vector3 offset = UnityEngine.Random.onUnitSphere;
			offset.y = 0.0f;
			offset = offset.normalized * spawnOffsetDistance;

			//Instantiate
			GameObject go = Instantiate(prefab, spawnPoint.position + offset, Quaternion.identity) as GameObject;
			EnemyBrain enemyBrain = go.GetComponent<EnemyBrain>();
			if (enemyBrain != null)
			{
				enemyBrain.canMove = true;
			}

			// When false, the enemy does not count toward triggers or the end of the wave.
			if (addToEnemyList)
			{
				Vitals vitals = go.GetComponent<Vitals>();
				spawned.Add(vitals);
			}

			//Teleport to the destination
			if (AIBlackboard.Instance.Players.Count > 0 && teleportToEdge)
			{
				Vector3 closestPosInCameraView = Vector3.zero;
				bool didPass = NavUtils.GetTeleportPos(go.transform.position, AIBlackboard.Instance.Players[0].transform.position, int.MaxValue, CameraSystem.Instance.GetCameraBounds(-3.5f), out closestPosInCameraView);
				// If no teleport spot fits the camera bounds shrunk by 3.5, the search is repeated
				// with bounds shrunk by 5.0; only one random depth is then tried.
				if (!didPass)
				{
					didPass = NavUtils.GetTeleportPos(go.transform.position, AIBlackboard.Instance.Players[0].transform.position, int.MaxValue, CameraSystem.Instance.GetCameraBounds(-5.0f), out closestPosInCameraView);
				}

				if (didPass)
				{
					float minZ = 0.0f;
					float maxZ = 0.0f;
					if (NavUtils.GetNavDepth(closestPosInCameraView, int.MaxValue, 0.25f, out minZ, out maxZ))
					{
						int hazardMask = 1 << NavMesh.GetAreaFromName("Hazard");
						float z = UnityEngine.Random.Range(minZ, maxZ);
						int hitMask = NavUtils.GetLayerMask(new Vector3(closestPosInCameraView.x, closestPosInCameraView.y, z), 1.0f);
						if ((hitMask & hazardMask) == 0)
						{
							closestPosInCameraView.z = z;
							NavMeshAgent agent = go.GetComponent<NavMeshAgent>();
							// The agent is disabled while the transform moves and enabled again
							// afterwards.
							if (agent != null) { go.GetComponent<NavMeshAgent>().enabled = false; }
							go.transform.position = closestPosInCameraView;
							if (agent != null) { go.GetComponent<NavMeshAgent>().enabled = true; }
						}
					}
				}
				else
				{
					Debug.Log("No teleport point found");
				}

			}
			return go;
		}

		return null;
	}
	
    /// <summary>
    /// Outside BetweenWaves the extra time is discarded and an error is logged.
    /// </summary>
    public void AddExtraTimeBetweenWaves(float extraTime)
    {
        if(currentState == ControllerState.BetweenWaves)
        {
            waveCountdown += extraTime;
        }
        else
        {
            Debug.LogError("Failed to add time between waves; Current state is " + currentState);
        }
    }
	
    /// <summary>
    /// Deals 10000 damage that ignores block and knocks down every living tracked enemy, pushing it
    /// away from the camera: enemies left of the camera's x are pushed left, the rest right.
    /// </summary>
    public void KillAll()
    {
	    if(damageSource == null)
	    {
		    damageSource = new GameObject("StaticDamageSource");
		    damageSource.hideFlags = HideFlags.HideInHierarchy;
	    }

	    damageData.baseDamage = 10000.0f;
	    damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
	    damageData.force = Vector3.right * 2.5f;
	    damageData.knockup = 1.8f;
	    damageData.SetDamageEffectFlag( DamageEffectFlags.Knockdown,  true );
		
	    for (int i = 0; i < spawned.Count; ++i)
	    {
		    if (spawned[i] != null && !spawned[i].IsDead)
		    {
			    EnemyBrain brain = spawned[i].GetComponent<EnemyBrain>();
				if (brain.transform.position.x < CameraSystem.Instance.transform.position.x)
				{
					damageData.force = -Vector3.right * 2.5f;
				}
				else
				{
					damageData.force = Vector3.right * 2.5f;
				}
			    brain.OnDamaged(damageSource, damageData);
		    }
	    }
    }
	
	/// <summary>
	/// Deactivated enemies stay in spawned, so they still count toward triggers and the end of the
	/// wave until destroyed or finally dead.
	/// </summary>
	public void DisableAll()
	{
		for (int i = 0; i < spawned.Count; ++i)
		{
			if (spawned[i] != null)
			{
				EnemyBrain brain = spawned[i].GetComponent<EnemyBrain>();
				brain.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Hook run through each spawned brain's OnKilled; empty here so subclasses can override it.
	/// </summary>
	protected virtual void OnEnemyKilled(EnemyBrain deadEnemy)
	{
	}

    /// <summary>
    /// Hook run once a wave is picked, before its pool is built.
    /// </summary>
    protected virtual void OnWavePicked(WaveSpawnController.SpawnWave spawnWave)
    { 
    }
}
