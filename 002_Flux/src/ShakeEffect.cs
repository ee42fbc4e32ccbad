/*
 * Offsets a transform's local position or rotation with a decaying noise shake and a timed bounce
 * pulse, then puts back the saved pose when both have ended. The static Shake, Bounce, Lock,
 * Unlock, Stop and Init calls find or add the component on a GameObject through a shared cache
 * list and set its fields, and Update reads those fields each frame. Shake and Bounce capture
 * origPosition and origRotation only while nothing is running, so every offset is added to that
 * saved rest pose. Lock makes Shake, Bounce and Stop leave the running settings alone, and an
 * optional vibration mask forwards each applied offset to VibrationManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShakeEffect : MonoBehaviour
{
    public enum ShakeTarget
    {
        Position,
        Rotation
    }

    public ShakeTarget shakeTarget;

    public Vector3 shakeScale = Vector3.one;
    /// <summary>
    /// Falls from 1 toward 0 at shakeDecay per second; any value above 0 keeps the shake running.
    /// </summary>
    public float shakeIntensity = 0f;
    public float shakeDecay = 1f;
    public float shakeSpeed = 1f;
    /// <summary>
    /// Seconds, counted down in unscaled time, before Update applies any offset.
    /// </summary>
    public float delay = 0;

    [HideInInspector]
    public Vector3 origPosition = Vector3.zero;
    [HideInInspector]
    public Quaternion origRotation = Quaternion.identity;

    public Vector3 bounceScale = Vector3.one;
    public float bounceTime = 0f;
    /// <summary>
    /// Elapsed bounce time; -1 means no bounce is running.
    /// </summary>
    float currentTime = -1;

    /// <summary>
    /// Phase added to the noise input, picked at random in Shake so that separate shakes do not
    /// move in step.
    /// </summary>
    float randomTimeOffset = 0;

    bool locked = false;

    bool _checkVibrate = false;
    VibrationMask vibrates;

    /// <summary>
    /// Seconds left on a timed lock; a negative value while locked means the lock only ends through
    /// Unlock.
    /// </summary>
    float lockTime = -1;

    class ShakeCache
    {
        public GameObject go;
        public ShakeEffect shakeEffect;
    }

    static List<ShakeCache> cache = new List<ShakeCache>();

    void Update()
    {
        // The lock counts down in unscaled time, so it keeps running while game time is paused or
        // slowed.
        if(locked && lockTime > 0)
        {
            lockTime -= Time.unscaledDeltaTime;
            if(lockTime <= 0)
            {
                locked = false;
                lockTime = -1;
            }
        }
        if(delay > 0)
        {
            delay -= Time.unscaledDeltaTime;
        }
        if(delay <= 0)
        {
            bool apply = false;
            Vector3 offset = Vector3.zero;
            
            if (shakeIntensity > 0)
            {
                apply = true;
                Vector3 shake = shakeScale;
                shake.x *= (float)SimplexNoise.noise(randomTimeOffset + Time.time * shakeSpeed, 0.0);
                shake.y *= (float)SimplexNoise.noise(randomTimeOffset + 1.0 + Time.time * shakeSpeed, 0.0);
                shake.z *= (float)SimplexNoise.noise(randomTimeOffset + 2.0 + Time.time * shakeSpeed, 0.0);
                // At intensity 1 the blend factor is 0 and the offset is the full shakeScale;
                // intensity 0.8 gives factor 0.6, and at 2/3 or below it is pure noise, all then
                // scaled by intensity.
                offset = Vector3.Lerp(shakeScale, shake, Mathf.Clamp01(3 * (1 - shakeIntensity))) * shakeIntensity;

                if(transform.parent != null)
                {
                    // The offset is built as a world direction while localPosition is in the
                    // parent's space, so it is converted into parent space first.
                    offset = transform.parent.InverseTransformDirection(offset);
                }

                // Shake sets shakeDecay to 1/time, so intensity drops from 1 to 0 over that many
                // seconds of scaled time.
                shakeIntensity -= shakeDecay * Time.deltaTime;
            }
            if(currentTime >= 0 && bounceTime > 0)
            {
                apply = true;
                currentTime += Time.deltaTime;
                float l = Mathf.Clamp01(currentTime / bounceTime);
                Vector3 bounce = bounceScale;
                // The first 30% of bounceTime eases in from 0 to bounceScale and the other 70%
                // eases back to 0; with bounceTime 1, both 0.15 s and 0.65 s give l = 0.5 and an
                // offset of 0.125 of bounceScale.
                if(l < 0.3f)
                {
                    l /= 0.3f;
                    bounce.x = easeInCubic(0, bounceScale.x, l);
                    bounce.y = easeInCubic(0, bounceScale.y, l);
                    bounce.z = easeInCubic(0, bounceScale.z, l);
                }
                else
                {
                    l = (l - 0.3f) / 0.7f;
                    bounce.x = easeOutCubic(bounceScale.x, 0, l);
                    bounce.y = easeOutCubic(bounceScale.y, 0, l);
                    bounce.z = easeOutCubic(bounceScale.z, 0, l);
                }
                // Unlike the shake, the bounce is converted with this object's own transform, not
                // its parent's.
                offset += transform.InverseTransformDirection(bounce);
                if (currentTime >= bounceTime)
                {
                    // Marks the bounce as finished, so IsRunning and the restore check below treat
                    // it as idle.
                    currentTime = -1;
                }
            }

            if(apply)
            {
                if(_checkVibrate)
                {
                    VibrationManager.Instance.ApplyShake(offset, vibrates);
                }

                // If it is almost zero, lets set at the begining position.
                if (shakeIntensity <= 0 && currentTime < 0)
                {
                    if (shakeTarget == ShakeTarget.Position)
                        transform.localPosition = origPosition;
                    else
                        transform.localRotation = origRotation;
                }
                else
                {
                    // For a Rotation target the offset vector is read as Euler angles and
                    // multiplied in front of the saved rotation.
                    if (shakeTarget == ShakeTarget.Position)
                        transform.localPosition = origPosition + offset;
                    else
                        transform.localRotation = Quaternion.Euler(offset) * origRotation;
                }
            }
        }
    }

    public void SetVibrationMask(VibrationMask mask = VibrationMask.ON)
    {
        // Any mask other than OFF turns forwarding on.
        bool vibrate = mask != VibrationMask.OFF;

        // When forwarding goes from on to off, a zero offset is sent once under the old mask,
        // because Update stops calling ApplyShake after this.
        if(_checkVibrate && !vibrate)
        {
            VibrationManager.Instance.ApplyShake(Vector3.zero, vibrates);
        }

        _checkVibrate = vibrate;
        vibrates = mask;
    }

    public void SetVibrationMask(int playerNum)
    {
        SetVibrationMask(VibrationManager.PlayerNumToMask(playerNum));
    }

    public bool IsRunning
    {
        get
        {
            return shakeIntensity > 0 || (currentTime >= 0 && bounceTime > 0);
        }
    }

    /// <summary>
    /// Makes sure go has a cached ShakeEffect, reusing an existing component before adding one; no
    /// shake settings change.
    /// </summary>
    public static void Init(GameObject go)
    {
        ShakeEffect sh = null;
        ShakeCache shc = FindCache(go);
        if (shc != null)
        {
            sh = shc.shakeEffect;
        }

        if (sh == null)
        {
            sh = go.GetComponent<ShakeEffect>();
            if (sh == null)
            {
                sh = go.AddComponent<ShakeEffect>();
            }

            shc = new ShakeCache();
            shc.go = go;
            shc.shakeEffect = sh;

            cache.Add(shc);
        }
    }

    public static void Lock(GameObject go, float time = -1)
    {
        ShakeEffect sh = null;
        ShakeCache shc = FindCache(go);
        if (shc != null)
        {
            sh = shc.shakeEffect;
        }

        if (sh == null)
        {
            sh = go.GetComponent<ShakeEffect>();
            if (sh == null)
            {
                sh = go.AddComponent<ShakeEffect>();
            }

            shc = new ShakeCache();
            shc.go = go;
            shc.shakeEffect = sh;

            cache.Add(shc);
        }
        sh.enabled = true;
        sh.locked = true;
        // A positive time only extends a pending lock, so with 2 s left Lock(go, 1) keeps 2; a
        // negative time, the default, replaces it and locks until Unlock.
        sh.lockTime = Mathf.Max(sh.lockTime, time);
        if(time < 0)
        {
            sh.lockTime = time;
        }
    }

    /// <summary>
    /// Clears the lock on an existing component and never adds one.
    /// </summary>
    public static void Unlock(GameObject go)
    {
        ShakeEffect sh = null;
        ShakeCache shc = FindCache(go);
        if (shc != null)
        {
            sh = shc.shakeEffect;
        }

        if (sh == null)
        {
            sh = go.GetComponent<ShakeEffect>();
        }

        if(sh != null)
        {
            shc = new ShakeCache();
            shc.go = go;
            shc.shakeEffect = sh;

            cache.Add(shc);

            sh.locked = false;
            sh.lockTime = -1;
        }
    }

    public static ShakeEffect Shake(GameObject go, Vector3 strength, float speed, float time, float delay = 0, ShakeTarget target = ShakeTarget.Position)
    {
        ShakeEffect sh = null;
        ShakeCache shc = FindCache(go);
        if (shc != null)
        {
            sh = shc.shakeEffect;
            // Vibration forwarding is switched off on reuse; the caller can set a new mask on the
            // returned component.
            sh.SetVibrationMask(VibrationMask.OFF);
        }

        if (sh == null)
        {
            sh = go.GetComponent<ShakeEffect>();
            if (sh == null)
            {
                sh = go.AddComponent<ShakeEffect>();
            }
            else
            {
                sh.SetVibrationMask(VibrationMask.OFF);
            }

            shc = new ShakeCache();
            shc.go = go;
            shc.shakeEffect = sh;

            cache.Add(shc);
        }
        sh.enabled = true;
        // While locked the component is enabled, but the running effect keeps its current
        // settings.
        if (!sh.locked)
        {
            // The pose is captured only when idle, so starting a shake during another keeps the
            // earlier rest pose rather than an offset one.
            if (sh.shakeIntensity <= 0 && sh.currentTime < 0)
            {
                sh.origPosition = sh.transform.localPosition;
                sh.origRotation = sh.transform.localRotation;
            }
            sh.shakeIntensity = 1;
            sh.shakeScale = strength;
            sh.shakeDecay = 1 / time;
            sh.shakeSpeed = speed;
            sh.delay = delay;
            sh.shakeTarget = target;
            sh.randomTimeOffset = Random.Range(0f, 0.5f);
        }
        return sh;
    }

    public static ShakeEffect Bounce(GameObject go, Vector3 strength, float time, float delay = 0, ShakeTarget target = ShakeTarget.Position)
    {
        ShakeEffect sh = null;
        ShakeCache shc = FindCache(go);
        if (shc != null)
        {
            sh = shc.shakeEffect;
            sh.SetVibrationMask(VibrationMask.OFF);
        }

        if (sh == null)
        {
            sh = go.GetComponent<ShakeEffect>();
            if (sh == null)
            {
                sh = go.AddComponent<ShakeEffect>();
            }
            else
            {
                sh.SetVibrationMask(VibrationMask.OFF);
            }

            shc = new ShakeCache();
            shc.go = go;
            shc.shakeEffect = sh;

            cache.Add(shc);
        }
        sh.enabled = true;
        if (!sh.locked)
        {
            if (sh.shakeIntensity <= 0 && sh.currentTime < 0)
            {
                sh.origPosition = sh.transform.localPosition;
                sh.origRotation = sh.transform.localRotation;
            }
            sh.currentTime = 0;
            sh.bounceTime = time;
            sh.bounceScale = strength;
            // Position is reset to the rest pose here even when the target is Rotation.
            sh.transform.localPosition = sh.origPosition;
            sh.shakeTarget = target;
            sh.delay = delay;
        }
        return sh;
    }

    /// <summary>
    /// Puts back the rest pose and disables the component unless it is locked; a missing component
    /// is not added.
    /// </summary>
    public static void Stop(GameObject go)
    {
        ShakeEffect sh = null;
        ShakeCache shc = FindCache(go);
        if (shc != null)
        {
            sh = shc.shakeEffect;
        }

        if (sh == null)
        {
            sh = go.GetComponent<ShakeEffect>();
        }

        if (sh != null)
        {
            shc = new ShakeCache();
            shc.go = go;
            shc.shakeEffect = sh;

            cache.Add(shc);
            if (sh.locked)
                return;
            sh.shakeIntensity = 0;
            sh.bounceTime = 0;
            // Both position and rotation are reset, whichever target was in use.
            sh.transform.localPosition = sh.origPosition;
            sh.transform.localRotation = sh.origRotation;
            sh.enabled = false;
        }
    }

    /// <summary>
    /// Empties the shared list; later calls find components again through GetComponent.
    /// </summary>
    public static void ClearCache()
    {
        cache.Clear();
    }

    /// <summary>
    /// Linear search that returns the first entry whose GameObject equals go, or null.
    /// </summary>
    static ShakeCache FindCache(GameObject go)
    {
        for(int i = 0; i < cache.Count; i++)
        {
            if(cache[i].go == go)
            {
                return cache[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns start + (end - start) * value³ for value from 0 to 1.
    /// </summary>
    float easeInCubic(float start, float end, float value)
    {
        end -= start;
        return end * value * value * value + start;
    }

    /// <summary>
    /// Shifting value down by 1 gives start + (end - start) * ((value - 1)³ + 1), which moves fast
    /// at first and flattens out at value 1.
    /// </summary>
    float easeOutCubic(float start, float end, float value)
    {
        value--;
        end -= start;
        return end * (value * value * value + 1) + start;
    }

}
