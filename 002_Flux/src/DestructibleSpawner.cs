/*
 * Keeps one destructible object present at this spot, creating it from a weighted random list of
 * prefabs on a timer, on wave start or on wave end. Start makes the optional first spawn and
 * subscribes to the chosen arena wave event, while Update runs the timer and watches the current
 * instance. Every spawn attempt goes through SpawnDestructible, which can refuse while pickups,
 * weapons or projectiles lie inside the blocking area, and otherwise sets up the new instance and
 * notifies components on this object. The destructible field is the shared state: callers only
 * spawn while it is empty or destroyed, and the activeWhenSpawned objects follow whether it is
 * active.
 */
using System;
using UnityEngine;

public class DestructibleSpawner : MonoBehaviour
{
	public DestructibleSpawner()
	{
	}

	private void Start()
	{
		if (this.destructible == null && this.spawnOnStart)
		{
			this.SpawnDestructible();
		}
		// The subscription is made even when spawnOnStart is false. The Time type needs no event
		// because Update polls it.
		if (this.spawnType == DestructibleSpawner.SpawnTriggerType.WaveStart)
		{
			this.arenaController.OnWaveStart += this.OnWaveStart;
		}
		else if (this.spawnType == DestructibleSpawner.SpawnTriggerType.WaveEnd)
		{
			this.arenaController.OnWaveEnd += this.OnWaveEnd;
		}
		// Seeds the edge detection in Update, so the activeWhenSpawned objects are only switched
		// when the instance's state changes, not on every frame.
		this.wasActive = (this.destructible != null);
	}

	private void Update()
	{
		if (this.destructible == null && this.spawnType == DestructibleSpawner.SpawnTriggerType.Time)
		{
			// Time only builds up while no instance exists, so the cooldown counts from when the
			// previous instance was destroyed.
			this.spawnTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
			if (this.spawnTime >= this.spawnCooldown)
			{
				// The timer resets before the attempt, so a spawn refused by blocking waits
				// another full cooldown before it retries.
				this.spawnTime = 0f;
				this.SpawnDestructible();
			}
		}
		// Under Unity's object equality a destroyed instance compares equal to null, so a
		// destroyed instance and a deactivated one are both treated as gone.
		if (this.destructible == null || !this.destructible.activeSelf)
		{
			if (this.wasActive)
			{
				for (int i = 0; i < this.activeWhenSpawned.Length; i++)
				{
					this.activeWhenSpawned[i].SetActive(false);
				}
				this.wasActive = false;
			}
		}
		else if (this.destructible != null && this.destructible.activeSelf && !this.wasActive)
		{
			for (int j = 0; j < this.activeWhenSpawned.Length; j++)
			{
				this.activeWhenSpawned[j].SetActive(true);
			}
			this.wasActive = true;
		}
	}

	private void OnWaveEnd(int waveNum)
	{
		if (this.destructible == null)
		{
			this.SpawnDestructible();
		}
	}

	private void OnWaveStart(int waveNum)
	{
		if (this.destructible == null)
		{
			this.SpawnDestructible();
		}
	}

