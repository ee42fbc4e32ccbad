/*
 * Waits until the rigidbody sleeps (but no earlier than 0.1 seconds) or until maxTime passes. It
 * then hands the object to a TimedDespawner with blinking renderers and removes itself.
 */
using UnityEngine;

public class DismemberDespawner :  MonoBehaviour
{
    private Rigidbody rigidbody;
    private bool despawning;
    private float currentTime;

    /// <summary>
    /// Zero or a negative value turns off the forced timeout, so only sleeping triggers the
    /// handoff.
    /// </summary>
    public float maxTime = -1;
    public TimeScaleType timeScaleType = TimeScaleType.Enemy;

	// Use this for initialization
	private void Start () 
	{
        rigidbody = this.GetComponent<Rigidbody>();
    }
	
	void Update ()
	{
        bool forceSpawn = false;

        currentTime += TimeUtils.deltaTime;

        if (maxTime > 0)
        {
            if (currentTime >= maxTime)
                forceSpawn = true;
        }

        // The 0.1-second minimum stops a body that is asleep on its first frames from despawning
        // at once.
        if (!despawning &&  (forceSpawn || (rigidbody.IsSleeping() && currentTime >= 0.1f)))
        {
            TimedDespawner despawner = this.gameObject.AddComponent<TimedDespawner>();
            despawner.delay = 0.1f;
            despawner.autoFindBlinkRenderers = true;
            despawner.timeScaleType = timeScaleType;

            // Only this component is destroyed, so the handoff happens once and the TimedDespawner
            // keeps running.
            Destroy(this);
        }
    }

}
