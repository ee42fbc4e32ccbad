/*
 * On each enable, tweens the monochrome factor from from to to on source, or on this object's own
 * ScreenHueSaturation when source is unset.
 */
using UnityEngine;

public class PlayMonochromeOnEnable : MonoBehaviour
{
	public ScreenHueSaturation source;
	[Range(0, 1)]
	public float from;
	[Range(0, 1)]
	public float to;
	public float time;
	public float delay;
	public bool useDelay = true;
	
	void OnEnable() 
	{
		ScreenHueSaturation hsv = source == null ? GetComponent<ScreenHueSaturation>() : source;
		if (hsv != null) {
			hsv.TransitionMonochrome(from, to, time, useDelay ? delay : 0f);
		}
	}
}
