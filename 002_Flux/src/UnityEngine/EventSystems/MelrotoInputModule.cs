/*
 * Provides a UI input module that drives the event system from the game's InputManager actions and
 * the mouse. Each frame Process sends an update event to the selected object, then, if navigation
 * events are enabled and nothing consumed it, a rate-limited move event followed by submit and
 * cancel, and finally mouse press, drag and scroll handling. The module activates on a menu
 * action, mouse movement or left click and restores the previous selection. LockInput suspends all
 * processing, and the public flags separately switch off accept, mouse presses or all mouse
 * handling.
 */
namespace UnityEngine.EventSystems
{
	[AddComponentMenu("Event/Melroto Input Module")]
	public class MelrotoInputModule : PointerInputModule
	{
		/// <summary>
		/// Unscaled time before which a held direction may not repeat a move event.
		/// </summary>
		private float m_NextAction;

		/// <summary>
		/// Mouse positions for this and the previous frame, refreshed in UpdateModule; their
		/// difference tells ShouldActivateModule whether the mouse moved.
		/// </summary>
		private Vector2 m_LastMousePosition;
		private Vector2 m_MousePosition;

		public bool enableAcceptAction = true;
		public bool enableMouseAction = true;

		public bool enableMouseEventProcessing = true;

		/// <summary>
		/// Passed as the second argument to the Accept action query when deciding whether to
		/// submit.
		/// </summary>
		public bool enableMenuMode = false;

		protected MelrotoInputModule()
		{
		}

		[System.Obsolete("Mode is no longer needed on input module as it handles both mouse and keyboard simultaneously.")]
		public InputMode inputMode
		{
			// Kept for compatibility; always reports Mouse.
			get { return InputMode.Mouse; }
		}

		[SerializeField]
		private bool m_AllowActivationOnMobileDevice;

		public bool allowActivationOnMobileDevice
		{
			get { return m_AllowActivationOnMobileDevice; }
			set { m_AllowActivationOnMobileDevice = value; }
		}

		[SerializeField]
		private float m_InputActionsPerSecond = 10;

		public float inputActionsPerSecond
		{
			get { return m_InputActionsPerSecond; }
			set { m_InputActionsPerSecond = value; }
		}

		private bool m_LockInput = false;

		public bool LockInput
		{
			get { return m_LockInput; }
			set { m_LockInput = value; }
		}

		public override void UpdateModule()
		{
			m_LastMousePosition = m_MousePosition;
			m_MousePosition = Input.mousePosition;
		}

		public override bool IsModuleSupported()
		{
			// Without a mouse, the module is supported only when mobile activation is allowed.
			return m_AllowActivationOnMobileDevice || Input.mousePresent;
		}

		public override bool ShouldActivateModule()
		{
			if (!base.ShouldActivateModule())
				return false;

			// Activation needs base approval plus any one of: the Menu action this frame, any
			// mouse movement since the last update, or a left click.
			bool shouldActivate = SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Menu, false);
			shouldActivate |= (m_MousePosition - m_LastMousePosition).sqrMagnitude > 0.0f;
			shouldActivate |= Input.GetMouseButtonDown(0);
			return shouldActivate;
		}

		public override void ActivateModule()
		{
			base.ActivateModule();
			m_MousePosition = Input.mousePosition;
			m_LastMousePosition = Input.mousePosition;

			var toSelect = eventSystem.currentSelectedGameObject;
			if (toSelect == null)
				toSelect = eventSystem.lastSelectedGameObject;
			if (toSelect == null)
				toSelect = eventSystem.firstSelectedGameObject;

			// Clearing first and then selecting makes toSelect be selected anew even if it was
			// already the current selection.
			eventSystem.SetSelectedGameObject(null, GetBaseEventData());
			eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
		}

		public override void DeactivateModule()
		{
			base.DeactivateModule();
			ClearSelection();
		}

		public override void Process()
		{
			if (m_LockInput)
				return;

			// Each later step runs only if the earlier ones did not use their event; mouse events
			// are processed regardless.
			bool usedEvent = SendUpdateEventToSelectedObject();

			if (eventSystem.sendNavigationEvents)
			{
				if (!usedEvent)
					usedEvent |= SendMoveEventToSelectedObject();

				if (!usedEvent)
					SendSubmitEventToSelectedObject();
			}

			if (enableMouseEventProcessing)
				ProcessMouseEvent();
		}

