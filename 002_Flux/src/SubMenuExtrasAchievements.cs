/*
 * Shows the achievement list of profile 0 in a dynamically built scroll list, with a found/total
 * counter, a slider and a percentage. The first Show builds every item and counts completed
 * entries into a field that later Shows reuse. Later Shows only refresh each item's loading status
 * and, if the language changed since the build, rewrite the header and item texts from a fresh
 * list. Update keeps this object selected, handles Cancel through a delayed parent clear, and
 * turns Up and Down into scroller steps that repeat every 0.1 s while held.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SubMenuExtrasAchievements : MainMenuSubMenu
{
    public GridLayoutGroup contentGroup;
    public Text progressTxt;
    public Text progressPercentTxt;
    public Slider progressSlider;
    public UIScroller scroller;
    public AchievementMenuItem achievementTemplate;

    /// <summary>
    /// This is null until the first Show, and that null is what triggers the one-time build.
    /// </summary>
    public DynamicScrollRect<AchievementMenuItem> achievementItems;

    /// <summary>
    /// isScrolling marks that a Down or Up press started held scrolling, and scrollTickTime
    /// accumulates time toward the next 0.1 s repeat step.
    /// </summary>
    bool isScrolling;
    float scrollTickTime;

    /// <summary>
    /// Holds the language the texts were last written in; it is set at the end of the first build
    /// and compared on each later Show.
    /// </summary>
    SystemLanguage? loadedLanguage = null;

    /// <summary>
    /// Counted only during the first build; language refreshes reuse it instead of recounting.
    /// </summary>
    int completed;

    public void OnEnable()
    {
        TriggerTranslationUpdate();
    }

    public void TriggerTranslationUpdate()
    {
        LanguageUtils.ApplyOverrideFont(progressTxt);
    }

    public override void Show()
    {
        base.Show();

        // Selection is cleared here, and Update then selects this object every frame.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        if (achievementItems == null)
        {
            List<Achievement> list = AchievementManager.GetInstance(Singleton<UserProfilesManager>.Instance.GetProfile(0)).GetAchievementList();
            int listCount = list.Count;
            achievementItems = new DynamicScrollRect<AchievementMenuItem>(achievementTemplate, contentGroup);

            // All navigation links are null, so movement through the list is handled by the scroll
            // code in Update.
            achievementItems.SetExplicitNavigation(null, null, null, null);
            achievementItems.SetItemCount(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                // The progress fraction is 1 for achieved entries and currentCount/totalCount
                // otherwise; for example, 3 of 12 gives 0.25.
                achievementItems[i].SetValues(list[i].title, list[i].description, list[i].points, list[i].IsAchieved ? 1f : (float)list[i].currentCount / (float)list[i].totalCount);
                if (!string.IsNullOrEmpty(list[i].iconResource))
                {
                    achievementItems[i].SetContent(list[i].iconResource);
                }

                if (list[i].IsAchieved)
                {
                    completed++;
                }

                achievementItems[i].valueParent.gameObject.SetActive(false);
            }

            loadedLanguage = LanguageUtils.CurrentLanguage;
            Debug.LogError("ach list loaded language set: " + loadedLanguage);

            progressTxt.text = "<color=#FFF2C9>" + LanguageUtils.GetTranslation("COMMON_LABEL_FOUND", "Found:") + " " + completed + "</color><color=#8e7c63>/" + listCount + "</color>";

            progressSlider.value = (float)completed / (float)listCount;

            // For example, 7 of 20 found gives a slider value of 0.35 and "35%", and FloorToInt
            // turns 2 of 3 (66.67) into 66.
            progressPercentTxt.text = Mathf.FloorToInt((float)completed / ((float)listCount) * 100).ToString() + "% " + LanguageUtils.GetTranslation("COMMON_COMPLETE", "Complete");
        }
        else
        {
            for (int i = 0; i < achievementItems.Count; i++)
            {
                achievementItems[i].RefreshLoadingStatus();
            }
        }

        // Right after the first build this compares equal, so the refresh runs only when a later
        // Show finds that the language has changed.
        if (loadedLanguage.Value != LanguageUtils.CurrentLanguage)
        {
            loadedLanguage = LanguageUtils.CurrentLanguage;

            List<Achievement> list = AchievementManager.GetInstance(Singleton<UserProfilesManager>.Instance.GetProfile(0)).GetAchievementList();
            int listCount = list.Count;

            progressTxt.text = "<color=#FFF2C9>" + LanguageUtils.GetTranslation("COMMON_LABEL_FOUND", "Found:") + " " + completed + "</color><color=#8e7c63>/" + listCount + "</color>";

            progressSlider.value = (float)completed / (float)listCount;

            progressPercentTxt.text = Mathf.FloorToInt((float)completed / ((float)listCount) * 100).ToString() + "% " + LanguageUtils.GetTranslation("COMMON_COMPLETE", "Complete");

            // Only titles, descriptions, points and fractions are rewritten here; icons and the
            // completed count keep their first-build values.
            for (int i = 0; i < list.Count; i++)
            {
                achievementItems[i].SetValues(list[i].title, list[i].description, list[i].points, list[i].IsAchieved ? 1f : (float)list[i].currentCount / (float)list[i].totalCount);
            }
        }
    }

    public override void Hide()
    {
        base.Hide();
    }

    protected override void Update()
    {
        base.Update();

        // Selecting this object every frame keeps selection off the individual items.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);

        if (!parent.IsTransitioning && parent.ActiveState == this)
        {
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
            {
                StartCoroutine(DelayedClearParentState());
            }
        }

        // A fresh press scrolls one step at once and resets the repeat timer. While Down stays
        // held, another step comes each time 0.1 s accumulates, so holding for 0.35 s after the
        // press gives three more steps.
        if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down, false))
        {
            scroller.ScrollDown();
            isScrolling = true;
            scrollTickTime = 0;
        }
        else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up, false))
        {
            scroller.ScrollUp();
            isScrolling = true;
            scrollTickTime = 0;
        }
        else if(isScrolling && SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Down))
        {
            scrollTickTime += TimeUtils.deltaTime;
            if(scrollTickTime >= 0.1f)
            {
                scroller.ScrollDown();
                scrollTickTime = 0;
            }
        }
        else if (SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Up))
        {
            scrollTickTime += TimeUtils.deltaTime;
            if(scrollTickTime >= 0.1f)
            {
                scroller.ScrollUp();
                scrollTickTime = 0;
            }
        }
        else if(isScrolling && !SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Down) && !SingletonResource<InputManager>.Instance.GetActionActive(InputManager.ActionType.Up))
        {
            isScrolling = false;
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
