/*
 * When UI selection leaves this object, tweens a Graphic's color from from to to over time seconds
 * in unscaled time, waiting delay first only when useDelay is set.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using UnityEngine.EventSystems;

public class PlayColorOnDeselect : MonoBehaviour, IDeselectHandler {
	public Graphic source;
	public Color from;
	public Color to;
	public float time;
	public float delay;
	public bool useDelay = true;

	/// <summary>
	/// Tweens on deselect are not cancelled, so fast changes can overlap.
	/// </summary>
	public void OnDeselect(BaseEventData eventData) {
		// With no source set, the object's own Graphic is used; if there is none, nothing happens.
		Graphic graphic = (source == null) ? GetComponent<Graphic>() : source;
		if (graphic != null) {
            LeanTween.value(graphic.gameObject, (Color val) => {
                graphic.color = val;
            }, from, to, time).setDelay(useDelay ? delay : 0f).setIgnoreTimeScale(true);
        }
    } 
}
