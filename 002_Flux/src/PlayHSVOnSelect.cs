using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;

/// <summary>
/// Starts a hue, saturation and value tween on the target whenever this object's Selectable gains
/// selection.
/// </summary>
public class PlayHSVOnSelect : MonoBehaviour, ISelectHandler
{
	public ScreenHueSaturation source;
	public Vector3 from;
	public Vector3 to;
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
		// An unset source falls back to a ScreenHueSaturation on this same object; with neither,
		// selecting does nothing.
		ScreenHueSaturation hsv = source == null ? GetComponent<ScreenHueSaturation>() : source;
		if (hsv != null) {
			hsv.TransitionHSV(from, to, time, useDelay ? delay : 0f);
		}
	}
}
