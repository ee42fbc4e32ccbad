// Stand-in for Unity's Selectable: interactable state, selection through the EventSystem,
// navigation on move events (explicit links, or the nearest selectable in the direction by
// position), and the state transitions its subclasses override (colour tint only; nothing drawn).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		private static readonly List<Selectable> s_List = new List<Selectable>();

		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Disabled
		}

		[SerializeField]
		private Navigation m_Navigation = Navigation.defaultNavigation;

		[SerializeField]
		private Transition m_Transition = Transition.ColorTint;

		[SerializeField]
		private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		[SerializeField]
		private bool m_Interactable = true;

		[SerializeField]
		private Graphic m_TargetGraphic;

		private bool isPointerInside;
		private bool isPointerDown;
		private bool hasSelection;

		public Navigation navigation
		{
			get { return m_Navigation; }
			set { m_Navigation = value; }
		}

		public Transition transition
		{
			get { return m_Transition; }
			set { m_Transition = value; }
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; OnSetProperty(); }
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; OnSetProperty(); }
		}

		/// <summary>Turning it off drops the selection if this object holds it.</summary>
		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
					return;
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
				OnSetProperty();
			}
		}

		public virtual bool IsInteractable()
		{
			// Unity also returns false while a parent CanvasGroup blocks interaction; this stub
			// reads only the interactable flag.
			return m_Interactable;
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
					return SelectionState.Disabled;
				if (isPointerDown)
					return SelectionState.Pressed;
				if (hasSelection || isPointerInside)
					return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		protected override void Awake()
		{
			if (m_TargetGraphic == null)
				m_TargetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_List.Add(this);
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				hasSelection = true;
			DoStateTransition(currentSelectionState, true);
		}

		protected override void OnDisable()
		{
			s_List.Remove(this);
			isPointerInside = false;
			isPointerDown = false;
			hasSelection = false;
			DoStateTransition(currentSelectionState, true);
			base.OnDisable();
		}

		private void OnSetProperty()
		{
			DoStateTransition(currentSelectionState, false);
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			// Only ColorTint has an effect in this stub; Unity's Selectable also swaps sprites for
			// SpriteSwap and sets animator triggers for Animation.
			if (!gameObject.activeInHierarchy || m_Transition != Transition.ColorTint || m_TargetGraphic == null)
				return;

			Color tintColor;
			switch (state)
			{
				case SelectionState.Highlighted:
					tintColor = m_Colors.highlightedColor;
					break;
				case SelectionState.Pressed:
					tintColor = m_Colors.pressedColor;
					break;
				case SelectionState.Disabled:
					tintColor = m_Colors.disabledColor;
					break;
				default:
					tintColor = m_Colors.normalColor;
					break;
			}
			m_TargetGraphic.CrossFadeColor(tintColor * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
		}

		private void EvaluateAndTransitionToSelectionState()
		{
			if (!IsActive() || !IsInteractable())
				return;
			DoStateTransition(currentSelectionState, false);
		}

		/// <summary>The nearest interactable selectable whose position lies in the direction given.</summary>
		private Selectable FindSelectable(Vector3 dir)
		{
			// This stub measures between transform positions, while Unity measures from the point
			// on this object's rect edge in the given direction (the direction first turned into
			// local space by the rotation) to the centre of each candidate's rect.
			Vector3 pos = transform.position;
			float maxScore = float.NegativeInfinity;
			Selectable bestPick = null;
			s_List.RemoveAll(sel => sel == null);
			foreach (var sel in s_List)
			{
				if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
					continue;
				Vector3 myVector = sel.transform.position - pos;
				float dot = dir.x * myVector.x + dir.y * myVector.y + dir.z * myVector.z;
				if (dot <= 0)
					continue;
				// Closer and straighter in the direction scores higher.
				float score = dot / myVector.sqrMagnitude;
				if (score > maxScore)
				{
					maxScore = score;
					bestPick = sel;
				}
			}
			return bestPick;
		}

		private Selectable FindSelectableOn(Selectable explicitTarget, Vector3 dir, Navigation.Mode axisMode)
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit)
				return explicitTarget;
			if (m_Navigation.mode == Navigation.Mode.Automatic || m_Navigation.mode == axisMode)
				return FindSelectable(dir);
			return null;
		}

		public virtual Selectable FindSelectableOnLeft()
		{
			return FindSelectableOn(m_Navigation.selectOnLeft, Vector3.left, Navigation.Mode.Horizontal);
		}

		public virtual Selectable FindSelectableOnRight()
		{
			return FindSelectableOn(m_Navigation.selectOnRight, Vector3.right, Navigation.Mode.Horizontal);
		}

		public virtual Selectable FindSelectableOnUp()
		{
			return FindSelectableOn(m_Navigation.selectOnUp, Vector3.up, Navigation.Mode.Vertical);
		}

		public virtual Selectable FindSelectableOnDown()
		{
			return FindSelectableOn(m_Navigation.selectOnDown, Vector3.down, Navigation.Mode.Vertical);
		}

		private void Navigate(AxisEventData eventData, Selectable sel)
		{
			if (sel != null && sel.IsActive() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(sel.gameObject, eventData);
		}

		public virtual void OnMove(AxisEventData eventData)
		{
			switch (eventData.moveDir)
			{
				case MoveDirection.Right:
					Navigate(eventData, FindSelectableOnRight());
					break;
				case MoveDirection.Up:
					Navigate(eventData, FindSelectableOnUp());
					break;
				case MoveDirection.Left:
					Navigate(eventData, FindSelectableOnLeft());
					break;
				case MoveDirection.Down:
					Navigate(eventData, FindSelectableOnDown());
					break;
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			// A press selects the object, as a click on it in a menu does.
			if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			isPointerDown = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			EvaluateAndTransitionToSelectionState();
		}

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}
}
