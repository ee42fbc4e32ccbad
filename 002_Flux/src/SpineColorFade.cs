/*
 * Lerps a Spine skeleton's whole color from fromColor to toColor over time seconds using
 * TimeUtils.deltaTime, starting with the component's first Update. On completion it raises
 * OnFadeComplete and then either removes itself or restarts the fade from the beginning.
 */
using UnityEngine;

public class SpineColorFade : MonoBehaviour
{
	public SkeletonAnimation spineAnimation;
	public Color fromColor = Color.white;
    public Color toColor = Color.white;
    public float time = 1;
    public bool destroyOnComplete = true;

    private float currentTime = 0;
    public event System.Action OnFadeComplete;


	/// <summary>
	/// Sets the start color at once and restarts the timer, so a fade in progress begins again.
	/// </summary>
	public void FadeColor(Color c1, Color c2, float t)
	{
		fromColor = c1;
        toColor = c2;
        time = t;
        currentTime = 0;
        spineAnimation.skeleton.R = c1.r;
        spineAnimation.skeleton.G = c1.g;
        spineAnimation.skeleton.B = c1.b;
        spineAnimation.skeleton.A = c1.a;
	}
	public void FadeColor()
	{
		FadeColor(fromColor,toColor,time);
	}
	
	void Update()
	{
        currentTime += TimeUtils.deltaTime;


        // Color.Lerp clamps its factor, so a frame that passes time still lands exactly on
        // toColor.
        Color fade = Color.Lerp(fromColor, toColor, currentTime / time);

        spineAnimation.skeleton.R = fade.r;
        spineAnimation.skeleton.G = fade.g;
        spineAnimation.skeleton.B = fade.b;
        spineAnimation.skeleton.A = fade.a;

        if (currentTime >= time)
        {
            if (OnFadeComplete != null)
                OnFadeComplete();
            if (destroyOnComplete)
            {
                Destroy(this);
            }
            else
            {
                currentTime = 0;
            }
        }
	}
}
