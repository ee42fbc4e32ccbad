/*
 * Moves the event system's selection to the target selectable when the pointer enters this object,
 * unless selectOnHover is off or no target is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HoverLink : MonoBehaviour, IPointerEnterHandler {
	public Selectable targetSelectable;
	public bool selectOnHover = true;
	
	public virtual void OnPointerEnter(PointerEventData data) {
		if(selectOnHover && targetSelectable != null) {
			EventSystem.current.SetSelectedGameObject(targetSelectable.gameObject);
		}
	}
}
