/*
 * On Start, sets the animator's clip rate to speed times the default clip's fps; for example, 2 ×
 * 12 fps gives 24.
 */
using UnityEngine;

public class tkSetAnimationSpeed : MonoBehaviour {
	public tk2dSpriteAnimator animator;
	public float speed = 1.0f;

	// Use this for initialization
	void Start () {
		if (animator == null) {
			animator = GetComponent<tk2dSpriteAnimator>();
		}
		
		if (animator != null) {
			float newFps = speed * animator.DefaultClip.fps;
			animator.ClipFps = newFps;
		}
	}
}
