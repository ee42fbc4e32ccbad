/*
 * A difficulty choice popup that ignores input for its first frames and then turns a Cancel press
 * into Back. It also restores selection to the normal option when Up or Down is pressed with
 * nothing selected. Each option click locks input, plays an accept sound and a punch on the
 * selected button, and raises OnAccept with the chosen GameOption after 0.35 s of real time. Back
 * raises OnCancel and destroys the popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class DifficultyPopup : SceneManagerAssetBundle<DifficultyPopup> {
    public Action<GameOption> OnAccept;
    public Action OnCancel;
    public Button normalOption;
    public Button easyOption;
    public RectTransform optionParent;
    public GameObject buttonPromptParent;

    /// <summary>
    /// Counts down on every Update; starting from 3, input is first read on the third Update.
    /// </summary>
    private int frameDelay;
    private bool isClosing;
    private GameObject lastSelected;

    #region Core Events

    private void Start() {
		frameDelay = 3;
		lastSelected = null;
    }

    private void Update() {
        frameDelay--;
        if (frameDelay > 0 || isClosing) {
            return;
        }

        // An Accept press this frame keeps Cancel from being checked in the same frame.
        if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Accept)) {
        } else if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Cancel)) {
            OnBackClicked();
        }

        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null) {
            if (SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Up) || SingletonResource<InputManager>.Instance.GetActionThisFrame(InputManager.ActionType.Down)) {
                EventSystem.current.SetSelectedGameObject(normalOption.gameObject);
            }
        }
    }

    #endregion

    public void Show(bool newGamePlusUnlocked) {
        isClosing = false;
        StartCoroutine(DelayedSelectDefaultOption());
    }

    public void Hide() {
        Destroy(gameObject);
    }

    /// <summary>
    /// isClosing blocks any further keyboard input while the accept delay runs.
    /// </summary>
    public void OnHardClicked() {
        StartCoroutine(DelayedTriggerAccept(GameOption.High));
        isClosing = true;
    }

	public void OnNormalClicked() {
        StartCoroutine(DelayedTriggerAccept(GameOption.Medium));
        isClosing = true;
    }

    public void OnEasyClicked() {
        StartCoroutine(DelayedTriggerAccept(GameOption.Low));
        isClosing = true;
    }

    public void OnBackClicked() {
        frameDelay = 3;
        if (OnCancel != null) {
            OnCancel();
        }
        Hide();
    }

	private IEnumerator DelayedTriggerAccept(GameOption difficulty) {
		if (MainMenuSoundManager.Instance != null) {
			MainMenuSoundManager.Instance.PlayAccept();
		}

		// The wait happens only when something is selected. The hard option gets no punch but
		// still waits, while with no selection OnAccept fires at once.
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null) {
			GameObject go = null;
			if (EventSystem.current.currentSelectedGameObject == normalOption.gameObject) {
				go = normalOption.gameObject;
			} else if (EventSystem.current.currentSelectedGameObject == easyOption.gameObject) {
				go = easyOption.gameObject;
			}

			if (go != null) {
				LeanTween.scale(go, Vector3.one + (new Vector3(1, 1, 1) * 0.05f), 0.35f).setEasePunch().setIgnoreTimeScale(true);
			}

			float startTime = Time.realtimeSinceStartup;
			while ((Time.realtimeSinceStartup - startTime) < 0.35f) {
				yield return null;
			}
		}

		if (OnAccept != null) {
			OnAccept(difficulty);
		}
    }

	private IEnumerator DelayedSelectDefaultOption() {
		yield return null;
		optionParent.gameObject.SetActive(true);
		if (EventSystem.current != null) {
			// Clearing the selection first makes the select events fire again even when the normal
			// option is already selected.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(normalOption.gameObject);
		}
	}
}
