/*
 * Per-option behaviour for DropDownList buttons. When the item is selected without the pointer
 * over it, the owning list scrolls to its child Button, and a non-interactable Button is made
 * interactable until it is deselected. An optional Graphic switches between two colours on
 * selection and deselection.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class DropdownItem : ButtonEvent, ISelectHandler, IDeselectHandler
{
    public DropDownList	dropdown        = null;
    private Button      item            = null;
    private bool        wasLocked       = false;
    private bool        usingMouse      = false;
    public Graphic      altHighlight    = null;
    public Color        altHighlightColor = Color.white;
    public Color        altNormalColor  = Color.white;

    public void OnSelect(BaseEventData eventData)
	{
        if (item == null)
        {
            item = GetComponentInChildren<Button>();
        }

        if (!usingMouse && dropdown != null)
        {
            if (item != null && dropdown != null)
            {
                dropdown.ScrollTo(item);
            }

            if (item != null && !item.IsInteractable())
            {
                // Recorded so that OnDeselect locks the Button again only when this item was the
                // one that unlocked it.
                wasLocked = true;
                item.interactable = true;
            }
        }
        if (altHighlight != null)
        {
            altHighlight.color = altHighlightColor;
        }
	}
	
	public void OnDeselect(BaseEventData eventData)
	{
        if (item == null)
        {
            item = GetComponentInChildren<Button>();
        }

        if (!usingMouse && dropdown != null && item != null)
        {
            if (wasLocked)
            {
                wasLocked = false;
                item.interactable = false;
            }
        }
        // A Button that is still locked keeps the highlight colour, which marks the list's current
        // choice.
        if (altHighlight != null && (item == null || item.interactable))
        {
            altHighlight.color = altNormalColor;
        }
    }

    public override void OnPointerEnter(PointerEventData data)
    {
        // Set before the base call because, with selectOnHover on, the base selects this object,
        // which runs OnSelect at once; OnSelect then skips scrolling and unlocking.
        usingMouse = true;
        base.OnPointerEnter(data);
    }

    public override void OnPointerExit(PointerEventData data)
    {
        base.OnPointerExit(data);
        usingMouse = false;
    }
}
