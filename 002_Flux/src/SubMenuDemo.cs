/*
 * A main-menu submenu with two campaign entry buttons and an arena button. Show selects the first
 * button after a short Invoke delay, and Update lets Cancel return to the parent unless a console
 * or message popup is open. A campaign click plays sounds, punches a scale, forces a campaign
 * progress value, locks itself and starts LoadCharacterSelect. That coroutine runs a blur and fade
 * transition, builds a new campaign session and then loads the character select scene. The arena
 * click waits briefly, unlocks itself and asks the parent to go to state 1.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class SubMenuDemo : MainMenuSubMenu
{
    public Button btnLevel1;
    public Button btnLevel3;
    public Button btnArenas;
    public CampaignMenuItem level1MenuItem;
    public CampaignMenuItem level3MenuItem;
    public CampaignMenuItem arenaMenuItem;
    public GaussianBlurEffect blurEffect;
    public TransitionEffect transitionEffect;
    public Image fadeImage;

    public override void Show()
    {
        base.Show();

        // Invoke finds DelayedShow by its name string, so renaming the method without changing
        // this string silently stops the first button from being selected.
        Invoke("DelayedShow", 0.0125f);
    }

    void DelayedShow()
    {
        // The sound manager is notified before the selection change below, so its one-frame block
        // is in place when btnLevel1 becomes selected.
        MainMenuSoundManager.Instance.NotifyBlockForOneFrame();

        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(btnLevel1.gameObject);
    }
    
    public override void Hide()
    {
        base.Hide();
    }

    public void OnDisable()
    {
    }

    protected override void Update()
    {
        // Both popup checks return before base.Update, so while either popup is open this submenu
        // does no per-frame work, not even the base class's.
        if (SceneManagerResource<ConsolePopup>.Exists)
        {
            return;
        }

        if (SceneManagerResource<MessagePopup>.Exists)
        {
            return;
        }

        base.Update();

        // Cancel is honoured only when the parent is idle and this submenu is its active state, so
        // input during a transition or on another state is ignored.
        if (!parent.IsTransitioning && parent.ActiveState == this && !SceneManagerResource<MessagePopup>.Exists)
        {
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, true))
            {
                MainMenuSoundManager.Instance.PlayBack();
                parent.ClearState();
            }
        }
    }

    public void OnLevel1Click()
    {
        // enabled works as a click lock here: it is set false at the end of this block, so later
        // clicks are ignored until something re-enables the component, as are clicks while a
        // loading screen exists.
        if(enabled && !SceneManagerResource<LoadingScreen>.Exists)
        {
            MasterAudio.PlaySound("Cinematic_Low_Hit_01");

            MasterAudio.PlaySound("Menu Whoosh");

            // The punch goes to the menu item's shakeTarget when the item and its target are both
            // set, otherwise to the button itself: 0.15 per axis over 0.25 s.
            iTween.PunchScale((level1MenuItem == null || level1MenuItem.shakeTarget == null) ? btnLevel1.gameObject : level1MenuItem.shakeTarget.gameObject, Vector3.one * 0.15f, 0.25f);

            btnLevel1.enabled = false;

            // This entry forces progress 0; OnLevel3Click forces 3, which is the only difference
            // between the two campaign paths apart from their button and menu item.
            GlobalVariables.forceCampaignProgress = 0;

            StartCoroutine(LoadCharacterSelect(false, false, 0.5f));

            enabled = false;
        }   
    }

    public void OnLevel3Click()
    {
        if (enabled && !SceneManagerResource<LoadingScreen>.Exists)
        {
            MasterAudio.PlaySound("Cinematic_Low_Hit_01");

            MasterAudio.PlaySound("Menu Whoosh");

            iTween.PunchScale((level3MenuItem == null || level3MenuItem.shakeTarget == null) ? btnLevel3.gameObject : level3MenuItem.shakeTarget.gameObject, Vector3.one * 0.15f, 0.25f);

            btnLevel3.enabled = false;

            GlobalVariables.forceCampaignProgress = 3;

            StartCoroutine(LoadCharacterSelect(false, false, 0.5f));

            enabled = false;
        }
    }

    public void OnArenaBtnClick()
    {
        if (enabled && !SceneManagerResource<LoadingScreen>.Exists)
        {
            // Unlike the campaign buttons, this path plays only the hit sound and switches parent
            // state instead of loading a scene.
            MasterAudio.PlaySound("Cinematic_Low_Hit_01");

            iTween.PunchScale((arenaMenuItem == null || arenaMenuItem.shakeTarget == null) ? btnArenas.gameObject : arenaMenuItem.shakeTarget.gameObject, Vector3.one * 0.15f, 0.25f);

            btnArenas.enabled = false;

            StartCoroutine(SwitchToArenas());
            enabled = false;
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

	IEnumerator SwitchToArenas()
    {
        yield return new WaitForSeconds(0.25f);

        // This undoes the click lock set in OnArenaBtnClick before the switch, so the component
        // and button respond again when this submenu is shown later.
        enabled = true;

        btnArenas.enabled = true;

        // The 0.25 s wait above matches the length of the punch-scale animation, so the punch
        // finishes before the parent moves to state 1.
        parent.GotoState(1);
    }

    /// <summary>
    /// Both campaign buttons call this with isArcade and isBeast set to false.
    /// </summary>
    IEnumerator LoadCharacterSelect(bool isArcade, bool isBeast = false, float delay = 0.5f)
    {
        // The transition settings come from a prefab loaded by name from Resources; the cast and
        // GetComponent assume the prefab exists and has that component.
        GameObject prefab = (GameObject)Resources.Load("TransitionEffectData");

        TransitionEffectData transitionSettings = prefab.GetComponent<TransitionEffectData>();

        fadeImage.gameObject.SetActive(true);

        fadeImage.SetAlpha(0);

        blurEffect.enabled = transitionEffect.enabled = true;

        transitionEffect.tintColor = transitionSettings.tintColor;

        // The tween runs from 0 to 1 over transitionSettings.duration and samples every settings
        // curve at the same normalized time. At half the duration, each curve is evaluated at 0.5,
        // so blur, threshold, range, desaturation and fade stay in step.
        iTween.ValueTo(gameObject,
                       iTween.Hash(
                           "from", 0f,
                           "to", 1f,
                           "time", transitionSettings.duration,
                           "onupdate", (Action<object>)((val) =>
                                        {
                                            blurEffect.blurSize = transitionSettings.blurCurve.Evaluate((float)val);
                                            transitionEffect.threshold = transitionSettings.thresholdCurve.Evaluate((float)val);
                                            transitionEffect.thresholdRange = transitionSettings.thresholdRangeCurve.Evaluate((float)val);
                                            transitionEffect.desaturation = transitionSettings.desaturationCurve.Evaluate((float)val);
                                            fadeImage.SetAlpha(transitionSettings.fadeCurve.Evaluate((float)val));
                                        })));

        // Waiting the same duration as the tween means the session is created only after the
        // transition visuals have finished.
        yield return new WaitForSeconds(transitionSettings.duration);

        GlobalVariables.CurrentLevelInfo = null;
        CampaignSession session = CampaignSession.Create(isArcade, isBeast);
        // The session is initialized with profile 0 before it is published to
        // GlobalVariables.gameSession.
        session.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0));
        GlobalVariables.gameSession = session;
        // Both callers pass isArcade false, so friendly fire ends up as NoDamage.
        GlobalVariables.friendlyFire = isArcade ? FriendlyFireOption.Go : FriendlyFireOption.NoDamage;

        // Progress is clamped to the last linked level. With 10 linked levels, a progress of 3
        // stays 3 and a progress of 12 becomes 9; a count of 0 skips the clamp.
        int maxLevelCount = SingletonAssetBundle<LevelManifest>.Instance.GetLinkedLevelCount(SingletonAssetBundle<LevelManifest>.Instance.GetFirstMainLevel());
        if (maxLevelCount > 0 && session.progress >= maxLevelCount)
        {
            session.progress = maxLevelCount - 1;
        }
        
        // The load is issued without a yield, so the coroutine ends right after it.
        SceneManagerResource<LoadingScreen>.Instance.LoadLevel(GlobalConstants.CharacterSelectScene, LoadingScreen.Style.OnlyFadeBlack, 0.5f, false, false);
    }
}
