/*
 * On enable, drives a ScreenColorOverlay, a ScreenAlphaReveal, or both on this object. A time of
 * zero or less sets the final color at once; otherwise each one transitions from from to to after
 * delay.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

public class PlayColorOverlayOnEnable : MonoBehaviour {
	public Color from;
	public Color to;
	public float time;
	public float delay;

	private void OnEnable() {
		ScreenColorOverlay overlay = GetComponent<ScreenColorOverlay>();
		if (overlay != null) {
			if (time <= 0f) {
				overlay.SetColor(to);
			} else {
				overlay.TransitionColor(from, to, time, delay);
			}
		}

		ScreenAlphaReveal alpha = GetComponent<ScreenAlphaReveal>();
		if (alpha != null) {
			if (time <= 0f) {
				alpha.SetColor(to);
			} else {
				alpha.TransitionColor(from, to, time, delay);
			}
		}
	}
}
