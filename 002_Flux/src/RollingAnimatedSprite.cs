/*
 * Ties a sprite's animation rate to its rigidbody speed and keeps the sprite upright.
 */
using UnityEngine;

public class RollingAnimatedSprite : MonoBehaviour 
{
	public tk2dSpriteAnimator animator;
	public new Rigidbody rigidbody;

	public float maxSpeed = 1;
	public float normalFPS = 30;

	void Awake()
	{
		if (animator == null) {
			animator = GetComponent<tk2dSpriteAnimator>();
		}
		if (rigidbody == null) {
			rigidbody = GetComponent<Rigidbody>();
		}
	}
	
	void Update()
	{
		float speed = rigidbody.velocity.magnitude;

		// Example: speed 0.5, maxSpeed 1, normalFPS 30 plays at 15 fps; the rate is capped at
		// normalFPS.
		animator.ClipFps = normalFPS*Mathf.Clamp01(speed/maxSpeed);

		transform.rotation = Quaternion.identity;
	}
}
