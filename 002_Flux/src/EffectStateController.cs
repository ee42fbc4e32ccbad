/*
 * Holds the active effect states, at most one per type when added through the AddEffectState
 * overloads. Each frame it advances every state with the delta for timeScaleType and removes those
 * that report Finished, raising OnEffectStateRemoved for each one. Adding a type that is already
 * present refreshes that entry's cooldown and raises no added event.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using PathologicalGames;

public class EffectStateController : MonoBehaviour
{
    public System.Action<EffectStateType> OnEffectStateAdded;
    public System.Action<EffectStateType> OnEffectStateRemoved;

    public TimeScaleType timeScaleType;

    private List<EffectState> states = new List<EffectState>();

    void Update()
    {
        float dt = TimeUtils.GetDeltaTime(timeScaleType);

        int i = 0;
        // The index only advances when nothing is removed, so the element that shifts into slot i
        // after RemoveAt is still updated this frame.
        while (i < states.Count)
        {
            states[i].Update(dt);

            if (states[i].Finished)
            {
                // The removed callback fires before RemoveAt, so HasEffectState still reports the
                // type as present inside the callback.
                if (OnEffectStateRemoved != null)
                {
                    OnEffectStateRemoved(states[i].stateType);
                }

                states.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    public void AddEffectState(EffectStateType effectType, float cooldown)
    {
        bool add = true;
        for (int i = 0; i < states.Count; ++i)
        {
            if (states[i].stateType == effectType)
            {
                states[i].Refresh(cooldown);
                add = false;
                break;
            }
        }

        if (add)
        {
            states.Add(new EffectState(effectType, cooldown));

            if (OnEffectStateAdded != null)
            {
                OnEffectStateAdded(effectType);
            }
        }
    }

    /// <summary>
    /// When the type is new, the given instance itself is stored. When the type already exists,
    /// only that instance's cooldown is used to refresh the existing entry.
    /// </summary>
    public void AddEffectState(EffectState effectState)
    {
        bool add = true;
        for (int i = 0; i < states.Count; ++i)
        {
            if (states[i].stateType == effectState.stateType)
            {
                states[i].Refresh(effectState.cooldown);
                add = false;
                break;
            }
        }

        if (add)
        {
            states.Add(effectState);

            if (OnEffectStateAdded != null)
            {
                OnEffectStateAdded(effectState.stateType);
            }
        }
    }

    public void RemoveEffectState(EffectStateType effectType)
    {
        int i = 0;
        // This removes every entry of the type and raises the callback once per entry. Nothing
        // happens if the type is absent.
        while (i < states.Count)
        {
            if (states[i].stateType == effectType)
            {
                if (OnEffectStateRemoved != null)
                {
                    OnEffectStateRemoved(states[i].stateType);
                }

                states.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    public bool HasEffectState(EffectStateType effectType)
    {
        for (int i = 0; i < states.Count; ++i)
        {
            if (states[i].stateType == effectType)
            {
                return true;
            }
        }

        return false;
    }

    public int StateCount
    {
        get
        {
            return states.Count;
        }
    }
}
