/*
 * Base pointer handler: with selectOnHover set, pointer enter makes this object the EventSystem
 * selection; the empty virtual exit handler lets subclasses such as DropdownItem extend both.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	//Variables
	public bool selectOnHover   = false;

	//Functions
    public virtual void OnPointerEnter(PointerEventData data)
    {
        if (selectOnHover && EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(this.gameObject);
        }
    }
	
	public virtual void OnPointerExit(PointerEventData data)
	{
	}
}
