/*
 * Lerps a tk2dSprite from one color to another over a set time, raises OnFadeComplete when done,
 * then either removes itself or restarts. The static FadeColor finds or adds this component next
 * to the first child sprite and starts the fade.
 */
using UnityEngine;

public class tkColorFade : MonoBehaviour
{
	public tk2dSprite sprite = null;
	public Color	fromColor = Color.white;
	public Color 	toColor = Color.white;
	public float 	time = 1.0f;
	public bool destroyOnComplete = true;
	float currentTime = 0.0f;
	
	public event System.Action OnFadeComplete;
	
	public void FadeColor(Color c1, Color c2, float t)
	{
		fromColor = c1;
		toColor = c2;
		time = t;
		currentTime = 0.0f;
		
		sprite.color = c1;
	}
	
	public void FadeColor()
	{
		FadeColor(fromColor, toColor, time);
	}
	
	// Update is called once per frame
	void Update ()
	{
		currentTime += TimeUtils.deltaTime;
		// Color.Lerp clamps the fraction, so with time 2, a currentTime of 2.5 simply gives
		// toColor.
		Color newColor = Color.Lerp(fromColor, toColor, currentTime / time);
		sprite.color = newColor;
		
		if( currentTime >= time)
		{
			if (OnFadeComplete != null)
				OnFadeComplete();

            if (destroyOnComplete)
                Destroy(this);
            else
                currentTime = 0.0f;
		}
	}
	
	public static void FadeColor(GameObject go, Color c1, Color c2, float t)
	{
		tkColorFade fade = go.GetComponentInChildren<tkColorFade>();
		tk2dSprite sprite = go.GetComponentInChildren<tk2dSprite>();
		
		// A component is added on the sprite's object only when none exists under go. An existing
		// one is reused and pointed at the found sprite.
		if(fade == null && sprite != null)
			fade = sprite.gameObject.AddComponent<tkColorFade>();
		
		if(fade == null || sprite == null)
			return;
		
		fade.sprite = sprite;
		
		fade.FadeColor(c1, c2, t);
	}
}
