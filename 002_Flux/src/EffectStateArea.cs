/*
 * Every randomly timed interval, this scans a sphere for colliders on the listed layers. For each
 * hit whose DamageZone is enabled and whose source carries one of the listed tags, it adds every
 * configured effect state, with the shared cooldown, to the source's EffectStateController. After
 * each scan the timer restarts and a new interval is picked between updateRateMin and
 * updateRateMax. Component lookups are cached per collider, including null results, so a collider
 * lacking a component is never queried again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PathologicalGames;

public class EffectStateArea : MonoBehaviour
{
    public string[] layers = { "DamageTrigger" };

    public Vector3 offset = Vector3.zero;
    public float radius = 1.0f;
    public float updateRateMin = 0.033f;
    public float updateRateMax = 0.033f;

    public float cooldown = 1.0f;

    public string[] tags;
    public EffectStateType[] stateTypes;

    /// <summary>
    /// Built once in Awake from the layer names, with one bit set per name.
    /// </summary>
    private int layerMask = 0;
    private Dictionary<Collider, DamageZone> damageZoneDict = new Dictionary<Collider, DamageZone>(16);
    private Dictionary<Collider, EffectStateController> controllerDict = new Dictionary<Collider, EffectStateController>(16);
    /// <summary>
    /// OverlapSphereNonAlloc writes at most this buffer's length, so a scan handles no more than 4
    /// overlapping colliders.
    /// </summary>
    private Collider[] hitColliders = new Collider[4];

    private float currentTime;
    private float currentRate;

    public float Radius
    {
        get
        {
            // The radius is scaled by the average of the three local scale axes. For example,
            // radius 1 with scale (2, 1, 3) gives (2 + 1 + 3) / 3 = 2.
            return radius * (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 3.0f;
        }
    }

    void Awake()
    {
        for (int i = 0; i < layers.Length; ++i)
        {
            layerMask |= 1 << LayerMask.NameToLayer(layers[i]);
        }

        // The first scan waits a random interval too, so areas spawned together don't all scan on
        // the same frame when the min and max differ.
        currentRate = UnityEngine.Random.Range(updateRateMin, updateRateMax);
    }

    void Update()
    {
        currentTime += Time.deltaTime;

        if (currentTime >= currentRate)
        {
            int numHit = Physics.OverlapSphereNonAlloc(transform.position + offset, Radius, hitColliders, layerMask);
            for (int i = 0; i < numHit; ++i)
            {
                DamageZone dz = null;

                // A missing DamageZone is cached as null as well, so later scans skip GetComponent
                // for that collider.
                if (!damageZoneDict.TryGetValue(hitColliders[i], out dz))
                {
                    dz = hitColliders[i].GetComponent<DamageZone>();
                    damageZoneDict[hitColliders[i]] = dz;
                }

                if (dz != null && dz.enabled && dz.source != null)
                {
                    bool found = false;
                    // An empty tags array matches nothing, so no states are added.
                    for (int j = 0; j < tags.Length; ++j)
                    {
                        if (dz.source.CompareTag(tags[j]))
                        {
                            found = true;
                        }
                    }

                    if (found)
                    {
                        EffectStateController esc = null;

                        // This cache is keyed by the hit collider rather than by the zone's
                        // source, so each collider remembers the controller of the source it had
                        // at first lookup.
                        if (!controllerDict.TryGetValue(hitColliders[i], out esc))
                        {
                            esc = dz.source.GetComponent<EffectStateController>();
                            controllerDict[hitColliders[i]] = esc;
                        }

                        if (esc != null)
                        {
                            for (int k = 0; k < stateTypes.Length; ++k)
                            {
                                // If the controller already holds this state type, it refreshes
                                // that entry instead of adding a second one.
                                esc.AddEffectState(stateTypes[k], cooldown);
                            }
                        }
                    }
                }
            }

            // The timer is set to zero rather than reduced by the interval, so any time past the
            // interval is dropped.
            currentTime = 0.0f;
            currentRate = UnityEngine.Random.Range(updateRateMin, updateRateMax);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position + offset, Radius);
    }
}
