/*
 * Places a blob shadow under a Spine skeleton bone each frame, from a coroutine started in Start.
 * The shadow detaches from its parent and follows the animation's position, the bone's X and the
 * configured offsets. Its height is the highest foot contact of the character controller, a
 * downward raycast, or a parent shadow's height plus the bone's Y. The vertical gap to the
 * animation then drives color and scale, using values read from ShadowManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;
using UnityEngine;

public class BlobShadow : MonoBehaviour
{
	public BlobShadow parentShadow;

	public SkeletonAnimation spineAnimation;
	
	public RaycastCharacterController characterController;

	public Transform offsetObj;

	public string boneName = string.Empty;
	
	public Vector3 localOffset = Vector3.zero;
	public Vector3 globalOffset = Vector3.zero;

	[HideInInspector]
	public Vector3 shadowPos = Vector3.zero;

	public bool fadeShadow = true;
	public bool scaleShadow = false;

	[HideInInspector]
	public bool useOffsetObject;

	private Vector3 lastPos = Vector3.zero;

	private Material shadowMaterial;
	
	private Bone bone;

	private MeshRenderer renderer;

	private Transform animTransform;

	private Transform myTransform;

	private Quaternion origRot = Quaternion.identity;

	private float lastBlendFactor;

	void Awake()
	{
		myTransform = transform;
		gameObject.hideFlags = HideFlags.HideInHierarchy;
		// Captured before Start detaches the object, and reapplied on every update.
		origRot = transform.rotation;
	}

	void Start()
	{
		// Detached so that the position written on each update is a plain world position.
		transform.parent = null;
		renderer = GetComponent<MeshRenderer>();
		// A separate material copy, so _ShadowColor set below changes only this shadow.
		shadowMaterial = Instantiate(renderer.material) as Material;
		renderer.material = shadowMaterial;

		if(spineAnimation != null && !string.IsNullOrEmpty(boneName))
		{
			lastPos = spineAnimation.transform.position;
			bone = spineAnimation.skeleton.FindBone(boneName);
		}

		StartCoroutine(UpdateShadow());
	}

	/// <summary>
	/// Shared by all shadows: the first one to run in a frame fetches the camera bounds and stamps
	/// lastCameraCheckFrame.
	/// </summary>
	private static Vector2 cameraBounds = Vector2.zero;

	private static int lastCameraCheckFrame = 0;

	private System.Collections.IEnumerator UpdateShadow()
	{
		// At random, about half the shadows start one frame later.
		if(UnityEngine.Random.value < 0.5f)
		{
			yield return null;
		}
		
		while(true)
		{
			if(spineAnimation == null)
			{
				Destroy(gameObject);
			}
			else if(bone != null)
			{
				// Deactivates itself and ends the coroutine while the animation is hidden; nothing
				// in this class starts it again.
				if(spineAnimation.gameObject.activeInHierarchy == false && gameObject.activeSelf)
				{
					gameObject.SetActive(false);
					yield break;
				}

				bool validCam = true;

				if(lastCameraCheckFrame != Time.frameCount)
				{
					cameraBounds = CameraSystem.Instance.GetCameraBounds(-2f);
					if(myTransform.position.x < cameraBounds.x)
					{
						if(myTransform.position.x > cameraBounds.y)
						{
							validCam = false;
						}
					}
					lastCameraCheckFrame = Time.frameCount;
				}

				if(renderer.enabled && validCam)
				{
					if(animTransform == null)
					{
						animTransform = spineAnimation.transform;
					}

					Vector3 currPos = animTransform.position;

					// Adding this movement to shadowPos places the shadow one step ahead of a
					// moving character.
					Vector3 currentAnimMovement = currPos - lastPos;
					lastPos = currPos;

					bone.UpdateWorldTransform();

					Vector3 localOffsetR = animTransform.rotation * localOffset;

					// Example: currPos (2, 3, 0) facing right, bone.WorldX 0.5, zero offsets and
					// 0.1 movement in X give (2.6, 3, 0) before the height is replaced.
					shadowPos = currPos;
					shadowPos += animTransform.right * bone.WorldX;
					shadowPos += localOffsetR;
					shadowPos += globalOffset;
					shadowPos += currentAnimMovement;

					if(parentShadow == null)
					{
						bool validHit = false;

						float feetMax = float.MinValue;

						if(characterController != null)
						{
							for (int i = 0; i < characterController.feetColliders.Length; i++)
							{
								Vector3 feetHit = Vector3.zero;

								if(characterController.GetLastFootCollision(i, out feetHit))
								{
									validHit = true;
									if(feetHit.y > feetMax)
									feetMax = feetHit.y;
								}
							}
						}

						if(validHit)
						{
							shadowPos.y = feetMax;
						}
						else
						{
							RaycastHit hit;

							// Fallback ray starting one unit above the point and reaching 100
							// units down, on the Default layer only; on a miss Y keeps its
							// animation-derived value.
							if(!validHit && Physics.Raycast(shadowPos + Vector3.up, -Vector3.up, out hit, 100.0f, 1 << LayerMask.NameToLayer("Default")))
							{
								shadowPos.y = hit.point.y;
							}
						}
					}
					else
					{
						shadowPos.y = parentShadow.shadowPos.y + bone.WorldY;
					}

					if(offsetObj != null && useOffsetObject)
					{
						shadowPos.y += offsetObj.localPosition.y;
					}

					myTransform.position = shadowPos;
					myTransform.rotation = origRot;

					Vector3 localScale = Vector3.one;

					float heightDiff = Mathf.Abs(currPos.y - shadowPos.y);
					// Example: a 2 unit gap with shadowDistanceFactor 0.25 gives 0.5, so color and
					// scale sit halfway; a zero gap gives the max color and scale.
					float distanceFactor = Mathf.Clamp01(heightDiff * ShadowManager.Instance.shadowDistanceFactor);

					if(fadeShadow)
					{
						shadowMaterial.SetColor("_ShadowColor", Color.Lerp(ShadowManager.Instance.shadowMinColor, ShadowManager.Instance.shadowMaxColor, 1.0f - distanceFactor));
					}

					if(scaleShadow)
					{
						localScale = Vector3.one * Mathf.Lerp(ShadowManager.Instance.shadowMinScale, ShadowManager.Instance.shadowMaxScale, 1.0f - distanceFactor);
					}

					// A negative or squashed bone scale flips or squashes the shadow too.
					localScale.x *= bone.ScaleX;
					localScale.y *= bone.ScaleY;
			
					myTransform.localScale = localScale;
				}
			}
			
			yield return null;
		}
	}
}
