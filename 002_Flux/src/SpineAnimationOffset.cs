/*
 * Waits one frame, then sets the skeleton state's time scale and moves every track from 0 up to
 * the first empty one to timeOffset seconds.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineAnimationOffset : MonoBehaviour
{
    public float timeOffset = 0;
    public float timeScale = 1f;

    private IEnumerator Start()
    {
        // Wait one frame to start animation first.
        yield return null;
        var anim = GetComponent<SkeletonAnimation>();
        anim.state.TimeScale = timeScale;

        int i = 0;
        var trackEntry = anim.state.GetCurrent(i);
        // Stops at the first empty track index, so tracks after a gap are not changed.
        while( trackEntry != null )
        {
            trackEntry.Time = timeOffset;
            i++;
            trackEntry = anim.state.GetCurrent( i );
        }
    }
}
