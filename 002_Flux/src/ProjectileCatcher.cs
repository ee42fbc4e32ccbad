/*
 * Replaces a projectile that hits this object with a stuck copy. The projectile is destroyed, and
 * stuckPrefab is spawned at a random point inside a box of spawnWidth by spawnHeight centred on
 * transform.position plus spawnCenter. The copy gets a TimedDespawner and is parented under
 * stuckParent when one is set. The editor gizmo draws the same box.
 */
using UnityEngine;

public class ProjectileCatcher : MonoBehaviour
{
    public GameObject stuckPrefab;
    public Transform stuckParent;
    public float spawnRotationRange;
    public float spawnWidth = 1f;
    public float spawnHeight = 1f;
    public Vector3 spawnCenter = Vector3.zero;
    public Vector3 spawnRotation = Vector3.zero;

    public virtual void OnProjectileHit(Projectile projectile)
    {
        Destroy(projectile.gameObject);
        Vector3 pos = transform.position + spawnCenter;
        // Offsets are centred on the box: with spawnWidth 1, the X offset falls between -0.5 and
        // 0.5. spawnHeight sets the Y offset the same way, and Z is never randomised.
        pos += Vector3.right * Random.Range(-spawnWidth * 0.5f, spawnWidth * 0.5f);
        pos += Vector3.up * Random.Range(-spawnHeight * 0.5f, spawnHeight * 0.5f);
        // The random roll about Z lies within plus or minus spawnRotationRange degrees and is
        // applied in the frame of the spawnRotation base; a range of 0 gives the base rotation
        // exactly.
        GameObject stuckEffect = Instantiate(stuckPrefab, pos, Quaternion.Euler(spawnRotation) * Quaternion.Euler(0, 0, Random.Range(-spawnRotationRange, spawnRotationRange))) as GameObject;
        TimedDespawner despawner = stuckEffect.GetComponent<TimedDespawner>();
        // A despawner already on the prefab is reused, otherwise one is added; either way its
        // settings are overwritten below.
        if(despawner == null)
        {
            despawner = stuckEffect.AddComponent<TimedDespawner>();
        }
        despawner.autoFindBlinkRenderers = true;
        despawner.delay = 2;
        if(stuckParent != null)
        {
            stuckEffect.transform.parent = stuckParent;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(transform.position + spawnCenter, new Vector3(spawnWidth, spawnHeight, 0.25f));
    }
}
