/*
 * Applies an overlay colour to the tk2dSprite on the affected object, hiding the sprite's
 * GameObject when the colour's alpha is zero.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Camera/Set Camera Overlay Color")]
[USequencerFriendlyName("Set Camera Overlay Color")]
public class SetCameraOverlayColorSequenceEvent : USEventBase {
    public Color overlayColor = Color.black;

    private tk2dSprite sprite;

    public SetCameraOverlayColorSequenceEvent() {

    }

    public void Update() {
        Duration = -1;
    }

    public override void FireEvent() {
        // The sprite is looked up on the first fire and cached for later fires.
        if (sprite == null) {
            sprite = AffectedObject.GetComponent<tk2dSprite>();
        }
        if (sprite != null) {
            // An alpha of zero or less deactivates the sprite instead of drawing it fully
            // transparent; any positive alpha reactivates it.
            sprite.gameObject.SetActive(overlayColor.a > 0);
            sprite.color = overlayColor;
        }
    }

    public override void ProcessEvent(float deltaTime) {

    }

    public override void StopEvent() {

    }
}
