/*
 * Scrolls a UIScroller to this object when it is selected while the pointer isn't over it.
 * Hovering selects the object and sets usingMouse first, so that selection skips the scroll.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectableScrollTo : MonoBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler {
    public UIScroller scroller;

    private bool usingMouse = false;
    
    public void OnSelect (BaseEventData eventData) {
		if(!usingMouse) {
	        scroller.ScrollTo(transform as RectTransform);
		}
    }

    public virtual void OnPointerEnter(PointerEventData data) {
        usingMouse = true;
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
    }
    
    public virtual void OnPointerExit(PointerEventData data) {
        usingMouse = false;
    }
}
