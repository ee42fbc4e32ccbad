// Stand-in for Unity's layout groups and layout utilities. The layout system does not run here
// (nothing is drawn), so no pass is called by the stand-in; the members the game's own layout
// groups build on work on the values they hold.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField]
		protected RectOffset m_Padding = new RectOffset();

		[SerializeField]
		protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
		private readonly float[] m_TotalMinSize = new float[2];
		private readonly float[] m_TotalPreferredSize = new float[2];
		private readonly float[] m_TotalFlexibleSize = new float[2];

		public RectOffset padding
		{
			get { return m_Padding; }
			set { SetProperty(ref m_Padding, value); }
		}

		protected RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		protected List<RectTransform> rectChildren
		{
			get { return m_RectChildren; }
		}

		/// <summary>Collects the active RectTransform children, which every later pass uses.</summary>
		public virtual void CalculateLayoutInputHorizontal()
		{
			// Unity also leaves out children whose ILayoutIgnorer asks to be ignored; no child is
			// left out for that here.
			m_RectChildren.Clear();
			foreach (Transform child in transform)
			{
				var rect = child as RectTransform;
				if (rect != null && rect.gameObject.activeInHierarchy)
					m_RectChildren.Add(rect);
			}
		}

		/// <summary>
		/// This and the two set passes below are empty virtual methods here; in Unity all three are
		/// abstract, so a subclass must supply them.
		/// </summary>
		public virtual void CalculateLayoutInputVertical()
		{
		}

		public virtual void SetLayoutHorizontal()
		{
		}

		public virtual void SetLayoutVertical()
		{
		}

		protected float GetTotalMinSize(int axis)
		{
			return m_TotalMinSize[axis];
		}

		protected float GetTotalPreferredSize(int axis)
		{
			return m_TotalPreferredSize[axis];
		}

		protected float GetTotalFlexibleSize(int axis)
		{
			return m_TotalFlexibleSize[axis];
		}

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
		{
			m_TotalMinSize[axis] = totalMin;
			m_TotalPreferredSize[axis] = totalPreferred;
			m_TotalFlexibleSize[axis] = totalFlexible;
		}

		/// <summary>Where children start on the axis: after the padding, shifted by the child
		/// alignment's share of the unused space.</summary>
		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
			float availableSpace = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
			float alignmentOnAxis = axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
			return (axis == 0 ? padding.left : padding.top) + (availableSpace - requiredSpace) * alignmentOnAxis;
		}

		/// <summary>Places the child at pos from the group's left (axis 0) or top (axis 1) edge with
		/// the given size.</summary>
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect == null)
				return;
			Vector2 sizeDelta = rect.sizeDelta;
			Vector2 anchoredPosition = rect.anchoredPosition;
			if (axis == 0)
			{
				sizeDelta.x = size;
				anchoredPosition.x = pos + size * rect.pivot.x;
			}
			else
			{
				sizeDelta.y = size;
				anchoredPosition.y = -pos - size * (1f - rect.pivot.y);
			}
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = new Vector2(0f, 1f);
			rect.sizeDelta = sizeDelta;
			rect.anchoredPosition = anchoredPosition;
		}

		/// <summary>
		/// Only assigns; Unity skips an unchanged value and otherwise marks the layout for rebuild.
		/// </summary>
		protected void SetProperty<T>(ref T currentValue, T newValue)
		{
			currentValue = newValue;
		}
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint
		{
			Flexible = 0,
			FixedColumnCount = 1
		}

		[SerializeField]
		protected Vector2 m_CellSize = new Vector2(100, 100);

		[SerializeField]
		protected Constraint m_Constraint = Constraint.Flexible;

		[SerializeField]
		protected int m_ConstraintCount = 2;

		public Constraint constraint
		{
			get { return m_Constraint; }
			set { SetProperty(ref m_Constraint, value); }
		}

		/// <summary>At least 1.</summary>
		public int constraintCount
		{
			get { return m_ConstraintCount; }
			set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }
		}

		public Vector2 cellSize
		{
			get { return m_CellSize; }
			set { SetProperty(ref m_CellSize, value); }
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	/// <summary>The size a layout reads from a child: its LayoutElement's values where set, else 0.</summary>
	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis)
		{
			// Only a LayoutElement is read here; Unity asks every ILayoutElement on the object,
			// such as images, text and nested groups, and takes the highest-priority value.
			var element = rect.GetComponent<LayoutElement>();
			if (element == null)
				return 0f;
			return Mathf.Max(0f, axis == 0 ? element.minWidth : element.minHeight);
		}

		/// <summary>Never less than the min size.</summary>
		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			var element = rect.GetComponent<LayoutElement>();
			float preferred = element == null ? 0f : (axis == 0 ? element.preferredWidth : element.preferredHeight);
			return Mathf.Max(GetMinSize(rect, axis), preferred);
		}

		public static float GetFlexibleSize(RectTransform rect, int axis)
		{
			var element = rect.GetComponent<LayoutElement>();
			if (element == null)
				return 0f;
			return Mathf.Max(0f, axis == 0 ? element.flexibleWidth : element.flexibleHeight);
		}
	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField]
		private float m_MinWidth = -1;

		[SerializeField]
		private float m_MinHeight = -1;

		[SerializeField]
		private float m_PreferredWidth = -1;

		[SerializeField]
		private float m_PreferredHeight = -1;

		[SerializeField]
		private float m_FlexibleWidth = -1;

		[SerializeField]
		private float m_FlexibleHeight = -1;

		public float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
		public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		/// <summary>
		/// Read-only here; Unity's flexibleWidth and flexibleHeight can also be set.
		/// </summary>
		internal float flexibleWidth { get { return m_FlexibleWidth; } }
		internal float flexibleHeight { get { return m_FlexibleHeight; } }
	}
}
