/*
 * Static time helper that holds a pause flag, seven per-slot time scales and an owner-based lock
 * on time-scale changes. The Global slot reads and writes Unity's Time.timeScale directly, the
 * other slots live in an array, and Unscaled is fixed at 1. The delta-time getters multiply
 * Unity's deltas by a slot's scale and return 0 while paused. OnPauseChanged and
 * OnTimeScaleChanged fire only when a value actually changes.
 */
using System;
using UnityEngine;

public class TimeUtils
{
    private static bool paused = false;
    
    private static bool timeLocked = false;

    private static UnityEngine.Object lockedObject = null;

    /// <summary>
    /// The Global and Unscaled entries are never written after the static constructor, so both stay
    /// at 1.
    /// </summary>
    private static float[] timeScales = new float[7];

    static TimeUtils()
    {
        for (int i = 0; i < 7; i++)
        {
            timeScales[i] = 1f;
        }
    }

    public static event Action OnPauseChanged;

    public static bool Paused
    {
        get
        {
            return paused;
        }

        set
        {
            if (value != paused)
            {
                paused = value;

                if (OnPauseChanged != null)
                {
                    OnPauseChanged();
                }
            }
        }
    }

    public static event Action<TimeScaleType> OnTimeScaleChanged;

    /// <summary>
    /// Grants the lock to the first caller and returns true again for that same owner. Any other
    /// caller gets false until the owner unlocks.
    /// </summary>
    public static bool SetTimeLock(UnityEngine.Object obj)
    {
        if (!timeLocked)
        {
            lockedObject = obj;
            timeLocked = true;
            return true;
        }
        else if (lockedObject == obj)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only the owning object can release the lock. A mismatched owner or an absent lock returns
    /// false.
    /// </summary>
    public static bool Unlock(UnityEngine.Object obj)
    {
        if (timeLocked && lockedObject == obj)
        {
            lockedObject = null;
            timeLocked = false;
            return true;
        }

        return false;
    }

    public static bool IsLocked
    {
        get
        {
            return timeLocked;
        }
    }

    public static UnityEngine.Object LockedObject
    {
        get
        {
            return lockedObject;
        }
    }

    public static float GetTimeScale(TimeScaleType type)
    {
        if (type == TimeScaleType.Unscaled)
            return 1f;

        // Global reports Unity's own timeScale, not its array entry, for example 0.5 after
        // SetTimeScale(Global, 0.5).
        return type == TimeScaleType.Global ? UnityEngine.Time.timeScale : timeScales[(int)type];
    }

    public static void SetTimeScale(TimeScaleType type, float scale)
    {
        // While the lock is held, this overload changes nothing. Only the owner overload below
        // can.
        if (timeLocked || type == TimeScaleType.Unscaled)
        {
            return;
        }

        if (type == TimeScaleType.Global)
        {
            if (scale != UnityEngine.Time.timeScale)
            {
                UnityEngine.Time.timeScale = scale;

                if (OnTimeScaleChanged != null)
                {
                    OnTimeScaleChanged(type);
                }
            }
        }
        else
        {
            if (scale != timeScales[(int)type])
            {
                timeScales[(int)type] = scale;

                if (OnTimeScaleChanged != null)
                {
                    OnTimeScaleChanged(type);
                }
            }
        }
    }

    public static void SetTimeScale(TimeScaleType type, float scale, UnityEngine.Object obj)
    {
        // In the owner overload, the lock holder, or any caller when unlocked, may change the
        // scale.
        if (timeLocked && lockedObject != obj)
        {
            return;
        }

        if (type == TimeScaleType.Unscaled)
        {
            return;
        }

        if (type == TimeScaleType.Global)
        {
            if (scale != UnityEngine.Time.timeScale)
            {
                UnityEngine.Time.timeScale = scale;

                if (OnTimeScaleChanged != null)
                {
                    OnTimeScaleChanged(type);
                }
            }
        }
        else
        {
            if (scale != timeScales[(int)type])
            {
                timeScales[(int)type] = scale;

                if (OnTimeScaleChanged != null)
                {
                    OnTimeScaleChanged(type);
                }
            }
        }
    }

    public static float GetDeltaTime(TimeScaleType type = TimeScaleType.World)
    {
        if (type == TimeScaleType.Unscaled)
            return UnityEngine.Time.unscaledDeltaTime;

        // Unity's scaled delta times the slot, which stays 1 for Global, e.g. 0.016 × 0.5 timeScale
        // × 0.5 slot = 0.004.
        return Paused ? 0 : UnityEngine.Time.deltaTime * timeScales[(int)type];
    }

    /// <summary>
    /// Fixed-step version. For example, a fixedDeltaTime of 0.02 with a slot scale of 0.5 gives
    /// 0.01, and the result is 0 while paused.
    /// </summary>
    public static float GetFixedDeltaTime(TimeScaleType type)
    {
        return Paused ? 0 : UnityEngine.Time.fixedDeltaTime * timeScales[(int)type];
    }

    public static float deltaTime
    {
        get
        {
            // Unity's scaled delta with no slot factor, forced to 0 while paused.
            return Paused ? 0 : UnityEngine.Time.deltaTime;
        }
    }

    public static float fixedDeltaTime
    {
        get
        {
            return Paused ? 0 : UnityEngine.Time.fixedDeltaTime;
        }
    }

    public static float SyncedTime
    {
        get
        {
            // Reads Time.time directly, so the Paused flag does not stop it.
            return UnityEngine.Time.time;
        }
    }
}
