/*
 * Destroys its GameObject when the tk2d animator finishes a clip, and starts playback itself if
 * playOnStart is set and the animator does not play automatically.
 */
using UnityEngine;

public class tkDestroyAnimationComplete : MonoBehaviour {
	public tk2dSpriteAnimator animator;
	public bool playOnStart = false;
	void Start () {
		if (animator == null) {
			animator = GetComponent<tk2dSpriteAnimator>();
		}
		if (animator != null) {
            // Plain assignment replaces any handler already on AnimationCompleted.
            animator.AnimationCompleted = OnAnimationCompleted;
			
			if( playOnStart && animator.playAutomatically == false )	{
				animator.Play();
			}
		}
	}
	
	void OnAnimationCompleted(tk2dSpriteAnimator source, tk2dSpriteAnimationClip clip) {
		Destroy(gameObject);
	}
}
