/*
 * ScrollRect that begins and ends drags only for the left mouse button and raises OnDragBegin and
 * OnDragEnd after the base handling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class CustomScrollRect : ScrollRect
{
    public event Action OnDragBegin = null;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // Other buttons return before the base call, so they neither begin scrolling nor raise the
        // event.
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        base.OnBeginDrag(eventData);
        if (OnDragBegin != null)
        {
            this.OnDragBegin();
        }
    }

    public event Action OnDragEnd = null;

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        base.OnEndDrag(eventData);
        if (OnDragEnd != null)
        {
            this.OnDragEnd();
        }
    }
}
