using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives a ScrollRect from code: eases to an item or a position, steps up and down, and can
/// scroll on by itself. Positions are the ScrollRect's normalized ones (vertical 1 is the top,
/// horizontal 0 the left edge); the visible part of the content is worked out from them and the
/// sizes of the content and of the ScrollRect's own rect. Runs on unscaled time, so it works
/// while the game is paused.
/// </summary>
public class UIScroller : MonoBehaviour
{
	public ScrollRect scrollRect;

	// How fast an eased scroll closes on its target, per second.
	public float scrollSpeed = 10f;

	// Pixels moved by ScrollUp and ScrollDown.
	public float scrollStep = 100f;

	// Pixels per second of the automatic scroll.
	public float autoScrollSpeed = 50f;

	private Vector2 target;
	private bool easingHorizontal;
	private bool easingVertical;

	private bool autoScroll;
	private Vector2 autoScrollDirection;

	public bool AutoScrollEnabled
	{
		get { return autoScroll; }
	}

	private void Awake()
	{
		if (scrollRect == null)
		{
			scrollRect = GetComponent<ScrollRect>();
		}
	}

	private RectTransform Viewport
	{
		get { return scrollRect.transform as RectTransform; }
	}

	/// <summary>
	/// How far the content overflows the view on each axis, in pixels (0 when it fits).
	/// </summary>
	private Vector2 ScrollableSize
	{
		get
		{
			if (scrollRect == null || scrollRect.content == null || Viewport == null)
			{
				return Vector2.zero;
			}
			Vector2 size = scrollRect.content.rect.size - Viewport.rect.size;
			return new Vector2(Mathf.Max(0f, size.x), Mathf.Max(0f, size.y));
		}
	}

	public bool IsScrolling()
	{
		return easingHorizontal || easingVertical;
	}

	/// <summary>
	/// With forceLayout, the layout groups under the content are laid out first. Then an axis on
	/// which the content no longer overflows is put back to its start.
	/// </summary>
	public void RecalculateSizes(bool forceLayout = false)
	{
		if (scrollRect == null || scrollRect.content == null)
		{
			return;
		}
		if (forceLayout)
		{
			LayoutGroup[] groups = scrollRect.content.GetComponentsInChildren<LayoutGroup>();
			// Sizes are gathered from the innermost groups out, then set from the outermost in.
			for (int i = groups.Length - 1; i >= 0; i--)
			{
				groups[i].CalculateLayoutInputHorizontal();
				groups[i].CalculateLayoutInputVertical();
			}
			for (int i = 0; i < groups.Length; i++)
			{
				groups[i].SetLayoutHorizontal();
				groups[i].SetLayoutVertical();
			}
		}
		Vector2 scrollable = ScrollableSize;
		if (scrollable.x <= 0f)
		{
			SetHorizontalPosition(0f);
		}
		if (scrollable.y <= 0f)
		{
			SetVerticalPosition(1f);
		}
	}

	public void SetHorizontalPosition(float position)
	{
		easingHorizontal = false;
		target.x = Mathf.Clamp01(position);
		scrollRect.normalizedPosition = new Vector2(target.x, scrollRect.normalizedPosition.y);
		scrollRect.velocity = Vector2.zero;
	}

	public void SetVerticalPosition(float position)
	{
		easingVertical = false;
		target.y = Mathf.Clamp01(position);
		scrollRect.normalizedPosition = new Vector2(scrollRect.normalizedPosition.x, target.y);
		scrollRect.velocity = Vector2.zero;
	}

	/// <summary>
	/// Eases the vertical position to the given one.
	/// </summary>
	public void ScrollToVertical(float position)
	{
		if (!easingHorizontal)
		{
			target.x = scrollRect.normalizedPosition.x;
		}
		target.y = Mathf.Clamp01(position);
		easingVertical = true;
	}

	public void ScrollUp()
	{
		ScrollVerticalBy(scrollStep);
	}

	public void ScrollDown()
	{
		ScrollVerticalBy(-scrollStep);
	}

	private void ScrollVerticalBy(float pixels)
	{
		float scrollable = ScrollableSize.y;
		if (scrollable <= 0f)
		{
			return;
		}
		float from = easingVertical ? target.y : scrollRect.normalizedPosition.y;
		ScrollToVertical(from + pixels / scrollable);
	}

