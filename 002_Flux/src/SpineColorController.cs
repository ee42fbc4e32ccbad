/*
 * Drives the whole-skeleton color of a Spine renderer through a small state machine. Tint holds a
 * color, Fade lerps from defaultColor to a target, and Flash holds a color briefly and then
 * returns to defaultColor. FadeSlots lerps the RGB of every slot not named in an exclusion list.
 * Each effect method writes a starting color and clears the timer; Update advances the timer,
 * applies the effect, and on reaching the duration raises OnEffectComplete and falls back to Tint.
 */
using UnityEngine;
using Spine;

[ExecuteInEditMode]
public class SpineColorController : MonoBehaviour
{
	public SkeletonRenderer spineAnimation;
    public Color defaultColor = Color.white;
    /// <summary>
    /// Selects which TimeUtils delta Update uses to advance timed effects.
    /// </summary>
    public TimeScaleType timeScaleType = TimeScaleType.World;

    private Color effectColor = Color.white;
    private Color startColor = Color.white;

    private SpineColorEffectType currentState = SpineColorEffectType.Tint;
    private float currentTime = 0;
    private float effectDuration = 1;

    private string[] excludedSlots = null;

    /// <summary>
    /// When set, Update writes defaultColor first each frame; an active Fade or Flash then
    /// overwrites it in the same frame.
    /// </summary>
    public bool overideForAnimation = false;

    /// <summary>
    /// Set only once Reset finds a skeleton; until then, each Update in the Tint state retries
    /// Reset.
    /// </summary>
    private bool hasRun = false;

    public event System.Action<SpineColorEffectType> OnEffectComplete;

    private RecompileClass recompile = null;

    public SpineColorEffectType EffectType
    {
        get
        {
            return currentState;
        }
    }
    public float EffectTime
    {
        get
        {
            return currentTime;
        }
    }
    public float EffectDuration
    {
        get
        {
            return effectDuration;
        }
    }
    public float A
    {
        get
        {
            return defaultColor.a;
        }
        set
        {
            defaultColor.a = value;
        }
    }


    /// <summary>
    /// With no skeleton, only the state and timer are reset and hasRun stays false.
    /// </summary>
    public void Reset()
    {
        if (spineAnimation != null && spineAnimation.skeleton != null)
        {
            spineAnimation.skeleton.R = defaultColor.r;
            spineAnimation.skeleton.G = defaultColor.g;
            spineAnimation.skeleton.B = defaultColor.b;
            spineAnimation.skeleton.A = defaultColor.a;
            hasRun = true;
        }
        currentState = SpineColorEffectType.Tint;
        currentTime = 0;
    }

    /// <summary>
    /// Expects spineAnimation and its skeleton to exist; the skeleton starts from defaultColor and
    /// Update does the lerp.
    /// </summary>
    public void Fade( Color toColor, float time)
    {
        spineAnimation.skeleton.R = defaultColor.r;
        spineAnimation.skeleton.G = defaultColor.g;
        spineAnimation.skeleton.B = defaultColor.b;
        spineAnimation.skeleton.A = defaultColor.a;

        currentState = SpineColorEffectType.Fade;
        currentTime = 0;
        effectDuration = time;
        effectColor = toColor;
    }
    public void FadeSlots(Color toColor, float time, string[] excludedSlots)
    {
        spineAnimation.skeleton.R = defaultColor.r;
        spineAnimation.skeleton.G = defaultColor.g;
        spineAnimation.skeleton.B = defaultColor.b;
        spineAnimation.skeleton.A = defaultColor.a;

        // defaultColor stays as the start color only when every slot is excluded; otherwise the
        // first non-excluded slot's current color is used.
        startColor = defaultColor;
        
        foreach (Slot slot in spineAnimation.skeleton.Slots)
        {
            bool excluded = false;
            for (int i = 0; i < excludedSlots.Length; i++)
            {
                if (slot.Data.Name == excludedSlots[i])
                {
                    excluded = true;
                }
            }

            if (!excluded)
            {
                startColor = new Color(slot.R, slot.G, slot.B,slot.A);
                break;
            }
        }

        currentState = SpineColorEffectType.FadeSlots;
        currentTime = 0;
        effectDuration = time;
        effectColor = toColor;
        // The caller's array reference is kept and read on every Update.
        this.excludedSlots = excludedSlots;
    }
    public void Flash(Color toColor, float time)
    {
        spineAnimation.skeleton.R = toColor.r;
        spineAnimation.skeleton.G = toColor.g;
        spineAnimation.skeleton.B = toColor.b;
        spineAnimation.skeleton.A = toColor.a;
        
        currentState = SpineColorEffectType.Flash;
        currentTime = 0;
        effectDuration = time;
        effectColor = toColor;
    }
    public void Tint(Color toColor)
    {
        spineAnimation.skeleton.R = toColor.r;
        spineAnimation.skeleton.G = toColor.g;
        spineAnimation.skeleton.B = toColor.b;
        spineAnimation.skeleton.A = toColor.a;

        currentState = SpineColorEffectType.Tint;
        currentTime = 0;
        // Tint's timer never advances, so the completion check at the end of Update does not fire
        // for it.
        effectDuration = 1;
        effectColor = toColor;
    }

