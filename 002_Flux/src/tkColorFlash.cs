/*
 * Flashes a sprite to a color and fades it back to startColor. currentTime counts down from 1 to 0
 * at flashSpeed per second.
 */
using UnityEngine;

public class tkColorFlash : MonoBehaviour
{
	public tk2dSprite sprite = null;
	public Color	flashColor = Color.white;
	public Color 	startColor = Color.white;
	public float 	flashSpeed = 1.0f;
	float currentTime = 0.0f;
	
	public void FlashColor(Color clr, float speed)
	{
		flashColor = clr;
		flashSpeed = speed;
		currentTime = 1.0f;
		sprite.color = clr;
	}
	
	public void FlashColor(float speed)
	{
		FlashColor(flashColor, speed);
	}
	
	public void Stop()
	{
		currentTime = 0.0f;
		sprite.color = startColor;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(currentTime > 0.0f)
		{
			currentTime -= Time.deltaTime * flashSpeed;
			if(currentTime < 0.0f)
				currentTime = 0.0f;
			
			Color newColor = Color.Lerp(startColor, flashColor, currentTime);
			
			// The flash color is held solid while currentTime is above 0.75. At flashSpeed 1 that
			// is the first quarter second; after that the sprite blends toward startColor.
			if(currentTime > 0.75f)
				newColor = flashColor;
			
			sprite.color = newColor;
		}
	}
}
