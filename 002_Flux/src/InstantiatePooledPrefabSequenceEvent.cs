/*
 * Spawns a prefab from a named pool when fired, placed by offsets relative to an optional
 * transform, and restarts its sprite animation.
 */
using UnityEngine;
using WellFired;
using PathologicalGames;

[USequencerFriendlyName("Instantiate Pooled Prefab")]
[USequencerEvent("Object/Instantiate Pooled Prefab")]
public class InstantiatePooledPrefabSequenceEvent : USEventBase
{
    public GameObject prefab;
    public Transform relativeTransform;
    public string poolName = string.Empty;
    public Vector3 offsetPosition = Vector3.zero;
    public Vector3 offsetRotation = Vector3.zero;

    public override void FireEvent()
    {
        if (prefab != null)
        {
            // The offset is rotated by the transform but not scaled, e.g. a transform at (2, 0, 0)
            // turned 90 degrees about Y with offset (1, 0, 0) gives (2, 0, -1); with no transform
            // the offset is the world position.
            var pos = relativeTransform == null ?
        offsetPosition : relativeTransform.position + relativeTransform.rotation * offsetPosition;
            var rot = relativeTransform == null ?
        Quaternion.Euler(offsetRotation) : Quaternion.Euler(offsetRotation) * relativeTransform.rotation;
            var go = PoolManager.Pools[poolName].Spawn(prefab,
                pos,
                rot
            );
            // A pooled object can be a reused one, so its first child animator is reset to its
            // first frame before playing.
            var anim = go.GetComponentInChildren<tk2dSpriteAnimator>();
            if (anim != null)
            {
                anim.StopAndResetFrame();
                anim.Play();
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }
}
