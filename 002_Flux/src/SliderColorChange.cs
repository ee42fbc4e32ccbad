/*
 * Makes the fill image fullColor when the passed value equals the slider's maxValue, otherwise
 * normalColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderColorChange : MonoBehaviour {
	public Slider slide;
	public Image fill;
	
	public Color normalColor;
	public Color fullColor;
	
	public void OnValueChanged(float val) {
		if(val == slide.maxValue) {
			fill.color = fullColor;
		} else {
			fill.color = normalColor;
		}
	}
}
