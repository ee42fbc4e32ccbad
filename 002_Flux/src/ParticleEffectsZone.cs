/*
 * Turns a set of particle effect objects on while tagged objects are inside this trigger and fades
 * them off when none remain. Trigger callbacks add the object to targets and reset a 0.1 s hold.
 * Update switches the effects by whether targets is non-empty, then runs the hold down in world
 * time and clears the list when it lapses. wasActive holds the current state, so each switch
 * happens once per transition.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleEffectsZone : MonoBehaviour
{
    public string tagFilter = string.Empty;
    public GameObject[] effects;

    private List<GameObject> targets = new List<GameObject>();
    private float clearTime = 0f;
    private bool wasActive;

    private void OnDisable()
    {
        for (int i = 0; i < effects.Length; i++)
        {
            ParticleUtils.SetParticlesActive(effects[i], false, 2f);
        }

        wasActive = false;
    }

    /// <summary>
    /// Enabling only marks the effects active without touching them. With nobody inside, the next
    /// Update therefore takes the fade-off path.
    /// </summary>
    private void OnEnable()
    {
        wasActive = true;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.CompareTag(tagFilter))
        {
            if (!targets.Contains(collider.gameObject))
            {
                targets.Add(collider.gameObject);
            }
            // Stay keeps refreshing the hold while contact lasts. After the object leaves, the
            // list empties within about 0.1 s of world time.
            clearTime = 0.1f;
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if (collider.gameObject.CompareTag(tagFilter))
        {
            if (!targets.Contains(collider.gameObject))
            {
                targets.Add(collider.gameObject);
            }
            clearTime = 0.1f;
        }
    }

    void Update()
    {
        if (targets.Count > 0)
        {
            if (!wasActive)
            {
                for (int i = 0; i < effects.Length; i++)
                {
                    effects[i].SetActive(true);
                    ParticleUtils.SetParticlesActive(effects[i], true, 2f);
                }
                wasActive = true;
            }
        }
        else
        {
            if (wasActive)
            {
                // Disable once
                for (int i = 0; i < effects.Length; i++)
                {
                    ParticleUtils.SetParticlesActive(effects[i], false, 2f);
                }
                wasActive = false;
            }
        }

        clearTime -= TimeUtils.GetDeltaTime(TimeScaleType.World);
        if (clearTime <= 0f)
        {
            targets.Clear();
        }
    }
}
