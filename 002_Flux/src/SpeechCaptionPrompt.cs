/*
 * Shows a spoken-line caption whose text and background fade in, and whose background narrows for
 * short lines. Init runs once per enable, from whichever of Start or OnSpawned comes first. It
 * starts both fades and queues a resize when text is already set. OnDisable clears this state so
 * the next enable starts again. Setting SpeechText after Init, or retranslating through phraseId,
 * restarts the resize, which waits one frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SpeechCaptionPrompt : MonoBehaviour
{
    public Text mainText;
    public RectTransform backgroundPanel;
    /// <summary>
    /// These are the counts and widths for the resize lerp: lengths at or below the min count give
    /// minSizeBackground, and lengths at or above the max count give maxSizeBackground.
    /// </summary>
    public int maxSizeCharacterCount = 50;
    public int minSizeCharacterCount = 1;
    public float maxSizeBackground = 9f;
    public float minSizeBackground = 1f;

    /// <summary>
    /// TriggerTranslationUpdate parses this as a PhraseID name; a name that does not parse leaves
    /// the text unchanged.
    /// </summary>
    public string phraseId = string.Empty;

    ScreenAlphaReveal backgroundReveal;
    ScreenAlphaReveal textReveal;
    bool _isAnimating;
    bool _hasStarted;
    string _speechText;

    public string SpeechText
    {
        get { return _speechText; }

        set
        {
            _speechText = value;
            mainText.text = _speechText;
            // Before Init no coroutine starts here; Init starts it instead if text is present.
            if (_hasStarted)
            {
                // Stopping by name first keeps only one resize pending when the text changes
                // several times in one frame.
                StopCoroutine("DelayedSetBackgroundSize");
                StartCoroutine("DelayedSetBackgroundSize");
            }
        }
    }

    void OnEnable()
    {
        LanguageUtils.ApplyOverrideFont(mainText);
    }

    void Start()
    {
        if (!_hasStarted)
        {
            Init();
        }
    }

    void OnSpawned()
    {
        if (!_hasStarted)
        {
            Init();
        }
    }

    void Init()
    {
        _hasStarted = true;
        if (backgroundReveal == null)
        {
            backgroundReveal = backgroundPanel.GetComponent<ScreenAlphaReveal>();
        }
        if (backgroundReveal != null)
        {
            backgroundReveal.TransitionAlpha(0f, 1f, 0.5f, 0f);
        }

        if (textReveal == null)
        {
            textReveal = mainText.GetComponent<ScreenAlphaReveal>();
        }
        if (textReveal != null)
        {
            textReveal.TransitionAlpha(0f, 1f, 0.5f, 0f);
        }

        if (!string.IsNullOrEmpty(_speechText))
        {
            StopCoroutine("DelayedSetBackgroundSize");
            StartCoroutine("DelayedSetBackgroundSize");
        }
    }

    void OnDisable()
    {
        _hasStarted = false;
        _speechText = string.Empty;
        // Restores the full width so a reused caption starts from the widest layout.
        backgroundPanel.sizeDelta = new Vector2(maxSizeBackground, backgroundPanel.sizeDelta.y);
        if (backgroundReveal != null)
        {
            backgroundReveal.SetAlpha(0f);
        }
        if (textReveal != null)
        {
            textReveal.SetAlpha(0f);
        }
    }

    IEnumerator DelayedSetBackgroundSize()
    {
        // Waiting one frame lets the Text component regenerate, so the best-fit font size reflects
        // the new string.
        yield return null;
        // The panel shrinks only when the text fits at the largest font size; if best fit had to
        // shrink the font, the full width is kept.
        if (mainText.cachedTextGenerator.fontSizeUsedForBestFit == mainText.resizeTextMaxSize)
        {
            // With the defaults, a 26-character line gives (26 - 1) / 49 ≈ 0.51, so the width is
            // Lerp(1, 9, 0.51) ≈ 5.08. Mathf.Lerp clamps, so lines over 50 characters stay at 9.
            float percent = (float)(_speechText.Length - minSizeCharacterCount) / (float)(maxSizeCharacterCount - minSizeCharacterCount);
            backgroundPanel.sizeDelta = new Vector2(Mathf.Lerp(minSizeBackground, maxSizeBackground, percent), backgroundPanel.sizeDelta.y);
        }
    }

    public void TriggerTranslationUpdate()
    {
        PhraseID id = PhraseID.None;
        if (EnumHelpers.TryConvert<PhraseID>(phraseId, out id))
        {
            // Clearing the flag means the setter only sets the text; the resize coroutine is
            // restarted below once the flag is restored.
            bool wasStarted = _hasStarted;
            _hasStarted = false;
            SpeechText = LanguageUtils.GetTranslation(id);
            _hasStarted = wasStarted;
            if (_hasStarted)
            {
                StopCoroutine("DelayedSetBackgroundSize");
                StartCoroutine("DelayedSetBackgroundSize");
            }
        }
        // This runs even when the phrase id fails to parse.
        LanguageUtils.ApplyOverrideFont(mainText);
    }
}
