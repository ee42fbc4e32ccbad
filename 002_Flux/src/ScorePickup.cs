/*
 * Score pickup that pops into the air when it starts or comes back through OnSpawned, and when
 * collected adds a random score to the collector and may burst five generic score pickups from the
 * ScorePickups pool. The burst point sits about two units above the pickup and is moved onto the
 * nav mesh by downward casts, or skipped when none is found. Each spawned coin gets a random
 * sideways and upward velocity, spins against its sideways direction, and starts with its collider
 * off until its EnableColliderOnFall coroutine runs.
 */
using UnityEngine;

public class ScorePickup : Pickup
{
	public bool autoPickUp = false;
	public int minScore = 10;
	public int maxScore = 20;
	public bool popOnStart = true;
	public bool spawnCoins = true;
	
	/// <summary>
	/// Compared directly by ScorePrefabData.GetScorePrefabsOfType and as bit flags by
	/// GetScorePrefabsOfTypes.
	/// </summary>
	public ScorePickupType scoreType = ScorePickupType.Pouch;
	
	protected override void Start()
	{
		base.Start();
		
		if(popOnStart)
		{
			// x in -0.5..0.5 and y in 3..6, scaled by 4, gives an upward launch of 12 to 24 with
			// up to 2 sideways.
			Vector3 velocity = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(3.0f, 6.0f), 0);
			velocity *= 4;
			
			// Decorative pop!
			Rigidbody body = GetComponent<Rigidbody>();
			
			if(body != null)
			{
				body.velocity = velocity;
				
				// Spin direction opposes sideways motion: leftward pops get positive z spin,
				// rightward ones negative.
				if(velocity.x < 0)
				{
					body.angularVelocity = new Vector3(0, 0, Random.Range(25.0f, 55.0f));
				}
				else
				{
					body.angularVelocity = new Vector3(0, 0, -Random.Range(25.0f, 55.0f));
				}
			}
		}
	}

	/// <summary>
	/// Repeats the Start pop so pickups that arrive through OnSpawned pop as well.
	/// </summary>
	public override void OnSpawned()
	{
		base.OnSpawned();

		if (popOnStart)
		{
			Vector3 velocity = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(3.0f, 6.0f), 0);
			velocity *= 4;

			// Decorative pop!
			Rigidbody body = GetComponent<Rigidbody>();

			if (body != null)
			{
				body.velocity = velocity;

				if (velocity.x < 0)
				{
					body.angularVelocity = new Vector3(0, 0, Random.Range(25.0f, 55.0f));
				}
				else
				{
					body.angularVelocity = new Vector3(0, 0, -Random.Range(25.0f, 55.0f));
				}
			}
		}
	}

	public override void PickedUp(HeroBrain source)
	{
		if (spawnCoins)
		{
			bool canSpawn = true;
			bool mayBeWall = true;
			Vector3 hitPos = Vector3.zero;
			// Two units up, jittered by up to 0.5 on x and y, and 0.1 toward negative z.
			Vector3 scorePickupPosition = transform.position + Vector3.up * 2.0f + Vector3.right * Random.Range(-0.5f, 0.5f) + Vector3.up * Random.Range(-0.5f, 0.5f) - (Vector3.forward * 0.1f);

			// Check if dropping into wall and move if necessary
			if (!NavUtils.Cast(scorePickupPosition + Vector3.up * 0.25f, scorePickupPosition - Vector3.up * 10, 0x7fffffff, 0.1f, out hitPos))
			{
				mayBeWall = false;

				// Retry from higher with a wider radius, keeping only the hit's x and z so the
				// height stays as computed.
				if (NavUtils.Cast(scorePickupPosition + Vector3.up * 1.1f, scorePickupPosition - Vector3.up * 10, 0x7fffffff, 1.0f, out hitPos))
				{
					Debug.Log("!!! Moving drop spawn point to nav mesh !!!");
					scorePickupPosition.x = hitPos.x;
					scorePickupPosition.z = hitPos.z;
				}
				else
				{
					Debug.Log("!!! No nav mesh found near drop spawn point !!!");
					canSpawn = false;
				}
			}

			// Spawn coins
			if (canSpawn && SingletonResource<ScorePrefabData>.Exists && !SingletonResource<ScorePrefabData>.Instance.IsLoading)
			{
				// Runs only when ScorePrefabData exists and is not loading, since scorePickups is
				// filled by its load.
				for (int i = 0; i < 5; ++i)
				{
                    // Integer Random.Range excludes its maximum, so indices 0 to
                    // maxGenericScorePrefabIndex - 1 are picked; a maximum of 0 always picks index
                    // 0.
                    GameObject scoreObject = SingletonResource<ScorePrefabData>.Instance.scorePickups[UnityEngine.Random.Range(0, SingletonResource<ScorePrefabData>.Instance.maxGenericScorePrefabIndex)].gameObject;
                    if (scoreObject != null)
                    {
                        // Sideways 0.25..1 with a random sign and upward 1..4, all multiplied by
                        // 6.
                        Vector3 velocity = Vector3.right * Random.Range(0.25f, 1.0f) + Vector3.up * Random.Range(1.0f, 4.0f);

                        if (Random.value < 0.5f)
                        {
                            velocity.x = -velocity.x;
                        }

                        velocity *= 6.0f;

                        // Each coin gets up to 0.25 of extra z offset.
                        Transform newPickup = PathologicalGames.PoolManager.Pools["ScorePickups"].Spawn(scoreObject, scorePickupPosition + Vector3.forward * Random.Range(0, 0.25f), Quaternion.identity);

                        Rigidbody body = newPickup.GetComponent<Rigidbody>();

                        body.velocity = velocity;

                        if (velocity.x < 0)
                        {
                            body.angularVelocity = new Vector3(0, 0, Random.Range(60.0f, 120.0f));
                        }
                        else
                        {
                            body.angularVelocity = new Vector3(0, 0, -Random.Range(60.0f, 120.0f));
                        }

                        Pickup pickup = newPickup.GetComponent<Pickup>();
                        Collider collider = newPickup.GetComponent<Collider>();

                        // The collider is disabled and the coroutine started on the coin's own
                        // Pickup component.
                        if (collider != null && pickup != null)
                        {
                            collider.enabled = false;
                            pickup.StartCoroutine(pickup.EnableColliderOnFall());
                        }
                    }
                }
            }
		}

		if(source != null)
		{
			// Integer Random.Range excludes maxScore, so the defaults 10 and 20 give 10 to 19,
			// added to both bonusScore and CurrentScore.
			int hitScore = Random.Range(minScore, maxScore);
			source.Stats.bonusScore += hitScore;
			source.Stats.CurrentScore += hitScore;
		}
		
		base.PickedUp(source);
		blockPickup = true;
	}
}
