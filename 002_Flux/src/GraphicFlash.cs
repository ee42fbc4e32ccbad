/*
 * Sets a UI graphic to a flash color and fades it back to startColor; currentTime runs from 1 down
 * to 0 and is the lerp weight, and Stop cuts the fade short.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicFlash : MonoBehaviour {
	public Graphic graphic;
	private float currentTime;
	public Color flashColor = Color.white;
	public Color startColor = Color.white;
	public float flashSpeed = 1.0f;
	
	public void FlashColor(Color clr, float speed) {
		flashColor = clr;
		flashSpeed = speed;
		
		currentTime = 1.0f;
		graphic.color = clr;
	}
	
	public void FlashColor(float speed) {
		FlashColor(flashColor, speed);
	}
	
	public void Stop() {
		currentTime = 0.0f;
		graphic.color = startColor;
	}
	
	void Update() {
		if(currentTime > 0.0f) {
			// At flashSpeed 2 the fade lasts half a second.
			currentTime -= Time.deltaTime * flashSpeed;
			if(currentTime < 0.0f) {
				currentTime = 0.0f;
			}
			
			Color clr = Color.Lerp(startColor, flashColor, currentTime);
			
			graphic.color = clr;
		}
	}
}
