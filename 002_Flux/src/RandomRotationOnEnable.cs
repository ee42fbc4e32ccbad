/*
 * On every enable, sets a random local rotation from Euler angles in degrees, each drawn per axis
 * between minRotation and maxRotation.
 */
using UnityEngine;

public class RandomRotationOnEnable : MonoBehaviour
{
    public Vector3 minRotation = Vector3.zero;
    public Vector3 maxRotation = Vector3.zero;
    void OnEnable()
    {
        float x = Random.Range(minRotation.x, maxRotation.x);
        float y = Random.Range(minRotation.y, maxRotation.y);
        float z = Random.Range(minRotation.z, maxRotation.z);
        transform.localRotation = Quaternion.Euler( x,y,z);
    }
}
