using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using Spine.Unity;
using Spine;

/// <summary>
/// Follows the hero's centre of mass, optionally spawns a tendril per bone follower on the rage
/// object, then stops emission and destroys itself.
/// </summary>
public class PlayerLifestealEffect : MonoBehaviour
{
    public ParticleSystem[] childSystems;   // This is an array of all child particle systems

    public GameObject tendrilPrefab;
    public bool tendrilPrefabIsPooled;
    public string tendrilPrefabPool = string.Empty;

    public float disableTime = 1.0f;        // This is how long it takes the effect to disable and stop emitting particles
    public float destroyTime = 2.0f;        // This is how long it takes after the effect transitions to being disabled to destroy itself and the object it is attached to

    public Vector3 offset = Vector3.zero;   // Offset from the character's position to place the particle effects

    public HeroBrain sourceBrain;
    
    // When the object starts wait for duration time and then disable all child particle system emitters
    private IEnumerator Start()
    {
        if (tendrilPrefab != null)
        {
            // Inactive children are included so every bone follower on the rage object gets a
            // tendril.
            BoneFollower[] bfComps = sourceBrain.rageFullObject.GetComponentsInChildren<BoneFollower>(true);

            for (int i = 0; i < bfComps.Length; ++i)
            {
                Bone b = sourceBrain.heroAnimation.spineAnimation.Skeleton.FindBone(bfComps[i].boneName);

                // Spine x is subtracted along the object's right axis, so bone positions are
                // mirrored in x relative to the animated object.
                Vector3 bonePos = sourceBrain.animatedObject.position - sourceBrain.animatedObject.rotation * Vector3.right * b.worldX + sourceBrain.animatedObject.rotation * Vector3.up * b.WorldY;

                GameObject go = null;
                if (tendrilPrefabIsPooled)
                {
                    // Spawned 0.1 units toward the camera along negative z so it draws in front of
                    // the body.
                    go = PoolManager.Pools[tendrilPrefabPool].Spawn(tendrilPrefab, bonePos - Vector3.forward * 0.1f, Quaternion.identity).gameObject;
                }
                else
                {
                    go = Instantiate(tendrilPrefab, bonePos - Vector3.forward * 0.1f, Quaternion.identity) as GameObject;
                }

                // The tendril prefab must carry a BoneFollower; its settings are copied from the
                // matching follower.
                BoneFollower bf = go.GetComponent<BoneFollower>();

                bf.skeletonRenderer = bfComps[i].skeletonRenderer;
                bf.bone = bfComps[i].bone;
                bf.boneName = bfComps[i].boneName;
                bf.rotationOffset = bfComps[i].rotationOffset;
                bf.localOffset = bfComps[i].localOffset;
                bf.worldOffset = bfComps[i].worldOffset;
            }
        }

        // Total lifetime is disableTime plus destroyTime; with defaults, one second of emission
        // then two more before destroy.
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
        // Follows every frame, so sourceBrain must outlive this effect.
        transform.position = sourceBrain.centerOfMass.transform.position + offset;
    }
}
