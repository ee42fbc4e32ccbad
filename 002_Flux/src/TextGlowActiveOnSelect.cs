/*
 * Shows a TextGlow's glow only while this object is the event system's selected object, calling
 * Refresh on showing so its size and place are recomputed on TextGlow's next Update.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextGlowActiveOnSelect : MonoBehaviour {

	public TextGlow textGlow;
	
	void Update () {
		if(textGlow != null && EventSystem.current != null) {
			if(EventSystem.current.currentSelectedGameObject == gameObject && !textGlow.glow.gameObject.activeSelf) {
				textGlow.glow.gameObject.SetActive(true);
				textGlow.Refresh();
			} else if(EventSystem.current.currentSelectedGameObject != gameObject && textGlow.glow.gameObject.activeSelf) {
				textGlow.glow.gameObject.SetActive(false);
			}
		}
	}
}
