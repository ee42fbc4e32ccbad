/*
 * Tints targetGraphic to match the Toggle on the same GameObject, using highlightColor while it is
 * on and defaultColor while it is off. Awake subscribes to value changes, and OnEnable reapplies
 * the color so it matches the toggle's current state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleColor : MonoBehaviour
{
	public Graphic targetGraphic;
	
	private Toggle tog;
	
	public bool highlightOnToggleOn = true;
	
	public Color highlightColor = Color.white;
	public Color defaultColor = Color.white;
	
	// Use this for initialization
	void Awake ()
	{
		tog = GetComponent<Toggle>();
		
		tog.onValueChanged.AddListener(OnValueChanged);
	}
	
	void OnEnable ()
	{
		if (tog != null && highlightOnToggleOn && targetGraphic != null)
		{
			targetGraphic.color = (tog.isOn) ? highlightColor : defaultColor;
		}
	}
	
	void OnValueChanged (bool val)
	{
		if (highlightOnToggleOn && targetGraphic != null)
		{
			targetGraphic.color = (val) ? highlightColor : defaultColor;
		}
	}
}
