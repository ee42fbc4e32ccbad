/*
 * Replaces the Rigidbody's computed inertia tensor and its rotation in Awake with inspector
 * values, the rotation given as Euler angles in degrees.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class CustomInertia : MonoBehaviour {

    public Vector3 inertia = Vector3.zero;
    public Vector3 inertiaRotation = Vector3.zero;

	// Use this for initialization
	void Awake () {
        Rigidbody r = GetComponent<Rigidbody>();

        r.inertiaTensor = inertia;
        r.inertiaTensorRotation = Quaternion.Euler(inertiaRotation);
	}
}
