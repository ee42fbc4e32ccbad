/*
 * Timer tagged with an effect type: Update adds elapsed time, Finished turns true once cooldown is
 * reached, and Refresh restarts it with a new duration.
 */
using UnityEngine;

public class EffectState
{
    public EffectStateType stateType;
    public float currentTime;
    public float cooldown = 1.0f;

    public EffectState(EffectStateType type, float time)
    {
        stateType = type;
        cooldown = time;
        currentTime = 0;
    }

    public void Refresh(float time)
    {
        cooldown = time;
        currentTime = 0;
    }

    public void Update(float dt)
    {
        currentTime += dt;
    }

    public bool Finished
    {
        // A cooldown of zero or less counts as finished at once, even before any Update.
        get { return currentTime >= cooldown; }
    }
}
