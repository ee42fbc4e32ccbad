/*
 * Enables or disables one component after delay seconds of unscaled time, so it still fires when
 * the time scale is zero, then removes itself.
 */
using UnityEngine;

public class TimedSetComponentActive : MonoBehaviour
{
    public float delay = 1f;
    public MonoBehaviour component;
	public bool setEnabled = true;

    float currentTime;

    void OnSpawned()
    {
        currentTime = 0f;
    }

    void Update() 
    {
        currentTime += Time.unscaledDeltaTime;

        if (currentTime >= delay ) 
        {
            component.enabled = setEnabled;
            Destroy(this);
        }
    }

}
