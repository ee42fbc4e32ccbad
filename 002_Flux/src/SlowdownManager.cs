/*
 * Tracks temporary slowdowns for the seven time-scale slots. Starting a slowdown lowers that
 * slot's scale through TimeUtils and records a real-time deadline. Update restores the scale to 1
 * once the deadline passes, except while the pause menu is open, and Reset ends every slowdown at
 * once. A global time lock, or a lock window set by SetSlowLockTime, blocks new slowdowns.
 */
using UnityEngine;
using System;

public class SlowdownManager : SingletonResource<SlowdownManager>
{
    public class Slowdown
    {
        public bool isSlow;
        public float timeScale;
        /// <summary>
        /// Deadline in Time.realtimeSinceStartup seconds, so it runs out regardless of the time
        /// scale.
        /// </summary>
        public float realTimeTarget;
    }

    public event Action<TimeScaleType, float> OnStartSlowdown;

    public event Action<TimeScaleType> OnEndSlowdown;

    private float lockTime;

    private Slowdown[] slowdowns = new Slowdown[7];

    public void StartSlowdown(float scale, float duration)
    {
        for (int i = 0; i < 7; i++)
        {
            StartSlowdown((TimeScaleType)i, scale, duration);
        }
    }

    public void StartSlowdown(TimeScaleType timeScaleType, float scale, float duration)
    {
        if (TimeUtils.IsLocked || Time.realtimeSinceStartup < lockTime)
        {
            return;
        }

        if (slowdowns[(int)timeScaleType] == null)
        {
            slowdowns[(int)timeScaleType] = new Slowdown();
        }

        // A new slowdown wins only if none is active or it is at least as slow. For example, an
        // active 0.5 is replaced by 0.3 but not by 0.8.
        if (!slowdowns[(int)timeScaleType].isSlow || scale <= slowdowns[(int)timeScaleType].timeScale)
        {
            TimeUtils.SetTimeScale(timeScaleType, scale);
            slowdowns[(int)timeScaleType].isSlow = true;
            slowdowns[(int)timeScaleType].timeScale = scale;
            slowdowns[(int)timeScaleType].realTimeTarget = Time.realtimeSinceStartup + duration;

            if (OnStartSlowdown != null)
            {
                OnStartSlowdown(timeScaleType, scale);
            }
        }
        else if (slowdowns[(int)timeScaleType].isSlow && Mathf.Abs(scale - slowdowns[(int)timeScaleType].timeScale) <= 0.01f)
        {
            // Reached only for a scale at most 0.01 above the active one, for example 0.505 over
            // 0.5. The scale stays the same and only the deadline is reset. Any faster scale is
            // ignored.
            slowdowns[(int)timeScaleType].realTimeTarget = Time.realtimeSinceStartup + duration;
        }
    }

    public bool IsSlow(TimeScaleType timeScaleType)
    {
        return slowdowns[(int)timeScaleType] != null && slowdowns[(int)timeScaleType].isSlow;
    }

    public void SetSlowLockTime(float duration)
    {
        lockTime = Time.realtimeSinceStartup + duration;
    }

    public float GetSlowdownTimeRemaining(TimeScaleType timeScaleType)
    {
        // Remaining seconds of real time, or 0 when the slot has no active slowdown.
        return slowdowns[(int)timeScaleType] != null && slowdowns[(int)timeScaleType].isSlow ? slowdowns[(int)timeScaleType].realTimeTarget - Time.realtimeSinceStartup : 0f;
    }

    public void Reset()
    {
        for (int i = 0; i < 7; i++)
        {
            if (slowdowns[i] != null && slowdowns[i].isSlow)
            {
                TimeUtils.SetTimeScale((TimeScaleType)i, 1f);
                slowdowns[i].isSlow = false;

                if (OnEndSlowdown != null)
                {
                    OnEndSlowdown((TimeScaleType)i);
                }
            }
        }
    }

    void Update()
    {
        // Because deadlines are in real time, a slowdown that expired while paused ends on the
        // first unpaused frame.
        if (GlobalVariables.pauseMenuActive)
        {
            return;
        }

        for (int i = 0; i < 7; i++)
        {
            if (slowdowns[i] != null)
            {
                if (slowdowns[i].isSlow && Time.realtimeSinceStartup >= (slowdowns[i].realTimeTarget))
                {
                    TimeUtils.SetTimeScale((TimeScaleType)i, 1f);
                    slowdowns[i].isSlow = false;

                    if (OnEndSlowdown != null)
                    {
                        OnEndSlowdown((TimeScaleType)i);
                    }
                }
            }
        }
    }
}
