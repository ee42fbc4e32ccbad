/*
 * A tile in the extras media list that shows a note's icon and title, its locked and unread marks,
 * and forwards selection and clicks to the owning media menu. The icon loads asynchronously
 * through Resources into a cached texture. Disabling the tile stops the load, and enabling it
 * restarts the load if none is running. Locked tiles use a shared desaturated material and show a
 * localized Locked label unless the note allows its label. A click on a locked tile gives error
 * feedback and a punch on the lock icon instead of opening it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using DarkTonic.MasterAudio;

public class MediaMenuObj : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{

    /// <summary>
    /// Shared by every tile. It is built once, from the hueSatMaterial of whichever tile first runs
    /// SetContent, with _MonochromeFactor set to 1.
    /// </summary>
    static Material desatMaterial = null;

    public string selectSoundName = string.Empty;
    public string openSoundName = string.Empty;
    public string errorSoundName = string.Empty;
    public GameObject lockObj;
    public GameObject darkenObj;
    public GameObject eyeObj;
    public GameObject highlightObj;
    public RawImage icon;
    public Button button;
    public Text titleText;
    [HideInInspector]
    public string noteId = string.Empty;
    [HideInInspector]
    public NoteType noteType = NoteType.ConceptArt;
    public string resourceName = string.Empty;
    public SubMenuExtrasMedia mediaMenu;
    public Material hueSatMaterial;
    private Texture iconImg;
    public string title;
    private string iconResourceName = string.Empty;
    private Selectable cachedSelectable;
    private bool usingMouse;
    private bool locked;
    private ResourceRequest iconResourceRequest;
    private Coroutine iconResourceLoadCoroutine;

    public void SetContent(NoteType noteType, string iconResource)
    {
        if (!string.IsNullOrEmpty(iconResource))
        {
            // A cached texture is reused directly. Otherwise any load in flight is stopped and
            // replaced, so only the newest resource name is loaded.
            if (iconImg == null)
            {
                if (iconResourceLoadCoroutine != null)
                {
                    StopCoroutine(iconResourceLoadCoroutine);
                    iconResourceLoadCoroutine = null;
                }

                iconResourceName = iconResource;

                iconResourceRequest = Resources.LoadAsync(iconResource);
                iconResourceLoadCoroutine = StartCoroutine(WaitIconImageLoad());
            }
            else
            {
                icon.texture = iconImg;
            }
        }

        if (desatMaterial == null)
        {
            desatMaterial = Object.Instantiate(hueSatMaterial);
            desatMaterial.SetFloat("_MonochromeFactor", 1.0f);
        }

        if (highlightObj != null)
        {
            highlightObj.SetActive(false);
        }

        // The material follows the current locked flag each time content is set.
        icon.material = locked ? desatMaterial : (null as Material);
    }

    private void RefreshLoadingStatus()
    {
        // A null handle means no load is running, either because it finished or because OnDisable
        // stopped it. SetContent then reuses the cached texture or starts a new load for the
        // remembered name.
        if (iconResourceLoadCoroutine == null)
        {
            SetContent(noteType, iconResourceName);
        }
    }


    //call this to set
    public void SetContent(NoteType noteType, string iconResource, string fullResource, string title)
    {
        SetContent(noteType, iconResource);

        resourceName = fullResource;
        this.title = title;

        // The Locked label replaces the title only when the tile is locked and its note exists
        // with showLabelWhenLocked off. A missing note shows the title.
        Note note = NoteManager.Instance.GetNote(noteId);
        titleText.text = locked && (note != null && !note.showLabelWhenLocked) ? LanguageUtils.GetTranslation("COMMON_LOCKED", "Locked") : this.title;
    }

    public void SetLocked(bool b)
    {
        lockObj.SetActive(b);
        darkenObj.SetActive(b);
        icon.material = b ? desatMaterial : (null as Material);
        
        Note note = NoteManager.Instance.GetNote(noteId);

        titleText.text = b  && (note != null && !note.showLabelWhenLocked) ?  LanguageUtils.GetTranslation("COMMON_LOCKED", "Locked") : title;

        locked = b;
    }

    public bool IsLocked { get { return locked; } }

    public void SetRead(bool hasRead)
    {
        // The unread eye shows only on tiles that are unlocked and unread.
        if (locked)
            eyeObj.SetActive(false);
        else
            eyeObj.SetActive(!hasRead);
    }

    public Selectable CachedSelectable { get {
            if(cachedSelectable==null)
            {
                cachedSelectable = GetComponent<Selectable>();
            }

            return cachedSelectable;
        } }

    /// <summary>
    /// Clearing the handle lets the refresh in OnEnable start the load again, since Unity ends the
    /// coroutine when the object is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (iconResourceLoadCoroutine != null)
        {
            StopCoroutine(iconResourceLoadCoroutine);
            iconResourceLoadCoroutine = null;
        }
    }

    void OnEnable()
    {
        // Make sure they have the right icon image as we may have gone in & out of loading
        RefreshLoadingStatus();
        TriggerTranslationUpdate();
    }

    public void TriggerTranslationUpdate()
    {
        LanguageUtils.ApplyOverrideFont(titleText);
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (SceneManagerResource<MediaPopup>.Exists)
            return;

        // Pointer enter sets usingMouse before selecting, so only keyboard or gamepad selection
        // scrolls the list to this tile.
        if (!usingMouse)
            mediaMenu.ScrollTo(this);

        highlightObj.SetActive(true);
        if (!string.IsNullOrEmpty(selectSoundName))
        {
            MasterAudio.PlaySoundAndForget(selectSoundName);
            Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        highlightObj.SetActive(false);
    }

    public virtual void OnPointerEnter(PointerEventData data)
    {
        usingMouse = true;
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public virtual void OnPointerExit(PointerEventData data)
    {
        usingMouse = false;

    }


    public void OnClick()
    {
        // Clicks are ignored while the popup is open or while the list is still scrolling or
        // moving, so a drag or fling does not open media.
        if (SceneManagerResource<MediaPopup>.Exists
           || mediaMenu.scroller.IsScrolling()
           || mediaMenu.ScrollRect.velocity.y != 0.0f)
             return;

        if (!locked)
        {
            if (!string.IsNullOrEmpty(openSoundName))
            {
                MasterAudio.PlaySoundAndForget(openSoundName);
                Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.MediumClick, VibrationMask.LAST_ACTIVE);
            }
            mediaMenu.OpenTablet(this);
        }
        else
        {
            if (!string.IsNullOrEmpty(errorSoundName))
            {
                MasterAudio.PlaySoundAndForget(errorSoundName);
                Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
            }

            if (lockObj!=null)
            {
                // Stopping first keeps repeated clicks from stacking punches on the lock.
                iTween.Stop(lockObj);
                iTween.PunchScale(lockObj, -Vector3.one*0.2f, 0.25f);
            }
        }
    }

    IEnumerator WaitIconImageLoad()
    {
        if (iconResourceRequest != null)
        {
            while (!iconResourceRequest.isDone)
                yield return null;
            if (iconResourceRequest.asset != null)
            {
                // The asset is cached only as a Texture2D; any other asset type yields null here.
                iconImg = iconResourceRequest.asset as Texture2D;
                icon.texture = iconImg;

                icon.material = locked ? desatMaterial : (null as Material);
            }
            else
                Debug.LogError("Failed to load resource image " + iconResourceName);
        }
        // Cleared on every exit path, which RefreshLoadingStatus reads as no load in flight.
        iconResourceLoadCoroutine = null;
        yield break;
    }
}
