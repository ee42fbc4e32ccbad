/*
 * Base menu panel for the extras tablet screens. The pause-panel and tablet hooks are overridable
 * stubs that do nothing or return null/false by default, while the concrete helpers handle delayed
 * selection, delayed canvas hiding and controller navigation. SetNavigationImmediate builds
 * explicit arrow-key links across the children of a GridLayoutGroup. At the grid's edges it falls
 * back to the caller's Selectables, or to the nearest items of adjacent groups found by
 * FindLowestInColumn and FindHighestInColumn. Because navigation is worked out from child
 * anchoredPositions, layout must have placed the children first, which SetNavigation allows for by
 * waiting frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SubMenuExtrasTabletBase : MainMenuSubMenu, IPausePanel
{
    public Canvas parentCanvas;

    public SubMenuExtrasTabletBase()
	{
	}

	public virtual bool CanHide()
	{
		// By default the panel reports that it cannot hide; subclasses override this to allow it.
		return false;
	}

	public virtual void HidePanel()
	{
	}

	public virtual void ShowPanel()
	{
	}

	public virtual void ScrollTo(object item)
	{
	}

	public virtual void OpenTablet(object tablet)
	{
	}

	public virtual ScrollRect ScrollRect
	{
		get
		{
			return null;
		}
	}

	protected System.Collections.IEnumerator DelayedSelectionItem(string id)
	{
		// Waits one frame first, then notifies the sound manager (if one exists) immediately
		// before forcing the selection.
		yield return null;
		if (MainMenuSoundManager.Instance != null)
		{
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
		}
		this.ForceSelectItem(id);
		yield break;
	}

	protected virtual void ForceSelectItem(string id)
	{
	}

	protected void HideParentCanvas(float delay = 0f)
	{
		if (this.parentCanvas != null)
		{
			base.StartCoroutine(this.DelayedHideParentCanvas(delay));
		}
	}

	private System.Collections.IEnumerator DelayedHideParentCanvas(float delay)
	{
		// A zero or negative delay still waits one frame before disabling the canvas.
		if (delay <= 0f)
		{
			yield return null;
		}
		else
		{
			// Uses unscaled real time, so the wait still elapses when Time.timeScale is zero.
			float startTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - startTime < delay)
			{
				yield return null;
			}
		}
		// Checked again because the field may have been cleared during the wait.
		if (this.parentCanvas != null)
		{
			this.parentCanvas.enabled = false;
		}
		yield break;
	}

	protected virtual GridLayoutGroup GetPrevGroup(GridLayoutGroup contentGroup)
	{
		return null;
	}

	protected virtual GridLayoutGroup GetNextGroup(GridLayoutGroup contentGroup)
	{
		return null;
	}

	protected void SetNavigationImmediate(GridLayoutGroup contentGroup, GridLayoutGroup contentGroupUp, GridLayoutGroup contentGroupDown, Selectable selectOnLeft, Selectable selectOnRight, Selectable selectOnUp, Selectable selectOnDown)
	{
		int columns = 0;
		int rows = 0;
		int childCount = contentGroup.transform.childCount;
		// With a fixed column constraint, the column count is taken as given; otherwise it is the
		// number of leading children that share the first child's y position.
		if (contentGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
		{
			columns = contentGroup.constraintCount;
		}
		else
		{
			// This branch needs at least one child, since GetChild(0) is read unconditionally.
			RectTransform firstChild = contentGroup.transform.GetChild(0) as RectTransform;
			int index = 1;
			int childCount2 = contentGroup.transform.childCount;
			while (index < childCount2)
			{
				RectTransform child = contentGroup.transform.GetChild(index) as RectTransform;
				if (!Mathf.Approximately(child.anchoredPosition.y, firstChild.anchoredPosition.y))
				{
					break;
				}
				index++;
			}
			columns = index;
		}
		// For example, 7 children in 3 columns give 3 rows, with child 5 at row 1, column 2.
		rows = Mathf.CeilToInt((float)childCount / (float)columns);
		for (int i = 0; i < childCount; i++)
		{
			Navigation navigation = default(Navigation);
			navigation.mode = Navigation.Mode.Explicit;
			int column = i % columns;
			int row = i / columns;
			if (column == 0)
			{
				navigation.selectOnLeft = selectOnLeft;
			}
			else
			{
				navigation.selectOnLeft = contentGroup.transform.GetChild(i - 1).GetComponent<Selectable>();
			}
			// A last item that ends a partial row and is not in the final column gets no right
			// link, because the navigation field keeps its default.
			if (column == columns - 1)
			{
				navigation.selectOnRight = selectOnRight;
			}
			else if (i + 1 < childCount)
			{
				navigation.selectOnRight = contentGroup.transform.GetChild(i + 1).GetComponent<Selectable>();
			}
			// First-row items link to the lowest item at the same x in the group above, or to the
			// caller's Selectable when there is no such group.
			if (row == 0 && contentGroupUp == null)
			{
				navigation.selectOnUp = selectOnUp;
			}
			else if (row == 0 && contentGroupUp != null)
			{
				float x = (contentGroup.transform.GetChild(i) as RectTransform).anchoredPosition.x;
				Transform upTarget = this.FindLowestInColumn(contentGroupUp, x);
				if (upTarget == null)
				{
					// If no item above matches this x, walks left along the row to column 0, using
					// the first earlier item's x that does have a match.
					int prevIndex = i - 1;
					int step = 0;
					while (step < column)
					{
						x = (contentGroup.transform.GetChild(prevIndex) as RectTransform).anchoredPosition.x;
						upTarget = this.FindLowestInColumn(contentGroupUp, x);
						if (upTarget != null)
						{
							break;
						}
						step++;
						prevIndex--;
					}
					if (upTarget == null)
					{
						navigation.selectOnUp = selectOnUp;
					}
					else
					{
						navigation.selectOnUp = upTarget.GetComponent<Selectable>();
					}
				}
				else
				{
					navigation.selectOnUp = upTarget.GetComponent<Selectable>();
				}
			}
			else
			{
				// Any item below the first row links straight up, columns positions back.
				navigation.selectOnUp = contentGroup.transform.GetChild(i - columns).GetComponent<Selectable>();
			}
			if (row == rows - 1 && contentGroupDown == null)
			{
				navigation.selectOnDown = selectOnDown;
			}
			else if (row == rows - 1 && contentGroupDown != null)
			{
				float x2 = (contentGroup.transform.GetChild(i) as RectTransform).anchoredPosition.x;
				Transform downTarget = this.FindHighestInColumn(contentGroupDown, x2);
				if (downTarget == null)
				{
					int prevIndex = i - 1;
					int step = 0;
					while (step < column)
					{
						x2 = (contentGroup.transform.GetChild(prevIndex) as RectTransform).anchoredPosition.x;
						downTarget = this.FindHighestInColumn(contentGroupDown, x2);
						if (downTarget != null)
						{
							break;
						}
						step++;
						prevIndex--;
					}
					if (downTarget == null)
					{
						navigation.selectOnDown = selectOnDown;
					}
					else
					{
						navigation.selectOnDown = downTarget.GetComponent<Selectable>();
					}
				}
				else
				{
					navigation.selectOnDown = downTarget.GetComponent<Selectable>();
				}
			}
			else if (i + columns < childCount)
			{
				navigation.selectOnDown = contentGroup.transform.GetChild(i + columns).GetComponent<Selectable>();
			}
			else
			{
				// This is an item with nothing directly below it, because the last row is partial.
				// It scans left for one that has. With 7 children in 3 columns, child 4 tries
				// 3+3=6 and links down to child 6. If the scan finds nothing, the down link stays
				// unset.
				int prevIndex = i - 1;
				int step = 0;
				while (step < column)
				{
					if (prevIndex + columns < childCount)
					{
						navigation.selectOnDown = contentGroup.transform.GetChild(prevIndex + columns).GetComponent<Selectable>();
						break;
					}
					step++;
					prevIndex--;
				}
			}
			// Every child must carry a Selectable, or this assignment fails.
			contentGroup.transform.GetChild(i).GetComponent<Selectable>().navigation = navigation;
		}
	}

	protected System.Collections.IEnumerator SetNavigation(GridLayoutGroup contentGroup, GridLayoutGroup contentGroupUp, GridLayoutGroup contentGroupDown, Selectable selectOnLeft, Selectable selectOnRight, Selectable selectOnUp, Selectable selectOnDown, int frameDelay)
	{
		// Waiting frames gives the layout system time to position the children before their
		// anchoredPositions are read.
		for (int i = 0; i < frameDelay; i++)
		{
			yield return null;
		}
		this.SetNavigationImmediate(contentGroup, contentGroupUp, contentGroupDown, selectOnLeft, selectOnRight, selectOnUp, selectOnDown);
		yield break;
	}

	protected Transform FindLowestInColumn(GridLayoutGroup contentGroup, float x)
	{
		Transform result = null;
		// Starts at float.MaxValue. Only children whose x approximately equals x count. Ties keep
		// the earliest child, and null is returned when none match.
		float lowestY = 3.40282347E+38f;
		int childCount = contentGroup.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			RectTransform rectTransform = contentGroup.transform.GetChild(i) as RectTransform;
			if (Mathf.Approximately(rectTransform.anchoredPosition.x, x))
			{
				if (rectTransform.anchoredPosition.y < lowestY)
				{
					result = rectTransform;
					lowestY = rectTransform.anchoredPosition.y;
				}
			}
		}
		return result;
	}

	protected Transform FindHighestInColumn(GridLayoutGroup contentGroup, float x)
	{
		Transform result = null;
		// Mirrors FindLowestInColumn, keeping the largest y, so it finds the topmost item of the
		// column.
		float highestY = -3.40282347E+38f;
		int childCount = contentGroup.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			RectTransform rectTransform = contentGroup.transform.GetChild(i) as RectTransform;
			if (Mathf.Approximately(rectTransform.anchoredPosition.x, x))
			{
				if (rectTransform.anchoredPosition.y > highestY)
				{
					result = rectTransform;
					highestY = rectTransform.anchoredPosition.y;
				}
			}
		}
		return result;
	}
}
