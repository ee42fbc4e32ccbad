/*
 * Builds and runs a credits screen: a left column of category names and a scrolling list of
 * category headers and role/name entries, built once from CreditsManager data on the first Show.
 * Each Show resets the scroll position, lights the first category and re-hooks the drag events.
 * Update starts auto-scroll after 3 s without scrolling or dragging, lights the left-column name
 * of the lowest visible header, and handles Cancel and Up/Down steps with a 0.1 s held repeat.
 * Manual scrolling and dragging stop auto-scroll and push its restart later through showTime.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SubMenuExtrasCredits : MainMenuSubMenu
{
    public Text catNameTxtTemplate;
    public GameObject separatorTemplate;
    public RectTransform catTitleBarTemplate;
    public CreditsUIItem credItemTemplate;
    public VerticalLayoutGroup leftGroup;
    public VerticalLayoutGroup creditsGroup;
    public CustomScrollRect scrollRect;
    public UIScroller scroller;
    public Color offColor;
    public Color onColor;

    /// <summary>
    /// Both lists are filled together, one entry per non-empty category, so leftCats[i] names the
    /// header at catHeaders[i]; Update relies on that pairing.
    /// </summary>
    List<Text> leftCats = new List<Text>();
    List<RectTransform> catHeaders = new List<RectTransform>();

    /// <summary>
    /// Holds the header last found visible, so its category stays lit while no header is on screen.
    /// </summary>
    RectTransform lastHeaderTransform;

    bool loaded;
    bool isDragging;

    bool isScrolling;

    /// <summary>
    /// Auto-scroll starts once real time passes showTime + 3 s.
    /// </summary>
    float showTime;
    float scrollTickTime;

    public override void Show()
    {
        base.Show();

        if (!loaded)
        {
            // The templates are hidden, so only their clones appear in the layout groups.
            catNameTxtTemplate.gameObject.SetActive(false);
            separatorTemplate.SetActive(false);
            catTitleBarTemplate.gameObject.SetActive(false);
            credItemTemplate.gameObject.SetActive(false);
            // Category indices 0 to 5 are cast to CreditsCategory; a null or empty category gets
            // no label, separator or header.
            for (int i = 0; i < 6; i++)
            {
                CreditsManager.CreditsCategory category = (CreditsManager.CreditsCategory)i;
                string categoryName = CreditsManager.CategoryToString(category);
                List<CreditsItem> creditItems = CreditsManager.Instance.creditsData[category];
                if (creditItems != null && creditItems.Count > 0)
                {
                    Text leftCatTxt = Instantiate(catNameTxtTemplate);
                    leftCatTxt.transform.SetParent(leftGroup.transform, false);
                    leftCatTxt.gameObject.SetActive(true);
                    leftCatTxt.text = categoryName;
                    leftCats.Add(leftCatTxt);

                    // Every category except index 5 gets a separator under its name, so the last
                    // category normally has none beneath it.
                    if (i < 5)
                    {
                        GameObject sep = (GameObject)GameObject.Instantiate(separatorTemplate);
                        sep.transform.SetParent(leftGroup.transform, false);
                        sep.SetActive(true);
                    }

                    RectTransform trans = Instantiate(catTitleBarTemplate);
                    trans.SetParent(creditsGroup.transform, false);
                    trans.gameObject.SetActive(true);
                    trans.GetComponentInChildren<Text>().text = categoryName;
                    catHeaders.Add(trans);

                    for (int j = 0; j < creditItems.Count; j++)
                    {
                        CreditsUIItem item = Instantiate(credItemTemplate);
                        item.transform.SetParent(creditsGroup.transform, false);
                        item.gameObject.SetActive(true);
                        item.roleTxt.text = creditItems[j].role;
                        item.nameTxt.text = creditItems[j].name;
                        // The role text is hidden for entries that have an empty role.
                        item.RoleVisible = !string.IsNullOrEmpty(creditItems[j].role);
                    }
                }
            }
            loaded = true;
        }

        // The scroll position is reset on every Show, not only on the first.
        scroller.SetVerticalPosition(1f);
        showTime = Time.realtimeSinceStartup;

        // Reading leftCats[0] directly requires at least one non-empty category.
        leftCats[0].color = onColor;

        isDragging = false;

        // Removing each handler before adding it keeps a single subscription per event across
        // repeated Shows.
        scrollRect.OnDragBegin -= OnDragBegin;
        scrollRect.OnDragBegin += OnDragBegin;
        scrollRect.OnDragEnd -= OnDragEnd;
        scrollRect.OnDragEnd += OnDragEnd;
    }

    void OnDragEnd()
    {
        isDragging = false;

        // Releasing a drag sets showTime 1 s ahead, so auto-scroll resumes about 4 s after release
        // instead of 3 s.
        showTime = Time.realtimeSinceStartup + 1f;
    }

    void OnDragBegin()
    {
        isDragging = true;

        scroller.DisableAutoScroll();
    }

    public override void Hide()
    {
        base.Hide();
        scroller.DisableAutoScroll();
    }

    protected override void Update()
    {
        base.Update();

        if (!parent.IsTransitioning && parent.ActiveState == this)
        {
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
            {
                // The return skips scrolling and highlight updates in the frame the back action is
                // taken.
                StartCoroutine(DelayedClearParentState());
                return;
            }
        }

        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        // For example, if the screen is shown at time 10 and nothing is scrolled or dragged,
        // auto-scroll starts on the first frame after 13, with EnableAutoScroll given -1 and 0.
        if (!isScrolling && !isDragging && !scroller.AutoScrollEnabled && Time.realtimeSinceStartup > showTime + 3f)
        {
            scroller.EnableAutoScroll(-1, 0);
        }

        bool foundVisible = false;
        // Walking back from the last header, the first visible one lights its category and every
        // other category is dimmed, so with headers 2 and 3 both visible only category 3 is lit.
        for (int i = catHeaders.Count - 1; i >= 0; i--)
        {
            if (!foundVisible && scroller.IsItemVisible(catHeaders[i]))
            {
                lastHeaderTransform = catHeaders[i];
                foundVisible = true;
                leftCats[i].color = onColor;
            }
            else
            {
                leftCats[i].color = offColor;
            }
        }

        // When no header is visible, such as while only entries between headers are on screen, the
        // category of the last visible header stays lit.
        if (!foundVisible && lastHeaderTransform != null)
        {
            for (int i = 0; i < catHeaders.Count; i++)
            {
                if (catHeaders[i] == lastHeaderTransform)
                {
                    leftCats[i].color = onColor;
                    break;
                }
            }
        }

        // Any manual step turns auto-scroll off; holding a direction repeats a step every 0.1 s.
        if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down, false))
        {
            scroller.ScrollDown();
            scroller.DisableAutoScroll();
            isScrolling = true;
            scrollTickTime = 0;
        }
        else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up, false))
        {
            scroller.ScrollUp();
            scroller.DisableAutoScroll();
            isScrolling = true;
            scrollTickTime = 0;
        }
        else if (isScrolling && SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Down))
        {
            scrollTickTime += TimeUtils.deltaTime;
            if (scrollTickTime >= 0.1f)
            {
                scroller.ScrollDown();
                scrollTickTime = 0;
            }
        }
        else if(SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Up))
        {
            scrollTickTime += TimeUtils.deltaTime;
            if(scrollTickTime >= 0.1f)
            {
                scroller.ScrollUp();
                scrollTickTime = 0;
            }
        }
        else if (isScrolling && !SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Down) && !SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Up))
        {
            // Letting go sets showTime 1 s ahead, so auto-scroll comes back about 4 s after
            // release.
            isScrolling = false;
            showTime = Time.realtimeSinceStartup + 1f;
        }
    }

    public override void ShowTransition()
    {
        base.ShowTransition();
    }

    public override void OnShowTransitionComplete()
    {
        base.OnShowTransitionComplete();
    }
}
