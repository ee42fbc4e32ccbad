/*
 * Flashes a Spine skeleton to flashColor and fades it back to startColor. FlashColor sets
 * currentTime to 1 and applies the color at once; Update lowers it by deltaTime times flashSpeed
 * and lerps from startColor toward flashColor by the remaining value. A speed of 2 fades back in
 * half a second. Stop ends the flash at once.
 */
using UnityEngine;

public class SpineColorFlash : MonoBehaviour
{
	public SkeletonAnimation spineAnimation;
	public Color flashColor = Color.white;
    public Color startColor = Color.white;
    public float flashSpeed = 1;

    private float currentTime = 0;


	public void FlashColor(Color clr, float speed)
	{
		flashColor = clr;
		flashSpeed = speed;
		currentTime = 1;
		spineAnimation.skeleton.R = clr.r;
		spineAnimation.skeleton.G = clr.g;
		spineAnimation.skeleton.B = clr.b;
		spineAnimation.skeleton.A = clr.a;
	}
	public void FlashColor(float speed)
	{
		FlashColor(flashColor,speed);
	}
    public void Stop()
    {
        currentTime = 0;
        spineAnimation.skeleton.R = startColor.r;
        spineAnimation.skeleton.G = startColor.g;
        spineAnimation.skeleton.B = startColor.b;
        spineAnimation.skeleton.A = startColor.a;
    }

    void Start()
    {
        spineAnimation.skeleton.R = startColor.r;
        spineAnimation.skeleton.G = startColor.g;
        spineAnimation.skeleton.B = startColor.b;
        spineAnimation.skeleton.A = startColor.a;
    }
	void Update()
	{
		// At 0 nothing is written, so other code may set the skeleton color between flashes.
		if (currentTime > 0)
		{
			currentTime-= (Time.deltaTime * flashSpeed);
			// Clamping to 0 makes the last frame land exactly on startColor.
			if (currentTime<0)
				currentTime = 0;
			Color fade = Color.Lerp(startColor,flashColor,currentTime);

			spineAnimation.skeleton.R = fade.r;
			spineAnimation.skeleton.G = fade.g;
			spineAnimation.skeleton.B = fade.b;
			spineAnimation.skeleton.A = fade.a;
		}
	}
}
