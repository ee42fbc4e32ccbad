/*
 * Shows a labelled spinner panel at full opacity and holds it for a delay. It then fades the
 * CanvasGroup out over fadeTime seconds of unscaled time and deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabeledSpinner : MonoBehaviour {
	public Text labelText;
	public CanvasGroup canvasGroup;
	public float fadeTime = .5f;
	public bool forceFadeOnDisable;

	private float fadeStartDelay = 0;

	public void ShowSpinner(string label, float showTime = 1)
	{
		// Max keeps the longer hold: calling with 2 while 1.5 s remain leaves 2, and calling with
		// 0.5 leaves 1.5.
		fadeStartDelay = Mathf.Max(fadeStartDelay,showTime);
		labelText.text = label;
		canvasGroup.gameObject.SetActive(true);
		canvasGroup.alpha = 1;
	}

	// Update is called once per frame
	void Update () {
		if (canvasGroup.gameObject.activeSelf && fadeStartDelay > 0) {
			fadeStartDelay -= Time.unscaledDeltaTime;
		} else if (canvasGroup.gameObject.activeSelf && fadeStartDelay <= 0 && canvasGroup.alpha > 0) {
			canvasGroup.alpha = Mathf.Clamp01(canvasGroup.alpha - (Time.unscaledDeltaTime/fadeTime));
			
			if (canvasGroup.alpha <= 0) {
				canvasGroup.gameObject.SetActive(false);
			}
		}
	}

	void OnDisable()
	{
		// Without forceFadeOnDisable, any remaining hold and alpha carry over to the next enable.
		if (forceFadeOnDisable) {
			fadeStartDelay = 0;
			canvasGroup.alpha = 0;
			canvasGroup.gameObject.SetActive(false);
		}
	}
}
