/*
 * Applies one colour to a set of tk2d sprites. controlColor and controlAlpha choose whether RGB,
 * alpha or both are overwritten on each sprite; channels that are not controlled keep each
 * sprite's own value.
 */
using UnityEngine;

public class tkSpriteGroup : MonoBehaviour {
	Color groupColor = Color.white;
	public tk2dSprite[] sprites;

	public bool controlColor = true;
	public bool controlAlpha = true;

	public bool findChildrenOnAwake = true;

	public Color GroupColor {
		get {
			return groupColor;
		}
		set {
			groupColor = value;
			// sprites must be filled before this setter runs.
			for(int i = 0; i < sprites.Length; i++) {
				Color origColor = sprites[i].color;
				if (controlColor) {
					origColor.r = value.r;
					origColor.g = value.g;
					origColor.b = value.b;
				}
				if (controlAlpha) {
					origColor.a = value.a;
				}
				sprites[i].color = origColor;
			}
		}
	}


	public float GroupAlpha {
		get {
			return groupColor.a;
		}
		set {
			groupColor.a = value;
			for(int i = 0; i < sprites.Length; i++) {
				// The stored alpha changes even when controlAlpha is off, but the sprites do not.
				if (controlAlpha) {
					Color origColor = sprites[i].color;
					origColor.a = value;
					sprites[i].color = origColor;
				}
			}
		}
	}

	void Awake() {
		if( findChildrenOnAwake ) {
			sprites = GetComponentsInChildren<tk2dSprite>();
		}
		// Pushes the stored colour, white by default, onto every sprite at startup.
		GroupColor = groupColor;
	}
}
