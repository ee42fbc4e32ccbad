/*
 * On each enable, tweens a RectTransform's offsetMin and offsetMax from their first to their
 * second values over time, after delay, ignoring time scale.
 */
using UnityEngine;

public class TweenAnchorsOnEnable : MonoBehaviour
{
	public RectTransform rectTransform;
	public float time;
	public float delay;
	public Vector2 offsetMin1 = Vector2.zero;
	public Vector2 offsetMin2 = Vector2.zero;
	public Vector2 offsetMax1 = Vector2.one;
	public Vector2 offsetMax2 = Vector2.one;

	public iTween.EaseType easeType = iTween.EaseType.linear;
	public LeanTweenType tweenType = LeanTweenType.linear;

	void OnEnable() 
	{
		RectTransform rt = rectTransform == null ? GetComponent<RectTransform>() : rectTransform;
		if (rt != null) {

			Debug.Log("TweenAnchorsOnEnable "+ easeType + " vs " + tweenType, gameObject);

			// A single 0-to-1 value eased by tweenType drives both Lerps, so both corners move in
			// step. At a value of 0.5, offsetMin is the midpoint of offsetMin1 and offsetMin2.
			LeanTween.value(rt.gameObject, delegate(float val)
				{
					rt.offsetMin = Vector2.Lerp(offsetMin1, offsetMin2, val);
					rt.offsetMax = Vector2.Lerp(offsetMax1, offsetMax2, val);
				},
				0, 1, time)
				.setDelay(delay)
				.setEase(tweenType)
				.setIgnoreTimeScale(true);
		}
	}
}
