/*
 * Lets one player enter a three-character name on the score screen, using directional input or
 * clicks, and reports completion through OnFinished. The focus index `selected` is 0–2 for the
 * letter slots and 3 for the end control. Left, Right and Accept move it, while Up and Down cycle
 * the focused slot through AvailableCharacters, wrapping at both ends and repeating while held.
 * `chars` holds each slot's index and drives the text written to letter1–3, and Name reads that
 * displayed text back. The focused element blinks through its alpha tweener, and every other
 * element is held at full alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DarkTonic.MasterAudio;

public class ScoreScreenNameEntry : MonoBehaviour
{
    /// <summary>
    /// Passed to InputManager.GetSensor, so only this player's input moves this entry.
    /// </summary>
    public int playerNum;

    public Text scoreText;
    public Text letter1, letter2, letter3;
    public GameObject endObject;
    public CanvasGroup canvasGroup;
    public Transform circleObject;

    /// <summary>
    /// Has 37 entries, valid indices 0–36. Stepping down from 'A' at index 0 wraps to index 36,
    /// '!', and stepping up from '!' wraps back to 'A'.
    /// </summary>
    public readonly char[] AvailableCharacters = new char[]
    {
        'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z',
        '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', '!'
    };

    public string Name
    {
        get
        {
            // Built from the displayed Text rather than from `chars`, so it returns whatever the
            // slots currently show.
            return letter1.text + letter2.text + letter3.text;
        }
    }

    /// <summary>
    /// Passes this instance, so a listener handling several players can tell which entry finished.
    /// </summary>
    public Action<ScoreScreenNameEntry> OnFinished;

    private int selected;
    private float holdStartTime;
    /// <summary>
    /// holdStartTime measures how long Up or Down has been held in total, while holdTickTime
    /// measures the time since the last auto-repeat step.
    /// </summary>
    private float holdTickTime;
    private int[] chars = new int[3];

    private void Awake()
    {
        // Leaves letter1's tweener untouched, matching `selected` starting at 0, and stops the
        // others with full alpha.
        letter2.GetComponent<TextAlphaTweener>().enabled = false;
        letter2.SetAlpha(1);
        letter3.GetComponent<TextAlphaTweener>().enabled = false;
        letter3.SetAlpha(1);
        endObject.GetComponent<CanvasGroupAlphaTweener>().enabled = false;
        endObject.GetComponent<CanvasGroup>().alpha = 1;
    }

    private void OnEnable()
    {
        // Rotates from z = -85 back to the current rotation on every enable, so the intro plays
        // each time the panel is shown.
        iTween.RotateFrom(circleObject.gameObject, iTween.Hash(
            "z", -85f,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeInOutQuad
        ));
    }

    private void Update()
    {
        bool selectChanged = false;
        // Left stops at slot 0 and Right stops at 3; neither wraps.
        if (InputManager.Instance.GetSensor(playerNum).GetActionThisFrame(InputManager.ActionType.Left) && selected > 0)
        {
            MasterAudio.PlaySound("Menu Sound 1");
            selected--;
            selectChanged = true;
        }
        else if (InputManager.Instance.GetSensor(playerNum).GetActionThisFrame(InputManager.ActionType.Right) && selected < 3)
        {
            MasterAudio.PlaySound("Menu Sound 2");
            selected++;
            selectChanged = true;
        }
        else if (InputManager.Instance.GetSensor(playerNum).GetActionThisFrame(InputManager.ActionType.Accept))
        {
            MasterAudio.PlaySound("Menu Sound 2");

            // Accept with the end control focused goes straight to OnEndClicked, and since
            // `selected` is already 3 there, OnFinished fires on this press.
            if (selected == 3)
            {
                OnEndClicked();
            }
            else
            {
                selected++;
                selectChanged = true;
            }
        }

        if (selectChanged)
        {
            // Stops every blink and forces alpha to 1, so no element is left at a partial alpha
            // from an interrupted fade before the newly focused one starts blinking.
            letter1.GetComponent<TextAlphaTweener>().enabled = false;
            letter1.SetAlpha(1);
            letter2.GetComponent<TextAlphaTweener>().enabled = false;
            letter2.SetAlpha(1);
            letter3.GetComponent<TextAlphaTweener>().enabled = false;
            letter3.SetAlpha(1);
            endObject.GetComponent<CanvasGroupAlphaTweener>().enabled = false;
            endObject.GetComponent<CanvasGroup>().alpha = 1;

            if (selected == 0)
            {
                letter1.GetComponent<TextAlphaTweener>().enabled = true;
            }
            else if (selected == 1)
            {
                letter2.GetComponent<TextAlphaTweener>().enabled = true;
            }
            else if (selected == 2)
            {
                letter3.GetComponent<TextAlphaTweener>().enabled = true;
            }
            else if (selected == 3)
            {
                endObject.GetComponent<CanvasGroupAlphaTweener>().enabled = true;
            }
        }

        bool charChanged = false;

        // A fresh press steps once and zeroes both hold timers, so auto-repeat begins counting
        // from this frame.
        if (selected < 3 && InputManager.Instance.GetSensor(playerNum).GetActionThisFrame(InputManager.ActionType.Down))
        {
            MasterAudio.PlaySound("Menu Sound 2");

            chars[selected]--;

            if (chars[selected] < 0)
            {
                chars[selected] = AvailableCharacters.Length - 1;
            }

            charChanged = true;

            holdStartTime = holdTickTime = 0;
        }
        else if (selected < 3 && InputManager.Instance.GetSensor(playerNum).GetActionThisFrame(InputManager.ActionType.Up))
        {
            MasterAudio.PlaySound("Menu Sound 1");

            chars[selected]++;

            if (chars[selected] >= AvailableCharacters.Length)
            {
                chars[selected] = 0;
            }

            charChanged = true;

            holdStartTime = holdTickTime = 0;
        }

        // Uses unscaledDeltaTime so repeating still works when Time.timeScale is 0. For a
        // continuous hold, the first repeat comes at about 0.35 s, because holdTickTime has also
        // passed 0.15 by then, and further repeats follow at about 0.5 s and 0.65 s.
        if (selected < 3 && (InputManager.Instance.GetSensor(playerNum).GetActionActive(InputManager.ActionType.Up) || InputManager.Instance.GetSensor(playerNum).GetActionActive(InputManager.ActionType.Down)))
        {
            holdStartTime += Time.unscaledDeltaTime;
            holdTickTime += Time.unscaledDeltaTime;

            if (holdStartTime >= 0.35f)
            {
                if (holdTickTime >= 0.15f)
                {
                    // If both Up and Down are held, Up wins.
                    if (InputManager.Instance.GetSensor(playerNum).GetActionActive(InputManager.ActionType.Up))
                    {
                        MasterAudio.PlaySound("Menu Sound 1");

                        chars[selected]++;

                        if (chars[selected] >= AvailableCharacters.Length)
                        {
                            chars[selected] = 0;
                        }
                    }
                    else if (InputManager.Instance.GetSensor(playerNum).GetActionActive(InputManager.ActionType.Down))
                    {
                        MasterAudio.PlaySound("Menu Sound 2");

                        chars[selected]--;

                        if (chars[selected] < 0)
                        {
                            chars[selected] = AvailableCharacters.Length - 1;
                        }
                    }

                    charChanged = true;
                    // Only the tick timer resets here, so once past 0.35 s the hold keeps
                    // repeating every 0.15 s until a new press restarts both timers.
                    holdTickTime = 0;
                }
            }
        }

        if (charChanged)
        {
            // Only the focused slot's Text is rewritten, and nothing changes while the end control
            // is focused.
            if (selected == 0)
            {
                letter1.text = AvailableCharacters[chars[selected]].ToString();
            }
            else if (selected == 1)
            {
                letter2.text = AvailableCharacters[chars[selected]].ToString();
            }
            else if (selected == 2)
            {
                letter3.text = AvailableCharacters[chars[selected]].ToString();
            }
        }
    }

    /// <summary>
    /// `num` is taken as the new focus index directly: 0–2 for a letter slot and 3 for the end
    /// control. Clicking the element that already has focus does nothing, not even a sound.
    /// </summary>
    public void OnLetterClicked(int num)
    {
        if (num != selected)
        {
            MasterAudio.PlaySound("Menu Sound 2");

            selected = num;
            letter1.GetComponent<TextAlphaTweener>().enabled = false;
            letter1.SetAlpha(1);
            letter2.GetComponent<TextAlphaTweener>().enabled = false;
            letter2.SetAlpha(1);
            letter3.GetComponent<TextAlphaTweener>().enabled = false;
            letter3.SetAlpha(1);
            endObject.GetComponent<CanvasGroupAlphaTweener>().enabled = false;
            endObject.GetComponent<CanvasGroup>().alpha = 1;

            if (selected == 0)
            {
                letter1.GetComponent<TextAlphaTweener>().enabled = true;
            }
            else if (selected == 1)
            {
                letter2.GetComponent<TextAlphaTweener>().enabled = true;
            }
            else if (selected == 2)
            {
                letter3.GetComponent<TextAlphaTweener>().enabled = true;
            }
            else if (selected == 3)
            {
                endObject.GetComponent<CanvasGroupAlphaTweener>().enabled = true;
            }
        }
    }

    /// <summary>
    /// The first click from a letter slot moves focus to the end button and makes it blink.
    /// OnFinished fires only when the end button already has focus, so submitting always takes a
    /// second confirm.
    /// </summary>
    public void OnEndClicked()
    {
        MasterAudio.PlaySound("Menu Sound 2");

        if (selected != 3)
        {
            // Unlike the Update and OnLetterClicked paths, this path does not reset the end
            // control's alpha before enabling its tweener.
            selected = 3;
            letter1.GetComponent<TextAlphaTweener>().enabled = false;
            letter1.SetAlpha(1);
            letter2.GetComponent<TextAlphaTweener>().enabled = false;
            letter2.SetAlpha(1);
            letter3.GetComponent<TextAlphaTweener>().enabled = false;
            letter3.SetAlpha(1);
            endObject.GetComponent<CanvasGroupAlphaTweener>().enabled = true;
        }
        else
        {
            if (OnFinished != null)
                OnFinished(this);
        }
    }
}
