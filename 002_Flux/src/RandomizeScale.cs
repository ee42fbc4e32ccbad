/*
 * Once, at Start, sets each axis of local scale to a random value between min and max.
 */
using UnityEngine;

public class RandomizeScale : MonoBehaviour {

	public Vector3 min, max;
	
	// Use this for initialization
    void Start()
    {
        Vector3 scale = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), Random.Range(min.z, max.z));
        transform.localScale = scale;
    }
}
