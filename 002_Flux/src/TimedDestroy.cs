/*
 * Removes its object after delay seconds on the chosen clock, despawning it to the named pool when
 * pooled and destroying it otherwise. OnSpawned restarts the count for reused objects.
 * Reset(newDelay) sets the elapsed time so that newDelay seconds remain: with delay 1, Reset(0.3)
 * starts the count at 0.7.
 */
using UnityEngine;

public class TimedDestroy : MonoBehaviour {

    public float delay = 1f;
    public TimeScaleType timeScaleType = TimeScaleType.Global;
    public bool isPooled = false;
    public string poolName = string.Empty;

    float currentTime;

    bool hasDespawned = false;

    void Update() {

        currentTime += TimeUtils.GetDeltaTime(timeScaleType);

        if (currentTime >= delay ) {
            if (isPooled && !hasDespawned) {
                PathologicalGames.PoolManager.Pools[poolName].Despawn(transform);
                hasDespawned = true;
            } else {
                Destroy(gameObject);
            }
        }
    }

    void OnSpawned () {
        currentTime = 0f;
        hasDespawned = false;
    }

    void Awake() {
    }

    public void Reset(float newDelay) {
        currentTime = delay - newDelay;
        hasDespawned = false;
    }

}
