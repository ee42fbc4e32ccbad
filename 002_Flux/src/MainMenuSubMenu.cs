/*
 * A menu page driven by its parent UI state manager. Show and Hide toggle the content object and
 * set the initial selection. ShowTransition fades in the canvas group, optionally slides the
 * content vertically, and staggers divider animations on child PauseMenuButtons. Update restores
 * the initial selection when nothing is selected and a direction is pressed, so keyboard or
 * gamepad focus can be regained.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

public class MainMenuSubMenu : UIStateGameObject
{
    public RectTransform contentHeightTransform;
    public CanvasGroup canvasGroup;
    public float tweenStart;
    public float tweenEnd;
    public Selectable initialSelection;
    public GameObject menuBase;
    /// <summary>
    /// Orders buttons top to bottom by world y. Y values closer than about 0.01 round to a tie and
    /// fall back to x, with the rightmost button first.
    /// </summary>
    static Comparison<PauseMenuButton> age = delegate(PauseMenuButton button1, PauseMenuButton button2)
    {
        int wiggle = Mathf.RoundToInt((button2.transform.position.y - button1.transform.position.y) * 100f);
        if (wiggle == 0)
            return Mathf.RoundToInt((button2.transform.position.x - button1.transform.position.x) * 100f);
        return wiggle;
    };

    public override void Show()
    {
        // Sibling index 1 places this page directly after the first child of its parent in draw
        // order.
        transform.SetSiblingIndex(1);
        if (contentHeightTransform != null)
        {
            if (!contentHeightTransform.gameObject.activeSelf)
                contentHeightTransform.gameObject.SetActive(true);
        }

        if (initialSelection != null)
            EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);
    }

    public override void Hide()
	{
        if (contentHeightTransform != null)
        {
            contentHeightTransform.gameObject.SetActive(false);
        }
    }
    public override void ShowTransition()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0;
            if (tweenStart != tweenEnd)
                contentHeightTransform.anchoredPosition = new Vector2(contentHeightTransform.anchoredPosition.x, tweenStart);
            // The tween runs from 0 to 1 in unscaled time. Its duration is the slide distance over
            // 1250, capped at 0.2 s: 500 units gives 0.4 and then 0.2, and 100 units gives 0.08.
            // With no slide the duration is 0.1 s.
            LeanTween.value(this.gameObject, (val) =>
            {
                canvasGroup.alpha = val;
                if (tweenStart != tweenEnd)
                    contentHeightTransform.anchoredPosition = new Vector2(contentHeightTransform.anchoredPosition.x, Mathf.Lerp(tweenStart, tweenEnd, val));
            }, 0, 1, tweenStart != tweenEnd ? Mathf.Min(0.2f, Mathf.Abs(tweenEnd - tweenStart) / 1250f) : 0.1f)
            .setEase(LeanTweenType.easeOutQuad)
            .setIgnoreTimeScale(true)
            .setOnComplete(() =>
            {
                OnShowTransitionComplete();
            });

        }
        
        PauseMenuButton[] buttons = GetComponentsInChildren<PauseMenuButton>();
        Array.Sort(buttons, age);
        // The delay grows by 0.03 s per button after a base of 0.1 s, so in sorted order the
        // dividers animate from the top down.
        for (int i = 0; i < buttons.Length; i++)
            buttons[i].AnimateDivider(0.1f + (0.03f * i));
    }

    public override void OnShowTransitionComplete()
    {
    }
    protected virtual void Update()
    {
        if (initialSelection != null && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null)
        {
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Left, false) ||
                SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Right, false) ||
                SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up, false) ||
                SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down, false))
            {
                Debug.Log("Setting selection: " + initialSelection.name);
                EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);
            }
        }
    }

    /// <summary>
    /// Waits one frame before playing the back sound and clearing the parent's state, so the clear
    /// happens outside the current frame's handling.
    /// </summary>
    protected IEnumerator DelayedClearParentState()
    {
        yield return null;
        if(MainMenuSoundManager.Instance!=null)
        {
            MainMenuSoundManager.Instance.PlayBack(false);
        }
        parent.ClearState();
    }
}
