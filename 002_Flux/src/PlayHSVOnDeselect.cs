/*
 * When UI selection leaves this object, moves a ScreenHueSaturation from the from values to the to
 * values over time seconds, falling back to the object's own component when source is unset and
 * applying delay only when useDelay is set.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.EventSystems;

public class PlayHSVOnDeselect : MonoBehaviour, IDeselectHandler {
	public ScreenHueSaturation source;
	public Vector3 from;
	public Vector3 to;
	public float time;
	public float delay;
	public bool useDelay = true;

	public void OnDeselect(BaseEventData eventData) {
		ScreenHueSaturation hsv = (source == null) ? GetComponent<ScreenHueSaturation>() : source;
		if (hsv != null) {
			hsv.TransitionHSV(from, to, time, useDelay ? delay : 0f);
		}
	}
}
