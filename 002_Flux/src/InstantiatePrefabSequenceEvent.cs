/*
 * Instantiates a fresh copy of a prefab when fired, positioned and rotated by offsets relative to
 * an optional transform; a null prefab does nothing.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Instantiate Prefab")]
[USequencerEvent("Object/Instantiate Prefab")]
public class InstantiatePrefabSequenceEvent : USEventBase
{
    public GameObject prefab;
    public Transform relativeTransform;
    public Vector3 offsetPosition = Vector3.zero;
    public Vector3 offsetRotation = Vector3.zero;

    public override void FireEvent()
    {
        if (prefab != null)
        {
            var pos = relativeTransform == null ? 
                offsetPosition : relativeTransform.position + relativeTransform.rotation * offsetPosition;
            // The offset rotation is multiplied on the left, so it turns about world axes on top
            // of the transform's rotation.
            var rot = relativeTransform == null ? 
                Quaternion.Euler(offsetRotation) : Quaternion.Euler(offsetRotation) * relativeTransform.rotation;
            var go = GameObject.Instantiate(prefab,
                pos,
                rot
            ) as GameObject;
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
        
    }
}
