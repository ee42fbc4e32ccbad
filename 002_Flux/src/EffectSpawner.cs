/*
 * Fires a named action, a custom action, or both on this object each time cooldown seconds of
 * globally scaled time pass.
 */
using UnityEngine;

public class EffectSpawner : MonoBehaviour
{
    public string effectName = string.Empty;
    public CustomActionData.ActionDataType effectAction = CustomActionData.ActionDataType.LastActionType;
    public float cooldown = 1.0f;

    private float currentTime;

    private void Update()
    {
        currentTime += TimeUtils.GetDeltaTime(TimeScaleType.Global);

        if (currentTime >= cooldown)
        {
            // Resetting to zero drops any overshoot: with cooldown 1, a total of 1.01 starts the
            // next cycle at 0, not 0.01.
            currentTime = 0;

            if(!string.IsNullOrEmpty(effectName))
            {
                // The named action is skipped when effectName is null or empty.
                NamedActionData.CreateAllActionEffects(gameObject, effectName, ActionEffectData.TriggerTime.Start, transform, false, new Vector3(), new Vector3(), true);            
            }

            // LastActionType marks no custom action, so nothing is sent through CustomActionData.
            if(effectAction != CustomActionData.ActionDataType.LastActionType)
            {
                CustomActionData.CreateAllActionEffects(gameObject, effectAction, ActionEffectData.TriggerTime.Start, transform, new Vector3(), new Vector3(), true);
            }
        }
    }
}
