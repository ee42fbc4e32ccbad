/*
 * Sequencer event that picks one entry of objects at random, weighted by priority, and sets that
 * object's active state to activate.
 */
using System;
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Scale Tween To")]
[USequencerEvent("Object/Scale Tween To")]
public class SetRandomObjectActiveSequenceEvent : USEventBase
{
    public ObjectData[] objects;
    public bool activate = true;
    
    public override void FireEvent()
    {
        float totalPriority = 0;
        for (int i = 0; i < objects.Length; i++) {
            totalPriority += objects[i].priority;
        }

        float index = UnityEngine.Random.Range(0f, totalPriority);

        // Running sums of priority act as bucket edges. With priorities 1 and 3 the total is 4,
        // and a draw of 2.5 passes 1 and stops at 4, so the second object is chosen. An empty
        // array sets nothing.
        float thresh = 0;
        for (int i = 0; i < objects.Length; i++) {
            thresh += objects[i].priority;
            if (index <= thresh) {
                objects[i].gameObject.SetActive(activate);
                break;
            }
        }
    }

    public override void ProcessEvent(float deltaTime) { }
    public override void StopEvent() { }
    public override void UndoEvent() { }

    [System.Serializable]
    public class ObjectData
    {
        public GameObject gameObject;
        public float priority = 1;
    }
}
