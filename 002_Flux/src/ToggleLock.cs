/*
 * Locks a Toggle once it is on by making it non-interactable, so it cannot be clicked off, and
 * unlocks it when its value turns off through other means. With highlightOnSelect set, selecting
 * the locked toggle swaps its disabled color for the highlighted color so it still looks focused.
 * Awake records the original disabled color, and OnDeselect and OnDisable put it back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ToggleLock : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	public bool highlightOnSelect = false;
	
	private Toggle toggle;
	/// <summary>
	/// This is captured in Awake before any highlight swap, so it holds the ColorBlock's original
	/// disabled color.
	/// </summary>
	private Color disabledColor;
	
	// Use this for initialization
	void Awake ()
	{
		toggle = GetComponent<Toggle>();
		if (toggle != null)
		{
			toggle.interactable = !toggle.isOn;
			
			toggle.onValueChanged.AddListener(OnValueChanged);
			
			// Record the default disabled color.
			disabledColor = toggle.colors.disabledColor;
		}
	}
	
	void OnDestroy ()
	{
		// Remove the listener.
		toggle.onValueChanged.RemoveListener(OnValueChanged);
	}
	
	public void OnValueChanged (bool val)
	{
		if (toggle != null)
		{
			toggle.interactable = !val;
		}
	}
	
	void OnDisable ()
	{
		if (toggle != null)
		{
			// Unlock the toggle.
			toggle.interactable = true;
			
			// Restore the disabled color.
			ColorBlock toggleColorBlock = toggle.colors;
			// ColorBlock is a struct, so the edited copy has to be assigned back through the
			// colors property to take effect.
			toggleColorBlock.disabledColor = disabledColor;
			toggle.colors = toggleColorBlock;
		}
	}
	
	void OnEnable ()
	{
		if (toggle != null && toggle.isOn)
		{
			toggle.interactable = false;
		}
	}
	
	// Called when this object becomes selected.
    public void OnSelect (BaseEventData eventData)
    {
		if (highlightOnSelect && toggle != null && !toggle.interactable)
		{
			ColorBlock toggleColorBlock = toggle.colors;
			toggleColorBlock.disabledColor = toggleColorBlock.highlightedColor;
			toggle.colors = toggleColorBlock;
		}
    }
	
	// Called when this object is no longer selected.
    public void OnDeselect (BaseEventData eventData)
    {
		if (highlightOnSelect && toggle != null)
		{
			ColorBlock toggleColorBlock = toggle.colors;
			toggleColorBlock.disabledColor = disabledColor;
			toggle.colors = toggleColorBlock;
		}
    }
}
