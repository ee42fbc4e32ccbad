/*
 * Lets a trigger fire at most once per cooldown, measured in the chosen time scale. The timer
 * starts full, so the first check passes.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Filters/Cooldown")]
public class CooldownTriggerFilter : TriggerFilter
{
    public TimeScaleType timeScaleType = TimeScaleType.Global;

    public float cooldown = 2f;

    private float currentTime;

    public override bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
    {
        if (currentTime >= cooldown)
        {
            // Only a successful check resets the timer, so checks that are blocked don't lengthen
            // the wait.
            currentTime = 0f;
            return true;
        }

        return false;
    }

    void Awake()
    {
        currentTime = cooldown;
    }

    void Update()
    {
        currentTime += TimeUtils.GetDeltaTime(timeScaleType);
    }
}
