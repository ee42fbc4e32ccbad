/*
 * Sets a sprite's alpha every frame from how closely the object's up axis lines up with
 * worldVector.
 */
using UnityEngine;

public class tkDotProductFader : MonoBehaviour {
	public Vector3 worldVector = Vector3.up;
	public tk2dSprite sprite;
	public float maxDot = 1.0f;
	public float minDot = 0.0f;

	void Awake() {
		if (sprite == null) {
			sprite = GetComponent<tk2dSprite>();
		}
	}
	
	void Update() {
		float dot = Vector3.Dot(transform.up, worldVector);
		Color newColor = sprite.color;
		// Example: minDot 0, maxDot 1 and dot 0.5 give alpha 0.5. Values outside the range are
		// clamped to 0 or 1.
		newColor.a = Mathf.Clamp01((dot - minDot) / (maxDot - minDot));
		sprite.color = newColor;
	}
}
