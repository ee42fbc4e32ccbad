/*
 * Runs two timers on one clock: after particleDisableDelay, particles are switched off every
 * frame, and after delay the object is despawned to its pool or destroyed. Giving delay the larger
 * value lets the particles fade before removal. Reset(newDelay) leaves newDelay seconds until
 * removal, and OnSpawned zeroes the clock for pooled reuse.
 */
using UnityEngine;

public class TimedParticleDisableAndDestroy : MonoBehaviour
{
    public float delay = 1f;
    public float particleDisableDelay = 1f;
    public TimeScaleType timeScaleType = TimeScaleType.Global;
    public bool isPooled = false;
    public string poolName = string.Empty;

    float currentTime;

    void Update() 
    {
        currentTime += TimeUtils.GetDeltaTime(timeScaleType);

        if (currentTime >= particleDisableDelay ) 
        {
            ParticleUtils.SetParticlesActive(gameObject, false);
        }

        if (currentTime >= delay ) 
        {
            if (isPooled) 
            {
                PathologicalGames.PoolManager.Pools[poolName].Despawn(transform);
            } 
            else 
            {
                Destroy(gameObject);
            }
        }
    }

    void OnSpawned ()
    {
        currentTime = 0f;
    }

    public void Reset(float newDelay)
    {
        currentTime = delay - newDelay;
    }
}
