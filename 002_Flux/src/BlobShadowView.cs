/*
 * Every updateRate seconds, enables or disables the BlobShadow depending on whether a point offset
 * along X lies within the camera bounds, using half of width as a negative margin; the gizmo draws
 * that span.
 */
using UnityEngine;

public class BlobShadowView : MonoBehaviour
{
	public BlobShadow blobShadow;
	public float offset;
	
	public float width = 1.0f;
	public float updateRate = 0.1f;
	private float updateTime;
	
	void Awake()
	{
		if (blobShadow == null)
		{		
			blobShadow = GetComponent<BlobShadow>();
		}
	}
	
	void Update()
	{
		updateTime += Time.deltaTime;
		
		if(updateTime >= updateRate)
		{
			updateTime = 0.0f;
			
			if(CameraSystem.Instance != null && blobShadow != null)
				blobShadow.enabled = CameraSystem.Instance.InsideCameraBounds(transform.position + Vector3.right*offset, -width*0.5f);
		}
	}
	
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawLine( transform.position + Vector3.right*offset - Vector3.right*width*0.5f,
		                transform.position + Vector3.right*offset + Vector3.right*width*0.5f);
	}
}
