// Stand-in for Unity's PointerInputModule: mouse pointer data from Input (position, buttons,
// scroll), press state per button, pointer move and drag events, and clearing the selection.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class PointerInputModule : BaseInputModule
	{
		private const int kMouseLeftId = -1;
		private const int kMouseRightId = -2;
		private const int kMouseMiddleId = -3;
		/// <summary>
		/// A fixed 10-pixel threshold, where Unity reads eventSystem.pixelDragThreshold, which
		/// defaults to 10.
		/// </summary>
		private const float kDragThreshold = 10f;

		protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

		private readonly MouseState m_MouseState = new MouseState();

		protected bool GetPointerData(int id, out PointerEventData data, bool create)
		{
			if (!m_PointerData.TryGetValue(id, out data) && create)
			{
				data = new PointerEventData(eventSystem) { pointerId = id };
				m_PointerData.Add(id, data);
				return true;
			}
			return false;
		}

		public override bool IsPointerOverGameObject(int pointerId)
		{
			PointerEventData data;
			return m_PointerData.TryGetValue(pointerId, out data) && data.pointerEnter != null;
		}

		private static PointerEventData.FramePressState StateForMouseButton(int buttonId)
		{
			bool pressed = Input.GetMouseButtonDown(buttonId);
			bool released = Input.GetMouseButtonUp(buttonId);
			if (pressed && released)
				return PointerEventData.FramePressState.PressedAndReleased;
			if (pressed)
				return PointerEventData.FramePressState.Pressed;
			if (released)
				return PointerEventData.FramePressState.Released;
			return PointerEventData.FramePressState.NotChanged;
		}

		private static void CopyFromTo(PointerEventData from, PointerEventData to)
		{
			to.position = from.position;
			to.delta = from.delta;
			to.scrollDelta = from.scrollDelta;
			to.pointerCurrentRaycast = from.pointerCurrentRaycast;
			to.pointerEnter = from.pointerEnter;
		}

		/// <summary>Reads the mouse for this frame into the left, right and middle button data.</summary>
		protected virtual MouseState GetMousePointerEventData()
		{
			PointerEventData leftData;
			bool created = GetPointerData(kMouseLeftId, out leftData, true);
			leftData.Reset();
			Vector2 pos = Input.mousePosition;
			if (created)
				leftData.position = pos;
			leftData.delta = pos - leftData.position;
			leftData.position = pos;
			leftData.scrollDelta = Input.mouseScrollDelta;
			leftData.button = PointerEventData.InputButton.Left;
			// This stub's RaycastAll only clears the list, so pointerCurrentRaycast stays empty,
			// unlike Unity, where raycasters fill it; ProcessMove then only ever exits hovered
			// objects.
			eventSystem.RaycastAll(leftData, m_RaycastResultCache);
			leftData.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
			m_RaycastResultCache.Clear();

			PointerEventData rightData;
			GetPointerData(kMouseRightId, out rightData, true);
			CopyFromTo(leftData, rightData);
			rightData.button = PointerEventData.InputButton.Right;

			PointerEventData middleData;
			GetPointerData(kMouseMiddleId, out middleData, true);
			CopyFromTo(leftData, middleData);
			middleData.button = PointerEventData.InputButton.Middle;

			m_MouseState.SetButtonState(PointerEventData.InputButton.Left, StateForMouseButton(0), leftData);
			m_MouseState.SetButtonState(PointerEventData.InputButton.Right, StateForMouseButton(1), rightData);
			m_MouseState.SetButtonState(PointerEventData.InputButton.Middle, StateForMouseButton(2), middleData);
			return m_MouseState;
		}

		protected virtual void ProcessMove(PointerEventData pointerEvent)
		{
			HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
		}

		/// <summary>Begins a drag once the pointer has moved past the threshold from where it was
		/// pressed, then sends drag events; a drag ends the pending press.</summary>
		protected virtual void ProcessDrag(PointerEventData pointerEvent)
		{
			if (!pointerEvent.IsPointerMoving() || pointerEvent.pointerDrag == null)
				return;

			if (!pointerEvent.dragging
				&& (!pointerEvent.useDragThreshold || (pointerEvent.pressPosition - pointerEvent.position).sqrMagnitude >= kDragThreshold * kDragThreshold))
			{
				ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
				pointerEvent.dragging = true;
			}

			if (pointerEvent.dragging)
			{
				if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
				{
					ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
					pointerEvent.eligibleForClick = false;
					pointerEvent.pointerPress = null;
					pointerEvent.rawPointerPress = null;
				}
				ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
			}
		}

		protected void ClearSelection()
		{
			var baseEventData = GetBaseEventData();
			foreach (var pointer in m_PointerData.Values)
				HandlePointerExitAndEnter(pointer, null);
			m_PointerData.Clear();
			eventSystem.SetSelectedGameObject(null, baseEventData);
		}

		/// <summary>A press on something that cannot take the selection clears it.</summary>
		protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
		{
			var selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
			if (selectHandlerGO != eventSystem.currentSelectedGameObject)
				eventSystem.SetSelectedGameObject(null, pointerEvent);
		}

		protected class ButtonState
		{
			public PointerEventData.InputButton button { get; set; }

			public MouseButtonEventData eventData { get; set; }
		}

		protected class MouseState
		{
			private readonly List<ButtonState> m_TrackedButtons = new List<ButtonState>();

			public bool AnyPressesThisFrame()
			{
				foreach (var state in m_TrackedButtons)
				{
					if (state.eventData.PressedThisFrame())
						return true;
				}
				return false;
			}

			public bool AnyReleasesThisFrame()
			{
				foreach (var state in m_TrackedButtons)
				{
					if (state.eventData.ReleasedThisFrame())
						return true;
				}
				return false;
			}

			public ButtonState GetButtonState(PointerEventData.InputButton button)
			{
				foreach (var state in m_TrackedButtons)
				{
					if (state.button == button)
						return state;
				}
				var created = new ButtonState { button = button, eventData = new MouseButtonEventData() };
				m_TrackedButtons.Add(created);
				return created;
			}

			public void SetButtonState(PointerEventData.InputButton button, PointerEventData.FramePressState stateForMouseButton, PointerEventData data)
			{
				var state = GetButtonState(button);
				state.eventData.buttonState = stateForMouseButton;
				state.eventData.buttonData = data;
			}
		}

		public class MouseButtonEventData
		{
			public PointerEventData.FramePressState buttonState;
			public PointerEventData buttonData;

			public bool PressedThisFrame()
			{
				return buttonState == PointerEventData.FramePressState.Pressed || buttonState == PointerEventData.FramePressState.PressedAndReleased;
			}

			public bool ReleasedThisFrame()
			{
				return buttonState == PointerEventData.FramePressState.Released || buttonState == PointerEventData.FramePressState.PressedAndReleased;
			}
		}
	}
}
