using UnityEngine;
using System;
using System.Linq;
using UnityEngine.EventSystems;

/// <summary>
/// Selection counterpart of PlayMonochromeOnDeselect, with the same fields and fallback.
/// </summary>
public class PlayMonochromeOnSelect : MonoBehaviour, ISelectHandler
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
	/// onSelect is called when the Selectable is selected.
	/// Use this callback to do processing logic when selected.
	/// </summary>
	/// <param name="eventData">Event.</param>
	public void OnSelect(BaseEventData eventData) 
	{
		ScreenHueSaturation hsv = source == null ? GetComponent<ScreenHueSaturation>() : source;
		if (hsv != null) {
			// With useDelay off, the delay field is ignored and the tween starts at once.
			hsv.TransitionMonochrome(from, to, time, useDelay ? delay : 0f);
		}
	}
}