	private void SpawnDestructible()
	{
		if (this.spawns.Length > 0)
		{
			if (this.blockedByPickups || this.blockedByWeapons)
			{
				// The box is blockingWidth by 1 by blockingDepth, centred on the spawner.
				// OnDrawGizmos draws the same size, so the two must be changed together.
				this.blockingBounds.center = base.transform.position;
				this.blockingBounds.size = Vector3.right * this.blockingWidth + Vector3.forward * this.blockingDepth + Vector3.up;
			}
			if (this.blockedByPickups)
			{
				for (int i = 0; i < AIBlackboard.Instance.Pickups.Count; i++)
				{
					if (this.blockingBounds.Contains(AIBlackboard.Instance.Pickups[i].transform.position))
					{
						return;
					}
				}
			}
			if (this.blockedByWeapons)
			{
				for (int j = 0; j < AIBlackboard.Instance.Weapons.Count; j++)
				{
					Weapon weapon = AIBlackboard.Instance.Weapons[j];
					// A weapon blocks when it lies within its own pickup distances on both X and
					// Z. For example, being 0.8 apart on X with pickupMaxDistanceX 1 gives -0.2,
					// which counts as inside.
					float distanceX = Mathf.Abs(weapon.transform.position.x - base.transform.position.x);
					float distanceZ = Mathf.Abs(weapon.transform.position.z - base.transform.position.z);
					distanceX -= weapon.pickupMaxDistanceX;
					distanceZ -= weapon.pickupMaxDistanceZ;
					if (distanceX <= 0f && distanceZ <= 0f)
					{
						return;
					}
				}
				for (int k = 0; k < AIBlackboard.Instance.Projectiles.Count; k++)
				{
					Projectile projectile = AIBlackboard.Instance.Projectiles[k];
					float distanceX = Mathf.Abs(projectile.transform.position.x - base.transform.position.x);
					float distanceZ = Mathf.Abs(projectile.transform.position.z - base.transform.position.z);
					distanceX -= projectile.pickupMaxDistanceX;
					distanceZ -= projectile.pickupMaxDistanceZ;
					if (distanceX <= 0f && distanceZ <= 0f)
					{
						return;
					}
				}
			}
			float totalChance = 0f;
			for (int l = 0; l < this.spawns.Length; l++)
			{
				totalChance += this.spawns[l].chance;
			}
			GameObject prefab = null;
			// Weights are relative. Chances 1 and 3 give a total of 4, and a roll of 2.5 passes
			// the first running sum of 1 and stops at 4, which picks the second entry. If every
			// chance is 0, the roll can't be below any sum and nothing spawns.
			float roll = UnityEngine.Random.Range(0f, totalChance);
			float runningSum = 0f;
			for (int m = 0; m < this.spawns.Length; m++)
			{
				runningSum += this.spawns[m].chance;
				if (roll < runningSum)
				{
					prefab = this.spawns[m].prefab;
					break;
				}
			}
			if (prefab != null)
			{
				// The instance copies the spawner's position, rotation and scale.
				this.destructible = (UnityEngine.Object.Instantiate(prefab, base.transform.position, base.transform.rotation) as GameObject);
				this.destructible.transform.localScale = base.transform.localScale;
				tk2dSprite sprite = this.destructible.GetComponentInChildren<tk2dSprite>();
				if (sprite != null)
				{
					Color color = sprite.color;
					// Passes a zero-alpha copy of the sprite's colour and its current colour, with
					// a duration of 0.3.
					tkColorFade.FadeColor(this.destructible, new Color(color.r, color.g, color.b, 0f), color, 0.3f);
				}
				if (this.overrideDropChance || this.overrideDropName)
				{
					Destructible spawnedDestructible = this.destructible.GetComponent<Destructible>();
					if (spawnedDestructible != null)
					{
						if (this.overrideDropName)
						{
							spawnedDestructible.dropSpawnName = this.dropName;
						}
						if (this.overrideDropChance)
						{
							spawnedDestructible.dropChance = this.dropChance;
						}
					}
				}
				if (this.forceCollidersOff)
				{
					int defaultLayer = LayerMask.NameToLayer("Default");
					int characterOnlyLayer = LayerMask.NameToLayer("CharacterOnly");
					Collider[] colliders = this.destructible.GetComponentsInChildren<Collider>();
					for (int n = 0; n < colliders.Length; n++)
					{
						// Only colliders on the Default or CharacterOnly layers are disabled.
						// Colliders on other layers stay on.
						if (colliders[n].gameObject.layer == defaultLayer || colliders[n].gameObject.layer == characterOnlyLayer)
						{
							colliders[n].enabled = false;
						}
					}
				}
				// Notifies other components on this spawner's object. DontRequireReceiver avoids
				// an error when no component handles the message.
				base.gameObject.SendMessage("OnDestructibleSpawned", this.destructible, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void OnDrawGizmos()
	{
		if (this.blockedByPickups || this.blockedByWeapons)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireCube(base.transform.position, Vector3.right * this.blockingWidth + Vector3.forward * this.blockingDepth + Vector3.up);
		}
	}

	public DestructibleSpawner.SpawnTriggerType spawnType;

	public float spawnCooldown = 1f;

	public GameObject destructible;

	public DestructibleSpawner.DestructibleSpawn[] spawns;

	public SpawnController arenaController;

	private float spawnTime;

	public bool spawnOnStart = true;

	public bool blockedByPickups;

	public bool blockedByWeapons;

	public float blockingWidth = 1f;

	public float blockingDepth = 1f;

	public bool forceCollidersOff;

	/// <summary>
	/// Reused for each blocking check, with its centre and size rewritten before each use.
	/// </summary>
	private Bounds blockingBounds = new Bounds(Vector3.zero, Vector3.one);

	public GameObject[] activeWhenSpawned;

	private bool wasActive;

	[Header("Drop Overrides")]
	public bool overrideDropName;

	public string dropName = string.Empty;

	public bool overrideDropChance;

	public float dropChance = 1f;

	public enum SpawnTriggerType
	{
		Time,
		WaveStart,
		WaveEnd
	}

	[Serializable]
	public class DestructibleSpawn
	{
		public DestructibleSpawn()
		{
		}

		public GameObject prefab;

		/// <summary>
		/// A relative weight among the spawns entries, not a probability.
		/// </summary>
		public float chance = 1f;
	}
}
