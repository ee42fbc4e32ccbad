/*
 * Groups effects under an action type, and a GameObject may carry several of these components. The
 * static CreateAllActionEffects finds the components on an object whose type matches, applies each
 * one's own throttle, and spawns the effects whose trigger matches.
 */
using UnityEngine;

public class CustomActionData : MonoBehaviour {


    /// <summary>
    /// LastActionType serves as a "none" value; other files use it to mean no custom action.
    /// </summary>
    public enum ActionDataType { Death, Spawn, Jump, Land, Run, DamagedLight, DamagedHeavy, Attack1, Attack2, Attack3, Custom1, Custom2, Custom3, PickupDeath, LastActionType };

    public ActionDataType actionType;

    public bool limitActionPlayback = false;
    public float limitActionTime = 0;
    float lastPlayTime = 0;

    public ActionEffectData[] effects;

    void Awake()
    {
        
    }

    /// <summary>
    /// Holds the components of the most recent GameObject only, so repeated calls for the same
    /// object skip GetComponents.
    /// </summary>
    static GameObject lastGameObject = null;
    static CustomActionData[] lastActionData = null;

    public static void CreateAllActionEffects(GameObject go, ActionDataType actionType, ActionEffectData.TriggerTime trigger, Transform t, 
                                              Vector3 offset = new Vector3(), Vector3 rotation = new Vector3(), bool allowGoreEffects = true)
    {
        CustomActionData[] actionDatas = null;

        if (go == lastGameObject)
        {
            actionDatas = lastActionData;
        }
        else
        {
            actionDatas = go.GetComponents<CustomActionData>();
        }

        lastGameObject = go;
        lastActionData = actionDatas;

        foreach (CustomActionData actionData in actionDatas)
        {
            if (actionData.actionType == actionType)
            {
                if (actionData.limitActionPlayback)
                {
                    // With limitActionTime 0.5 and a last play at 10.0, a call at 10.3 (diff 0.3)
                    // is skipped, while one at 10.6 plays and records 10.6. Because lastPlayTime
                    // starts at 0, calls within the first limitActionTime seconds of Time.time are
                    // skipped as well.
                    float diff = Time.time - actionData.lastPlayTime;

                    if (diff < actionData.limitActionTime)
                    {
                        // Only this component is throttled; the others that match still run.
                        continue;
                    }
                    else
                    {
                        actionData.lastPlayTime = Time.time;
                    }
                }

                foreach (ActionEffectData effect in actionData.effects)
                {                    
                    if (effect.trigger == trigger)
                    {
                        // The caller's allowGoreEffects is passed through to the gore check in
                        // ActionEffect.
                        ActionEffect.CreateActionEffect(effect, t, offset, rotation, allowGoreEffects);
                    }
                }
            }
        }
    }
}
