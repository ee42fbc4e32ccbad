/*
 * A main-menu option that colors its tk2d text by its enabled and selected state, and asks the
 * menu to select it when hovered.
 */
using UnityEngine;

public class OptionsListItemMainMenu : UIOptionsListItem {

	public OptionsListMainMenu optionsListMainMenu;
	public tk2dTextMesh textMesh;
	public tk2dTextMesh dropShadowMesh;
	public Color selectedColor;
	public Color deselectedColor;
	public Color disabledColor;

	public override void SetSelected(bool tf) {
		base.SetSelected(tf);
	}

	/// <summary>
	/// Disabled items use disabledColor and hide their drop shadow, whatever their selection state.
	/// </summary>
	protected override void UpdateGraphics() {
		if (IsEnabled) {
			textMesh.color = IsSelected ? selectedColor : deselectedColor;
			if (dropShadowMesh != null) {
				dropShadowMesh.gameObject.SetActive(true);
			}
		} else {
			textMesh.color = disabledColor;
			if (dropShadowMesh != null) {
				dropShadowMesh.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Skipping this when already selected avoids refreshing every item in the menu again.
	/// </summary>
	protected override void HandleOnHoverOver() {
		if (!IsSelected) {
			optionsListMainMenu.SetSelected(this);
		}
	}

	protected override void HandleOnClick() {
	}
}
