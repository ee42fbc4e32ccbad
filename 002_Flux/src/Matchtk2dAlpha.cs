/*
 * Copies the target tk2d sprite's color to this UI Graphic each frame, and forces alpha to zero
 * while the sprite is inactive in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Graphic))]
[ExecuteInEditMode]
public class Matchtk2dAlpha : MonoBehaviour {

	public tk2dSprite targetSprite;
	Graphic graphic;

	void Update () {
		if (targetSprite == null) {
			return;
		}
		if (graphic == null) {
			graphic = GetComponent<Graphic>();
		}

		Color color = targetSprite.color;
		if (targetSprite.gameObject.activeInHierarchy == false) {	// ignore prefeb anim color
			color.a = 0;
		}
		if (graphic.color != color) {
			graphic.color = color;
		}
	}
}
