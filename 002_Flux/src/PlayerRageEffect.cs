using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;

/// <summary>
/// Tracks the hero's centre of mass, stops emitting after disableTime, and destroys itself
/// destroyTime later.
/// </summary>
public class PlayerRageEffect : MonoBehaviour
{
    public ParticleSystem[] childSystems;   // This is an array of all child particle systems

    public float disableTime = 1.0f;        // This is how long it takes the effect to disable and stop emitting particles
    public float destroyTime = 2.0f;        // This is how long it takes after the effect transitions to being disabled to destroy itself and the object it is attached to

    public Vector3 offset = Vector3.zero;   // Offset from the character's position to place the particle effects

    public HeroBrain sourceBrain;

    // When the object starts wait for duration time and then disable all child particle system emitters
    private IEnumerator Start()
    {
        // Emission stops at disableTime and destruction follows destroyTime later, three seconds
        // in all with defaults.
        yield return new WaitForSeconds(disableTime);

        for (int i = 0; i < childSystems.Length; ++i)
        {
            var emission = childSystems[i].emission;
            emission.enabled = false;
        }

        yield return new WaitForSeconds(destroyTime);

        Destroy(gameObject);
    }

    void Update()
    {
        transform.position = sourceBrain.centerOfMass.transform.position + offset;
    }
}
