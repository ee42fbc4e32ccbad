/*
 * Removes its object once delay seconds have passed and the animation has stopped or wrapped back
 * to an earlier frame, so a looping clip ends at its loop point. Pooled objects are despawned to
 * poolName; other objects are destroyed.
 */
using UnityEngine;

public class tkTimedDestroyAnimationComplete : MonoBehaviour {
	public float delay = 1.0f;
	public tk2dSpriteAnimator animator;
	public TimeScaleType timeScaleType = TimeScaleType.Global;
	public bool isPooled = false;
	public string poolName = string.Empty;

	float currentTime = 0.0f;
	int lastFrame = 0;

	// Use this for initialization
	void Awake () {
		if (animator == null) {
			animator = GetComponent<tk2dSpriteAnimator>();
		}
	}

	// Update is called once per frame
	void Update () {
		currentTime += TimeUtils.GetDeltaTime(timeScaleType);
		if (currentTime >= delay) {
			// A frame lower than the last one seen means the clip has looped.
			if( animator.Playing == false || animator.CurrentFrame < lastFrame ) {
				if (isPooled) {
					PathologicalGames.PoolManager.Pools[poolName].Despawn(transform);
				}
				else {
					Destroy(gameObject);
				}
			}
		}
		if (animator != null) {
			lastFrame = animator.CurrentFrame;
		}
	}
	
	/// <summary>
	/// Restarts the timer when the object is reused from a pool.
	/// </summary>
	void OnSpawned () {
		currentTime = 0.0f;
	}

	public void Reset(float newDelay) {
		// Leaves newDelay seconds until the delay is reached. For example, delay 1 and newDelay
		// 0.3 set currentTime to 0.7.
		currentTime = delay-newDelay;
	}
}
