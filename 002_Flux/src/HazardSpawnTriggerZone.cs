/*
 * Spawns hazard prefabs on the ground under tagged objects while they stay in this trigger volume.
 * Trigger callbacks record or refresh each tagged transform in a list together with an age timer.
 * Update ages the entries and drops any that are destroyed or unseen for over half a second. While
 * entries exist, a world-time cooldown runs. Each time it elapses, one recorded object is picked
 * at random, and a chance roll plus a ground cast decide whether a hazard, optionally with a
 * delayed danger prompt, is placed. Every attempt counts toward spawnCount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HazardSpawnTriggerZone : MonoBehaviour
{
    public string tagFilter = string.Empty;
    public GameObject hazardPrefab;
    /// <summary>
    /// A negative value removes the limit. Otherwise at most this many attempts are made over the
    /// component's life, because currentCount is only ever incremented.
    /// </summary>
    public int spawnCount = 1;
    public float spawnCooldown = 1f;
    /// <summary>
    /// Checked as Random.value &lt; spawnChance on each attempt, so 0 disables placement.
    /// </summary>
    public float spawnChance = 1f;
    public bool showDangerPrompt = false;
    public float dangerPromptDelay = 0f;
    public Vector3 dangerPromptOffset = Vector3.zero;
    /// <summary>
    /// Copied element by element into each spawned Hazard, so each hazard gets its own array.
    /// </summary>
    public string[] damageTags;

    private int currentCount;
    /// <summary>
    /// Starts at spawnCooldown in Awake, so the first attempt happens on the first frame a tracked
    /// object is present.
    /// </summary>
    private float currentTime;

    private struct TriggerObject
    {
        public Transform transform;
        public float time;
    }
    /// <summary>
    /// Holds the tracked transforms with seconds since each was last seen. The entries are structs,
    /// so an update copies an entry out, changes it, and writes it back.
    /// </summary>
    List<TriggerObject> triggers = new List<TriggerObject>();

    public void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.CompareTag(tagFilter))
        {
            AddTriggerObject(collider.transform);
        }
    }

    public void OnTriggerStay(Collider collider)
    {
        if (collider.gameObject.CompareTag(tagFilter))
        {
            AddTriggerObject(collider.transform);
        }
    }

    private bool HasTriggerObject(Transform t)
    {
        for (int i = 0; i < triggers.Count; i++)
        {
            if (triggers[i].transform == t)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Re-entering or staying resets an existing entry's age to zero instead of adding a duplicate,
    /// so each transform appears at most once.
    /// </summary>
    private void AddTriggerObject(Transform t)
    {
        for (int i = 0; i < triggers.Count; i++)
        {
            if (triggers[i].transform == t)
            {
                TriggerObject temp = triggers[i];
                temp.time = 0f;
                triggers[i] = temp;
                return;
            }
        }
        TriggerObject triggerObject = new TriggerObject();
        triggerObject.transform = t;
        triggerObject.time = 0f;
        triggers.Add(triggerObject);
    }

    private void RemoveTriggerObject(Transform t)
    {
        for (int i = 0; i < triggers.Count; i++)
        {
            if (triggers[i].transform == t)
            {
                triggers.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Ages entries by unscaled time, so pause or slow motion doesn't delay their expiry. An entry
    /// goes when its transform is destroyed or its age passes oldTime, which is 0.5 s by default,
    /// meaning about half a second with no trigger callback.
    /// </summary>
    private void UpdateTriggerObjects(float oldTime = 0.5f)
    {
        int i = 0;
        while (i < triggers.Count)
        {
            if (triggers[i].transform == null || triggers[i].time > oldTime)
            {
                triggers.RemoveAt(i);
                continue;
            }

            TriggerObject triggerObject = triggers[i];
            triggerObject.time += Time.unscaledDeltaTime;
            triggers[i] = triggerObject;
            i++;
        }
    }

    // Use this for initialization
    void Awake()
    {
        currentTime = spawnCooldown;
    }

    // Update is called once per frame
    void Update()
    {
        // Update object cooldowns to remove old objects
        bool doUpdate = false;
        // The cooldown advances only on frames that began with entries. It is not reset when the
        // zone empties.
        if (triggers.Count > 0)
        {
            UpdateTriggerObjects();
            doUpdate = true;
        }

        if (doUpdate)
        {
            if (spawnCount < 0 || currentCount < spawnCount)
            {
                // Update cooldown time and check for burst event
                currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
                // Example: with spawnCooldown 1 at 60 fps of world time, an attempt happens
                // roughly every 60 frames of presence. Any overshoot past the cooldown is
                // discarded when the timer resets.
                if (currentTime >= spawnCooldown)
                {
                    // The integer Random.Range excludes its upper bound, so any index in the list
                    // can be picked.
                    Transform t = triggers[Random.Range(0, triggers.Count)].transform;
                    Vector3 groundPoint = Vector3.zero;
                    // An attempt places a hazard with spawnChance, and only when the downward cast
                    // from 1 above to 5 below the target hits.
                    if (Random.value < spawnChance && NavUtils.Cast(t.position + Vector3.up, t.position - Vector3.up * 5f, int.MaxValue, 1f, out groundPoint))
                    {
                        if (showDangerPrompt)
                        {
                            // The prompt appears dangerPromptDelay scaled seconds later, at the
                            // ground point plus dangerPromptOffset.
                            StartCoroutine(DelayedShowDangerPrompt(groundPoint + dangerPromptOffset));
                        }
                        GameObject hazard = (GameObject)Instantiate(hazardPrefab, groundPoint, Quaternion.identity);

                        Hazard hz = hazard.GetComponent<Hazard>();
                        if (hz != null)
                        {
                            hz.tags = new string[damageTags.Length];
                            System.Array.Copy(damageTags, hz.tags, damageTags.Length);
                        }
                    }

                    // The attempt counts and the cooldown restarts even when the chance roll or
                    // the ground cast failed.
                    currentCount++;
                    currentTime = 0f;
                }
            }
        }
    }

    protected IEnumerator DelayedShowDangerPrompt(Vector3 pos)
    {
        yield return new WaitForSeconds(dangerPromptDelay);

        SingletonResource<PromptManager>.Instance.CreateDangerPrompt(pos, null);
    }
}
