/*
 * At Start gives targetTransform one random uniform scale between minScale and maxScale.
 */
using UnityEngine;

public class SetRandomScale : MonoBehaviour {
	
	public Transform targetTransform;
	public float minScale = 1.0f;
	public float maxScale = 1.0f;
	
	void Start () {
		targetTransform.localScale = Vector3.one * Random.Range(minScale, maxScale);
	}
}
