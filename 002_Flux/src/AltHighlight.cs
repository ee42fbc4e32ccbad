/*
 * Recolours targetGraphic between defaultColor and highlightColor. Selection events drive it when
 * highlightOnSelect is set, and pointer enter and exit drive it otherwise, never both. With
 * onlyIfInteractable set, colours change only while a Selectable on this object exists and is
 * interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AltHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
	public Graphic      targetGraphic   = null;
	public bool         highlightOnSelect = true;
	public Color        highlightColor  = Color.white;
	public Color        defaultColor    = Color.white;
	public bool         onlyIfInteractable = false;

	Selectable          select          = null;
	
	void Awake()
	{
		// Looked up on this object only; with onlyIfInteractable set and no Selectable here, the
		// colour never changes after OnEnable.
		select = GetComponent<Selectable>();
	}

    void OnEnable()
    {
        // Resets to the default colour on each enable, so a highlight left when the object was
        // disabled does not persist.
        targetGraphic.color = defaultColor;
    }

    public virtual void OnPointerEnter(PointerEventData data)
	{
		if (!highlightOnSelect)
		{
			if (!onlyIfInteractable || (onlyIfInteractable && select != null && select.IsInteractable()))
            {
                targetGraphic.color = highlightColor;
            }
		}
	}
	
	public virtual void OnPointerExit(PointerEventData data)
	{
		if (!highlightOnSelect)
		{
			if (!onlyIfInteractable || (onlyIfInteractable && select != null && select.IsInteractable()))
            {
                targetGraphic.color = defaultColor;
            }
		}
	}
	
	public void OnSelect(BaseEventData eventData)
	{
		if (highlightOnSelect)
		{
			if (!onlyIfInteractable || (onlyIfInteractable && select != null && select.IsInteractable()))
            {
                targetGraphic.color = highlightColor;
            }
		}
	}
	
	public void OnDeselect(BaseEventData eventData)
	{
		if (highlightOnSelect)
		{
			if (!onlyIfInteractable || (onlyIfInteractable && select != null && select.IsInteractable()))
            {
                targetGraphic.color = defaultColor;
            }
		}
	}
}
