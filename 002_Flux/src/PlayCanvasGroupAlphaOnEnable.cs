/*
 * Each time the object is enabled, tweens a CanvasGroup's alpha from from to to over time seconds
 * after delay, ignoring the time scale; the object's own CanvasGroup is used when source is unset.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlayCanvasGroupAlphaOnEnable : MonoBehaviour {
	public CanvasGroup source;
	public float from;
	public float to;
	public float time;
	public float delay;

	private void OnEnable() {
		CanvasGroup cg = (source == null) ? GetComponent<CanvasGroup>() : source;
		if (cg != null) {
			LeanTween.value(cg.gameObject, (float val) => {
				cg.alpha = val;
			}, from, to, time).setDelay(delay).setIgnoreTimeScale(true);
		}
	} 
}
