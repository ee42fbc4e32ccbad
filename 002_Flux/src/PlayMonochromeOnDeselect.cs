using UnityEngine;
using System;
using System.Linq;
using UnityEngine.EventSystems;

/// <summary>
/// Plays a monochrome tween on deselect, usually paired with a select handler that plays the
/// reverse.
/// </summary>
public class PlayMonochromeOnDeselect : MonoBehaviour, IDeselectHandler
{
	public ScreenHueSaturation source;
	[Range(0, 1)]
	public float from;
	[Range(0, 1)]
	public float to;
	public float time;
	public float delay;
	public bool useDelay = true;
	
	
	/// <summary>
	/// OnDeselect is called when the 
	/// Selectable is deselected.
	/// Use this callback to do processing
	/// logic when deselected.
	/// </summary>
	/// <param name="eventData">Event.</param>
	public void OnDeselect(BaseEventData eventData) 
	{
		// Falls back to a component on this object when source is unset, and silently skips if
		// none exists.
		ScreenHueSaturation hsv = source == null ? GetComponent<ScreenHueSaturation>() : source;
		if (hsv != null) {
			hsv.TransitionMonochrome(from, to, time, useDelay ? delay : 0f);
		}
	}
}
