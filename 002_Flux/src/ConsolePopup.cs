/*
 * A debug console overlay that lets the user click objects in the world to select them, then shows
 * the selection's name and a pulsing marker icon over it. Show restores console history and both
 * selections from the game session and subscribes to selection changes; Hide writes them back and
 * destroys the popup. LateUpdate casts a ray from a mouse click against the DamageTrigger layer,
 * keeps the nearest hit and swaps a damage zone for its source object. It then calls
 * OnSelectionsUpdated to refresh the label and icon. The selection lives in static fields on
 * ObjectCommandData, so other code can read and change it, and the SelectionsUpdated event brings
 * this popup back in step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

public class ConsolePopup : SceneManagerResource<ConsolePopup>
{
	public ConsoleCanvas console;
	public EventSystem childEventSystem;
	public InputField consoleInput;
	public Text currentSelectedText;

	public tk2dSprite selectedIcon;
	/// <summary>
	/// A layer bit mask, not a layer index; it is built in Awake and passed as the layerMask of
	/// RaycastAll.
	/// </summary>
	private int selectionLayer;

	/// <summary>
	/// Kept between calls; the first child sprite in each bounds pass resets it with SetMinMax
	/// before the others are merged in.
	/// </summary>
	private Bounds selectedBounds;

	public void Show(bool useChildEventSystem = true)
	{
		// When false, the scene's own EventSystem drives the UI, so the input field is focused
		// through EventSystem.current instead.
		childEventSystem.gameObject.SetActive(useChildEventSystem);

		if (!useChildEventSystem && EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(consoleInput.gameObject);
		}

		// Removing before adding keeps the handler registered at most once, even if Show runs more
		// than once.
		ObjectCommandData.SelectionsUpdated -= OnSelectionsUpdated;
		ObjectCommandData.SelectionsUpdated += OnSelectionsUpdated;

		if (GlobalVariables.gameSession != null)
		{
			List<string> oldHistory = (List<string>)GlobalVariables.gameSession.GetObject("__INTERNAL_TERMINAL_History");
			if (oldHistory != null)
			{
				console.SetHistory(oldHistory);
			}

			// These casts read back the values Hide stored; a missing key leaves the selection
			// null.
			ObjectCommandData.primarySelection = (GameObject)GlobalVariables.gameSession.GetObject("__INTERNAL_TERMINAL_SelectedObject1");
			ObjectCommandData.secondarySelection = (GameObject)GlobalVariables.gameSession.GetObject("__INTERNAL_TERMINAL_SelectedObject2");

			// The label and icon refresh only when a primary selection came back from the session.
			if (ObjectCommandData.primarySelection != null)
			{
				OnSelectionsUpdated();
			}
		}
	}

	public void Hide()
	{
		if (GlobalVariables.gameSession != null)
		{
			GlobalVariables.gameSession.SetObject("__INTERNAL_TERMINAL_History", console.GetHistory());
			GlobalVariables.gameSession.SetObject("__INTERNAL_TERMINAL_SelectedObject1", ObjectCommandData.primarySelection);
			GlobalVariables.gameSession.SetObject("__INTERNAL_TERMINAL_SelectedObject2", ObjectCommandData.secondarySelection);
		}

		// Session state is written before Destroy so the next Show can restore it.
		Destroy(gameObject);
	}

	void Awake()
	{
		selectionLayer = 1 << LayerMask.NameToLayer("DamageTrigger");
	}

	public override void OnDestroy()
	{
		// SelectionsUpdated is static, so without this the event would keep calling into a
		// destroyed popup.
		ObjectCommandData.SelectionsUpdated -= OnSelectionsUpdated;
		base.OnDestroy();
	}

	void Update()
	{
		if (Cursor.visible == false)
		{
			Cursor.visible = true;
		}

		if (selectedIcon != null && selectedIcon.gameObject.activeSelf)
		{
			Color col = selectedIcon.color;
			// The alpha pulses as |sin(2t)| and repeats about every 1.57 seconds.
			// realtimeSinceStartup does not depend on timeScale, so the pulse keeps running while
			// the game is paused.
			col.a = Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * 2f));
			selectedIcon.color = col;
		}
	}

	void LateUpdate()
	{
		// Clicks made while the console input holds focus are ignored, so typing and clicking in
		// the field never changes the selection.
		if (Input.GetMouseButtonDown(0) && CameraSystem.Instance != null && EventSystem.current != null && EventSystem.current.currentSelectedGameObject != consoleInput.gameObject)
		{
			// The selection is cleared first, so a click that hits nothing leaves no selection.
			ObjectCommandData.primarySelection = null;

			Camera cam = CameraSystem.Instance.obliqueCamera.GetComponent<Camera>();

			Vector3 clickPos = Input.mousePosition;
			// This converts pixels to normalized device coordinates in -1..1. For example, x = 960
			// on a 1920-pixel camera gives 0.5, then 1.0, then 0.0, the screen centre.
			clickPos.x /= cam.pixelWidth;
			clickPos.y /= cam.pixelHeight;
			clickPos.z = 0f;
			clickPos *= 2f;
			clickPos -= Vector3.one;

			// The two points share the click's x and y at NDC depths 0 and -1. The ray starts at
			// the depth -1 point and points toward the depth 0 point.
			Vector3 nearPos = clickPos;
			nearPos.z = 0f;
			Vector3 farPos = clickPos;
			farPos.z = -1f;

			Vector3 nearWorld = ScreenToWorld(nearPos, cam);
			Vector3 farWorld = ScreenToWorld(farPos, cam);

			Ray ray = new Ray(farWorld, nearWorld - farWorld);

			// QueryTriggerInteraction.Collide lets trigger colliders on the DamageTrigger layer be
			// hit.
			RaycastHit[] hits = Physics.RaycastAll(ray, 1000f, selectionLayer, QueryTriggerInteraction.Collide);
			if (hits.Length > 0)
			{
				float closestDist = float.MaxValue;
				for (int i = 0; i < hits.Length; i++)
				{
					// Keeps the hit with the smallest distance; on equal distances the earlier hit
					// stays.
					if (hits[i].distance < closestDist || ObjectCommandData.primarySelection == null)
					{
						ObjectCommandData.primarySelection = hits[i].transform.gameObject;
						closestDist = hits[i].distance;
					}
				}

				if (ObjectCommandData.primarySelection != null)
				{
					// Clicking a DamageZone that has a source selects the source's object instead
					// of the zone.
					DamageZone zone = ObjectCommandData.primarySelection.GetComponent<DamageZone>();
					if (zone != null && zone.source != null)
					{
						ObjectCommandData.primarySelection = zone.source.gameObject;
					}
				}
			}
			// This runs even when nothing was hit, so the label shows <NONE> and the icon hides.
			OnSelectionsUpdated();

			console.ForceSelectInput();
		}
	}

	/// <summary>
	/// Updates the label text and places the icon. The icon goes above a HeroBrain or EnemyBrain
	/// head (headHoverRoot, or 2 units above the origin), otherwise at the top centre of the child
	/// sprites' combined bounds. It is then clamped to the camera's horizontal range.
	/// </summary>
	private void OnSelectionsUpdated()
	{
		if (currentSelectedText != null)
		{
			currentSelectedText.text = "Current Selected: " + (ObjectCommandData.primarySelection == null ? "<NONE>" : ObjectCommandData.primarySelection.name);
		}

		if (selectedIcon != null)
		{
			if (ObjectCommandData.primarySelection == null)
			{
				selectedIcon.gameObject.SetActive(false);
			}
			else
			{
				bool foundIcon = false;

				HeroBrain hero = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
				if (hero != null)
				{
					foundIcon = true;

					if (hero.headHoverRoot == null)
					{
						selectedIcon.transform.position = hero.transform.position + Vector3.up * 2f - Vector3.forward * 0.1f;
					}
					else
					{
						selectedIcon.transform.position = hero.headHoverRoot.position - Vector3.forward * 0.1f;
					}
				}

				// The hero check runs first, so an object with both components is placed by its
				// HeroBrain.
				EnemyBrain enemy = ObjectCommandData.primarySelection.GetComponent<EnemyBrain>();
				if (foundIcon == false && enemy != null)
				{
					foundIcon = true;

					if (enemy.headHoverRoot == null)
					{
						selectedIcon.transform.position = enemy.transform.position + Vector3.up * 2f - Vector3.forward * 0.1f;
					}
					else
					{
						selectedIcon.transform.position = enemy.headHoverRoot.position - Vector3.forward * 0.1f;
					}
				}

				if (foundIcon == false)
				{
					foundIcon = true;

					bool hasBounds = false;
					// If the selection has no tk2dSprite children, selectedBounds keeps whatever
					// it held from an earlier call.
					tk2dSprite[] childSprites = ObjectCommandData.primarySelection.GetComponentsInChildren<tk2dSprite>();
					for (int i = 0; i < childSprites.Length; i++)
					{
						Bounds checkBounds = childSprites[i].GetComponent<Renderer>().bounds;
						if (hasBounds)
						{
							selectedBounds.Encapsulate(checkBounds);
						}
						else
						{
							selectedBounds.SetMinMax(checkBounds.min, checkBounds.max);
							hasBounds = true;
						}
					}

					Vector3 iconPos = selectedBounds.center - Vector3.forward * 0.1f;
					iconPos.y = selectedBounds.max.y;
					selectedIcon.transform.position = iconPos;
				}

				if (foundIcon)
				{
					if (CameraSystem.Instance != null)
					{
						// x is used as the left limit and y as the right limit. An icon clamped at
						// the left edge is rotated -90 degrees, and one at the right edge +90.
						Vector2 camBounds = CameraSystem.Instance.GetCameraBounds(1f);

						if (selectedIcon.transform.position.x < camBounds.x)
						{
							Vector3 newPos = selectedIcon.transform.position;
							newPos.x = camBounds.x;
							selectedIcon.transform.position = newPos;
							selectedIcon.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
						}

						if (selectedIcon.transform.position.x > camBounds.y)
						{
							Vector3 newPos = selectedIcon.transform.position;
							newPos.x = camBounds.y;
							selectedIcon.transform.position = newPos;
							selectedIcon.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
						}
					}

					selectedIcon.gameObject.SetActive(true);
					// Resets the alpha to fully opaque; Update then takes over the pulse again.
					selectedIcon.color = Color.white;
				}
			}
		}
	}

	/// <summary>
	/// Applies the inverse projection and then the inverse view matrix to an NDC point with w = 1.
	/// Returning the Vector4 as a Vector3 drops w without dividing by it.
	/// </summary>
	private Vector3 ScreenToWorld(Vector3 screenPos, Camera camera)
	{
		Vector4 clickPosVector = screenPos;
		clickPosVector.w = 1;

		//Rendering to World
		Vector4 worldPos = camera.worldToCameraMatrix.inverse * (camera.projectionMatrix.inverse * clickPosVector);

		return worldPos;
	}
}
