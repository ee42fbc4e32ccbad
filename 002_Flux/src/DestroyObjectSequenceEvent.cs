/*
 * When fired, destroys the assigned GameObject. If delay is positive the destruction happens after
 * delay seconds, otherwise at once. A null obj is ignored.
 */
using UnityEngine;
using System;
using WellFired;

[USequencerEvent("Object/Destroy Object")]
[USequencerFriendlyName("Destroy Object")]
public class DestroyObjectSequenceEvent : USEventBase 
{
    public GameObject obj;
    public float delay = 0f;

    public override void FireEvent()
    {
        if (obj != null)
        {
            if (delay > 0f)
            {
                GameObject.Destroy(obj, delay);
            }
            else
            {
                GameObject.Destroy(obj);
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }
}
