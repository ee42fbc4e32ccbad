/*
 * Each time the object is enabled, tweens a Graphic's color from from to to over time seconds
 * after delay, ignoring the time scale.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using UnityEngine.EventSystems;

public class PlayColorOnEnable : MonoBehaviour {
	public Graphic source;
	public Color from;
	public Color to;
	public float time;
	public float delay;

	private void OnEnable() {
		// Falls back to this object's Graphic when source is unset, and does nothing when neither
		// exists.
		Graphic graphic = (source == null) ? GetComponent<Graphic>() : source;
		if (graphic != null) {
            LeanTween.value(graphic.gameObject, (Color val) => {
                graphic.color = val;
            }, from, to, time).setDelay(delay).setIgnoreTimeScale(true);
        }
    }
}
