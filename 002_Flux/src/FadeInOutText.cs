/*
 * Pulses a text mesh's alpha with a sine wave: amplitude 1 gives |sin|, and amplitude 2 narrows it
 * to 0.25-0.75.
 */
using UnityEngine;

public class FadeInOutText : MonoBehaviour
{
	public tk2dTextMesh fadeText;
	public float rate = 1;
	public float adjustAmplitude = 1;
	float offsetSine = 0.5f;
	
	void Update()
	{
		Color color = fadeText.color;
		color.a = Mathf.Abs((Mathf.Sin(Time.time * rate) - offsetSine) / adjustAmplitude + offsetSine);
		fadeText.color = color;
	}
}