		/// <summary>
		/// Process submit keys.
		/// </summary>
		private bool SendSubmitEventToSelectedObject()
		{
			if (eventSystem.currentSelectedGameObject == null)
				return false;

			var data = GetBaseEventData();

			// Submit and cancel are checked separately and share one event data object, so both
			// may fire in one frame and either can mark it used.
			if (enableAcceptAction && SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept, enableMenuMode))
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);

			if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, false))
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);

			return data.used;
		}

		private bool AllowMoveEventProcessing(float time)
		{
			// A move is allowed at once on a fresh direction press this frame, or otherwise once
			// the repeat time has passed.
			bool allow = SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Left, false);
			allow |= SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Right, false);
			allow |= SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up, false);
			allow |= SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down, false);
			allow |= (time > m_NextAction);
			return allow;
		}

		private Vector2 GetRawMoveVector()
		{
			Vector2 move = Vector2.zero;

			// Left wins over Right and Up over Down when both are held.
			if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Left))
				move.x = -1f;
			else if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Right))
				move.x = 1f;

			if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Up))
				move.y = 1f;
			else if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Down))
				move.y = -1f;

			return move;
		}

		/// <summary>
		/// Process keyboard events.
		/// </summary>
		private bool SendMoveEventToSelectedObject()
		{
			float time = Time.unscaledTime;

			if (!AllowMoveEventProcessing(time))
				return false;

			var movement = GetRawMoveVector();
			// GetAxisEventData is given 0.2 as its dead zone; each axis of the raw vector is
			// always -1, 0 or 1.
			var axisEventData = GetAxisEventData(movement.x, movement.y, 0.2f);
			if (!Mathf.Approximately(axisEventData.moveVector.x, 0f)
				|| !Mathf.Approximately(axisEventData.moveVector.y, 0f))
			{
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
			}
			// Example: with 10 actions per second a held direction repeats every 0.1 s, but a
			// fresh press sets the next move 0.2 s away, giving a longer first delay. A rate of 0
			// makes the delay infinite, so only fresh presses move.
			m_NextAction = time + 1f / m_InputActionsPerSecond;

			if( (!Mathf.Approximately(axisEventData.moveVector.x, 0f) && 
				(	SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Left, false) ||
					SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Right, false)	)  ) ||
				(!Mathf.Approximately(axisEventData.moveVector.y, 0f) && 
				(	SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up, false) ||
					SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down, false)		)  ) )
			{
				m_NextAction = time + 2f / m_InputActionsPerSecond; 
			}

			return axisEventData.used;
		}

		/// <summary>
		/// Process all mouse events.
		/// </summary>
		private void ProcessMouseEvent()
		{
			var mouseData = GetMousePointerEventData();

			// MouseState is the state of the left/right/middle mouse button.
			var mouseState = mouseData.GetButtonState(PointerEventData.InputButton.Left);

			var currState = mouseData.AnyPressesThisFrame();
			var prevState = mouseData.AnyReleasesThisFrame();
			var leftButtonData = mouseState.eventData;

			// Mouse handling is skipped in a frame where no button was pressed or released and the
			// left pointer neither moved nor scrolled.
			if (!UseMouse(currState, prevState, leftButtonData.buttonData))
				return;

			// Get within the mouse handling only if we are allowed to (triggers interaction with buttons, not only selection)
			if( enableMouseAction )
			{
				// Process the first mouse metadata (lastPress, selection, click, etc) and then process all different button states
				ProcessMousePress(leftButtonData);
			}

			// Movement and drag processing run even when enableMouseAction is off; only press
			// handling is gated by it.
			ProcessMove(leftButtonData.buttonData);
			ProcessDrag(leftButtonData.buttonData);

			// Get within the mouse handling only if we are allowed to (triggers interaction with buttons, not only selection)
			if( enableMouseAction )
			{
				// Now process right / middle clicks
				ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData);
			}
			ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData.buttonData);

			// Get within the mouse handling only if we are allowed to (triggers interaction with buttons, not only selection)
			if( enableMouseAction )
			{
				ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData);
			}
			ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData.buttonData);

			// Scroll goes to the nearest IScrollHandler at or above the object under the left
			// pointer.
			if (!Mathf.Approximately(leftButtonData.buttonData.scrollDelta.sqrMagnitude, 0.0f))
			{
				var scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(leftButtonData.buttonData.pointerCurrentRaycast.gameObject);
				ExecuteEvents.ExecuteHierarchy(scrollHandler, leftButtonData.buttonData, ExecuteEvents.scrollHandler);
			}
		}

		private static bool UseMouse(bool pressed, bool released, PointerEventData pointerData)
		{
			if (pressed || released || pointerData.IsPointerMoving() || pointerData.IsScrolling())
				return true;

			return false;
		}


		/// <summary>
		/// Process the current selected game object.
		/// </summary>
		private bool SendUpdateEventToSelectedObject()
		{
			if (eventSystem.currentSelectedGameObject == null)
				return false;

			var data = GetBaseEventData();
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
			return data.used;
		}

		/// <summary>
		/// Process the press and release of a mouse button, sending events up the chain as needed
		/// </summary>
		/// <param name="data">The button's event data</param>
		private void ProcessMousePress(PointerInputModule.MouseButtonEventData data)
		{
			var pointerEvent = data.buttonData;
			var currentOverGo = pointerEvent.pointerCurrentRaycast.gameObject;

			if (data.PressedThisFrame())
			{
				// A new press resets click and drag state and records where and on what the press
				// landed, so the release can test for a click.
				pointerEvent.eligibleForClick = true;
				pointerEvent.delta = Vector2.zero;
				pointerEvent.dragging = false;
				pointerEvent.useDragThreshold = true;
				pointerEvent.pressPosition = pointerEvent.position;
				pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;

				DeselectIfSelectionChanged(currentOverGo, pointerEvent);

				// The press goes to the nearest pointer-down handler in the hierarchy, falling
				// back to the nearest click handler so click-only objects still register.
				var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler);

				// We didn't find a press handler for this click
				if (newPressed == null)
				{
					// search for a click handler
					newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
				}

				var time = Time.unscaledTime;

				// Repeated presses on the same handler within 0.3 s raise clickCount: presses at
				// 0.0, 0.2 and 0.45 s give 1, 2, 3, while a gap of 0.3 s or more, or a different
				// target, starts again at 1.
				if (newPressed == pointerEvent.lastPress)
				{
					var diffTime = time - pointerEvent.clickTime;
					if (diffTime < 0.3f)
						++pointerEvent.clickCount;
					else
						pointerEvent.clickCount = 1;

					pointerEvent.clickTime = time;
				}
				else
				{
					pointerEvent.clickCount = 1;
				}

				pointerEvent.pointerPress = newPressed;
				pointerEvent.rawPointerPress = currentOverGo;

				pointerEvent.clickTime = time;

				// Save the drag handler as well
				pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);

				// The drag handler gets initializePotentialDrag at press time, so a later drag can
				// start from it.
				if (pointerEvent.pointerDrag != null)
					ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.initializePotentialDrag);
			}

			// PointerUp notification
			if (data.ReleasedThisFrame())
			{
				// Pointer-up goes to the object that took the press, even if the pointer has since
				// moved off it.
				ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

				// see if we mouse up on the same element that we clicked on...
				var pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

				// PointerClick and Drop events
				if (pointerEvent.pointerPress == pointerUpHandler && pointerEvent.eligibleForClick)
				{
					// Click fires only when the release lands over the same click handler that
					// took the press and the press is still eligible; otherwise, if a drag handler
					// was set, a drop event goes up from the object under the pointer.
					ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
				}
				else if (pointerEvent.pointerDrag != null)
				{
					ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.dropHandler);
				}

				// Press and drag state is cleared so the next press starts clean; end-drag is sent
				// only if a drag actually started.
				pointerEvent.eligibleForClick = false;
				pointerEvent.pointerPress = null;
				pointerEvent.rawPointerPress = null;

				if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
					ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);

				pointerEvent.dragging = false;
				pointerEvent.pointerDrag = null;

				// If the pointer left the pressed object while held, exit and enter are replayed
				// so hover state matches the object now under it.
				if (currentOverGo != pointerEvent.pointerEnter)
				{
					HandlePointerExitAndEnter(pointerEvent, null);
					HandlePointerExitAndEnter(pointerEvent, currentOverGo);
				}
			}
		}

		#region Delegates
		private event System.Action<GameObject, GameObject> onSelectedObjectChanged;

		/// <summary>
		/// Subscribers are added to and removed from the private event; raising it is left to this
		/// class.
		/// </summary>
		public event System.Action<GameObject, GameObject> OnSelectedObjectChanged
		{
			add
			{
				onSelectedObjectChanged += value;
			}
			remove
			{
				onSelectedObjectChanged -= value;
			}
		}
		#endregion

		#region Input modes
		[System.Obsolete("Mode is no longer needed on input module as it handles both mouse and keyboard simultaneously.")]
		public enum InputMode
		{
			Mouse,
			Buttons
		}
		#endregion
	}
}
