/*
 * A ScrollRect whose drag handlers do nothing, so pointer dragging never scrolls it, while the
 * scroll wheel handling is left as inherited.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class ScrollRectNoDrag : ScrollRect {

	public override void OnBeginDrag(PointerEventData eventData)
    {
    }
 
	public override void OnDrag(PointerEventData eventData)
    {
    }
 
	public override void OnEndDrag(PointerEventData eventData)
    {
    }
}
