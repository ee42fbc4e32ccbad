// Stand-in for Unity's Slider: value is clamped to the range (and rounded with wholeNumbers) and
// raises onValueChanged when it changes; left/right moves step it by a tenth of the range.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField]
		private float m_MinValue = 0;

		[SerializeField]
		private float m_MaxValue = 1;

		[SerializeField]
		private bool m_WholeNumbers = false;

		[SerializeField]
		private float m_Value;

		[SerializeField]
		private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; Set(m_Value); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set(m_Value); }
		}

		public virtual float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value); }
		}

		private float ClampValue(float input)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers)
				newValue = Mathf.Round(newValue);
			return newValue;
		}

		private void Set(float input)
		{
			float newValue = ClampValue(input);
			if (m_Value == newValue)
				return;
			m_Value = newValue;
			m_OnValueChanged.Invoke(newValue);
		}

		/// <summary>With automatic navigation, left and right belong to the slider.</summary>
		public override Selectable FindSelectableOnLeft()
		{
			return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
		}

		public override Selectable FindSelectableOnRight()
		{
			return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();
		}

		/// <summary>Left or right with nothing to move to steps the value by a tenth of the range
		/// (1 with whole numbers).</summary>
		public override void OnMove(AxisEventData eventData)
		{
			float stepSize = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
			if (IsActive() && IsInteractable() && eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null)
				Set(value - stepSize);
			else if (IsActive() && IsInteractable() && eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null)
				Set(value + stepSize);
			else
				base.OnMove(eventData);
		}
	}
}
