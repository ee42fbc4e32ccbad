/*
 * A destructible that launches a projectile when hit. Hits from Enemy-tagged sources, or with
 * CanHitDestructible false, are ignored. Otherwise projectilePrefab is spawned at spawnOffset
 * (rotated with this object), owned by the hitter, set to damage enemies and tossed along the hit
 * force. Chunks and a sound follow, and destroyOnSpawn removes this object.
 */
using UnityEngine;

public class ProjectileDestructible : Destructible
{
    public GameObject projectilePrefab;
    public bool destroyOnSpawn = true;

    public float throwSpeed = 25f; 
    public float throwUpSpeed = 1.5f; 
    public Vector3 spawnOffset = Vector3.zero;

    public override void OnDamaged(GameObject source, DamageData damageData)
    {
        if(source.CompareTag("Enemy") || damageData.CanHitDestructible == false)
            return;

        
        GameObject proj = GameObject.Instantiate(projectilePrefab, transform.position + transform.rotation * spawnOffset, Quaternion.identity) as GameObject;
        Projectile p = proj.GetComponent<Projectile>();

        p.source = source;
        p.DamageTag = "Enemy";
        p.enabled = true;
        p.dropOnStart = false;
        p.SetShadowsVisible(true);

        // The hit direction is scaled to throwSpeed and throwUpSpeed is added upward. With the
        // defaults, force (3,0,0) gives a toss of (25,1.5,0); a zero force gives only the upward
        // part.
        Vector3 toss = damageData.force.normalized * throwSpeed + Vector3.up * throwUpSpeed;
        p.Toss(toss);

        p.StartCoroutine(p.DelyedEnableRotator());

        if (damagedChunkType != ChunkType.None)
        {
            SpawnChunks(6, 10, GlobalUtils.GetChunkCount(damagedChunkType), damagedChunkPrefabs);
        }
        if (!string.IsNullOrEmpty(damagedSoundName))
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(damagedSoundName, transform);
        }
        if (destroyOnSpawn)
        {
            Destroy(gameObject);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position + transform.rotation * spawnOffset, 0.5f);
    }
}
