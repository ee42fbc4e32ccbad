/*
 * During play, spawns barrelPrefab at throwRoot's position and rotation, then calls Throw on its
 * RollingBarrelHazard with the configured velocity. Nothing is spawned in edit mode.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Gameplay/Throw Rolling Barrel")]
[USequencerFriendlyName("Throw Rolling Barrel")]
public class ThrowRollingBarrelSequenceEvent : USEventBase
{
    public Transform throwRoot;
    public GameObject barrelPrefab;
    public Vector3 velocity = Vector3.zero;

    public override void FireEvent()
    {
        if(Application.isPlaying)
        {
            GameObject barrelObj = GameObject.Instantiate(barrelPrefab, throwRoot.position, throwRoot.rotation);
            // The prefab must carry a RollingBarrelHazard on its root object for Throw to be
            // reached.
            RollingBarrelHazard barrel = barrelObj.GetComponent<RollingBarrelHazard>();
            barrel.Throw(velocity);
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
