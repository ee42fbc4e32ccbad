/*
 * Spawns hazards near a chosen player or an explicit target at random intervals, once an initial
 * delay has run out, using the chosen time scale. At each interval, a target within maxAggroRange
 * along x gets a jittered position. If the spawnChance roll passes and NavUtils.Cast succeeds, a
 * hazardPrefab instance is placed there carrying a copy of damageTags, and an optional danger
 * prompt follows after dangerPromptDelay.
 */
using System.Collections;
using UnityEngine;

public class HazardSpawner : MonoBehaviour
{
    public ProjectileSpawner.TargetType targetType;
    public GameObject target;
    public float delay;

    public float maxInterval = 1.0f;
    public float minInterval = 1.0f;
    public float maxAggroRange = 10.0f;
    public float varianceX = 3.0f;
    public float varianceZ = 3.0f;
    public float spawnChance = 1.0f;
    public GameObject hazardPrefab;

    /// <summary>
    /// Copied into the tags of each spawned Hazard.
    /// </summary>
    public string[] damageTags;

    //In case you want to have an indication of where the hazard is going to happen since they will work on a target.
    public bool showDangerPrompt;
    public float dangerPromptDelay;

    //Allows hit stop to effect the time scale or not.
    public TimeScaleType timeScaleType = TimeScaleType.World;

    public Vector3 dangerPromptOffset = Vector3.zero;

    private float currentTime;
    private float currentInterval = 1.0f;

    void Awake()
    {
        // The interval is rolled again in OnEnable, so re-enabling starts a fresh wait.
        currentInterval = Random.Range(minInterval, maxInterval);
    }

    void OnEnable()
    {
        currentInterval = Random.Range(minInterval, maxInterval);
    }

    void Update()
    {
		// delay keeps decreasing past zero; only its sign matters.
		delay -= TimeUtils.GetDeltaTime(timeScaleType);
        if (delay <= 0.0f)
        {
            currentTime += TimeUtils.GetDeltaTime(timeScaleType);
            // The timer is not reset while there is no target or the target is out of range, so a
            // spawn attempt happens on the first frame the target is in range.
            if (currentTime >= currentInterval)
            {
				GameObject tar = null;
                // Any other target type leaves tar null, so nothing spawns.
                if(targetType == ProjectileSpawner.TargetType.RandomPlayer)
                {
                    if (AIBlackboard.Instance.Players.Count > 0)
                        tar = AIBlackboard.Instance.Players[UnityEngine.Random.Range(0, AIBlackboard.Instance.Players.Count)];
                }
                else if (targetType == ProjectileSpawner.TargetType.Explicit)
                {
                    tar = target;
                }
                if(tar != null)
                {
                    Vector3 corPos = tar.transform.position;
                    float xDif = corPos.x - transform.position.x;
                    if (Mathf.Abs(xDif) <= Mathf.Abs(maxAggroRange))
                    {
                        // The timer resets once the target is in range even if the chance roll or
                        // the cast then fails; for example, spawnChance 0.25 spawns on roughly a
                        // quarter of in-range intervals.
                        currentTime = 0;
                        currentInterval = Random.Range(minInterval, maxInterval);

                        corPos.x += UnityEngine.Random.Range(-varianceX, varianceX);
                        corPos.z += UnityEngine.Random.Range(-varianceZ, varianceZ);

                        // On success, corPos is replaced with the position Cast returns, and that
                        // position is used for both the hazard and the prompt.
                        if (Random.value < spawnChance && NavUtils.Cast(corPos + Vector3.up, corPos - Vector3.up * 5.0f, int.MaxValue, 1.0f, out corPos))
                        {

                            SpawnHazard(corPos);
                            if (showDangerPrompt)
                            {
                                StartCoroutine(DelayedShowDangerPrompt(corPos + dangerPromptOffset));
                            }
                        }

                    }
                }
            }
        }
    }
    protected virtual void SpawnHazard(Vector3 pos)
    {
        GameObject spawnObj = GameObject.Instantiate(hazardPrefab, pos, Quaternion.identity);
        Hazard haz = spawnObj.GetComponent<Hazard>();
        if (haz != null)
        {
            // A copy is made so that spawned hazards do not share the spawner's array.
            haz.tags = new string[damageTags.Length];
            System.Array.Copy(damageTags, haz.tags, damageTags.Length);
        }
    }

    protected IEnumerator DelayedShowDangerPrompt(Vector3 pos)
    {
        // WaitForSeconds uses scaled time, whatever timeScaleType is set to.
        yield return new WaitForSeconds(dangerPromptDelay);

        SingletonResource<PromptManager>.Instance.CreateDangerPrompt(pos, null, 1.5f, true);
    }

    protected virtual void OnDrawGizmosSelected()
    {

        Gizmos.color = Color.white;
        // The line marks the x range within which a target triggers spawns.
        Gizmos.DrawLine(transform.position - Vector3.right * maxAggroRange, transform.position + Vector3.right * maxAggroRange);
        if(showDangerPrompt)
			Gizmos.DrawWireSphere(transform.position + dangerPromptOffset, 0.5f);
	}
}
