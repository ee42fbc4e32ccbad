/*
 * On each enable, stops the sequence if it is playing, then plays it.
 */
using UnityEngine;
using WellFired;

public class PlaySequenceOnEnable : MonoBehaviour {

    public USSequencer sequence;

    private void OnEnable()
    {
        if (sequence.IsPlaying)
            sequence.Stop();
        sequence.Play();
    }
}
