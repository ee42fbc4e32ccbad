/*
 * Moves the chosen local axes along a sine wave in world-scaled time, writing offset + sin(time ×
 * speed) × range as the absolute coordinate.
 */
using UnityEngine;

public class SineBob : MonoBehaviour
{
    public float range = 1;
    public float speed = 1;
    public float offset = 0;
    public bool moveX = false;
    public bool moveY = true;
    public bool moveZ = false;

    float currentTime;

    private void Update()
    {
        currentTime += TimeUtils.GetDeltaTime( TimeScaleType.World );
        float ran = offset + Mathf.Sin( currentTime * speed ) * range;

        // Axes that are not selected keep their current value.
        Vector3 newPos = transform.localPosition;
        if( moveX )
            newPos.x = ran;
        if( moveY )
            newPos.y = ran;
        if( moveZ )
            newPos.z = ran;
        transform.localPosition = newPos;
    }
}
