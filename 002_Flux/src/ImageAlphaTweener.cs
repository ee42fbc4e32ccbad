/*
 * Fades an Image's alpha along an AnimationCurve sampled at a running timer. When the timer
 * reaches the last curve key, the component either disables itself, restarts at zero, or reverses
 * direction, depending on loopType.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageAlphaTweener : MonoBehaviour
{
	public enum LoopType {
		Once,
		Loop,
		PingPing
	}

	public Image image;
	public AnimationCurve alphaCurve;
	public float animationSpeed = 1.0f;
	public bool randomizeStartTime;
	public LoopType loopType = LoopType.Loop;
	private float currentTime;
	private float currentSpeed;
	private Keyframe[] keys;

	// Use this for initialization
	void Awake ()
	{
		currentSpeed = animationSpeed;
		if(randomizeStartTime) {
			currentTime = Random.Range(0,1f);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Unscaled time keeps the fade running even when the time scale is zero.
		currentTime += Time.unscaledDeltaTime * currentSpeed;
		Color newColor = image.color;
		newColor.a = alphaCurve.Evaluate(currentTime);
		image.color = newColor;
		if(Application.isEditor) {
			// In the editor the keys are read again each frame, so curve edits in the inspector
			// apply at once; in builds they are read once on the first Update.
			keys = alphaCurve.keys;
		}
		else {
			if(keys == null) {
				keys = alphaCurve.keys;
			}
		}
		if(loopType == LoopType.Once) {
			if(currentTime >= keys[keys.Length - 1].time) {
				enabled = false; 
			}
		}
		else if(loopType == LoopType.Loop) {
			if(currentTime >= keys[keys.Length - 1].time) {
				currentTime = 0; 
			}
		}
		else if(loopType == LoopType.PingPing) {
			// With the last key at 1 and speed 1, the timer climbs to 1, runs backwards, and turns
			// forward again once it drops below 0.
			if(currentTime >= keys[keys.Length - 1].time) {
				currentSpeed = -animationSpeed; 
			}
			else if(currentTime < 0)
			{
				currentSpeed = animationSpeed;
			}
		}
	}
}
