/*
 * On each enable, tweens this object's ScreenAlphaReveal strength from from to to, delayed only
 * when useDelay is set.
 */
using UnityEngine;

public class PlayRevealOnEnable : MonoBehaviour
{
	[Range(0, 1)]
	public float from;
	[Range(0, 1)]
	public float to;
	public float time;
	public float delay;
	public bool useDelay = true;
	
	void OnEnable() 
	{
		ScreenAlphaReveal hsv = GetComponent<ScreenAlphaReveal>();
		if (hsv != null) {
			hsv.TransitionAlpha(from, to, time, useDelay ? delay : 0f);
		}
	}
}
