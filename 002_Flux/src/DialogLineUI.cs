/*
 * Draws one dialog line, with a speaker name, text revealed one character at a time and
 * style-specific decoration, and keeps its own width fitted to the name and the full text. SetLine
 * picks the entry for the current character, translates the text, fills placeholders in both the
 * text and the portrait name, then starts the reveal. Skip and TriggerTranslationUpdate later rely
 * on the fields SetLine stored. Because of ExecuteInEditMode, Update also sizes the box in the
 * editor, where SetLine may never have run.
 */
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class DialogLineUI : MonoBehaviour
{
    /// <summary>
    /// Groups the objects that are shown only for one style.
    /// </summary>
    [System.Serializable]
    public class StyleObjects
    {
        public DialogDefinition.Style style;
        public GameObject[] objects;
    }

    public CanvasGroup canvasGroup;
    public Text nameText;
    public Text dialogText;
    public Text dialogSizerText;
    public RectTransform offsetRect;
    public float extraPadding = 0.0f;
    public StyleObjects[] styleObjects;

    private DialogDefinition.DialogLine _line;
    private DialogDefinition.DialogTargetLine _targetLine;
    private Font defaultDialogFont;
    /// <summary>
    /// The first read caches the font set on dialogText before any override is applied, so the
    /// default returns when the override is cleared.
    /// </summary>
    protected Font DialogOverrideFont
    {
        get
        {
            if (defaultDialogFont == null)
                defaultDialogFont = dialogText.font;

            if (LanguageUtils.FontOverride != null)
                return LanguageUtils.FontOverride;

            return defaultDialogFont;
        }
    }

    string translatedText = string.Empty;
    string profileImageName = string.Empty;
    bool flipProfileImage = false;

    RectTransform nameRect;
    RectTransform dialogRect;
    RectTransform dialogSizerRect;
    RectTransform rootRect;

    private bool _isAnimating = false;

    public PlayerCharacter currentCharacter = PlayerCharacter.LastCharacter;
    public float profileImagePaddingScale = 1.0f;

    public delegate void DialogShownDelegate();
    public event DialogShownDelegate OnDialogShown;

    public bool IsAnimating { get { return _isAnimating; } }
    public string ProfileImageName { get { return profileImageName; } }
    public bool FlipProfileImage { get { return flipProfileImage; } }

    /// <summary>
    /// Horizontal anchored position of offsetRect; it reads 0 and ignores writes when there is no
    /// offsetRect.
    /// </summary>
    public float Offset { get { return offsetRect == null ? 0.0f : offsetRect.anchoredPosition.x; } set { if (offsetRect != null) offsetRect.SetX(value); } }

    /// <summary>
    /// Objects of the matching style are shown and all others hidden; an object listed under two
    /// styles ends in the state of the later entry.
    /// </summary>
    public void SetStyle(DialogDefinition.Style style)
    {
        for (int i = 0; i < styleObjects.Length; i++)
        {
            if (styleObjects[i].style == style)
            {
                for (int j = 0; j < styleObjects[i].objects.Length; j++)
                    styleObjects[i].objects[j].SetActive(true);
            }
            else
            {
                for (int j = 0; j < styleObjects[i].objects.Length; j++)
                    styleObjects[i].objects[j].SetActive(false);
            }
        }
    }

    public void SetLine(DialogDefinition.DialogLine line, bool introduce = true)
    {
        _line = line;
        // A null line clears both fields and leaves the shown text as it was.
        _targetLine = line == null ? null : line.defaultLine;

        if (line == null)
            return;

        string characterName = line.defaultCharacter;

        // Player lines use the current character's entry and name only for a valid character;
        // otherwise the default entry and speaker name are used.
        if (line.isPlayer && GlobalUtils.IsValidCharacter(currentCharacter))
        {
            _targetLine = _line.targetLines[(int)currentCharacter];
            characterName = currentCharacter.ToString();
        }

        nameText.text = characterName;

        translatedText = _targetLine.text;

        PhraseID phraseId = default(PhraseID);
        // Text that names a PhraseID is replaced by its translation; any other text is kept with a
        // leading asterisk, so "Hello" shows as "*Hello".
        if (EnumHelpers<PhraseID>.TryConvert(translatedText, out phraseId))
        {
            translatedText = LanguageUtils.GetTranslation(phraseId);
        }
        else
        {
            translatedText = "*" + _targetLine.text;
        }

        if (GlobalUtils.IsValidCharacter(currentCharacter))
        {
            translatedText = translatedText.Replace("<player>", currentCharacter.ToString());
        }

        if (LevelController.Instance != null)
        {
            translatedText = translatedText.Replace("<player1>", LevelController.Instance.GetPlayerCharacter(0).ToString());

            // <player2> is filled only when there are two or more players; otherwise it stays in
            // the text.
            if (LevelController.Instance.PlayerCount > 1)
            {
                translatedText = translatedText.Replace("<player2>", LevelController.Instance.GetPlayerCharacter(1).ToString());
            }
        }

        // A null portrait name becomes empty so the Replace calls below do not fail.
        profileImageName = _targetLine.profileImage == null ? string.Empty : _targetLine.profileImage;

        if (GlobalUtils.IsValidCharacter(currentCharacter))
        {
            profileImageName = profileImageName.Replace("<player>", currentCharacter.ToString());
        }

        if (LevelController.Instance != null)
        {
            profileImageName = profileImageName.Replace("<player1>", LevelController.Instance.GetPlayerCharacter(0).ToString());

            if (LevelController.Instance.PlayerCount > 1)
                profileImageName = profileImageName.Replace("<player2>", LevelController.Instance.GetPlayerCharacter(1).ToString());
        }

        flipProfileImage = _targetLine.flipProfileImage;

        // Without the reveal, the text is set only when no reveal is running; a running
        // IntroduceText reads translatedText at each step, so it ends on the new text.
        if (introduce)
            StartCoroutine("IntroduceText");
        else if (!IsAnimating)
        {
            dialogText.text = translatedText;
        }

        // Cached for the sizing in Update.
        nameRect = nameText.GetComponent<RectTransform>();
        dialogRect = dialogText.GetComponent<RectTransform>();
        dialogSizerRect = dialogSizerText.GetComponent<RectTransform>();
        rootRect = GetComponent<RectTransform>();
    }

    public IEnumerator IntroduceText()
    {
        _isAnimating = true;

        dialogText.text = string.Empty;
        // The sizer holds the full text from the start, so the width computed in Update is already
        // final while dialogText grows.
        dialogSizerText.text = translatedText;

        // Runs to Length inclusive so the last step shows the whole text; each character waits at
        // least 0.01 s, so 200 characters take 2 s or more.
        for (int i = 0; i <= translatedText.Length; i++)
        {
            dialogText.text = translatedText.Substring(0, i);
            yield return new WaitForSeconds(0.01f);
        }

        dialogText.text = translatedText;

        _isAnimating = false;
    }

    public void Skip()
    {
        // Stops the coroutine by name, which matches how SetLine starts it.
        StopCoroutine("IntroduceText");

        _isAnimating = false;

        if (_line != null)
            dialogText.text = translatedText;
    }

    public void OnEnable()
    {
        LanguageUtils.ApplyOverrideFont(DialogOverrideFont, new[] { dialogText, dialogSizerText });
    }

    public void TriggerTranslationUpdate()
    {
        LanguageUtils.ApplyOverrideFont(DialogOverrideFont, new[] { dialogText, dialogSizerText });

        // Reapplies the line without the reveal, so the text shows at once in the new language.
        SetLine(_line, false);
    }

    void Update()
    {
        if (nameRect == null)
            nameRect = nameText.GetComponent<RectTransform>();

        if (dialogRect == null)
            dialogRect = dialogText.GetComponent<RectTransform>();

        if (dialogSizerRect == null)
            dialogSizerRect = dialogSizerText.GetComponent<RectTransform>();

        if (rootRect == null)
            rootRect = GetComponent<RectTransform>();

        // The width is the name width plus the full-text width plus 12 and extraPadding, for
        // example 80 + 300 + 12 + 10 = 402.
        if (nameRect != null && dialogRect != null)
        {
            rootRect = GetComponent<RectTransform>();
            rootRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, nameRect.rect.width + dialogSizerRect.rect.width + 12.0f + extraPadding);
        }
    }
}
