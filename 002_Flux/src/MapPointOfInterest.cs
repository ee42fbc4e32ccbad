/*
 * A map marker that appears only once unlocked, tints a graphic and shows a title tooltip while
 * selected, and passes pointer input on to the map screen singleton. Select and deselect are
 * re-raised as C# events carrying the marker's RectTransform. Hovering without dragging asks the
 * map screen to select this marker and to cancel its drag update, and a click hands the marker
 * itself to the screen. UpdateUnlock must run before IsLocked means anything, and SetSelected
 * drives both the tint and the tooltip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class MapPointOfInterest : MonoBehaviour,ISelectHandler,IDeselectHandler,IPointerEnterHandler,IPointerExitHandler,IPointerClickHandler {
	
	public MapPointType mapPointType;
	/// <summary>
	/// The unlock identifier. If provided, point will be hidden until unlocked
	/// </summary>
	public string unlockId=string.Empty;
	public string label=string.Empty;

	/// <summary>
	/// Stays false until UpdateUnlock runs, so IsLocked reports true before then.
	/// </summary>
	protected bool unlocked;
	
	public event Action<RectTransform,BaseEventData> OnSelectEvt;
	public event Action<RectTransform,BaseEventData> OnDeselectEvt;
	
	public bool IsLocked {
		get {
			return !unlocked;
		}
	}

	protected bool selected;
	public GameObject selectedObject;
	public GameObject unreadObject;
	public UnityEngine.UI.ColorBlock colors;
	public Graphic targetColorGraphic;

	public RectTransform toolTipRoot;
	public CanvasGroup toolTipCanvasGroup;
	public Text txtTitle;

	protected virtual void Awake () {
	}

	public void OnEnable () {
		TriggerTranslationUpdate();
	}
	
	public void TriggerTranslationUpdate() {
		LanguageUtils.ApplyOverrideFont(new Text[]{txtTitle});
	}
	
	protected virtual void Start () {
		//make sure we're at correct lerped value
		targetColorGraphic.color = Color.white;
		// Starting from white, a 0.01 second RGB-only fade puts the tint at the normal color
		// almost at once.
		targetColorGraphic.CrossFadeColor(colors.normalColor,0.01f,false,true);
	}

	public virtual void UpdateUnlock () {
		if(string.IsNullOrEmpty(unlockId)) {
			unlocked = true;
		} else {
			// An empty id always counts as unlocked, and any other id is checked with
			// UnlockManager.
			unlocked = !UnlockManager.Instance.IsLocked(unlockId);
		}
		
		// A locked marker is deactivated, so it no longer gets UI events.
		gameObject.SetActive(unlocked);
	}

	#region ISelectHandler implementation
	public void OnSelect (BaseEventData data) {
		if(OnSelectEvt != null) OnSelectEvt(transform as RectTransform,data);
	}
	#endregion
	#region IDeselectHandler implementation
	public void OnDeselect (BaseEventData data) {
		if(OnDeselectEvt != null) OnDeselectEvt(transform as RectTransform,data);
	}
	#endregion

	#region IPointerEnterHandler implementation
	public virtual void OnPointerEnter (PointerEventData data) {
		// While a drag is in progress, hovering neither changes the selection nor cancels the drag
		// update.
		if(!data.dragging) {
			MapScreenNew.Instance.SetSelectedMarker(GetComponent<RectTransform>(),false,true);
			MapScreenNew.Instance.CancelDragUpdate();
		}
	}
	#endregion
	#region IPointerExitHandler implementation
	public virtual void OnPointerExit (PointerEventData data) {}
	#endregion
	#region IPointerClickHandler implementation
	public virtual void OnPointerClick (PointerEventData data) {
		MapScreenNew.Instance.OnMapMarkerClicked(this);
	}
	#endregion
	
	public virtual void SetSelected(bool tf) {
		if(tf) {
			targetColorGraphic.CrossFadeColor(colors.highlightedColor,0.2f,false,true);
		} else {
			targetColorGraphic.CrossFadeColor(colors.normalColor,0.2f,false,true);
		}
		if(tf) {
			ShowThumbnail();
		} else {
			HideThumbnail();
		}
	}
	
	public void ShowThumbnail() {
		// The title and position are set only when the tooltip goes from hidden to shown, so
		// repeated calls leave a visible tooltip unchanged.
		if(!toolTipCanvasGroup.gameObject.activeSelf) {
			txtTitle.text = label;
			toolTipCanvasGroup.transform.position = toolTipRoot.position;
			toolTipCanvasGroup.gameObject.SetActive(true);
		}
	}
	
	public void HideThumbnail() {
		if(toolTipCanvasGroup.gameObject.activeSelf) {
			toolTipCanvasGroup.gameObject.SetActive(false);
		}
	}
	
	public virtual bool IsNew () {
		return false;
	}
}
