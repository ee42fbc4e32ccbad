/*
 * Shared registry of game objects for AI code: players, enemies, allies, hazards, weapons,
 * projectiles, pickups, impalers and interactives, plus per-type cooldown timestamps and a global
 * wake-up time. Callers register and unregister objects through the Add/Remove/Clear pairs and
 * read the live lists through the properties. Update is a plain method on a plain class, so it
 * runs only when other code calls it. Each call advances an incremental bubble pass over pickups,
 * weapons and projectiles, ordering them by horizontal distance from the average living player. It
 * then tells surplus attacking enemies to dodge when more are attacking than the limit allows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIBlackboard
{

	/// <summary>
	/// Lazily created on the first read of Instance; every caller then shares this one blackboard.
	/// </summary>
	static AIBlackboard inst = null;
	public static AIBlackboard Instance
	{
		get
		{
			if(inst == null)
			{
				inst = new AIBlackboard();
			}
			return inst;
		}
	}
	/// <summary>
	/// Measured in Time.realtimeSinceStartup seconds, so time scale does not affect it, unlike the
	/// cooldowns, which use Time.time.
	/// </summary>
	private float globalWaitWakeupTime = 0.0f;

	/// <summary>
	/// Holds the Time.time of the latest UpdateCooldown call for each type; types never updated
	/// have no entry.
	/// </summary>
	Dictionary<AICooldownType, float > lastCooldownTimes = new Dictionary<AICooldownType, float>();

	List<GameObject> players = new List<GameObject>();
	List<EnemyBrain> enemies = new List<EnemyBrain>();	
	List<GameObject> allies = new List<GameObject>();	
	List<GameObject> hazards = new List<GameObject>();
	List<Weapon> weapons = new List<Weapon>();
	List<Projectile> projectiles = new List<Projectile>();
    List<Pickup> pickups = new List<Pickup>();
    List<GameObject> impalers = new List<GameObject>();
    List<GameObject> interactives = new List<GameObject>();

    /// <summary>
    /// These cursors mark where the bubble pass resumes on the next Update, so sorting cost is
    /// spread over frames.
    /// </summary>
    int currentPickupSortIndex = 0;
    int currentWeaponSortIndex = 0;
    int currentProjectileSortIndex = 0;

    /// <summary>
    /// Base number of simultaneous attackers; Update adds one more for each registered player
    /// beyond the first.
    /// </summary>
    public int maxAttackingPlayers = 2;

    /// <summary>
    /// Starts above the 0.25 threshold in Update, so the first frame with too many attackers sorts
    /// at once.
    /// </summary>
    float sortTime = 100f;

	public void UpdateCooldown(AICooldownType cooldownType)
	{
		lastCooldownTimes[cooldownType] = Time.time;
	}

	/// <summary>
	/// A type never passed to UpdateCooldown returns float.MaxValue, so any elapsed-time check
	/// against it passes.
	/// </summary>
	public float GetCooldownElapsedTime(AICooldownType cooldownType)
	{
		float lastTime = 0;

		if (lastCooldownTimes.TryGetValue(cooldownType, out lastTime))
		{
			return Time.time - lastTime;
		}
		return float.MaxValue;
	}

	/// <summary>
	/// The list itself is returned, not a copy, so callers' changes affect the blackboard directly.
	/// </summary>
	public List<GameObject> Players
	{
		get
		{
			return players;
		}
	}

	/// <summary>
	/// The Contains check keeps each object in the list at most once, at a cost linear in the list
	/// length; the other Add methods work the same way.
	/// </summary>
	public void AddPlayer(GameObject go)
	{
		if(!players.Contains(go))
		{
			players.Add(go);
		}
	}
	
	public void RemovePlayer(GameObject go)
	{
		players.Remove(go);
	}
	
	public void ClearPlayers()
	{
		players.Clear();
	}

	public List<EnemyBrain> Enemies
	{
		get
		{
			return enemies;
		}
	}
	
	public void AddEnemy(EnemyBrain go)
	{
		if(!enemies.Contains(go))
		{
			enemies.Add(go);
		}
	}
	
	public void RemoveEnemy(EnemyBrain go)
	{
		enemies.Remove(go);
	}
	
	public void ClearEnemies()
	{
		enemies.Clear();
	}

	public List<GameObject> Allies
	{
		get
		{
			return allies;
		}
	}
	
	public void AddAlly(GameObject go)
	{
		if(!allies.Contains(go))
		{
			allies.Add(go);
		}
	}
	
	public void RemoveAlly(GameObject go)
	{
		allies.Remove(go);
	}
	
	public void ClearAllies()
	{
		allies.Clear();
	}

	public void AddHazard(GameObject go)
	{
		if(!hazards.Contains(go))
		{
			hazards.Add(go);
		}
	}
	
	public void RemoveHazard(GameObject go)
	{
		hazards.Remove(go);
	}
	
	public void ClearHazards()
	{
		hazards.Clear();
	}

	public List<GameObject> Hazards
	{
		get
		{
			return hazards;
		}
	}

	public void AddWeapon(Weapon go)
	{
		if(!weapons.Contains(go))
		{
			weapons.Add(go);
		}
	}
	
	public void RemoveWeapon(Weapon go)
	{
		weapons.Remove(go);
	}
	
	public void ClearWeapons()
	{
		weapons.Clear();
	}

	public List<Weapon> Weapons
	{
		get
		{
			return weapons;
		}
	}

	public void AddProjectile(Projectile go)
	{
		if(!projectiles.Contains(go))
		{
			projectiles.Add(go);
		}
	}
	
	public void RemoveProjectile(Projectile go)
	{
		projectiles.Remove(go);
	}
	
	public void ClearProjectiles()
	{
		projectiles.Clear();
	}

	public List<Projectile> Projectiles
	{
		get
		{
			return projectiles;
		}
	}

    public void AddPickup(Pickup go)
    {
        if (!pickups.Contains(go))
        {
            pickups.Add(go);
        }
    }

    public void RemovePickup(Pickup go)
    {
        pickups.Remove(go);
    }

    public void ClearPickups()
    {
        pickups.Clear();
    }

    public List<Pickup> Pickups
    {
        get
        {
            return pickups;
        }
    }

    public void AddImpaler(GameObject go)
    {
        if (!impalers.Contains(go))
        {
            impalers.Add(go);
        }
    }

    public void RemoveImpaler(GameObject go)
    {
        impalers.Remove(go);
    }

    public void ClearImpalers()
    {
        impalers.Clear();
    }

    public List<GameObject> Impalers
    {
        get
        {
            return impalers;
        }
    }

    public void AddInteractive(GameObject go)
    {
        if (!interactives.Contains(go))
        {
            interactives.Add(go);
        }
    }

    public void RemoveInteractive(GameObject go)
    {
        interactives.Remove(go);
    }

    public void ClearInteractives()
    {
        interactives.Clear();
    }

    public List<GameObject> Interactives
    {
        get
        {
            return interactives;
        }
    }

    /// <summary>
    /// Only the object lists are emptied; cooldown times, the wake-up time and the sort cursors
    /// keep their values.
    /// </summary>
    public void ClearAll()
	{
		players.Clear();
		enemies.Clear();
		allies.Clear();
		hazards.Clear();
        weapons.Clear();
        projectiles.Clear();
        pickups.Clear();
        impalers.Clear();
        interactives.Clear();
    }

    /// <summary>
    /// True once real time has passed the wake-up time set by UpdateGlobalSleepTime; before any
    /// call the stored time is 0, so it is true.
    /// </summary>
    public bool GlobalSleep {
		get
		{
			return(Time.realtimeSinceStartup > globalWaitWakeupTime);
		}
	}
	
	/// <summary>
	/// The wake-up time only moves later: a shorter duration than the time still remaining leaves
	/// it unchanged.
	/// </summary>
	public void UpdateGlobalSleepTime(float duration)
	{
		if (Time.realtimeSinceStartup + duration > globalWaitWakeupTime)
		{
			globalWaitWakeupTime = Time.realtimeSinceStartup + duration;
		}
	}

    public void Update()
    {
        if (LevelController.Instance != null && LevelController.Instance.PlayerCount > 0)
        {
            // Average local position of the players that exist and are not dead; sorting below
            // compares only its x component.
            Vector3 avgPlayerPosition = Vector3.zero;
            int totalAlive = 0;
            for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
            {
                if (LevelController.Instance.players[i] != null && !LevelController.Instance.players[i].Vitals.IsDead)
                {
                    avgPlayerPosition += LevelController.Instance.players[i].CachedTransform.localPosition;
                    totalAlive++;
                }
            }
            avgPlayerPosition /= totalAlive;

            const int sortPerFrameCount = 100;
            // Each iteration compares one adjacent pair and swaps it when the first item is
            // closer, so farther pickups drift to the front over many frames. With 3 pickups the
            // cursor cycles 0, 1, 0, 1, and so on.
            for (int i = 0; i < Mathf.Min(sortPerFrameCount, pickups.Count); i++)
            {
                if (currentPickupSortIndex < pickups.Count - 1)
                {
                    Vector3 wPos = pickups[currentPickupSortIndex].CachedTransform.position;
                    Vector3 wPos1 = pickups[currentPickupSortIndex + 1].CachedTransform.position;
                    float dist = Mathf.Abs(avgPlayerPosition.x - wPos.x);
                    float dist1 = Mathf.Abs(avgPlayerPosition.x - wPos1.x);

                    if (dist < dist1)
                    {
                        Pickup cPickup = pickups[currentPickupSortIndex];
                        pickups[currentPickupSortIndex] = pickups[currentPickupSortIndex + 1];
                        pickups[currentPickupSortIndex + 1] = cPickup;
                    }
                }
                currentPickupSortIndex++;
                // The cursor wraps before the last index so that index+1 always stays in range for
                // the next comparison.
                if (currentPickupSortIndex >= (pickups.Count - 1))
                {
                    currentPickupSortIndex = 0;
                }
            }

            // Same incremental pass as the pickups, applied to weapons with their own cursor.
            for (int i = 0; i < Mathf.Min(sortPerFrameCount, weapons.Count); i++)
            {
                if(currentWeaponSortIndex < weapons.Count - 1)
                {
                    Vector3 wPos = weapons[currentWeaponSortIndex].CachedTransform.position;
                    Vector3 wPos1 = weapons[currentWeaponSortIndex + 1].CachedTransform.position;
                    float dist = Mathf.Abs(avgPlayerPosition.x - wPos.x);
                    float dist1 = Mathf.Abs(avgPlayerPosition.x - wPos1.x);

                    if (dist < dist1)
                    {
                        Weapon cWeapon = weapons[currentWeaponSortIndex];
                        weapons[currentWeaponSortIndex] = weapons[currentWeaponSortIndex+1];
                        weapons[currentWeaponSortIndex+1] = cWeapon;
                    }
                }
                currentWeaponSortIndex++;
                if(currentWeaponSortIndex >= (weapons.Count - 1))
                {
                    currentWeaponSortIndex = 0;
                }
            }

            // Same incremental pass again, for projectiles.
            for (int i = 0; i < Mathf.Min(sortPerFrameCount, projectiles.Count); i++)
            {
                if (currentProjectileSortIndex < projectiles.Count - 1)
                {
                    Vector3 pPos = projectiles[currentProjectileSortIndex].CachedTransform.position;
                    Vector3 pPos1 = projectiles[currentProjectileSortIndex + 1].CachedTransform.position;
                    float dist = Mathf.Abs(avgPlayerPosition.x - pPos.x);
                    float dist1 = Mathf.Abs(avgPlayerPosition.x - pPos1.x);
                    if (dist < dist1)
                    {
                        Projectile cProjectile = projectiles[currentProjectileSortIndex];
                        projectiles[currentProjectileSortIndex] = projectiles[currentProjectileSortIndex + 1];
                        projectiles[currentProjectileSortIndex + 1] = cProjectile;
                    }
                }
                currentProjectileSortIndex++;
                if (currentProjectileSortIndex >= (projectiles.Count - 1))
                {
                    currentProjectileSortIndex = 0;
                }
            }
        }

        // dodge sort
        int numAttackingSteps = 0;
        // With the default of 2 and two players, the limit is 3; on Low difficulty it is capped at
        // the player count, giving 2.
        int maxAttackingEnemies = maxAttackingPlayers + (players.Count - 1);
        if (GlobalVariables.Difficulty == GameOption.Low)
        {
            maxAttackingEnemies = Mathf.Min(maxAttackingEnemies, players.Count);
        }

        // Counts enemies currently attacking; null entries are skipped.
        for (int i = 0; i < Enemies.Count; i++)
        {
            EnemyBrain curBrain = Enemies[i];
            if (curBrain != null && curBrain.IsAttacking)
            {
                numAttackingSteps++;
            }
        }
        if (numAttackingSteps > maxAttackingEnemies)
        {
            // Accumulates unscaled frame time only on frames that are over the limit.
            sortTime += Time.unscaledDeltaTime;
            if (sortTime > 0.25f)
            {
                // Attacking enemies sort before non-attacking ones, and among those, enemies
                // nearer their target come first. Pairs where either has no target or an inactive
                // object compare as equal.
                Enemies.Sort(delegate (EnemyBrain brain1, EnemyBrain brain2)
                 {
                     if (brain1.Target == null || brain2.Target == null || !brain1.gameObject.activeSelf || !brain2.gameObject.activeSelf)
                         return 0;
                     if (brain1.IsAttacking && !brain2.IsAttacking)
                         return -1;
                     if (!brain1.IsAttacking && brain2.IsAttacking)
                         return 1;
                     // The distance difference is scaled by 100 and rounded, so distances within
                     // about 0.005 units of each other compare as equal.
                     return Mathf.RoundToInt((Vector3.Distance(brain1.CachedTransform.position, brain1.Target.position) - Vector3.Distance(brain2.CachedTransform.position, brain2.Target.position)) * 100);
                 });
            }
            // After sorting, the attackers beyond the limit sit at indices maxAttackingEnemies up
            // to numAttackingSteps-1. With a limit of 3 and 5 attackers, the enemies at indices 3
            // and 4 are told to dodge. The loop stops at the first index past the attackers.
            for(int i = 0; i < Enemies.Count; i++)
            {
                EnemyBrain curBrain = Enemies[i];
                if(i >= maxAttackingEnemies)
                {
                    if(i < numAttackingSteps)
                    {
                        if (curBrain.enabled && curBrain.gameObject.activeSelf)
                            curBrain.NotifyDodgeTarget();
                    }
                    else
                        break;
                }
            }
        }

    }
}
