/*
 * Stores an action name, its effects and an optional linked action name. CreateAllActionEffects
 * finds each NamedActionData on the object whose actionName matches, or on its children too when
 * isRecursive is set. For each match it creates the effects whose trigger matches, then repeats
 * the search for that component's linkActionName with the same arguments.
 */
using UnityEngine;

public class NamedActionData : MonoBehaviour
{
    public string actionName = string.Empty;
    public string linkActionName = string.Empty;
    public ActionEffectData[] effects;

    public static void CreateAllActionEffects(GameObject go, string name, ActionEffectData.TriggerTime trigger, Transform t, bool isRecursive = false, Vector3 offset = default(Vector3), Vector3 rotation = default(Vector3), bool allowGoreEffects = true)
    {
        // GetComponentsInChildren includes the object itself, so the recursive search is a
        // superset of the plain one.
        NamedActionData[] nadCompList = isRecursive ? go.GetComponentsInChildren<NamedActionData>() : go.GetComponents<NamedActionData>();

        for (int i = 0; i < nadCompList.Length; ++i)
        {
            // Several components may share a name, and every match is processed in component
            // order.
            if (nadCompList[i].actionName == name)
            {
                for (int j = 0; j < nadCompList[i].effects.Length; ++j)
                {
                    if (nadCompList[i].effects[j].trigger == trigger)
                    {
                        ActionEffect.CreateActionEffect(nadCompList[i].effects[j], t, offset, rotation, allowGoreEffects);
                    }
                }

                if (!string.IsNullOrEmpty(nadCompList[i].linkActionName))
                {
                    // Linked actions pass on the caller's gore setting, and a
                    // link chain that loops back never ends.
                    CreateAllActionEffects(go, nadCompList[i].linkActionName, trigger, t, isRecursive, offset, rotation, allowGoreEffects);
                }
            }
        }
    }
}
