/*
 * Base for list options. It routes the tk2d item's click and hover events to overridable handlers,
 * and redraws through UpdateGraphics whenever the selection or enabled state is set.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dUIItem))]
public class UIOptionsListItem : MonoBehaviour {

	public tk2dUIItem uiItem;
	bool isSelected;

	[SerializeField]
	bool _isEnabled = true;

	public void Awake() {
		if (uiItem == null) {
			uiItem = GetComponent<tk2dUIItem>();
		}
		uiItem.OnClick += HandleOnClick;
		uiItem.OnHoverOver += HandleOnHoverOver;
	}

	public bool IsEnabled {
		get {
			return _isEnabled;
		} set {
			_isEnabled = value;
			UpdateGraphics();
		}
	}

	protected virtual void HandleOnHoverOver() {
	}

	protected virtual void HandleOnClick() {
	}

	public bool IsSelected { get { return isSelected; } }

	public virtual void SetSelected(bool tf) {
		isSelected = tf;
		UpdateGraphics();
	}

	protected virtual void UpdateGraphics() {
		// nothing here
	}

}
