/*
 * A Button whose color tint goes to every Graphic under the target graphic's parent, not just the
 * target graphic. DoStateTransition maps the selection state to a color from the color block. For
 * ColorTint transitions, ColorTween then cross-fades each graphic to that color, at once or over
 * fadeDuration.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiImageButton : Button {
    private Graphic[] m_graphics;
    
    protected Graphic[] Graphics {
        get {
            // Gathered once on first use, so graphics added under the parent later are not tinted.
            if(m_graphics == null) {
                m_graphics = targetGraphic.transform.parent.GetComponentsInChildren<Graphic>();
            }
            return m_graphics;
        }
    }
	
	protected override void DoStateTransition(SelectionState state, bool instant) {
		Color targetColor;
		switch (state) {
		case Selectable.SelectionState.Normal:
			targetColor = base.colors.normalColor;
			break;
		
		case Selectable.SelectionState.Highlighted:
			targetColor = base.colors.highlightedColor;
			break;
		
		case Selectable.SelectionState.Pressed:
			targetColor = base.colors.pressedColor;
			break;
		
		case Selectable.SelectionState.Disabled:
			targetColor = base.colors.disabledColor;
			break;
		
		default:
			targetColor = Color.black;
			break;
		}

		// Inactive objects and transitions other than ColorTint get no change.
		if (base.gameObject.activeInHierarchy) {
			switch (base.transition) {
			case Transition.ColorTint:
				this.ColorTween(targetColor * base.colors.colorMultiplier, instant);
				break;
			}
		}
	}
	
	private void ColorTween(Color targetColor, bool instant) {
		if (targetGraphic == null) {
			return;
		}
	
		foreach(Graphic graphic in Graphics) {
			graphic.CrossFadeColor(targetColor, (!instant ? base.colors.fadeDuration : 0.0f), true, true);
		}
	}
}
