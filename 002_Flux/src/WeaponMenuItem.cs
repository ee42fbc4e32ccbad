/*
 * A selectable tile in an extras tablet menu that shows a sprite loaded from Resources, a title, a
 * lock and an unread marker. SetContent applies a cached sprite or starts an async load that
 * WaitImageLoad finishes. OnDisable stops that load and OnEnable restarts it from the last
 * requested name. Selection, pointer and click events play sounds and vibrations and pass
 * scrolling and opening to the tablet menu.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

public class WeaponMenuItem : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
	public Image weaponImage;
	public Image shadowImage;
	public Image highlightImage;
	public Text titleTxt;
    public Image eyeImg;
    public Image lockImg;
	public GameObject lockObject;

	public string selectSoundName = string.Empty;
	public string openSoundName = string.Empty;
	public string errorSoundName = string.Empty;

	public Button button;

	public SubMenuExtrasTabletBase tabletsMenu;

	public string title = "CALEDONIAN FORESTS";

	[HideInInspector]
	public string noteId = string.Empty;

	[SerializeField]
	private bool locked = true;

	/// <summary>
	/// Set while the pointer is over the tile, so pointer-driven selection doesn't scroll the list.
	/// </summary>
	private bool usingMouse;

	/// <summary>
	/// Cached after the first load, so later SetContent calls apply it without loading again.
	/// </summary>
	private Sprite weaponSprite;

	public string mediaName;
	/// <summary>
	/// The last name passed to SetContent, reused by RefreshLoadingStatus.
	/// </summary>
	private string imageResourceName = string.Empty;
	private ResourceRequest imageResourceRequest;
	private Coroutine imageResourceLoadCoroutine;

	public bool IsLocked()
	{
		return locked;
	}

	public void SetContent(string mediaName)
	{
		if (!string.IsNullOrEmpty(mediaName))
		{
			if (weaponSprite == null)
			{
				// Load the weapon image
				if (imageResourceLoadCoroutine != null)
				{
					// Only one load runs at a time, and a new request replaces a pending one.
					StopCoroutine(imageResourceLoadCoroutine);
					imageResourceLoadCoroutine = null;
				}

				imageResourceName = mediaName;
				imageResourceRequest = Resources.LoadAsync<Sprite>(mediaName);
				imageResourceLoadCoroutine = StartCoroutine(WaitImageLoad());
			}
			else
			{
				weaponImage.sprite = weaponSprite;
				weaponImage.SetNativeSize();
				// The sprite is drawn at 80% of its native size, e.g. 200 by 100 becomes 160 by
				// 80, and the shadow gets the same size.
				Vector2 size = weaponImage.rectTransform.sizeDelta;
				size.x *= 0.8f;
				size.y *= 0.8f;
				weaponImage.rectTransform.sizeDelta = size;

				shadowImage.sprite = weaponSprite;
				shadowImage.SetNativeSize();
				shadowImage.rectTransform.sizeDelta = size;
			}
		}

		if (highlightImage != null)
		{
			highlightImage.gameObject.SetActive(false);
		}

	}

	private void RefreshLoadingStatus()
	{
		// With an empty name nothing loads and only the highlight is hidden.
		SetContent(imageResourceName);
	}

	public void Unlock()
	{
		locked = false;
		// An unlocked tile sets the weapon image to alpha 0 and shows its shadow, eye marker and
		// title. Lock reverses each of these.
		weaponImage.SetAlpha(0.0f);
		shadowImage.gameObject.SetActive(true);
		eyeImg.gameObject.SetActive(true);
		lockObject.SetActive(false);
		titleTxt.gameObject.SetActive(true);
		titleTxt.text = this.title;
	}

	public void Lock()
	{
		locked = true;
		weaponImage.SetAlpha(1.0f);
		shadowImage.gameObject.SetActive(false);
		eyeImg.gameObject.SetActive(false);
		lockObject.SetActive(true);
		titleTxt.gameObject.SetActive(false);
	}

    public void SetRead(bool hasRead)
    {
        // The unread marker shows only on unlocked, unread items.
        if (IsLocked())
        {
            eyeImg.gameObject.SetActive(false);
        }
        else
            eyeImg.gameObject.SetActive(!hasRead);
    }

	void OnDisable()
	{
		if (imageResourceLoadCoroutine != null)
		{
			StopCoroutine(imageResourceLoadCoroutine);
			imageResourceLoadCoroutine = null;
		}
	}

	void OnEnable()
	{
		RefreshLoadingStatus();
		TriggerTranslationUpdate();
	}

	public void TriggerTranslationUpdate()
	{
		LanguageUtils.ApplyOverrideFont( new Text[] {titleTxt});
	}

	public void OnSelect(BaseEventData eventData)
	{
		if (!string.IsNullOrEmpty(selectSoundName))
		{
			MasterAudio.PlaySoundAndForget(selectSoundName);
			Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);
		}

		highlightImage.gameObject.SetActive(true);
		// Scrolls only for keyboard or gamepad selection, because OnPointerEnter sets usingMouse
		// before selecting.
		if (!usingMouse)
		{
			tabletsMenu.ScrollTo(this);
		}
	}
	public void OnDeselect(BaseEventData eventData)
	{
		highlightImage.gameObject.SetActive(false);
	}

	public virtual void OnPointerEnter(PointerEventData data)
	{
		usingMouse = true;
		EventSystem.current.SetSelectedGameObject(this.gameObject);
	}

	public virtual void OnPointerExit(PointerEventData data)
	{
		usingMouse = false;
	}
	public void OnClick()
	{
		// Clicks are ignored while the scroll view is still moving vertically.
		if (tabletsMenu.ScrollRect.velocity.y != 0)
		{
			return;
		}
		if (!locked)
		{
			if (!string.IsNullOrEmpty(openSoundName))
			{
				MasterAudio.PlaySoundAndForget(openSoundName);
				Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.LongMediumClick, VibrationMask.LAST_ACTIVE);
			}
			tabletsMenu.OpenTablet(this);
		}
		else
		{
			if (!string.IsNullOrEmpty(errorSoundName))
			{
				MasterAudio.PlaySoundAndForget(errorSoundName);
				Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
			}
			// Stopping the running tween first keeps repeated clicks from stacking punches on the
			// lock icon.
			iTween.Stop(lockImg.gameObject);
			iTween.PunchScale(lockImg.gameObject, -Vector3.one * 0.2f, 0.25f);
		}
	}

	// Load weapon images asynchronously so we don't spam out the main thread
	IEnumerator WaitImageLoad()
	{
		if( imageResourceRequest != null )
		{
			// Polls once per frame until the request finishes.
			while( imageResourceRequest.isDone == false )
			{
				yield return null;
			}
			
			if( imageResourceRequest.asset != null )
			{
				weaponSprite = imageResourceRequest.asset as Sprite;
				weaponImage.sprite = weaponSprite;
				weaponImage.SetNativeSize();
				Vector2 size = weaponImage.rectTransform.sizeDelta;
				size.x *= 0.8f;
				size.y *= 0.8f;
				weaponImage.rectTransform.sizeDelta = size;
				
				shadowImage.sprite = weaponSprite;
				shadowImage.SetNativeSize();
				shadowImage.rectTransform.sizeDelta = size;
			}
			else
			{
				Debug.LogError( "Failed to load resource image " + imageResourceName );
			}
		}
		
		// Clears the handle so SetContent and OnDisable see no load running.
		imageResourceLoadCoroutine = null;
	}
}
