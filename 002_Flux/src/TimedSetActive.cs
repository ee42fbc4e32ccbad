/*
 * After delay seconds on the chosen clock, enemy time by default, sets every listed object active
 * or inactive and then removes itself. With destroyComponent off it keeps applying that state
 * every frame. OnSpawned restarts the count.
 */
using UnityEngine;

public class TimedSetActive : MonoBehaviour
{
    public float delay = 1f;
    public TimeScaleType timeScaleType = TimeScaleType.Enemy;
    public bool setEnabled = true;
    public bool destroyComponent = true;
    public GameObject[] objects;

    float currentTime;

    public void OnSpawned()
    {
        currentTime = 0f;
    }

    void Update() 
    {
        currentTime += TimeUtils.GetDeltaTime(timeScaleType);

        if (currentTime >= delay ) 
        {
            for (int i = 0; i < objects.Length; ++i)
            {
                objects[i].SetActive(setEnabled);
            }

            if (destroyComponent)
                Destroy(this);
        }
    }
}
