/*
 * Passes begin-drag, drag, end-drag and scroll events received on this object straight to
 * MainScroll, so pointer gestures over this object move that ScrollRect; MainScroll must be
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FixScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    public ScrollRect        MainScroll;

    public void OnBeginDrag(PointerEventData eventData)
    {
        MainScroll.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        MainScroll.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        MainScroll.OnEndDrag(eventData);
    }
    
    public void OnScroll(PointerEventData data)
    {
        MainScroll.OnScroll(data);
    }
}
