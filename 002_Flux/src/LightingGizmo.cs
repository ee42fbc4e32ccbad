/*
 * Marks the object with a light-bulb icon in the Scene view.
 */
using UnityEngine;

public class LightingGizmo : MonoBehaviour {
	void OnDrawGizmos() {
        Gizmos.DrawIcon(transform.position, "light-bulb-on.png");
	}
}
