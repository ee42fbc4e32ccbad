/*
 * Keeps a pool of copies of a template component under a GridLayoutGroup, showing a requested
 * number and hiding the rest for later reuse. allItems holds every pooled instance and activeItems
 * the shown ones, which always form the leading entries of allItems in the same order, so growing
 * resumes at allItems[activeItems.Count]. AddItem, RemoveItem and a nonzero SetItemCount start a
 * coroutine on the grid that waits briefly, then rebuilds Selectable navigation, either automatic
 * or as an explicit grid whose outer edges lead to caller-given targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DynamicScrollRect<T> where T : MonoBehaviour
{
    bool                    autoNavigation  = true;
    T                       itemTemplate    = null;
    List<T>                 allItems        = null;
    List<T>                 activeItems     = null;
    GridLayoutGroup         contentGroup    = null;

    /// <summary>
    /// Targets for leaving the grid in explicit mode, used by items in the first or last row or
    /// column; null leaves that direction without a target.
    /// </summary>
    Selectable              selectOnLeft    = null;
    Selectable              selectOnRight   = null;
    Selectable              selectOnUp      = null;
    Selectable              selectOnDown    = null;

    public int              Count   { get { return activeItems.Count; } }
    
    public T this[int key]  { get { return activeItems[key]; } }
    
    public DynamicScrollRect(T template, GridLayoutGroup grid)
    {
        allItems = new List<T>();
        activeItems = new List<T>();

        itemTemplate = template;
        contentGroup = grid;
        // An active template is hidden so it never shows as an item, and if it already sits under
        // the grid it joins the pool and becomes the first shown item instead of a clone. An
        // inactive template is neither touched nor pooled.
        if (itemTemplate.gameObject.activeInHierarchy)
        {
            itemTemplate.gameObject.SetActive(false);
            if (itemTemplate.transform.parent == contentGroup.transform)
            {
                allItems.Add(itemTemplate);
            }
        }
    }

    public T GetItemAtIndex(int index)
    {
        if (index >= 0 && index < activeItems.Count)
        {
            return activeItems[index];
        }
        return null;
    }

    public int GetIndexOfItem(T item)
    {
        return activeItems.IndexOf(item);
    }

    public void ClearScrollRect()
    {
        // Hides items without destroying them and leaves allItems intact for reuse; no navigation
        // rebuild is scheduled.
        while (activeItems.Count > 0)
        {
            activeItems[0].gameObject.SetActive(false);
            activeItems.RemoveAt(0);
        }
    }

    public void EnableAutoNavigation()
    {
        autoNavigation = true;
        // Schedules a rebuild only when items are shown and the template has a Selectable;
        // otherwise the flag just waits for the next scheduled rebuild.
        if (activeItems.Count > 0 && itemTemplate.GetComponent<Selectable>() != null)
        {
            contentGroup.StartCoroutine(SetNavigation());
        }
    }

    public void SetExplicitNavigation(Selectable left = null, Selectable right = null, Selectable up = null, Selectable down = null)
    {
        selectOnLeft  = left;
        selectOnRight = right;
        selectOnUp    = up;
        selectOnDown  = down;
        autoNavigation = false;
        if (activeItems.Count > 0 && itemTemplate.GetComponent<Selectable>() != null)
        {
            contentGroup.StartCoroutine(SetNavigation());
        }
    }

    public T AddItem()
    {
        if (allItems == null) allItems = new List<T>();
        if (activeItems == null) activeItems = new List<T>();

        if (allItems.Count == activeItems.Count)
        {
            // Every pooled instance is already shown, so a new clone is parented to the grid
            // without keeping its world position and appended to both lists.
            T   newItem = MonoBehaviour.Instantiate(itemTemplate);
            newItem.transform.SetParent(contentGroup.transform, false);

            newItem.gameObject.SetActive(true);
            allItems.Add(newItem);
            activeItems.Add(newItem);
        }
        else
        {
            T   reusedItem = allItems[activeItems.Count];
            reusedItem.gameObject.SetActive(true);
            activeItems.Add(reusedItem);
        }
        contentGroup.StartCoroutine(SetNavigation());
        return activeItems[activeItems.Count - 1];
    }
    public void RemoveItem()
    {
        if (allItems == null) allItems = new List<T>();
        if (activeItems == null) activeItems = new List<T>();

        if (activeItems.Count > 0)
        {
            activeItems[activeItems.Count - 1].gameObject.SetActive(false);
            activeItems.RemoveAt(activeItems.Count - 1);
        }
        contentGroup.StartCoroutine(SetNavigation());
    }

    public void SetItemCount(int count)
    {
        if (allItems == null) allItems = new List<T>();
        if (activeItems == null) activeItems = new List<T>();

        if (count == 0)
        {
            // Zero clears and returns before a navigation rebuild is scheduled.
            ClearScrollRect();
            return;
        }

        int startIndex  = activeItems.Count;

        // First try to reuse old items
        if (allItems.Count > startIndex && startIndex < count)
        {
            // Example: 5 pooled, 2 shown and count 7 reuses indices 2 to 4 and leaves startIndex
            // at 5. A pooled entry whose object has been destroyed compares equal to null and is
            // replaced in place by a fresh clone.
            for (; startIndex < allItems.Count && startIndex  < count; ++startIndex)
            {
                if (allItems[startIndex] != null)
                {
                    allItems[startIndex].gameObject.SetActive(true);
                    activeItems.Add(allItems[startIndex]);
                }
                else
                {
                    T   newItem = MonoBehaviour.Instantiate(itemTemplate);
                    newItem.transform.SetParent(contentGroup.transform, false);

                    newItem.gameObject.SetActive(true);
                    allItems[startIndex] = newItem;
                    activeItems.Add(newItem);
                }
            }
        }

        // Second instantiate new items
        if (activeItems.Count < count)
        {
            // Continues from where reuse stopped, so in that example indices 5 and 6 are cloned
            // and appended.
            for (; startIndex < count; ++startIndex)
            {
                T   newItem = MonoBehaviour.Instantiate(itemTemplate);
                newItem.transform.SetParent(contentGroup.transform, false);

                newItem.gameObject.SetActive(true);
                allItems.Add(newItem);
                activeItems.Add(newItem);
            }
        }

        // Third remove any extra
        if (activeItems.Count > count)
        {
            // Example: 5 shown and count 3 hides indices 4 and 3; the pool still holds all 5.
            while (activeItems.Count > count)
            {
                activeItems[activeItems.Count - 1].gameObject.SetActive(false);
                activeItems.RemoveAt(activeItems.Count - 1);
            }
        }
        contentGroup.StartCoroutine(SetNavigation());
    }

    public void UpdateNavigation()
    {
        Navigation  nav;

        nav = new Navigation();
        if (autoNavigation)
        {
            // Automatic mode gives every shown item the same Navigation, so every shown item needs
            // a Selectable here.
            nav.mode = Navigation.Mode.Automatic;
            for (int i = 0; i < activeItems.Count; ++i)
            {
                activeItems[i].GetComponent<Selectable>().navigation = nav;
            }
        }
        else
        {
            int numOfRows = 0;
            int numOfColumns = 0;
            if (contentGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                // A fixed column count is taken from the grid; any other constraint counts columns
                // from the laid-out positions below.
                numOfColumns = contentGroup.constraintCount;
            }
            else
            {
                //Calc this after creating the content because we do not know the size and how many columns we need.
                int i = 1;
                // Counts the leading items whose anchored y matches item 0's: 7 items laid out
                // three per row stop at i = 3. With zero or one item the count is 1.
                for (; i < activeItems.Count; i++)
                {
                    if (!Mathf.Approximately((activeItems[i].transform as RectTransform).anchoredPosition.y, (activeItems[0].transform as RectTransform).anchoredPosition.y))
                    {
                        break;
                    }
                }
                numOfColumns = i;
            }
            // 7 items in 3 columns give 3 rows, the last holding only item 6.
            numOfRows = Mathf.CeilToInt((float)activeItems.Count / (float)numOfColumns);

            for (int i = 0; i < activeItems.Count; ++i)
            {
                Selectable  item = activeItems[i].GetComponent<Selectable>();
                if (item != null)
                {
                    nav = new Navigation();
                    nav.mode = Navigation.Mode.Explicit;

                    // Example with 7 items in 3 columns: item 5 is column 2, row 1, so left is
                    // item 4, right is selectOnRight and up is item 2. Down stays null because
                    // item 8 does not exist and row 1 is not the last.
                    int column      = i % numOfColumns;
                    int row         = i / numOfColumns;

                    if (column == 0)
                    {
                        nav.selectOnLeft = selectOnLeft;
                    }
                    else
                    {
                        nav.selectOnLeft = activeItems[i - 1].GetComponent<Selectable>();
                    }

                    if (column == numOfColumns - 1)
                    {
                        nav.selectOnRight = selectOnRight;
                    }
                    else if (i + 1 < activeItems.Count)
                    {
                        nav.selectOnRight = activeItems[i + 1].GetComponent<Selectable>();
                    }


                    if (row == 0)
                    {
                        nav.selectOnUp = selectOnUp;
                    }
                    else
                    {
                        nav.selectOnUp = activeItems[i - numOfColumns].GetComponent<Selectable>();
                    }

                    if (row == numOfRows - 1)
                    {
                        nav.selectOnDown = selectOnDown;
                    }
                    else if (i + numOfColumns < activeItems.Count)
                    {
                        nav.selectOnDown = activeItems[i + numOfColumns].GetComponent<Selectable>();
                    }

                    item.navigation = nav;
                }
            }
        }
    }

    IEnumerator SetNavigation()
    {
        // The delay lets the grid lay out newly shown items before UpdateNavigation reads their
        // positions. Each scheduling call starts its own coroutine, so a burst of changes rebuilds
        // several times.
        yield return new WaitForSeconds(0.125f);
        UpdateNavigation();
    }
}
