/*
 * On each enable, stops the assigned sequence and then plays it.
 */
using UnityEngine;
using Flux;

public class PlayFSequenceOnEnable : MonoBehaviour {
    public FSequence sequence;

    void OnEnable()
    {
        sequence.Stop(true);
        sequence.Play();
    }


}
