/*
 * On every enable, moves the object to a random local position, with each axis drawn between
 * minPos and maxPos.
 */
using UnityEngine;

public class RandomPositionOnEnable : MonoBehaviour
{
    public Vector3 minPos = Vector3.zero;
    public Vector3 maxPos = Vector3.zero;
    void OnEnable()
    {
        float x = Random.Range(minPos.x, maxPos.x);
        float y = Random.Range(minPos.y, maxPos.y);
        float z = Random.Range(minPos.z, maxPos.z);
        transform.localPosition = new Vector3(x, y, z);
    }
}
