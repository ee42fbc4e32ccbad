/*
 * Animates a canvas group's alpha by sampling alphaCurve at a time that advances with unscaled
 * delta time, so it keeps running while the game is paused. The curve ends at the time of its last
 * key. At that point Once disables the component and Loop restarts at 0. PingPing reverses
 * direction at the end and goes forward again once time drops below 0.
 */
using UnityEngine;

public class CanvasGroupAlphaTweener : MonoBehaviour
{
	public enum LoopType
	{
		Once,
		Loop,
		PingPing
	}

	public CanvasGroup canvasGroup;

	public float animationSpeed = 1f;

	public AnimationCurve alphaCurve;

	public LoopType loopType = LoopType.Loop;

	private float currentTime;

	private float currentSpeed;

	private Keyframe[] keys;

	private void Awake()
	{
		currentSpeed = animationSpeed;
	}

	private void Update()
	{
		currentTime += Time.unscaledDeltaTime * currentSpeed;
		canvasGroup.alpha = alphaCurve.Evaluate(currentTime);
		// In the editor the keys are reread every frame so curve edits show up live; in builds
		// they are cached on first use.
		if (Application.isEditor)
		{
			keys = alphaCurve.keys;
		}
		else if (keys == null)
		{
			keys = alphaCurve.keys;
		}
		if (loopType == LoopType.Once)
		{
			if (currentTime >= keys[keys.Length - 1].time)
			{
				base.enabled = false;
			}
		}
		else if (loopType == LoopType.Loop)
		{
			if (currentTime >= keys[keys.Length - 1].time)
			{
				currentTime = 0f;
			}
		}
		else if (loopType == LoopType.PingPing)
		{
			if (currentTime >= keys[keys.Length - 1].time)
			{
				currentSpeed = 0f - animationSpeed;
			}
			else if (currentTime < 0f)
			{
				currentSpeed = animationSpeed;
			}
		}
	}
}
