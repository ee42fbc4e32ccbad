using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Flux;
using System;

[RequireComponent(typeof(CanvasGroup))]
public class MessagePopup : SceneManagerResource<MessagePopup>
{
    public string startSoundName = string.Empty;
    public string okSoundName = string.Empty;
    public string yesSoundName = string.Empty;
    public string noSoundName = string.Empty;

    public enum MessageType
    {
        OK,
        YesNo,
    }

    public MessageType messageType = MessageType.YesNo;

    public Action OnYesClicked;
    public Action OnNoClicked;
    public Action OnOKClicked;
    public bool closeOnSelection = true;

    public Text txtMessage;

    public GameObject okObject;
    public GameObject yesNoObject;

    public Button okButton;
    public Button yesButton;
    public Button noButton;

    GameObject lastSelected;

    // Frame delay used to ignore input initially
    int frameDelay = 2;

    const bool performUICleanupDefault = false;

    public bool playSequenceOnStart;
    public bool performUICleanup;
    public FSequence sequence;
    
    bool unpauseOnHide;
    bool waitingToHide;
    bool closing;

    void Start()
    {
        if (playSequenceOnStart && sequence != null)
        {
            sequence.Play();
        }

        if (!String.IsNullOrEmpty(startSoundName))
            DarkTonic.MasterAudio.MasterAudio.PlaySound(startSoundName);
    }

    private void OnEnable()
    {
        TriggerTranslationUpdate();
    }

    public void TriggerTranslationUpdate()
    {
        LanguageUtils.ApplyOverrideFont(txtMessage);
    }

    void Update()
    {
        // Only allow processing after delay
        frameDelay--;
        if (frameDelay > 0 || waitingToHide)
            return;

        if (messageType == MessageType.OK)
        {
            if (SingletonResource<InputManager>.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Accept) == true)
            {
                Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
                OnOKButton();
            }
        }
        else if (messageType == MessageType.YesNo)
        {
            if (SingletonResource<InputManager>.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Accept) == true)
            {
                Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
                OnYesButton();
            }
            else if (SingletonResource<InputManager>.Instance.GetSensor(0).GetActionThisFrame(InputManager.ActionType.Cancel) == true)
            {
                Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
                OnNoButton();
            }
        }
    }

    public void Show(string message, MessageType mt = MessageType.OK)
    {
        // Set message
        txtMessage.text = message;

        // Set dialog type
        messageType = mt;

        // Activate OK state
        if (messageType == MessageType.OK)
        {
            // Activate appropriate UI elements
            okObject.SetActive(true);
            yesNoObject.SetActive(false);

            if (!TimeUtils.Paused)
            {
                GlobalVariables.pauseMenuActive = true;
                TimeUtils.Paused = true;
                unpauseOnHide = true;
            }
        }
        // Activate Yes/No State
        else if (messageType == MessageType.YesNo)
        {
            // Activate appropriate UI elements
            okObject.SetActive(false);
            yesNoObject.SetActive(true);

            if (!TimeUtils.Paused)
            {
                GlobalVariables.pauseMenuActive = true;
                TimeUtils.Paused = true;
                unpauseOnHide = true;
            }
        }


        Invoke("DelayedShow", 0.125f);
    }

    public void Hide()
    {
        closing = true;

        if (unpauseOnHide && TimeUtils.Paused)
        {
            GlobalVariables.pauseMenuActive = false;
            TimeUtils.Paused = false;
        }

        // Only perform this when we should
        if (performUICleanup)
        {
            // Tell EventSystem to resume navigation, push selection back on last object
            if (lastSelected != null)
            {
                EventSystem.current.SetSelectedGameObject(lastSelected);
                lastSelected = null;
            }

            if (EventSystem.current != null)
            {
                EventSystem.current.sendNavigationEvents = true;
            }
        }
        performUICleanup = false;

        // Be prepared for destruction
        Destroy(gameObject);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (Application.isPlaying == false)
            return;

        /// Signal a close
        if (closing == false)
        {
            if (messageType == MessageType.OK)
            {
                if (OnOKClicked != null)
                    OnOKClicked();
            }
        }
    }

    public void OnYesButton()
    {
        if (waitingToHide == true)
            return;

        // Perform callback
        if (OnYesClicked != null)
            OnYesClicked();

        // Handle sound
        if (!String.IsNullOrEmpty(yesSoundName))
            DarkTonic.MasterAudio.MasterAudio.PlaySound(yesSoundName);

        // Do some button flashing
        ButtonFlash flash = yesButton.GetComponent<ButtonFlash>();
        if (flash != null)
            flash.Flash();

        // Close popup if we should
        if (closeOnSelection)
        {
            // if we have no flash, just close
            if (flash == null)
                Hide();
            // otherwise wait until flash finishes
            else
                StartCoroutine(DelayedHide(0.25f));
        }
    }

    public void OnNoButton()
    {
        if (waitingToHide == true)
            return;

        // Perform callback
        if (OnNoClicked != null)
            OnNoClicked();

        // Handle sound
        if (!String.IsNullOrEmpty(noSoundName))
            DarkTonic.MasterAudio.MasterAudio.PlaySound(noSoundName);

        // Do some button flashing
        ButtonFlash flash = noButton.GetComponent<ButtonFlash>();
        if (flash != null)
            flash.Flash();

        // Close popup if we should
        if (closeOnSelection)
        {
            // if we have no flash, just close
            if (flash == null)
                Hide();
            // otherwise wait until flash finishes
            else
                StartCoroutine(DelayedHide(0.25f));
        }
    }

    public void OnOKButton()
    {
        if (waitingToHide == true)
            return;

        // Perform callback
        if (OnOKClicked != null)
            OnOKClicked();

        // Handle sound
        if (!String.IsNullOrEmpty(okSoundName))
            DarkTonic.MasterAudio.MasterAudio.PlaySound(okSoundName);

        // Do some button flashing
        ButtonFlash flash = okButton.GetComponent<ButtonFlash>();
        if (flash != null)
            flash.Flash();

        // Close popup if we should
        if (closeOnSelection)
        {
            // if we have no flash, just close
            if (flash == null)
                Hide();
            // otherwise wait until flash finishes
            else
                StartCoroutine(DelayedHide(0.25f));
        }
    }

    void DelayedShow()
    {
        // Remove button states or else repeated button presses get confused with input processing
        bool eventSystemAvail = EventSystem.current != null;
        lastSelected = eventSystemAvail == false ? null : EventSystem.current.currentSelectedGameObject;

        if (lastSelected != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Disable input navigation while we have popped up so buttons can't be navigated
        if (eventSystemAvail == true)
        {
            EventSystem.current.sendNavigationEvents = false;
        }
    }

    IEnumerator DelayedHide(float delay)
    {
        waitingToHide = true;
        float startTime = Time.realtimeSinceStartup;

        // Wait until our delay is past
        while (Time.realtimeSinceStartup - startTime < delay)
            yield return null;

        // Perform our close operation
        this.Hide();
    }
}
