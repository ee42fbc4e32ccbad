/*
 * Keeps a detached, hierarchy-hidden shadow under parentObj by ray-casting down to the Default
 * layer. A coroutine loops forever, setting position, and through ShadowManager, colour and scale
 * from the parent's height above the ground. It then waits one frame, or about 1/30 s of real time
 * when the parent is hidden or barely moving. The static camera bounds are refreshed at most once
 * per frame for all shadows. The shadow destroys itself once parentObj is gone.
 */
using UnityEngine;
using System.Collections;

public class DropShadow : MonoBehaviour
{
	public Transform parentObj;
	public Transform offsetObj;

	[HideInInspector]
	public bool useOffsetObject;
	public Vector3 localOffset = Vector3.zero;
	public Vector3 globalOffset = Vector3.zero;

	[HideInInspector]
	public Vector3 shadowPos = Vector3.zero;

	public tk2dSprite sprite;
	public bool fadeShadow = true;
	public bool scaleShadow = false;
	
	public bool overrideDistanceFactor;
	public float distanceFactor = 0.0f;
	
	public float updateDistanceThreshold = 0.01f;
	Vector3 lastPos = Vector3.zero;
	
	public Material overrideMaterial = null;
	Material shadowMaterial = null;
	Transform myTransform;
	
	int startFrames;

	void Awake()
	{
		this.gameObject.hideFlags = HideFlags.HideInHierarchy;
		myTransform = this.transform;
	}

	// Use this for initialization
	void Start()
	{
		// Unparented so that localPosition is a world position and the parent's rotation and scale
		// are not inherited.
		myTransform.parent = null;
		if (parentObj == null)
		{
			Debug.LogWarning("ParentObj is NULL");
		}
		else
		{
			lastPos = parentObj.position;
		}
		myTransform.rotation = Quaternion.identity;
		// Forces per-frame updates for the first six passes (5 down to 0) before the movement
		// threshold can throttle them.
		startFrames = 5;
		StartCoroutine(UpdateShadow());
	}
	
	void OnDestroy()
	{
	}
	
	private static Vector2 cameraBounds = Vector2.zero;
	private static int lastCameraCheckFrame = 0;

	IEnumerator UpdateShadow()
	{
		// A random one-frame delay spreads the shadows over two frame phases.
		if (Random.value < 0.5f) yield return null;
		while (true)
		{
			float startTime = Time.realtimeSinceStartup;
			bool updateImmediate = true;

			if (parentObj == null)
			{
				Destroy(this.gameObject);
			}
			else
			{
				// Set up shadow material
				if (sprite == null && shadowMaterial == null)
				{
					var meshRenderer = GetComponent<MeshRenderer>();
					if (meshRenderer != null && meshRenderer.material != null)
					{
						if (overrideMaterial != null)
						{
							Debug.LogError("Override materials for drop shadows not currently supported");
						}
						// A per-shadow material copy, so setting _ShadowColor leaves other
						// renderers untouched.
						shadowMaterial = Instantiate(meshRenderer.material) as Material;
						meshRenderer.material = shadowMaterial;
					}
				}
				
				if (Time.frameCount != lastCameraCheckFrame)
				{
					cameraBounds = CameraSystem.Instance.GetCameraBounds(-2);
					lastCameraCheckFrame = Time.frameCount;
				}
				
				bool onScreen = true;
				if (myTransform.position.x < cameraBounds.x &&
				    myTransform.position.x > cameraBounds.y)
				{
					onScreen = false;
				}
				
				if (!parentObj.gameObject.activeSelf || !onScreen || !parentObj.gameObject.activeInHierarchy)
				{
					// Scale zero hides the shadow without deactivating the object that runs this
					// coroutine.
					myTransform.localScale = Vector3.zero;
					updateImmediate = false;
				}
				else
				{
					var posDelta = parentObj.position - lastPos;
					// Compared squared: a 0.01 threshold treats squared movement under 0.0001 as
					// still.
					if (startFrames < 0 && posDelta.sqrMagnitude < updateDistanceThreshold*updateDistanceThreshold)
					{
						updateImmediate = false;
					}
					lastPos = parentObj.position;
					var adjOffset = parentObj.rotation * localOffset;
					shadowPos = parentObj.position;
					shadowPos += adjOffset;
					shadowPos += globalOffset;
					// Adding last frame's movement places the shadow where the parent is heading.
					shadowPos += posDelta;
					
					RaycastHit hit;
					if (Physics.Raycast(shadowPos + Vector3.up, -Vector3.up, out hit, 100, 1 << LayerMask.NameToLayer("Default")))
					{
						// The ray starts one unit above and searches 100 units down. On a hit, the
						// shadow sits on the ground plus the offsets' heights.
						shadowPos.y = hit.point.y + adjOffset.y + globalOffset.y;
					}
					if (offsetObj != null && useOffsetObject)
					{
						shadowPos.y += offsetObj.localPosition.y;
					}
					myTransform.localPosition = shadowPos;
					
					if (ShadowManager.Instance != null)
					{
						var distance = Mathf.Abs(parentObj.position.y - shadowPos.y);
						// With shadowDistanceFactor 0.2, a parent 2.5 units up gives 0.5. Colour
						// and scale lerp towards their min ends as the height grows.
						var clampedDist = Mathf.Clamp01(distance * ShadowManager.Instance.shadowDistanceFactor);
						
						if (fadeShadow)
						{
							if (shadowMaterial != null)
							{
								shadowMaterial.SetColor("_ShadowColor", Color.Lerp(ShadowManager.Instance.shadowMinColor, ShadowManager.Instance.shadowMaxColor, 1.0f-clampedDist));
							}
							if (sprite != null)
							{
								var shadowColor = sprite.color;
								shadowColor = Color.Lerp(ShadowManager.Instance.shadowMinColor, ShadowManager.Instance.shadowMaxColor, 1 - clampedDist);
								sprite.color = shadowColor;
							}
						}
						if (scaleShadow)
						{
							myTransform.localScale = Vector3.one * Mathf.Lerp(ShadowManager.Instance.shadowMinScale, ShadowManager.Instance.shadowMaxScale, 1.0f - clampedDist);
						}
						else
						{
							myTransform.localScale = Vector3.one;
						}
					}
				}
			}
			
			startFrames--;
			
			if (updateImmediate)
			{
				yield return null;
			}
			else
			{
				float waitTime = 1f/30f;
				float waitStartTime = Time.realtimeSinceStartup;
				// Uses real time, so the throttle ignores time scale.
				while(Time.realtimeSinceStartup - waitStartTime < waitTime)
				{
					yield return null;
				}	
			}
		}
	}
}
