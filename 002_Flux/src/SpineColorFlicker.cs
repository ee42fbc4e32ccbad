/*
 * Changes a Spine skeleton's alpha, RGB, or both every frame between defaultColor and targetColor
 * by a sine-based value over world-scaled time. With hasLifetime set, it restores defaultColor and
 * removes itself after lifetime seconds.
 */
using UnityEngine;

public class SpineColorFlicker : MonoBehaviour
{	
	public FlickerMode flickerMode = FlickerMode.Alpha;
    public FlickerFunction flickerFunction = FlickerFunction.MultiSine;
    public float speed = 1;
    public float range = 1;
    public float offset;
    public Color defaultColor = Color.white;
    public Color targetColor = Color.black;
    public SkeletonAnimation spineAnimation;

    public bool hasLifetime;
    public float lifetime = 10;

    private float currentTime;

    void Update()
    {
        currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
        float value = 0;

        if (flickerFunction == FlickerFunction.Sine)
        {
            // The absolute sine keeps the value between 0 and range.
            value = Mathf.Abs(Mathf.Sin(currentTime * speed)) * range;
        }
        else if (flickerFunction == FlickerFunction.MultiSine)
        {
            // Two sines, at speed and at twice speed, are shifted to non-negative and weighted 0.3
            // and 0.2; with range 1 they span 0 to 1 before offset is added. Values past 1 hold at
            // targetColor because the lerps clamp.
            value = (Mathf.Sin(currentTime * speed) + 1) * 0.3f * range;
            value += (Mathf.Sin(currentTime * speed * 2) + 1) * 0.2f * range;
            value += offset;
        }
        Color newColor = defaultColor;

        if (flickerMode == FlickerMode.Alpha)
        {
            newColor.a = Mathf.Lerp(defaultColor.a, targetColor.a, value);
        }
        else if (flickerMode == FlickerMode.Color)
        {
            // Color mode keeps defaultColor's alpha; the final branch, Both, lerps all four
            // channels.
            newColor = Color.Lerp(defaultColor, targetColor, value);
            newColor.a = defaultColor.a;
        }
        else
        {
            newColor = Color.Lerp(defaultColor, targetColor, value);
        }


        spineAnimation.skeleton.R = newColor.r;
        spineAnimation.skeleton.G = newColor.g;
        spineAnimation.skeleton.B = newColor.b;
        spineAnimation.skeleton.A = newColor.a;

        // The last frame's flicker color is replaced by defaultColor before the component is
        // removed.
        if (hasLifetime && currentTime >= lifetime)
        {
            spineAnimation.skeleton.R = defaultColor.r;
            spineAnimation.skeleton.G = defaultColor.g;
            spineAnimation.skeleton.B = defaultColor.b;
            spineAnimation.skeleton.A = defaultColor.a;
            Destroy(this);
        }
    }

    public enum FlickerMode
    {
        Alpha,
        Color,
        Both,
    }

    public enum FlickerFunction
    {
        Sine,
        MultiSine
    }

}
