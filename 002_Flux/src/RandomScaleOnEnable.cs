/*
 * On every enable, sets each axis of local scale to a random value between minScale and maxScale;
 * left at the defaults, the scale becomes zero.
 */
using UnityEngine;

public class RandomScaleOnEnable : MonoBehaviour
{
    public Vector3 minScale = Vector3.zero;
    public Vector3 maxScale = Vector3.zero;
    void OnEnable()
    {
        float x = Random.Range(minScale.x, maxScale.x);
        float y = Random.Range(minScale.y, maxScale.y);
        float z = Random.Range(minScale.z, maxScale.z);
        transform.localScale = new Vector3(x, y, z);
    }
}
