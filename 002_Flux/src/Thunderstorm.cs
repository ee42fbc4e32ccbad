/*
 * Flashes the camera at random intervals. A countdown drawn between minWaitTime and maxWaitTime
 * shrinks by world-scaled delta time; at zero it is redrawn and the flash fires.
 */
using UnityEngine;

public class Thunderstorm : MonoBehaviour
{
    public float minWaitTime = 5;
    public float maxWaitTime = 10;

    private float currentTime;

    private void Start()
    {
        currentTime = Random.Range(minWaitTime, maxWaitTime);
    }

    void Update()
    {
        currentTime -= TimeUtils.GetDeltaTime(TimeScaleType.World);
        if (currentTime <= 0)
        {
            currentTime = Random.Range(minWaitTime, maxWaitTime);
            
            if (CameraSystem.Instance != null)
            {
                CameraSystem.Instance.Flash(string.Empty);
            }
        }
    }
}
