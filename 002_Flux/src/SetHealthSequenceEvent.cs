/*
 * Sequencer event that writes a fixed health value to the Vitals component on the affected object,
 * and leaves objects without Vitals untouched.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Health")]
[USequencerEvent("Gameplay/Set Health")]
public class SetHealthSequenceEvent : USEventBase
{
    public float health = 100;

    public override void FireEvent()
    {
        Vitals vitals = AffectedObject.GetComponent<Vitals>();
        if (vitals != null) {
            vitals.Health = health;
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
