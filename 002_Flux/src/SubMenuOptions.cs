/*
 * Root options menu. Show turns off every toggle in groupToggle and selects initialSelection.
 * Update backs out through parent.ClearState on Cancel, but only while this is the parent's active
 * state and no child sub-menu is active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired.UI.ControlMapper;

public class SubMenuOptions : MainMenuSubMenu
{
	public StateManager childStateManager = null;
	public ToggleGroup groupToggle;

	public override void Show()
	{
		base.Show();
		groupToggle.SetAllTogglesOff();

		if(MainMenuSoundManager.Instance != null)
			MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
		EventSystem.current.SetSelectedGameObject(initialSelection.gameObject);
	}
	
	public override void Hide()
	{
		base.Hide();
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
		
		if(!parent.IsTransitioning && parent.ActiveState == this)
		{
			// This keeps a Cancel meant for an open child sub-menu from also closing this menu.
			if(childStateManager == null || childStateManager.ActiveState == null)
			{
				if(SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
				{
					if(MainMenuSoundManager.Instance != null)
						MainMenuSoundManager.Instance.PlayBack(false);
					
					parent.ClearState();
				}
			}
		}
	}
}
