using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;

// Effect turns off particle systems and destroys itself if the source object despawns or is disabled
public class PlacedObjectEffect : MonoBehaviour
{
    public GameObject sourceObj;                // This is the source of the effect, as soon as this object despawns or is disabled the effect should despawn, or turn off particles, or play effect end animations

    public float destroyDelay = 1.0f;           // Effects may take a while to end, some may be immediate and not need a delay, but all prefabs should wait this long for the effect to destroy itself

    private bool disabling;                     // This is true once the source object is disabled or destroyed and we know to disable this effect

    // During update check for the source to be active, if it becomes disabled or destroyed disable and destroy this effect
    void Update()
    {
        if (!disabling)
        {
            // A destroyed or inactive source starts the fade once; the disabling flag stops a
            // second coroutine.
            if (sourceObj == null || !sourceObj.gameObject.activeSelf)
            {
                disabling = true;
                // Particles stop before the delay so emitted ones can finish while the object
                // waits to be destroyed.
                ParticleUtils.SetParticlesActive(gameObject, false, 2.0f);
                StartCoroutine(DelayedDestroy());
            }
        }
    }

    // Once the source is disabled or destroyed we set this disabling flag to true and wait for a delay before destroying this effect
    private IEnumerator DelayedDestroy()
    {
        yield return new WaitForSeconds(destroyDelay);

        Destroy(gameObject);
    }
}
