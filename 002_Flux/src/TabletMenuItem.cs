/*
 * Drives one entry in the tablet list: Lock and Unlock switch its lock icon, colour, title and
 * subtitle from the attached note, and the eye icon marks unlocked notes that are still unread.
 * Selection shows a highlight, plays a sound and scrolls the owning tablets menu to the entry
 * unless the pointer is hovering it. A click opens the note through the tablets menu when
 * unlocked, or plays error feedback and shakes the lock image when locked.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabletMenuItem : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Starts locked; only Lock and Unlock change it, and OnClick reads it to choose between
	/// opening and error feedback.
	/// </summary>
	[SerializeField]
	private bool locked = true;

	public Text titleTxt;

	public Text descriptionTxt;

	public Image lockImg;

	public Image eyeImg;

	public Image iconImg;

	public Button button;

	public CanvasGroup tabletCanvas;

	public GameObject highlightObj;

	public string selectSoundName = string.Empty;

	public string openSoundName = string.Empty;

	public string errorSoundName = string.Empty;

	public Color lockedColor;

	public Color unlockedColor;

	public Sprite factSprite;

	public Sprite factWithImageSprite;

	public Sprite folkloreSprite;

	public Sprite letterSprite;

	public Sprite diarySprite;

	public Sprite fieldTripSprite;

	public Sprite bioSprite;

	public Sprite tutorialSprite;

	public string factTag = "fact";

	public string factWithImageTag = "fact_with_image";

	public string folkloreTag = "folklore";

	public string letterTag = "letter";

	public string diaryTag = "diary";

	public string fieldTripTag = "field_trip";

	public string bioTag = "bio";

	public string tutorialTag = "tutorial";

	[HideInInspector]
	public Note note;

	public SubMenuExtrasTabletBase tabletsMenu;

	/// <summary>
	/// True while the pointer is over this entry, so selection made by hovering does not scroll the
	/// list under the cursor.
	/// </summary>
	private bool usingMouse;

	private void OnEnable()
	{
		TriggerTranslationUpdate();
	}

	public void TriggerTranslationUpdate()
	{
		LanguageUtils.ApplyOverrideFont(titleTxt, descriptionTxt);
	}

	public bool IsLocked()
	{
		return this.locked;
	}

	/// <summary>
	/// Shows the eye icon only when NoteManager reports the note as unread, and hides the subtitle
	/// text when the note's unlocked subtitle is empty.
	/// </summary>
	public void Unlock()
	{
		this.locked = false;
		lockImg.gameObject.SetActive(false);
		iconImg.color = this.unlockedColor;
		eyeImg.gameObject.SetActive(!NoteManager.Instance.HasRead(this.note.id));
		tabletCanvas.alpha = 1f;
		titleTxt.text = this.note.title;
		if (string.IsNullOrEmpty(this.note.unlockedSubTitle))
		{
			descriptionTxt.gameObject.SetActive(false);
		}
		else
		{
			descriptionTxt.text = this.note.unlockedSubTitle;
		}
	}

	/// <summary>
	/// The title reads the translated Locked text unless the note asks to show its label while
	/// locked.
	/// </summary>
	public void Lock()
	{
		this.locked = true;
		lockImg.gameObject.SetActive(true);
		iconImg.color = this.lockedColor;
		eyeImg.gameObject.SetActive(false);
		tabletCanvas.alpha = 1f;
		titleTxt.text = ((!this.note.showLabelWhenLocked) ? LanguageUtils.GetTranslation("COMMON_LOCKED", "Locked") : this.note.title);
		if (string.IsNullOrEmpty(this.note.lockedSubtitle))
		{
			descriptionTxt.gameObject.SetActive(false);
		}
		else
		{
			descriptionTxt.text = this.note.lockedSubtitle;
		}
	}

	/// <summary>
	/// A locked entry never shows the eye icon, whatever hasRead says.
	/// </summary>
	public void SetRead(bool hasRead)
	{
		if (IsLocked())
		{
			eyeImg.gameObject.SetActive(false);
		}
		else
		{
			eyeImg.gameObject.SetActive(!hasRead);
		}
	}

	public void OnSelect(BaseEventData eventData)
	{
		highlightObj.SetActive(true);

		if (!string.IsNullOrEmpty(selectSoundName))
		{
			MasterAudio.PlaySoundAndForget(selectSoundName, 1f, null, 0f, null);
			Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.SoftClick, VibrationMask.LAST_ACTIVE);
		}

		// OnPointerEnter sets usingMouse before selecting, so hover selection skips ScrollTo while
		// keyboard or gamepad selection still scrolls.
		if (!usingMouse)
		{
			tabletsMenu.ScrollTo(this);
		}
	}

	public void OnDeselect(BaseEventData eventData)
	{
		highlightObj.SetActive(false);
	}

	public virtual void OnPointerEnter(PointerEventData data)
	{
		usingMouse = true;
		EventSystem.current.SetSelectedGameObject(base.gameObject);
	}

	public virtual void OnPointerExit(PointerEventData data)
	{
		usingMouse = false;
	}

	public void OnClick()
	{
		// A non-zero vertical velocity means the list is still scrolling, so a drag release is not
		// treated as a click.
		if (tabletsMenu.ScrollRect.velocity.y != 0f)
		{
			return;
		}

		if (!locked)
		{
			if (!string.IsNullOrEmpty(openSoundName))
			{
				MasterAudio.PlaySoundAndForget(openSoundName, 1f, null, 0f, null);
				Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.LongMediumClick, VibrationMask.LAST_ACTIVE);
			}

			tabletsMenu.OpenTablet(this);
		}
		else
		{
			if (!string.IsNullOrEmpty(errorSoundName))
			{
				MasterAudio.PlaySoundAndForget(errorSoundName, 1f, null, 0f, null);
				Singleton<VibrationManager>.Instance.PlayVibration(VibrationType.HardClick, VibrationMask.LAST_ACTIVE);
			}
			if (lockImg != null)
			{
				iTween.Stop(lockImg.gameObject);
				// Stopping the running tween first keeps repeated clicks from stacking punch
				// animations on the lock image.
				iTween.PunchScale(lockImg.gameObject, -Vector3.one * 0.2f, 0.25f);
			}
		}
	}
}
