/*
 * Every time the object is enabled, tweens its local scale from fromScale to toScale over time
 * seconds after delay.
 */
using UnityEngine;

public class ScaleOnEnable : MonoBehaviour {
	public Vector3 fromScale = Vector3.one;
	public Vector3 toScale = Vector3.one;
	public float time = 1.0f;
	public float delay;
	
	void OnEnable() {
    	iTween.ValueTo(gameObject, iTween.Hash("from", fromScale, "to", toScale, "time", time,  "delay", delay, "onupdate", (System.Action<object>)(
            (val) => {
				transform.localScale = (Vector3) val;
            })));
	}
}
