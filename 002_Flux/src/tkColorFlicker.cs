/*
 * Flickers a tk2dSprite's alpha, or its grey level, with a sum of two sine waves. It updates at
 * most about 30 times per second of world time and turns itself off when environment detail is
 * below minDetailLevel.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class tkColorFlicker : MonoBehaviour {
	public enum FlickerMode {
		Alpha,
		Color,
	}

	public float speed = 1.0f;
	public float range = 1.0f;
	public float offset;
	public FlickerMode flickerMode = FlickerMode.Alpha;
	public tk2dSprite sprite;
	public GameOption minDetailLevel;

	Color origColor = Color.white;
	float currentTime = 0;
	float updateTime = 0;

	void Start () 
	{
		origColor = sprite.color;
	}

	// Update is called once per frame
	void Update () 
	{
		if(GlobalVariables.environmentDetail < minDetailLevel)
			enabled = false;
		currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
		updateTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
		// updateTime is reset to zero rather than reduced, so time left over past the threshold is
		// dropped.
		if(updateTime >= 1.0f/30.0f) 
		{
			updateTime = 0;
			// The two terms span 0 to 0.6·range and 0 to 0.4·range, so the value runs from offset
			// to offset + range. Color mode puts this value in r, g and b alike and keeps the
			// original alpha.
			float addend = (Mathf.Sin(currentTime*speed)+1)*0.3f*range;
			addend += (Mathf.Sin(currentTime*speed*2)+1)*0.2f*range;
			addend += offset;
			
			Color newColor = origColor;
			if (flickerMode == FlickerMode.Alpha) {
				newColor.a = addend;
			}
			else {
				newColor.r = addend;
				newColor.g = addend;
				newColor.b = addend;
			}
			sprite.color = newColor;
		}
	}
}
