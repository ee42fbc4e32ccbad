using UnityEngine;


/// <summary>
/// Steps a projectile spawner's aim through targetPoints in order, wrapping to the first after the
/// last, and moves itself onto the ground under each point.
/// </summary>
public class FixedListTarget : MonoBehaviour
{
	public bool limitToCameraBounds;
	public float cameraBoundsPadding = 1.0f;
	public ProjectileSpawner projectileSpawner;
    //Can set specific points for the spawner to check and then pick from.
    public Transform[] targetPoints;

    private int currentIndex = 0;
    /// <summary>
    /// Picks the first target at once so the spawner has an aim before its first shot.
    /// </summary>
    void Start()
    {
        PickNewTarget();

        //Whenever the projectile spawner fires we want to pick a new location. 
        if (projectileSpawner != null)
            projectileSpawner.OnArrowFired += PickNewTarget;
    }

    /// <summary>
    /// Enables the spawner only while at least one player is within maxAggroRange of it on the x
    /// axis; with no players it stays disabled.
    /// </summary>
    void Update()
    {
        //The spawner is only active while a player is in range.
        bool add = false;
        for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
        {
		    GameObject player = AIBlackboard.Instance.Players[i];
		    float maxDist = projectileSpawner.maxAggroRange;
		    float minPos = projectileSpawner.transform.position.x - maxDist;
		    float maxPos = projectileSpawner.transform.position.x + maxDist;
		    if (player.transform.position.x >= minPos && player.transform.position.x <= maxPos) 
            {
			    add = true;
		    }
	    }
	    projectileSpawner.enabled = add;
    }
    /// <summary>
    /// Picks the next of the fixed target points in order and moves the target onto the ground below it.
    /// </summary>
    public void PickNewTarget()
    {
        // A disabled component leaves the aim where it is and does not advance the index.
        if (!this.enabled)
            return;

        if (targetPoints.Length > 0)
        {
            Transform target = targetPoints[currentIndex];

            RaycastHit hit;

            // Finds ground up to 100 units below the point; if nothing is hit the aim stays put
            // but the index still advances.
            if (Physics.Raycast(target.position, -Vector3.up, out hit, 100.0f, Physics.DefaultRaycastLayers))
            {
                Vector3 newPos = Vector3.zero;
                if (NavUtils.Cast(hit.point + Vector3.up, hit.point - Vector3.up * 5.0f, int.MaxValue, 0.25f, out newPos))
                {
                    transform.position = newPos;
                    for (int i = 0; i < projectileSpawner.spawnOffsets.Length; i++)
                    {
                        // Only x and z are redirected so each offset keeps its own height; for
                        // example, spawner x 10 and target x 14 give offset x 4.
                        projectileSpawner.spawnOffsets[i].x = newPos.x - projectileSpawner.transform.position.x;
                        projectileSpawner.spawnOffsets[i].z = newPos.z - projectileSpawner.transform.position.z;
                    }
                }

            }

            // The index advances whether or not the ground cast succeeded, so a point with no
            // ground is skipped, not retried.
            currentIndex++;


            if (currentIndex >= targetPoints.Length)
                currentIndex = 0;
        }
    }
    void OnDrawGizmosSelected()
    {

        if (targetPoints != null && targetPoints.Length > 0)
            for (int i = 0; i < targetPoints.Length; i++)
                Gizmos.DrawWireSphere(targetPoints[i].position, 0.5f);
    }
}
