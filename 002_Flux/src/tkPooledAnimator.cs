/*
 * Restarts the tk2d animation from its first frame every time the object is enabled.
 */
using UnityEngine;

public class tkPooledAnimator : MonoBehaviour {
	public tk2dSpriteAnimator animator;

	void Awake() {
		if (animator == null) {
			animator = GetComponent<tk2dSpriteAnimator>();
		}
	}

	void OnEnable () {
		if (animator != null) {
			animator.PlayFromFrame (0);
		}
	}

	void OnSpawned () {
	}
}
