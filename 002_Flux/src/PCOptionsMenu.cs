/*
 * An options screen whose tab toggles switch between sub-pages held in the inherited state list:
 * video is state 0, sound 1, input 2 and gameplay 3. When the active page closes and no state
 * follows, all toggles are turned off. Focus then returns to the toggle of the page just left.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

public class PCOptionsMenu : StateManager
{
    public RectTransform contentHeightTransform;
    public ToggleGroup groupToggle;
    public GameObject initialSelection;
    public GameObject[] toggles;
    SubMenuOptions options;

    void Start()
    {
        Show();
        this.OnStateChanged += HandleOnStateChanged;
    }

    void HandleOnStateChanged(UIState lastState, UIState nextState)
    {
        if (MainMenuSoundManager.Instance != null)
        {
            //prevent back sounds on load (although this will prevent back on every element that does this
            MainMenuSoundManager.Instance.NotifyBlockForOneFrame();
        }
        if (nextState == null)
        {
            //toggle is still on because togglegroup, so toggle it off
            groupToggle.SetAllTogglesOff();

            // The toggle at the last state's index in states gets focus; for example, leaving
            // state 2 selects toggles[2]. With no last state, the stored initialSelection is used.
            if (lastState != null && toggles.Length > states.IndexOf(lastState))
                initialSelection = toggles[states.IndexOf(lastState)];
            EventSystem.current.SetSelectedGameObject(initialSelection);

            if (options == null)
                options = GetComponent<SubMenuOptions>();
		}
		else
		{
			nextState.ShowTransition();
		}
    }

    void OnDisable()
    {
        //reset state manager so it doesn't interfere
        if (ActiveState != null)
        {
            // Hide and then HideComplete close the page at once, with no transition, before the
            // state is cleared.
            ActiveState.Hide();
            ActiveState.HideComplete();
            ActiveState = null;
        }
    }

    public void OnGameplayBtnClick(bool val)
    {
        // The accept sound plays for both on and off events, but only turning a toggle on changes
        // state.
        if (MainMenuSoundManager.Instance != null)
            MainMenuSoundManager.Instance.PlayAccept(false);

        if (val)
            GotoState(3);
    }

    public void OnVideoBtnClick(bool val)
    {
        if (MainMenuSoundManager.Instance != null)
            MainMenuSoundManager.Instance.PlayAccept(false);

        if (val)
            GotoState(0);
    }

    public void OnSoundBtnClick(bool val)
    {
        if (MainMenuSoundManager.Instance != null)
            MainMenuSoundManager.Instance.PlayAccept(false);

        if (val)
            GotoState(1);
    }

    public void OnInputBtnClick(bool val)
    {
        if (MainMenuSoundManager.Instance != null)
            MainMenuSoundManager.Instance.PlayAccept(false);

        if (val)
            GotoState(2);
    }
}
