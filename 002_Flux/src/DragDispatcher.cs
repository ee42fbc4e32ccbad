/*
 * Relays the Unity event system's drag callbacks on this GameObject to C# events, so other
 * components can subscribe to the start, movement and end of a drag without implementing the
 * handler interfaces.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class DragDispatcher : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {

	public event Action<PointerEventData> OnDragEvt;
	public event Action<PointerEventData> OnBeginDragEvt;
	public event Action<PointerEventData> OnEndDragEvt;

	public void OnDrag(PointerEventData data) {
		if (OnDragEvt != null) {
			OnDragEvt(data);
		}
	}

	public void OnBeginDrag(PointerEventData data) {
		if (OnBeginDragEvt != null) {
			OnBeginDragEvt(data);
		}
	}

	public void OnEndDrag(PointerEventData data) {
		if (OnEndDragEvt != null) {
			OnEndDragEvt(data);
		}
	}

}