    void Start()
    {
        Reset();

        if (spineAnimation != null)
        {
            spineAnimation.OnReset += OnSkeletonReset;
        }


    }

    void OnEnable()
    {
        Reset();
    }
    void OnDestroy()
    {
        if(spineAnimation != null)
            spineAnimation.OnReset -= OnSkeletonReset;
    }

	void Update()
	{
        if (overideForAnimation && spineAnimation != null && spineAnimation.skeleton!=null)
        {
            spineAnimation.skeleton.R = defaultColor.r;
            spineAnimation.skeleton.G = defaultColor.g;
            spineAnimation.skeleton.B = defaultColor.b;
            spineAnimation.skeleton.A = defaultColor.a;
        }


        if (currentState == SpineColorEffectType.Fade || currentState == SpineColorEffectType.Flash || currentState == SpineColorEffectType.FadeSlots)
        {
            // Only timed states advance; Tint leaves currentTime at 0.
            currentTime += TimeUtils.GetDeltaTime(timeScaleType);
        }
        if (currentState == SpineColorEffectType.Fade)
        {
            Color lerped = Color.Lerp(defaultColor, effectColor, currentTime / effectDuration);
            spineAnimation.skeleton.R = lerped.r;
            spineAnimation.skeleton.G = lerped.g;
            spineAnimation.skeleton.B = lerped.b;
            spineAnimation.skeleton.A = lerped.a;
        }
        else if(currentState == SpineColorEffectType.Flash)
        {
            // The hold lasts 0.1 s, or half the duration if that is shorter: 0.5 s holds 0.1 s and
            // lerps back over 0.4 s, while 0.06 s holds 0.03 s and lerps over 0.03 s.
            float flashTime = effectDuration < 0.1f ? effectDuration * 0.5f : 0.1f;
            if (currentTime > flashTime)
            {
                float lT = (currentTime - flashTime) / (effectDuration-flashTime);


                Color lerped = Color.Lerp(effectColor, defaultColor, lT);
                spineAnimation.skeleton.R = lerped.r;
                spineAnimation.skeleton.G = lerped.g;
                spineAnimation.skeleton.B = lerped.b;
                spineAnimation.skeleton.A = lerped.a;
            }
            else
            {
                spineAnimation.skeleton.R = effectColor.r;
                spineAnimation.skeleton.G = effectColor.g;
                spineAnimation.skeleton.B = effectColor.b;
                spineAnimation.skeleton.A = effectColor.a;
            }
        }
        else if (currentState == SpineColorEffectType.FadeSlots)
        {
            foreach (Slot slot in spineAnimation.skeleton.Slots)
            {
                // Only RGB is written to each slot; slot alpha keeps its value.
                Color lerped = Color.Lerp(startColor, effectColor, currentTime / effectDuration);


                bool excluded = false;
                for (int i = 0; i < excludedSlots.Length; i++)
                {
                    if (slot.Data.Name == excludedSlots[i])
                    {
                        excluded = true;
                    }
                }

                if (!excluded)
                {

                    slot.R = lerped.r;
                    slot.G = lerped.g;
                    slot.B = lerped.b;
                }
            }
        
        }
        else if (currentState == SpineColorEffectType.Tint)
        {
            if (!hasRun)
                Reset();
        }



        if (currentTime >= effectDuration)
        {
            // The event fires before the final snap, with the state that just finished.
            if (OnEffectComplete != null)
                OnEffectComplete(currentState);
            if (currentState == SpineColorEffectType.Fade)
            {
                // Fade ends exactly on its target color, Flash on defaultColor; FadeSlots leaves
                // slots at their last lerped color.
                spineAnimation.skeleton.R = effectColor.r;
                spineAnimation.skeleton.G = effectColor.g;
                spineAnimation.skeleton.B = effectColor.b;
                spineAnimation.skeleton.A = effectColor.a;
            }
            else if (currentState == SpineColorEffectType.Flash)
            {
                spineAnimation.skeleton.R = defaultColor.r;
                spineAnimation.skeleton.G = defaultColor.g;
                spineAnimation.skeleton.B = defaultColor.b;
                spineAnimation.skeleton.A = defaultColor.a;
            }
            
            currentTime = 0;
            currentState = SpineColorEffectType.Tint;
        }
	}
    void OnSkeletonReset(SkeletonRenderer inst)
    {
        // Only Tint reapplies defaultColor on a skeleton reset, so a running effect is not cut
        // short.
        if (currentState == SpineColorEffectType.Tint)
        {
            Reset();

        }
    }

    private class RecompileClass
    {
    }

}
