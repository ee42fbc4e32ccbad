/*
 * Shows or hides the HUD layer on this object's camera by editing its culling mask. Awake applies
 * the serialized value at startup.
 */
using UnityEngine;

public class HUDVisibility : MonoBehaviour
{
	public const string HUDLayer = "HUD";

	[SerializeField]
	private bool _hudEnabled = true;

	public bool HUDEnabled
	{
		get
		{
			return _hudEnabled;
		}
		set
		{
			_hudEnabled = value;
			// Without a camera only the flag is stored.
			if (!(GetComponent<Camera>() != null))
			{
				return;
			}
			if (!_hudEnabled)
			{
				Debug.Log("Enabling");
				LayerMask cullingMask = (LayerMask)(~(int)GetComponent<Camera>().cullingMask);
				// Clears the HUD bit, since ~(~mask | bit) equals mask & ~bit: if HUD were layer
				// 5, a mask of 0b111111 would become 0b011111.
				GetComponent<Camera>().cullingMask = ~((int)cullingMask | (1 << LayerMask.NameToLayer(HUDLayer)));
			}
			else
			{
				Debug.Log("Disabling");
				LayerMask cullingMask2 = (LayerMask)GetComponent<Camera>().cullingMask;
				GetComponent<Camera>().cullingMask = (int)cullingMask2 | (1 << LayerMask.NameToLayer(HUDLayer));
			}
		}
	}

	private void Awake()
	{
		HUDEnabled = _hudEnabled;
	}
}