	/// <summary>
	/// Eases the least distance that brings the whole item into view; nothing moves when it is
	/// already in view.
	/// </summary>
	public void ScrollTo(RectTransform item)
	{
		if (item == null || scrollRect == null || scrollRect.content == null)
		{
			return;
		}
		Vector2 scrollable = ScrollableSize;
		Vector2 view = Viewport.rect.size;
		Vector2 itemMin, itemMax;
		GetItemSpan(item, out itemMin, out itemMax);
		Vector2 from = new Vector2(easingHorizontal ? target.x : scrollRect.normalizedPosition.x, easingVertical ? target.y : scrollRect.normalizedPosition.y);

		if (scrollable.x > 0f)
		{
			float left = from.x * scrollable.x;
			if (itemMin.x < left)
			{
				left = itemMin.x;
			}
			else if (itemMax.x > left + view.x)
			{
				left = itemMax.x - view.x;
			}
			target.x = Mathf.Clamp01(left / scrollable.x);
			easingHorizontal = true;
		}
		if (scrollable.y > 0f)
		{
			float top = (1f - from.y) * scrollable.y;
			if (itemMin.y < top)
			{
				top = itemMin.y;
			}
			else if (itemMax.y > top + view.y)
			{
				top = itemMax.y - view.y;
			}
			target.y = Mathf.Clamp01(1f - top / scrollable.y);
			easingVertical = true;
		}
		if (!easingHorizontal)
		{
			target.x = from.x;
		}
		if (!easingVertical)
		{
			target.y = from.y;
		}
	}

	/// <summary>
	/// True when the whole item lies inside the part of the content shown at the current position.
	/// </summary>
	public bool IsItemVisible(RectTransform item)
	{
		if (item == null || scrollRect == null || scrollRect.content == null)
		{
			return false;
		}
		Vector2 scrollable = ScrollableSize;
		Vector2 view = Viewport.rect.size;
		Vector2 itemMin, itemMax;
		GetItemSpan(item, out itemMin, out itemMax);
		float left = scrollRect.normalizedPosition.x * scrollable.x;
		float top = (1f - scrollRect.normalizedPosition.y) * scrollable.y;
		return itemMin.x >= left - 0.5f && itemMax.x <= left + view.x + 0.5f && itemMin.y >= top - 0.5f && itemMax.y <= top + view.y + 0.5f;
	}

	/// <summary>
	/// Scrolls on by itself at autoScrollSpeed times the given amounts; vertical -1 moves down the
	/// content and horizontal 1 to the right. Stops any eased scroll.
	/// </summary>
	public void EnableAutoScroll(float vertical, float horizontal)
	{
		autoScroll = true;
		autoScrollDirection = new Vector2(horizontal, vertical);
		easingHorizontal = false;
		easingVertical = false;
	}

	public void DisableAutoScroll()
	{
		autoScroll = false;
	}

	/// <summary>
	/// The item's extent in pixels from the content's left edge (x) and top edge (y).
	/// </summary>
	private void GetItemSpan(RectTransform item, out Vector2 min, out Vector2 max)
	{
		RectTransform content = scrollRect.content;
		Rect contentRect = content.rect;
		Vector3[] corners = new Vector3[4];
		item.GetWorldCorners(corners);
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
		for (int i = 0; i < 4; i++)
		{
			Vector3 local = content.InverseTransformPoint(corners[i]);
			Vector2 fromEdges = new Vector2(local.x - contentRect.xMin, contentRect.yMax - local.y);
			min = Vector2.Min(min, fromEdges);
			max = Vector2.Max(max, fromEdges);
		}
	}

	private void Update()
	{
		if (scrollRect == null)
		{
			return;
		}
		float dt = Time.unscaledDeltaTime;
		Vector2 position = scrollRect.normalizedPosition;
		if (autoScroll)
		{
			Vector2 scrollable = ScrollableSize;
			if (scrollable.x > 0f)
			{
				position.x = Mathf.Clamp01(position.x + autoScrollDirection.x * autoScrollSpeed * dt / scrollable.x);
			}
			if (scrollable.y > 0f)
			{
				position.y = Mathf.Clamp01(position.y + autoScrollDirection.y * autoScrollSpeed * dt / scrollable.y);
			}
		}
		float t = Mathf.Clamp01(dt * scrollSpeed);
		if (easingHorizontal)
		{
			position.x = Mathf.Lerp(position.x, target.x, t);
			if (Mathf.Abs(position.x - target.x) < 0.001f)
			{
				position.x = target.x;
				easingHorizontal = false;
			}
		}
		if (easingVertical)
		{
			position.y = Mathf.Lerp(position.y, target.y, t);
			if (Mathf.Abs(position.y - target.y) < 0.001f)
			{
				position.y = target.y;
				easingVertical = false;
			}
		}
		if (position != scrollRect.normalizedPosition)
		{
			scrollRect.normalizedPosition = position;
			scrollRect.velocity = Vector2.zero;
		}
	}
}
