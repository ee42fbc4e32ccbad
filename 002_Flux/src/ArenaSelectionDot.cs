/*
 * Indicator dot for an arena. IsLocked swaps the dot image for the lock image. IsSelected tints
 * both images and shows or hides the glow. Each getter reads back the active state of the object
 * its setter toggles. Awake starts both images in the normal color.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArenaSelectionDot : MonoBehaviour 
{
    public GameObject glowObject;
    public Image dotImage;
    public Image lockImage;

    public Color normalColor = Color.white;
    public Color selectedColor = Color.white;

    public bool IsLocked
    {
        get { return lockImage.gameObject.activeSelf; }
        set
        {
            dotImage.gameObject.SetActive(!value);
            lockImage.gameObject.SetActive(value);
        }
    }

    public bool IsSelected
    {
        get { return glowObject.activeSelf; }
        set
        {
            dotImage.color = value ? selectedColor : normalColor;
            lockImage.color = value ? selectedColor : normalColor;
            glowObject.SetActive(value);
        }
    }

    void Awake()
    {
        dotImage.color = normalColor;
        lockImage.color = normalColor;
    }
}
