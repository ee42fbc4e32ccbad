/*
 * Sets the camera zoom while a Player-tagged collider stays in this box, blending from leftZoom at
 * its left edge to rightZoom at its right edge by the player's x.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ZoomRegion : MonoBehaviour
{
	[HideInInspector]
	public BoxCollider boxCollider;
	public float leftZoom = 0.0f;
	public float rightZoom = 0.0f;
	
	void Awake()
	{
		boxCollider = GetComponent<BoxCollider>();
	}
	
	void OnTriggerStay(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			float leftX = transform.position.x - boxCollider.size.x/2.0f;
			float zoomFactor = Mathf.Lerp(leftZoom, rightZoom, Mathf.Clamp01((other.transform.position.x-leftX)/boxCollider.size.x));
			CameraSystem.Instance.zoom = zoomFactor;
		}
	}
}
