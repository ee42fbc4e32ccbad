/*
 * Pulses a sprite's alpha, or its grey level, along a sine wave over world time. It starts from
 * the color the sprite had at Start and writes about 30 times a second.
 */
using UnityEngine;

public class tkColorFadeInOut : MonoBehaviour
{
	public FadeMode fadeMode = FadeMode.Alpha;
	public float	speed = 1.0f;
	public float 	range = 1.0f;
	public float 	offset = 0.0f;
	public tk2dSprite sprite = null;
	float currentTime = 0.0f;
	float updateTime = 0.0f;

	Color origColor = Color.white;

	public enum FadeMode{ Alpha, Color }
	
	void Start()
	{
		origColor = sprite.color;
	}
	// Update is called once per frame
	void Update ()
	{
		currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
		updateTime += TimeUtils.GetDeltaTime(TimeScaleType.World);

		if(updateTime >= 0.033333f)
		{
			updateTime = 0.0f;
		
			// Maps the sine from -1..1 to 0..range, then shifts it by offset. For example, range
			// 0.5 and offset 0.5 swing between 0.5 and 1.
			float val = (Mathf.Sin(currentTime * speed) + 1.0f) * 0.5f * range;
			val += offset;
			
			Color newColor = origColor;
			
			if (fadeMode == FadeMode.Alpha)
				newColor.a = val;
			else
				newColor.r = newColor.g = newColor.b = val;
			
			sprite.color = newColor;
		}
	}
}
