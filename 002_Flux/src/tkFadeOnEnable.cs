/*
 * Every time the object is enabled, tweens the sprite colour from fromColor to toColor over time
 * seconds, after waiting delay seconds.
 */
using UnityEngine;

public class tkFadeOnEnable : MonoBehaviour {
	public float delay = 0.0f;
	public tk2dSprite sprite;
	public Color fromColor = Color.white;
	public Color toColor = Color.white;
	public float time = 1.0f;

	void OnEnable() {
		if (sprite == null) {
			sprite = GetComponent<tk2dSprite>();
		}

		if (sprite != null) {
			LeanTween.value(sprite.gameObject, (val) => {sprite.color = val;}, fromColor, toColor, time)
				.setDelay(delay);
		}
	}
}
