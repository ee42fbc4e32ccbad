/*
 * Shows targetGraphic while the sibling Toggle is on and hides it while off, updating on each
 * value change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleGraphic : MonoBehaviour
{
	public Graphic targetGraphic;
	
	private Toggle tog;
	
	// Use this for initialization
	void Awake ()
	{
		tog = GetComponent<Toggle>();
		
		tog.onValueChanged.AddListener(OnValueChanged);
	}
	
	void OnValueChanged (bool val)
	{
		if (targetGraphic != null)
		{
			targetGraphic.enabled = val;
		}
	}
}
