/*
 * A submenu that wraps a child StateManager: showing or hiding it also shows or hides the child,
 * after the base class. Cancel returns to the parent only while the child has no active state, so
 * a back press inside an open child screen is left to that screen.
 */
using UnityEngine;

public class SubMenuExtras : MainMenuSubMenu
{
    public StateManager childStateManager;

    public override void Show()
    {
        base.Show();
        
        childStateManager.Show();
    }
    
    public override void Hide()
    {
        base.Hide();

        childStateManager.Hide();
    }

    public override void ShowTransition()
    {
        base.ShowTransition();
    }

    public override void OnShowTransitionComplete()
    {
        base.OnShowTransitionComplete();
    }

    protected override void Update()
    {
        base.Update();

        if (!parent.IsTransitioning && parent.ActiveState == this)
        {
            if (childStateManager == null || childStateManager.ActiveState == null)
            {
                if (!SceneManagerResource<MessagePopup>.Exists && SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
                {
                    // A missing sound manager only skips the back sound; the parent state is still
                    // cleared.
                    if (MainMenuSoundManager.Instance != null)
                    {
                        MainMenuSoundManager.Instance.PlayBack();
                    }

                    parent.ClearState();
                }
            }
        }
    }
}
