/*
 * Fills one achievement row in a menu and switches it between an in-progress look (slider,
 * desaturated icon, darkening overlay) and a completed look (check mark, icon in full color).
 * SetValues writes the texts and the completion state. SetContent loads the icon sprite
 * asynchronously from Resources through the WaitImageLoad coroutine and keeps it on the instance
 * so later calls reuse it. OnDisable stops a pending load, and RefreshLoadingStatus starts it
 * again with the stored name. Font overrides from LanguageUtils are applied again each time the
 * item is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AchievementMenuItem : MonoBehaviour
{
    /// <summary>
    /// Static, so every row shares one material; it is created once, from the hueSatMaterial of
    /// whichever row first calls SetValues.
    /// </summary>
    private static Material desatMaterial = null;

    public Text titleTxt;
    public Text descriptionTxt;
    public Text valueTxt;

    public Slider completionSlider;

    public RectTransform valueParent;

    public Image achievementImage;
    private Sprite sprite;
    private ResourceRequest imageResourceRequest;
    private Coroutine imageResourceLoadCoroutine;
    private string imageResourceName = string.Empty;
    public Image checkImage;
    public GameObject darkenObj;

    public Material hueSatMaterial;

    private Font defaultDescriptionFont;

    /// <summary>
    /// The description's own font is captured on the first read, so it is still available when
    /// LanguageUtils.FontOverride goes back to null.
    /// </summary>
    protected Font DescriptionOverrideFont
    {
        get
        {
            if(defaultDescriptionFont == null)
            {
                defaultDescriptionFont = descriptionTxt.font;
            }

            if(LanguageUtils.FontOverride != null)
            {
                return LanguageUtils.FontOverride;
            }

            return defaultDescriptionFont;
        }
    }

    public void OnEnable()
    {
        TriggerTranslationUpdate();
    }

    public void TriggerTranslationUpdate()
    {
        LanguageUtils.ApplyOverrideFont(titleTxt);
        LanguageUtils.ApplyOverrideFont(DescriptionOverrideFont, descriptionTxt);
    }

    public void SetValues(string title, string description, int value, float completion)
    {
        if(desatMaterial == null)
        {
            // Instantiate makes a copy, so setting the monochrome factor leaves the hueSatMaterial
            // asset untouched.
            desatMaterial = Instantiate<Material>(hueSatMaterial);
            desatMaterial.SetFloat("_MonochromeFactor", 1f);
        }

        titleTxt.text = title;
        descriptionTxt.text = description;
        valueTxt.text = value.ToString();

        // A completion of 1 or more counts as done: 0.5 shows the slider, the desaturated icon and
        // the darkening; 1.2 hides the slider and shows the check mark.
        completionSlider.value = Mathf.Clamp(completion, completionSlider.minValue, completionSlider.maxValue);
        completionSlider.gameObject.SetActive(completion < 1f);
        checkImage.gameObject.SetActive(completion >= 1f);

        achievementImage.material = completion < 1f ? desatMaterial : null;
        darkenObj.SetActive(completion < 1f);
    }

    public void SetContent(string iconName)
    {
        if(!string.IsNullOrEmpty(iconName))
        {
            // Once a sprite has loaded it is reused whatever iconName is passed; only the first
            // successful name is ever requested.
            if(sprite == null)
            {
                // Any earlier load is stopped so that only one coroutine writes to the image.
                if(imageResourceLoadCoroutine != null)
                {
                    StopCoroutine(imageResourceLoadCoroutine);
                    imageResourceLoadCoroutine = null;
                }

                imageResourceName = iconName;
                imageResourceRequest = Resources.LoadAsync<Sprite>(iconName);
                imageResourceLoadCoroutine = StartCoroutine(WaitImageLoad());
            }
            else
            {
                achievementImage.sprite = sprite;
            }
        }
    }

    public void RefreshLoadingStatus()
    {
        // Restarts a load that OnDisable cut short; if no name was ever set, the empty string
        // makes SetContent do nothing.
        SetContent(imageResourceName);
    }

    private void OnDisable()
    {
        // The ResourceRequest itself is not cancelled; RefreshLoadingStatus issues a new request
        // instead.
        if(imageResourceLoadCoroutine != null)
        {
            StopCoroutine(imageResourceLoadCoroutine);
            imageResourceLoadCoroutine = null;
        }
    }

    private IEnumerator WaitImageLoad()
    {
        if(imageResourceRequest != null)
        {
            while(!imageResourceRequest.isDone)
            {
                yield return null;
            }

            if(imageResourceRequest.asset != null)
            {
                sprite = imageResourceRequest.asset as Sprite;
                achievementImage.sprite = sprite;
            }
            else
            {
                Debug.LogError("Failed to load resource image " + imageResourceName);
            }
        }

        // Clearing the handle tells SetContent and OnDisable that no load is in progress.
        imageResourceLoadCoroutine = null;
    }
}
